/*
 * Tests the stockfile writers against the Standin database. Each test builds string-typed input
 * rows with Standin.Rows, where columns a row omits hold "0", plus an empty two-column file-list
 * table for the writer to fill. After the writer runs, the test reads every listed file back with
 * Standin.Files, keyed by the path after the folder. It compares the statistics counts from
 * Standin.Counts, keyed by the recorded name, which carries a writer-specific suffix. The expected
 * lines pin how each layout cuts, rounds, pads and joins numbers. A last theory gives three
 * writers an empty DataTable and checks the message, the error log and the closed connection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Stockfileacrossctcl;
using Xunit;

namespace Tests
{
    // Each writer called as the front end calls it: an ldclasslibrary with an open connection to
    // the database stand-in, an input table, and the caller's file-list table with its two columns.
    public class StockfileTests
    {
        /// <summary>
        /// 13 December 2026. Depending on the writer, file names carry it as 20261213, 13122026,
        /// 131226, 261213 or 2026-12-13.
        /// </summary>
        private static readonly DateTime gdPoadate = new DateTime(2026, 12, 13);

        [Fact]
        public void Errorfilewrite_writes_the_error_file_and_records_it()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcPath = Path.Combine(Standin.NewFolder(), "out");
            DataTable loErrors = Standin.Table("CPART_NO", "DPOMAIL_DATE", "PACK_REQ", "balancePack");
            // " P1 " is written trimmed. "3.7" and "1.2" are written as 3 and 1, keeping the whole
            // part rather than rounding.
            loErrors.Rows.Add(" P1 ", "2026-12-01", "3.7", "1.2");
            loErrors.Rows.Add("P2", "2026-12-02", "5", "0");
            DataTable loFiles = Standin.Table("File_Name", "Row_Count");

            new stockfile().Errorfilewrite(loLdcommon, loErrors, gdPoadate, lcPath, ref loFiles);

            // The "out" folder joined with a backslash. Row_Count is the string "2" because
            // Standin.Table makes untyped string columns.
            string lcFile = lcPath + "\\ErrorfileDetails_20261213.TXT";
            Assert.Equal("Error file generated at..", loLdcommon.gcErrormessage);
            Assert.Equal((lcFile, "2"), (loFiles.Rows[0]["File_Name"], loFiles.Rows[0]["Row_Count"]));
            Assert.Equal(new[] { "Part No,PO Date,Pack Req,BalancePack", "P1,2026-12-01,3,1,", "P2,2026-12-02,5,0," },
                File.ReadAllLines(lcFile));
            // The statistics name is the file path plus ".Loc". Its filesize equals the file's
            // length on disk.
            DataTable loStats = Standin.Stats(lcFile + ".Loc");
            Assert.Equal(2m, loStats.Rows[0]["importedrecords"]);
            Assert.Equal(new FileInfo(lcFile).Length, Convert.ToInt64(loStats.Rows[0]["filesize"]));
        }

        /// <summary>
        /// 103 column names in the order the header line lists them.
        /// </summary>
        private const string gcPositioncolumns = "A1REFER MOVEMENT ACCOUNT MOVEMENT-REF MOVEMENT-DATE MOVEMENT-VALUE CCYR BOOK-TYPE A1CASE-NO MOVEMENTFCY MOVEMENTSGD INVDATE A1ST-AFTER-PRD A1INSTRUMENT-TYP TDSOURCE TDSOURCEPOS A1FROM-MATUR-DT A1AGEING-BASIS TDYEARBASIS A1POST-AFTER-AUD A1TO-MATUR-DT TDBASECCY FXSOURCE FXRATE MOVEMENT-TYPE AUD-INIT AUD-OP AUD-IN COLUMN29 MOVEMENT-NOTES MOVEMENT-CP UDDATE UDDATE-PERIOD UPREVOL UPREFCY UPREFCCY JVSRCCCY JVAMOUNT JVUAMTCCY JVUSRCCY JVSCODEID JVDCODEID JVTXDATE JVKEYID JVREFCODE TXREFER TXCCY TXAMOUNT TXTRANDATE TXVALDATE TXDEPTCAD TXCODE TXSCODE TXTYPE TXSCODEDESC COLUMN56 COLUMN57 COLUMN58 COLUMN59 COLUMN60 COLUMN61 COLUMN62 COLUMN63 COLUMN64 COLUMN65 COLUMN66 COLUMN67 COLUMN68 COLUMN69 COLUMN70 COLUMN71 COLUMN72 COLUMN73 COLUMN74 COLUMN75 COLUMN76 COLUMN77 COLUMN78 COLUMN79 COLUMN80 COLUMN81 COLUMN82 COLUMN83 COLUMN84 COLUMN85 COLUMN86 COLUMN87 COLUMN88 COLUMN89 COLUMN90 TXPAYREC TXDCODE TXDCODEDESC TXNOTES TXKEYID TXJVNO TXJVORIGNO TXJVLINE TXIBTREFER COLUMN100 COLUMN101 COLUMN102 COLUMN103";

        /// <summary>
        /// Counter 1 gives the header plus two data lines; counter 2 gives only the data lines.
        /// R2's MOVEMENTFCY 0 is still written, as the last line. Both runs record 2 imported
        /// records.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void Positionfilewrite_writes_the_header_only_in_the_first_batch(short tnCounter)
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder() + "/";
            DataTable loRows = Standin.Rows(gcPositioncolumns, "A1REFER=R1;MOVEMENTFCY=1;ACCOUNT=AC1", "A1REFER=R2;MOVEMENTFCY=0");
            DataTable loFiles = Standin.Table("filename", "refno");

            new stockfile().Positionfilewrite(loLdcommon, loRows, lcFolder, ref loFiles, ref tnCounter);

            string[] laLines = File.ReadAllLines(Convert.ToString(loFiles.Rows[0]["filename"]));
            Assert.Equal("No error found", loLdcommon.gcErrormessage);
            // The file name starts with PS_ and the counter, inside the given folder, which ends
            // with "/".
            Assert.StartsWith(lcFolder + "PS_" + tnCounter + "_", Convert.ToString(loFiles.Rows[0]["filename"]));
            Assert.Equal(tnCounter == 1 ? 3 : 2, laLines.Length);
            // The header joins the names with '.', writing ACCOUNT as "ACCOUNT:".
            Assert.Equal(tnCounter == 1, laLines[0].StartsWith("A1REFER.MOVEMENT.ACCOUNT:."));
            // The header names each field of the data rows in their order.
            if (tnCounter == 1) Assert.Equal(("MOVEMENTFCY", 103), (laLines[0].Split('.')[9], laLines[0].Split('.').Length));
            // R1 is second to last, its fields separated by '.' in header order. MOVEMENTFCY 1
            // becomes YES and MOVEMENTSGD 0 becomes NO at positions 9 and 10, while the other
            // zeros stay 0. TrimStart drops a byte-order mark in case the file starts with it when
            // no header comes first.
            Assert.StartsWith("R1.0.AC1.0.0.0.0.0.0.YES.NO.", laLines[laLines.Length - 2].TrimStart('\uFEFF'));
            Assert.Equal(2m, Standin.Stats(lcFolder).Rows[0]["importedrecords"]);
        }

        private const string gcOmnesyscolumns = "AGE BALSCRIPS BUYERIND BUYSELL CAFVALUE CAP CASHL CATEGORY CDPCLEXCHOLDERC CDPL CLDPBILLOC CLTACCODE CLTADIFF CLTATYPE CTCLTRANSPOANO DETO FORMNO GAF GINV HAIRCUT INV ISINCODE ISINNAME MARGINQTY NCLDPB NCLDPBIND NETQTY PLEDGEQTY RENNC SCRIPCODE SEGMENT SERIES SOLDQTY TRNTO";

        /// <summary>
        /// F1 has one row and F2 has two, with TRNTO 5 and 4. Output goes to "/o", and the file
        /// list has FILENAME and FILETYPE. Every run must end with "Interface file generated".
        /// </summary>
        private static (string, DataTable) Omnesys(string tcVersion)
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            DataTable loRows = Standin.Rows(gcOmnesyscolumns,
                "FORMNO=F1;TRNTO=5;CLTACCODE=AC1;CTCLTRANSPOANO=P1;BUYSELL=S;CLTADIFF=7.8;NETQTY=10.6;PLEDGEQTY=2;CAP=0.25;GINV=3.456;CDPL=3;CDPCLEXCHOLDERC=1.5;ISINCODE=IN1;ISINNAME=NAME1",
                "FORMNO=F2;TRNTO=5;CLTACCODE=AC2;CTCLTRANSPOANO=P2;BUYSELL=B;CLTADIFF=1;NETQTY=3;CAP=0.5",
                "FORMNO=F2;TRNTO=4;CLTACCODE=AC3;NETQTY=3");
            DataTable loFiles = Standin.Table("FILENAME", "FILETYPE");

            new stockfile().Omnesysfilewrite(loLdcommon, loRows, tcVersion, 0, 0, gdPoadate, 1, lcFolder + "/o", "", ref loFiles, 1, 2, "M1", "B");

            Assert.Equal("Interface file generated", loLdcommon.gcErrormessage);
            return (lcFolder, loFiles);
        }

        /// <summary>
        /// Version C writes 21 files. In F1's main line, CAP 0.25 appears as 0.75 (1 − 0.25) and
        /// GINV 3.456 as 3.46; in the EXCESS line, CLTADIFF 7.8 appears as 7. F1's C file holds
        /// only its header. F2's line shows its CAP 0.5 as 0.5.
        /// </summary>
        [Fact]
        public void Omnesysfilewrite_C_writes_files_per_FORMNO_and_counts_each_file_own_lines()
        {
            var (lcFolder, loFiles) = Omnesys("C");

            var loFilelines = Standin.Files(loFiles, lcFolder);
            Assert.Equal(21, loFilelines.Count);
            Assert.Equal(new[] { "UPON", "AC1|P1|12||2|0.75||0|3.46|0|0" }, loFilelines["o\\F113122026.txt"]);
            Assert.Equal(new[] { "EXCESS", "AC1|P1|7||0.75|3.46||0" }, loFilelines["o\\F1EXCESS13122026.txt"]);
            Assert.Equal(new[] { "EXCESS" }, loFilelines["o\\F1C13122026.txt"]);
            Assert.Equal(new[] { "UPON OPERATION1", "AC1|IEO|IN1||NAME1||3||1||0.50||" }, loFilelines["o\\F1UPON1_13122026.txt"]);
            Assert.Equal(new[] { "UPON", "AC2|P2|0||0|0.5||1|0|3|0" }, loFilelines["o\\F213122026.txt"]);
            Assert.Equal(3, loFilelines["o\\UponIPADDDRESS13122026.txt"].Length);

            // Counts cover data lines only: UponIPADDDRESS has three lines and a count of 2, and
            // header-only files count 0.
            var loCounts = Standin.Counts(lcFolder);
            const string lcSuffix = "  ver = C  EXPORT FILE INCLUDED ";
            Assert.Equal(1, loCounts["o\\F1EXCESS13122026.txt" + lcSuffix]);
            Assert.Equal(0, loCounts["o\\F1C13122026.txt" + lcSuffix]);
            Assert.Equal(1, loCounts["o\\EXCESS2IPADDDRESS13122026.txt" + lcSuffix]);
            Assert.Equal(0, loCounts["o\\ExcessIPADDDRESS13122026.txt" + lcSuffix]);
            Assert.Equal(2, loCounts["o\\UponIPADDDRESS13122026.txt" + lcSuffix]);
        }

        /// <summary>
        /// N writes an EXCESS line ending in "~" with an open-offer text. R writes a longer main
        /// line. X leaves the main file with no second line, so FirstOrDefault gives null. The file
        /// has to exist, since Standin.Files maps a missing one to null.
        /// </summary>
        [Theory]
        [InlineData("N", "EXCESS", "AC1|P1|7|||Underlying Shares Open Offer||0.75|~")]
        [InlineData("R", "", "AC1|P1|20|||Underlying Shares Missing|2|0.75|0|0|3.46|0|0||0")]
        [InlineData("X", "", null)]
        public void Omnesysfilewrite_version_selects_the_layout(string tcVersion, string tcFile, string tcFirstline)
        {
            var (lcFolder, loFiles) = Omnesys(tcVersion);

            string[] laLines = Standin.Files(loFiles, lcFolder)["o\\F1" + tcFile + "13122026.txt"];
            Assert.Equal(tcFirstline, laLines.Skip(1).FirstOrDefault());
        }

        private const string gcHawkeyecolumns = "avgbrkprice costaverageprice credit creditmaxbuy debitmaxbuy exceededbrw exceededmrg faceval halted hawkeyeprice locked masterno mobilephone newmasterno notionalhawk notiondays partycode quantity scripcode stkapprovedscrip stkcode type varmarginrate volume";

        [Fact]
        public void Hawkeyefilewrite_writes_the_files_and_records_the_lines_written()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            // S1 carries most values. S2 is type C with halted 1. S3 is type C with scripcode 16.
            DataTable loRows = Standin.Rows(gcHawkeyecolumns,
                "masterno=M1;stkcode=S1;type=D;exceededmrg=10.6;credit=2.3;debitmaxbuy=1;volume=0.256;faceval=10;costaverageprice=120.9;creditmaxbuy=45.2;partycode=P1;newmasterno= ;avgbrkprice=12.345;quantity=5",
                "masterno=M1;stkcode=S2;type=C;exceededbrw=4;volume=0.5;faceval=5;halted=1",
                "masterno=M1;stkcode=S3;type=C;scripcode=16;exceededbrw=4");
            DataTable loFiles = Standin.Table("fsgridcol", "fsgridval");

            new stockfile().Hawkeyefilewrite(loLdcommon, loRows, "Hawkeye", 0, 0, 0, 0, 0, 0, gdPoadate, lcFolder + "/h", "", ref loFiles, 0);

            Assert.Equal("Success", loLdcommon.gcErrormessage);
            var loFilelines = Standin.Files(loFiles, lcFolder);
            // Face value 10. The 13 matches 10.6 + 2.3 rounded, and 0.74 is 1 − 0.256 to two
            // places.
            Assert.Equal("S1,10,13,0,0.74,", loFilelines["h\\M1hawkeye-1-13122026.txt"][1]);
            // The buy file holds S2 only after its header; S3 is not written there.
            Assert.Equal(new[] { "S2,5,0,0,0.5," }, loFilelines["h\\M1buyfile-1-13122026.txt"].Skip(1));
            // avgbrkprice 12.345 appears as 12.34.
            Assert.Equal("S1,10,1,12.34,3.4", loFilelines["h\\M1maxbuyfile-1-13122026.txt"][1]);
            // The blank newmasterno leaves an empty field. 120.9 and 45.2 appear as 120 and 45,
            // keeping the whole part.
            Assert.Equal("S1,P1,,120,45,''''", loFilelines["h\\M1spooning-1-13122026.txt"][1]);
            // Each file's statistics count the lines written to it once.
            Assert.All(Standin.Counts(lcFolder).Values, lnCount => Assert.Equal(1, lnCount));
        }

        private const string gcItmscolumns = "Ageing Assetmgt Balance Certno Depo_flag Double1 Double1rep Double2 Double3 Double4 Dpstk Flag1 Flag2 Itmsass Itmslocid MarketPrice Reglarflg Security_margin Security_marginadditional";

        [Fact]
        public void Itmsfilewrite_writes_files_per_asset_manager_and_IP_copies()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            DataTable loRows = Standin.Rows(gcItmscolumns,
                "Assetmgt=A1;Itmsass=16;Certno=C1;Itmslocid=L1;Double1=10.7;Dpstk=5.2;Double2=3.9;Double3=2.5;MarketPrice=12.5;Double4=2.2;Double1rep=1.9",
                "Assetmgt=A2;Itmsass=16;Certno=C2;Itmslocid=L2;Dpstk=7;Flag1=1;Double3=4",
                "Assetmgt=A2;Itmsass=15;Certno=C3;Dpstk=7");
            DataTable loFiles = Standin.Table("Filename", "Utility");

            // The earlier date, 12 December 2026, closes each line as 121226, while the file names
            // use 131226.
            new stockfile().Itmsfilewrite(loLdcommon, loRows, "ItmsEPO_2901", 0, 0, new DateTime(2026, 12, 12), gdPoadate, 1, lcFolder, "", ref loFiles);

            Assert.Equal("NO ERROR!", loLdcommon.gcErrormessage);
            var loFilelines = Standin.Files(loFiles, lcFolder);
            // Nine files. A2's C2 line shows Dpstk 7 and market price 0, and the Itmsass 15 row is
            // in none of the compared lines.
            Assert.Equal(9, loFilelines.Count);
            Assert.Equal(new[] { "C1,L1,20,12.5,121226" }, loFilelines["ItmsA1MAINITMS131226.dat"]);
            Assert.Equal(new[] { "C1,L1,2,1,121226" }, loFilelines["ItmsA1MINUSUAT131226.dat"]);
            Assert.Equal(new[] { "C1,L1,3,121226" }, loFilelines["ItmsA1PREUAT131226.dat"]);
            Assert.Equal(new[] { "C2,L2,7,0,121226" }, loFilelines["ItmsA2MAINITMS131226.dat"]);
            // The IP copy holds A1's main line, then A2's. Its statistics name adds "
            // ItmsEPO_2901-" and counts both lines.
            Assert.Equal(new[] { "C1,L1,20,12.5,121226", "C2,L2,7,0,121226" }, loFilelines["IPMAINSTK131226.dat"]);
            Assert.Equal(2, Standin.Counts(lcFolder)["IPMAINSTK131226.dat ItmsEPO_2901-"]);
        }

        private const string gcGreekcolumns = "BPV Buy_Qty CashApprovedScrip Code ContractDate Dly_qty Exchange_segment ExpiryDate_CCP Expirydate Marketlot OpSpos SGMPCT SUBSCTYPE Sell_Qty Spos Tokenid Totpos UNDHV uul";

        [Fact]
        public void Greekfilewrite_writes_hedge_and_comparison_files_per_client_code()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            // K1 is segment 15 type E. K2 has SUBSCTYPE X. T3 is segment 14.
            DataTable loRows = Standin.Rows(gcGreekcolumns,
                "Code=K1;Exchange_segment=15;SUBSCTYPE=E;Spos=5.5;UNDHV=23.456;BPV=1.5;Tokenid=T1;Buy_Qty=10.7;Sell_Qty=-4.2;Dly_qty=3.9;OpSpos=2;Expirydate=2026-12-31;ExpiryDate_CCP= ;Marketlot=50",
                "Code=K2;Exchange_segment=15;SUBSCTYPE=X;SGMPCT=L;Spos=3;Tokenid=T2;Buy_Qty=1",
                "Code=K2;Exchange_segment=14;SUBSCTYPE=E;Spos=3;Tokenid=T3");
            DataTable loFiles = Standin.Table("path", "Filetype");

            new stockfile().Greekfilewrite(loLdcommon, loRows, "GVaR_ECM", 0, 0, gdPoadate, 1, lcFolder + "/g", "", ref loFiles, 1, 2, "MEM1", "E");

            Assert.Equal("SUCCESSFUL", loLdcommon.gcErrormessage);
            var loFilelines = Standin.Files(loFiles, lcFolder);
            Assert.Equal(18, loFilelines.Count);
            // Spos 5.5 appears as 5 and UNDHV 23.456 as 23.46, with XX filling the fixed fields.
            Assert.Equal("T1,T1,EQ,5,XX,23.46,1.5,XX,0,XX,0,XX,", loFilelines["g\\Hedge_131226.txt"][1]);
            Assert.Equal("T1,T1,EQ,8,EQ-UI,23.46,1.5,8", loFilelines["g\\Comparison_131226.txt"][1]);
            // The blank ExpiryDate_CCP leaves an empty field. Expirydate, OpSpos 2 and Marketlot
            // 50 follow, and member MEM1 closes the line.
            Assert.Equal("T1,AINSTK,T1,,2026-12-31,VANILLA OPTION,ALEX MORGAN,2,50,ALEX MORGAN,MEM1", loFilelines["g\\K1_Hdg_1_131226.txt"][1]);
            // K2's hedge file is header only. T2 goes to K2's PC file and the local comparison
            // file, each counted as one line.
            Assert.Single(loFilelines["g\\K2_Hedge_131226.txt"]);
            Assert.Equal("T2,T2,EQ,3,XX,0,0,XX,0,XX,0,XX,", loFilelines["g\\K2_PC_131226.txt"][1]);
            Assert.Equal(new[] { "T2,T2,EQ,1,EQ-UI,0,0,1" }, loFilelines["g\\Local_PCComparison_131226.txt"].Skip(1));
            Assert.Equal(1, Standin.Counts(lcFolder)["g\\K2_PC_131226.txt_GVaR_ECM."]);
        }

        [Fact]
        public void Symphonyfilewrite_writes_US_and_SG_files_per_market()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            // M1 and M2 are markets. IT3, with Intstockfilesr 17, appears in none of the compared
            // lines.
            DataTable loRows = Standin.Rows("Ingapstockonly Intstockfilesr Livemrktid Npanetamt agelmonths cAltdesc cAltitemno cAltupc cDisc_pert cItemNo cUPC nFeedprice nbasecost originindstock originsgstock originusastock",
                "Livemrktid=M1;Intstockfilesr=18;cItemNo=IT1;cUPC=UPC1;originusastock=3.7;originindstock=2.2;nFeedprice=9.5;originsgstock=1;cAltupc=AU1;cAltdesc=DESC",
                "Livemrktid=M2;Intstockfilesr=18;cItemNo=IT2;cUPC=UPC2;originsgstock=2;cAltupc= ;cAltitemno=AI2;nFeedprice=1",
                "Livemrktid=M2;Intstockfilesr=17;cItemNo=IT3;originusastock=5");
            DataTable loFiles = Standin.Table("filenameout", "whilecount");

            new stockfile().Symphonyfilewrite(loLdcommon, loRows, "LIVE", 0, gdPoadate, 1, lcFolder + "/", ref loFiles, "");

            var loFilelines = Standin.Files(loFiles, lcFolder);
            Assert.Equal(6, loFilelines.Count);
            // The US line carries 5 for origin stocks 3.7 and 2.2. The SG line gives the
            // alternative UPC, the description, SG stock 1 and price 9.5.
            Assert.Equal(new[] { "IT1|UPC1|5|9.5" }, loFilelines["Symphony_M1_US_2026-12-13.txt"]);
            Assert.Equal(new[] { "IT1|AU1|DESC|1|9.5" }, loFilelines["Symphony_M1_SG_2026-12-13.txt"]);
            // M2's US file exists with no lines.
            Assert.Empty(loFilelines["Symphony_M2_US_2026-12-13.txt"]);
            // The blank cAltupc is replaced by cAltitemno AI2, and the description stays empty.
            Assert.Equal(new[] { "IT2|AI2||2|1" }, loFilelines["Symphony_M2_SG_2026-12-13.txt"]);
            Assert.Equal(2, loFilelines["LightbladeStockAgingsg_2026-12-13.txt"].Length);
            // The aging file's two lines are counted as 2 under its name plus "-LIVE".
            Assert.Equal(2, Standin.Counts(lcFolder)["LightbladeStockAgingsg_2026-12-13.txt-LIVE"]);

            // Without the IP copies each market still gets its own pair of files.
            string lcFolder0 = Standin.NewFolder();
            DataTable loFiles0 = Standin.Table("filenameout", "whilecount");
            new stockfile().Symphonyfilewrite(Standin.Ldcommon(), loRows, "LIVE", 0, gdPoadate, 0, lcFolder0 + "/", ref loFiles0, "");
            Assert.Equal(new[] { "IT2|AI2||2|1" }, Standin.Files(loFiles0, lcFolder0)["Symphony_M2_SG_2026-12-13.txt"]);
        }

        private const string gcOdincolumns = "accountno ageinmonths bsesymbol cashindicator costprice costpricein100s creditporprice cusipchange cusipcode exceptionfacevalue facevaluebalanceaftercuttingperc filetypecode globalcostprice instrumentdescription instrumentname instrumenttype ishidden isincode nsesymbol optimizedbcfaceval optimizedconsolfaceval quantity sarsfacevalue sarsquantity scripcode securitydescription series unitcost valueoftfecuttingperc";

        [Fact]
        public void Odinfilewrite_3_0_writes_files_per_account_and_the_same_BC_line_in_the_IP_copy()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            DataTable loRows = Standin.Rows(gcOdincolumns,
                "accountno=A1;filetypecode=2;instrumentdescription=D1;isincode=IN1;securitydescription=SEC1;optimizedbcfaceval=1000.7;exceptionfacevalue=200;costprice=0.8537;costpricein100s=85.374;facevaluebalanceaftercuttingperc=50.5;optimizedconsolfaceval=10",
                "accountno=A2;filetypecode=2;instrumentdescription= ;instrumentname=N2;isincode=IN2;securitydescription=SEC2;optimizedbcfaceval=10;costprice=0.5;costpricein100s=50",
                "accountno=A2;filetypecode=1;isincode=IN3;optimizedbcfaceval=10");
            DataTable loFiles = Standin.Table("Fileurl", "Filetype");

            new stockfile().Odinfilewrite(loLdcommon, loRows, "3.0", 0, 0, gdPoadate, 1, lcFolder + "/", "", ref loFiles, 1, 2, "B", 0, 0, 0, 10, 15, 0, 5, 0);

            Assert.Equal("Yes", loLdcommon.gcErrormessage);
            var loFilelines = Standin.Files(loFiles, lcFolder);
            Assert.Equal(18, loFilelines.Count);
            // 1000.7 − 200 gives 800.7, written once as 800 and once in full. costpricein100s
            // 85.374 appears as 85.37, and 14.63 is 100 − 85.37. Each file ends with an empty
            // line.
            Assert.Equal(new[] { "D1,IN1,SEC1,800,14.63,85.37,800.7,20,85.37,", "" }, loFilelines["ATP_A1_BC.2.13122026.TXT"]);
            // The 60 matches optimizedconsolfaceval 10 plus 50.5 with the fraction dropped.
            Assert.Equal(new[] { "D1,IN1,SEC1,60,14.63,85.37,20,85.37,", "" }, loFilelines["ATP_A1_CONSOL.2.13122026.TXT"]);
            // A2's blank instrumentdescription is replaced by instrumentname N2.
            Assert.Equal(new[] { "N2,IN2,SEC2,10,50,50,10,15,50,", "" }, loFilelines["ATP_A2_BC.2.13122026.TXT"]);
            // The IP BC copy is A1's BC file followed by A2's, line for line including the empty
            // lines. Its count is 2.
            Assert.Equal(loFilelines["ATP_A1_BC.2.13122026.TXT"].Concat(loFilelines["ATP_A2_BC.2.13122026.TXT"]), loFilelines["ATP_IP_BC2_13122026.TXT"]);
            Assert.Equal(2, Standin.Counts(lcFolder)["ATP_IP_BC2_13122026.TXT , 3.0_FILE;"]);
        }

        [Fact]
        public void Rupeeseedfilewrite_writes_TRADEDETAILS_files_per_code_for_the_quoted_version()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            DataTable loRows = Standin.Rows("amext break_qty cash_rdem cash_shorttrd cli_bank cost_rate cost_rateupdated doc_age exp_rate ext_cash_qty instrad_code int_judge int_qty int_scripqty int_verifiedrdemqty open_verifieddays record_type scrip_rate uamc_code",
                "uamc_code=U1;record_type=14;instrad_code=I1;cli_bank=B1;int_qty=10.6;amext=5;cost_rate=12.347;ext_cash_qty=2.7;cash_rdem=1;break_qty=3;int_scripqty=4;scrip_rate=1.5",
                "uamc_code=U2;record_type=14;instrad_code=I2;cli_bank=B2;int_qty=1;cost_rate=1",
                "uamc_code=U2;record_type=13;instrad_code=I3;int_qty=1");
            DataTable loFiles = Standin.Table("file_name", "file_type");

            // The version is passed with its quotes, and the statistics name keeps them.
            new stockfile().Rupeeseedfilewrite(loLdcommon, loRows, "'ADVANTAGESENSIBLE'", 0, 0, gdPoadate, 1, lcFolder + "/r", "", ref loFiles, 0, 0, 0, 0);

            Assert.Equal("STKFILE:Tradeid File written successfully", loLdcommon.gcErrormessage);
            var loFilelines = Standin.Files(loFiles, lcFolder);
            Assert.Equal(12, loFilelines.Count);
            // The header ends with the date, without a separator. int_qty 10.6 is written as 10
            // and as 10.6, and cost_rate 12.347 appears as 12.35.
            Assert.Equal(new[] { "CODE|DATE|FACE|COST20261213", "I1|B1|10|10.6|5|12.35" }, loFilelines["r\\TRADEDETAILSU1_20261213.txt"]);
            // The short file carries break_qty 3; the scrip advance file carries int_scripqty 4
            // with scrip_rate 1.5.
            Assert.Equal("I1|B1|3|5|12.35", loFilelines["r\\TRADEDETAILSU1short_20261213.txt"][1]);
            Assert.Equal("I1|B1|4|5|1.5", loFilelines["r\\TRADEDETAILSU1scripadvance_20261213.txt"][1]);
            Assert.Equal(new[] { "CODE|DATE|FACE|COST20261213", "I2|B2|1|1|0|1" }, loFilelines["r\\TRADEDETAILSU2_20261213.txt"]);
            // The combined file has a header and a line for each of I1 and I2; the record_type 13
            // row is not among them.
            Assert.Equal(3, loFilelines["r\\ICWAASTRADEDETAILS_20261213.txt"].Length);
            Assert.Equal(2, Standin.Counts(lcFolder)["r\\ICWAASTRADEDETAILS_20261213.txt\\'ADVANTAGESENSIBLE' "]);
        }

        private const string gcCumballacolumns = "ACATYPE AEXERATE ARGQTY BROKFULL BUYQTY CALCONTYPE CP_ACATYPE DC_SYMBOL EXPIRYDATE FANDO FANDO_ARGQTY FANDO_BUYQTY FIRMCODE FIRMNAME FLAG FULLPROFIT HOSTFLAG HOSTNOTIONAL INSTYPE INTRADAYARG NETQTY NETQTYFULL PRODCODE PS_FOCQTY REBLIMIT RVALUE SELLQTY SHORTQTY TRADEPRICE TURNOVER VALTYPE WADAYS";

        /// <summary>
        /// FA and FB, plus FB's VALTYPE 16 row. tcMorerow merges one more row over the same
        /// columns. tnIpaddress 1 adds the combined BSECDSL files.
        /// </summary>
        private static (string, System.Collections.Generic.Dictionary<string, string[]>) Cumballa(string tcVersion, int tnIpaddress = 1, string tcMorerow = null)
        {
            var loLdcommon = Standin.Ldcommon();
            string lcFolder = Standin.NewFolder();
            DataTable loRows = Standin.Rows(gcCumballacolumns,
                "FIRMCODE=FA;VALTYPE=17;ACATYPE=AC1;BUYQTY=100.7;NETQTY=-30.2;FANDO_BUYQTY=1;RVALUE=0.875;REBLIMIT=0.456;PS_FOCQTY=2;FANDO_ARGQTY=3;AEXERATE=1.5;INSTYPE=OPT;EXPIRYDATE=2026-12-31;ARGQTY=10.9;FLAG=1;HOSTNOTIONAL=5.5;TURNOVER=100000;BROKFULL=250;FANDO=20;SHORTQTY=15",
                "FIRMCODE=FB;VALTYPE=17;ACATYPE=AC2;BUYQTY=5;NETQTY=5;RVALUE=0.5;ARGQTY=1;TURNOVER=10;BROKFULL=1;CP_ACATYPE=CP;FIRMNAME=NAME",
                "FIRMCODE=FB;VALTYPE=16;ACATYPE=AC3;BUYQTY=5");
            if (tcMorerow != null) loRows.Merge(Standin.Rows(gcCumballacolumns, tcMorerow));
            DataTable loFiles = Standin.Table("filename", "fileno");

            new stockfile().Cumballafilewrite(loLdcommon, loRows, tcVersion, 0, 0, gdPoadate, tnIpaddress, lcFolder + "/c", "", ref loFiles, 0, "NSEFO", 1, 2);

            Assert.Equal("File Exported Successfully", loLdcommon.gcErrormessage);
            return (lcFolder, Standin.Files(loFiles, lcFolder));
        }

        [Fact]
        public void Cumballafilewrite_GENERIC_writes_six_files_per_firm_under_headers_naming_their_fields()
        {
            var (lcFolder, loFilelines) = Cumballa("GENERIC");

            Assert.Equal(18, loFilelines.Count);
            // QUANTITY 69 matches BUYQTY 100.7 cut to 100 plus NETQTY −30.2 shown as −31, as in
            // the Argmnt line. MARKUP 0.12 matches 1 − 0.875 = 0.125 to two places, and REBLIMIT
            // 0.456 gives 0.46.
            Assert.Equal(new[] { "FIRMCODE,ACATYPE,QUANTITY,CP_FLAG,FANDO_BUYQTY,MARKUP,PS_FOCQTY,REBATEDELTA,FANDO_ARGQTY,AEXERATE,INSTYPE,EXPIRYDATE",
                "FA,AC1,69,P,1,0.12,2,0.46,3,1.5,OPT,2026-12-31" }, loFilelines["c\\FA_Cumdtl_261213.txt"]);
            // ARGQTY 10.9 appears as 10. HOSTNOTIONAL 5.5 appears as 5 in the Scrsum line below.
            Assert.Equal(new[] { "FIRMCODE,ACATYPE,ARGQTY,A_FLAG,MARKUP,REBATEDELTA,AEXERATE,INSTYPE,EXPIRYDATE",
                "FA,AC1,10,A,0.12,0.46,1.5,OPT,2026-12-31" }, loFilelines["c\\FA_Biltrd_261213.txt"]);
            Assert.Equal(new[] { "FIRMCODE,ACATYPE,NETQTY,CP_FLAG,MARKUP,NETQTY,REBATEDELTA,INSTYPE,EXPIRYDATE",
                "FA,AC1,-31,P,0.12,-31,0.46,OPT,2026-12-31" }, loFilelines["c\\FA_Argmnt_261213.txt"]);
            Assert.Equal(new[] { "FIRMCODE,ACATYPE,N_FLAG,MARKUP,HOSTNOTIONAL,REBATEDELTA,", "FA,AC1,N,0.12,5,0.46," }, loFilelines["c\\FA_Scrsum_261213.txt"]);
            // 10 is FB's BUYQTY 5 plus NETQTY 5, and its CP_FLAG is C where FA's is P.
            Assert.Equal("FB,AC2,10,C,0,0.5,0,0,0,0,0,0", loFilelines["c\\FB_Cumdtl_261213.txt"][1]);
            // The combined detail file has a header plus FA's and FB's lines.
            Assert.Equal(3, loFilelines["c\\BSECDSL_Cumdtl_261213.txt"].Length);
            // One data line, recorded under the file name plus "-GENERIC %Completed".
            Assert.Equal(1, Standin.Counts(lcFolder)["c\\FB_Cumdtl_261213.txt-GENERIC %Completed"]);
        }

        [Fact]
        public void Cumballafilewrite_NEW_writes_its_layout_and_the_turnover_breakup()
        {
            var (_, loFilelines) = Cumballa("NEW");

            // NEW gives FA a second line carrying SHORTQTY 15, and writes PS_FOCQTY 2 as 2.00.
            Assert.Equal(new[] { "FIRMCODE,ACATYPE,QUANTITY,P_FLAG,C_FLAG,MARKUP,PS_FOCQTY,REBATEDELTA,AEXERATE,INSTYPE,EXPIRYDATE,",
                "FA,AC1,105,P,C,0.12,2.00,0.46,1.5,OPT,2026-12-31,", "FA,AC1,15,P,C,0.12,15,0.46,1.5,OPT,2026-12-31," }, loFilelines["c\\FA_Cumdtl_261213.txt"]);
            // FB's CP_ACATYPE CP, FIRMNAME, TURNOVER 10 and BROKFULL 1 as 1.00; the rate 0.1 is 1
            // ÷ 10. The second brokerage file holds only its header.
            Assert.Equal(new[] { "FIRMCODE,ACATYPE,FIRMNAME,TURNOVER,BROKFULL,BROKERAGERATE", "FB,CP,NAME,10,1.00,0.1" }, loFilelines["c\\FB_bkcmsm_1_261213.txt"]);
            Assert.Single(loFilelines["c\\FB_bkcmsm_2_261213.txt"]);
        }

        [Fact]
        public void Cumballafilewrite_without_IP_copies_still_writes_each_firm_to_its_own_files()
        {
            var (_, loFilelines) = Cumballa("GENERIC", 0);

            // Twelve files, six per firm, with the same lines as when the combined copies are
            // written.
            Assert.Equal(12, loFilelines.Count);
            Assert.Equal(new[] { "FA,AC1,69,P,1,0.12,2,0.46,3,1.5,OPT,2026-12-31" }, loFilelines["c\\FA_Cumdtl_261213.txt"].Skip(1));
            Assert.Equal("FB,AC2,10,C,0,0.5,0,0,0,0,0,0", loFilelines["c\\FB_Cumdtl_261213.txt"][1]);
        }

        // A NEWCL run: the second firm's and the combined files get the first firm's headers,
        // and the combined detail file only the lines of the per-firm detail files (no HOSTFLAG 1 row).
        [Fact]
        public void Cumballafilewrite_NEWCL_writes_the_same_headers_and_detail_lines_to_every_firm_and_the_combined_files()
        {
            // The extra FB row, with HOSTFLAG 1 and FULLPROFIT 3, lands only in FB's Argmnt file,
            // as "FB,AC4,3,1,0".
            var (_, loFilelines) = Cumballa("NEWCL", 1, "FIRMCODE=FB;VALTYPE=17;ACATYPE=AC4;HOSTFLAG=1;FULLPROFIT=3");

            foreach (string lcFile in new[] { "Cumdtl", "Argmnt" })
                foreach (string lcFirm in new[] { "FB", "BSECDSL" })
                    Assert.Equal(loFilelines["c\\FA_" + lcFile + "_261213.txt"][0], loFilelines["c\\" + lcFirm + "_" + lcFile + "_261213.txt"][0]);
            Assert.Equal(loFilelines["c\\FA_Cumdtl_261213.txt"].Skip(1).Concat(loFilelines["c\\FB_Cumdtl_261213.txt"].Skip(1)),
                loFilelines["c\\BSECDSL_Cumdtl_261213.txt"].Skip(1));
            Assert.Equal(new[] { "FB,AC4,3,1,0" }, loFilelines["c\\FB_Argmnt_261213.txt"].Skip(1));
        }

        /// <summary>
        /// One writer per entry, with the start of the message it must leave for empty input:
        /// "-Error: " for Hawkeye, a path text for Omnesys, and "Error : " for Cumballa.
        /// </summary>
        public static readonly TheoryData<Action<Ldcommon.ldclasslibrary, DataTable, string>, string> gaEmptyinput = new()
        {
            { (loLd, loEmpty, lcPath) => { DataTable loFiles = Standin.Table("fsgridcol", "fsgridval");
                new stockfile().Hawkeyefilewrite(loLd, loEmpty, "Hawkeye", 0, 0, 0, 0, 0, 0, gdPoadate, lcPath, "", ref loFiles, 0); }, "-Error: " },
            { (loLd, loEmpty, lcPath) => { DataTable loFiles = Standin.Table("FILENAME", "FILETYPE");
                new stockfile().Omnesysfilewrite(loLd, loEmpty, "C", 0, 0, gdPoadate, 1, lcPath, "", ref loFiles, 1, 2, "M1", "B"); }, "eInter/Inter/Thirdparty_Pendingscripexportin.." },
            { (loLd, loEmpty, lcPath) => { DataTable loFiles = Standin.Table("filename", "fileno");
                new stockfile().Cumballafilewrite(loLd, loEmpty, "NEW", 0, 0, gdPoadate, 1, lcPath, "", ref loFiles, 0, "NSEFO", 1, 2); }, "Error : " },
        };

        [Theory]
        [MemberData(nameof(gaEmptyinput))]
        public void An_empty_input_table_sets_the_error_message_and_writes_the_error_log(Action<Ldcommon.ldclasslibrary, DataTable, string> toWriter, string tcPrefix)
        {
            var loLdcommon = Standin.Ldcommon();

            // The DataTable has no columns or rows. The first line of the message must appear in
            // the error log, and the connection is left closed rather than set to null.
            toWriter(loLdcommon, new DataTable(), Standin.NewFolder());

            Assert.StartsWith(tcPrefix, loLdcommon.gcErrormessage);
            Assert.Contains(loLdcommon.gcErrormessage.Split(Environment.NewLine)[0], File.ReadAllText(loLdcommon.gcErrorlogfile));
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }
    }
}
