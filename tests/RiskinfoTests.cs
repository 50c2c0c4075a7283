/*
 * Tests the riskinfo jobs against the Standin database. Each test empties and refills the tables
 * the job's SQL reads with Load, and writes the job's input tables as XML with their schema
 * through Xml. It then calls the job with a fresh ldclasslibrary from Standin.Ldcommon. Afterwards
 * it checks the message left in gcErrormessage, the returned file table, the lines of the written
 * files and the statistics rows found by Standin.Stats. The Omnesys, Symphony, Odin and Greek
 * direct-deposit jobs are covered, along with the RTGS/NEFT import, the payment export and the
 * pay-pending update, with both success paths and refusals. Some tests call a job a second time on
 * the same library after the first call released its connection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using riskdetails;
using Xunit;

namespace Tests
{
    // Each job called as the front end calls it: a new ldclasslibrary per call with an open
    // connection to the database stand-in, the rows its SQL reads made here, and input files
    // written with their schema. The jobs share the stand-in's tables, so they run one at a time.
    public class RiskinfoTests
    {
        /// <summary>
        /// The transaction date, 13 December 2026, which the payment export lines below expect as
        /// 13/12/2026.
        /// </summary>
        private static readonly DateTime gdTransactiondate = new DateTime(2026, 12, 13);

        /// <summary>
        /// Empties the table, then inserts one row per values text, each spliced into the SQL
        /// unchanged, so the texts must be SQL literals with their quotes. Split(' ')[0] keeps a
        /// column list such as "mastrem (firmcode, ...)" out of the delete while the insert still
        /// uses it. With no values the table is only emptied, as the x2.rpstpdetail call does
        /// before its bulk insert.
        /// </summary>
        private static void Load(string tcTable, params string[] taValues)
        {
            Standin.Execute("delete from " + tcTable.Split(' ')[0]);
            foreach (string lcValues in taValues) Standin.Execute("insert into " + tcTable + " values (" + lcValues + ")");
        }

        /// <summary>
        /// Names the table ROW and writes the schema, so the job reads the file back with its
        /// column types. The UpdatePayPending refusal test at the end writes a file without a
        /// schema by hand. Returns the path, so the result can go straight into a job's argument
        /// list.
        /// </summary>
        private static string Xml(DataTable toTable, string tcPath)
        {
            toTable.TableName = "ROW";
            toTable.WriteXml(tcPath, XmlWriteMode.WriteSchema);
            return tcPath;
        }

        /// <summary>
        /// Three accounts for firms 101 to 103. Columns that a row leaves out hold "0" through
        /// Standin.Rows, so A2 is all zeros and A3 has only a cash balance of 1. A1's code carries
        /// spaces that the expected output lines no longer have.
        /// </summary>
        private static string Omnesysmargin(string tcFolder) => Xml(Standin.Rows(
            "PTYCODE DDB_ACCOUNTCODE LEDGERBALANCE UNREALIZEDPL PREMIUM CASHBALANCE DDB_AMOUNTINIT DDB_AMOUNTADD NETLIQUIDITY INITIALMARGIN MAINTENANCEMARGIN EXPOSURE DDB_TOTALAMOUNT ACTIVE LIMIT REMARKS EQUITY",
            "PTYCODE=101;DDB_ACCOUNTCODE= A1 ;LEDGERBALANCE=100;UNREALIZEDPL=-30;PREMIUM=5;CASHBALANCE=7.5;DDB_AMOUNTINIT=200;DDB_AMOUNTADD=50;NETLIQUIDITY=1000;INITIALMARGIN=300;MAINTENANCEMARGIN=200;EXPOSURE=50;DDB_TOTALAMOUNT=500;ACTIVE=1;LIMIT=9;REMARKS=R;EQUITY=70",
            "PTYCODE=102;DDB_ACCOUNTCODE=A2",
            "PTYCODE=103;DDB_ACCOUNTCODE=A3;CASHBALANCE=1"), Path.Combine(tcFolder, "margin.xml"));

        /// <summary>
        /// 101 and 104 are in exchg. In party, 101 and 102 hold 'B' and 103 and 104 hold 'A'. In
        /// the tests below, 101 and 102 are written and 103 is not, and a filter of 104 alone finds
        /// no active firm.
        /// </summary>
        private static void Omnesysfirms()
        {
            Load("exchg", "101", "104");
            Load("party", "'101', 'B'", "'102', 'B'", "'103', 'A'", "'104', 'A'");
            Load("partyrole", "'101', 'C'", "'102', 'C'", "'103', 'C'", "'104', 'C'");
        }

        /// <summary>
        /// CASH writes each account's CASHBALANCE under ACCOUNT;AMOUNT, with A1's code trimmed and
        /// A2's zero still written. The file path is the output folder joined to the file name with
        /// a backslash. The statistics row holds the file type, 3 total and 2 imported records.
        /// gcConn is null afterwards, so a further call on this library needs a new connection
        /// first.
        /// </summary>
        [Fact]
        public void Omnesysdirectdeposit_writes_the_rows_of_the_active_firms_and_records_the_file()
        {
            Omnesysfirms();
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon();

            new riskinfo().Omnesysdirectdeposit("101,102,103", lcFolder + "/dd", out DataTable loFilename, loLdcommon,
                Omnesysmargin(lcFolder), "cash.txt", "CASH", gdTransactiondate);

            string lcFile = lcFolder + "/dd\\cash.txt";
            Assert.Equal("", loLdcommon.gcErrormessage);
            Assert.Equal(lcFile, loFilename.Rows.Cast<DataRow>().Single()["FILENAME"]);
            Assert.Equal(new[] { "ACCOUNT;AMOUNT", "A1;7.5", "A2;0" }, File.ReadAllLines(lcFile));
            DataRow loStat = Standin.Stats(lcFile).Rows[0];
            Assert.Equal(("OmnesysDirectdeposit", 3m, 2m), (loStat["filetype"], loStat["totalrecords"], loStat["importedrecords"]));
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// The formula argument chooses the layout. TOTAL and NET write only an A1 line, and
        /// COLLATERAL writes only the header. WITHDRAW adds a REMARK header column and writes
        /// comma-separated amounts with a trailing semicolon, with A2's zero as -0. DETAIL keeps
        /// the two-column header over longer lines: A1's LIMIT 9 and REMARKS R appear as given and
        /// its ACTIVE 1 as Y, while A2's ACTIVE 0 leaves that field empty.
        /// </summary>
        [Theory]
        [InlineData("TOTAL", "ACCOUNT;AMOUNT", "A1;75")]
        [InlineData("WITHDRAW", "ACCOUNT;AMOUNT;REMARK", "A1,-250;", "A2,-0;")]
        [InlineData("COLLATERAL", "ACCOUNT;AMOUNT")]
        [InlineData("NET", "ACCOUNT;AMOUNT", "A1;-550")]
        [InlineData("DETAIL", "ACCOUNT;AMOUNT", "A1;Y;-200;9;R;20;450;", "A2;;-0;0;0;0;0;")]
        public void Omnesysdirectdeposit_formulas(string tcFormula, params string[] taLines)
        {
            Omnesysfirms();
            string lcFolder = Standin.NewFolder();

            new riskinfo().Omnesysdirectdeposit("101,102,103", lcFolder, out DataTable loFilename, Standin.Ldcommon(),
                Omnesysmargin(lcFolder), "dd.txt", tcFormula, gdTransactiondate);

            // Reads the path from the returned table's FILENAME, so only the file contents are
            // compared here.
            Assert.Equal(taLines, File.ReadAllLines(Convert.ToString(loFilename.Rows[0]["FILENAME"])));
        }

        /// <summary>
        /// An empty file name is refused even for active firm 101, and a filter of 104 alone fails
        /// the active-firm check. Both refusals leave the message, return no file table and record
        /// no statistics. Stats(lcFolder) matches any file name that starts with the test's folder.
        /// </summary>
        [Theory]
        [InlineData("101", "", "Direct deposit file name is empty.")]
        [InlineData("104", "dd.txt", "No active firm found for the selected filter.")]
        public void Omnesysdirectdeposit_refuses_an_empty_file_name_and_a_filter_without_active_firm(string tcFirms, string tcFile, string tcMessage)
        {
            Omnesysfirms();
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon();

            new riskinfo().Omnesysdirectdeposit(tcFirms, lcFolder, out DataTable loFilename, loLdcommon, Omnesysmargin(lcFolder), tcFile, "CASH", gdTransactiondate);

            Assert.Equal(tcMessage, loLdcommon.gcErrormessage);
            Assert.Null(loFilename);
            Assert.Empty(Standin.Stats(lcFolder).Rows);

            // Again on the same library with a new connection: the first call released its adapter.
            loLdcommon.gcConn = Standin.Ldcommon().gcConn;
            new riskinfo().Omnesysdirectdeposit(tcFirms, lcFolder, out _, loLdcommon, Omnesysmargin(lcFolder), tcFile, "CASH", gdTransactiondate);
            // The same message on the second call shows the refusal does not depend on anything
            // the first call left behind.
            Assert.Equal(tcMessage, loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Omnesysdirectdeposit_returns_no_file_table_when_a_margin_row_cannot_be_written()
        {
            Omnesysfirms();
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon();
            // CASHBALANCE "many" is not a number. The call sets a message starting "Error : " and
            // hands back no file table rather than one naming a partial file.
            string lcMargin = Xml(Standin.Rows("PTYCODE DDB_ACCOUNTCODE CASHBALANCE", "PTYCODE=101;DDB_ACCOUNTCODE=A1;CASHBALANCE=many"), Path.Combine(lcFolder, "margin.xml"));

            new riskinfo().Omnesysdirectdeposit("101", lcFolder, out DataTable loFilename, loLdcommon, lcMargin, "dd.txt", "CASH", gdTransactiondate);

            Assert.StartsWith("Error : ", loLdcommon.gcErrormessage);
            Assert.Null(loFilename);
        }

        [Fact]
        public void RtgsNeftImport_types_the_valid_lines_by_the_table_and_writes_the_copy()
        {
            string lcFolder = Standin.NewFolder();
            string lcInput = Path.Combine(lcFolder, "neft.txt");
            // Tab-separated transfer lines of ten fields. The middle line has no tabs and is
            // dropped, so two records import. Dates and amounts are given as text for the import
            // to type.
            File.WriteAllText(lcInput, "PAY1\tCR\tNEFT\tN001\t2026-12-13\t10:15\tACC1\tIFSC1\t1500.50\t1\nnot a transfer line\n"
                + "PAY2\tDR\tRTGS\tN002\t2026-12-12\t11:00\tACC2\tIFSC2\t20\t2\n");
            var loLdcommon = Standin.Ldcommon();
            // Padded with spaces; the copy's expected name starts with "U1_", so the user id is
            // trimmed.
            loLdcommon.gcUserid = " U1 ";

            DataTable loImport = new riskinfo().RtgsNeftImport(1, loLdcommon, lcInput, lcFolder + "/out", out string lcCopy);

            Assert.Equal("Record Import SuccessFully.Total Record Import 2", loLdcommon.gcErrormessage);
            Assert.Equal(2, loImport.Rows.Count);
            // The date text 2026-12-13 comes back as a DateTime and 1500.50 as a decimal, so the
            // import table's column types are applied rather than strings kept.
            Assert.Equal((new DateTime(2026, 12, 13), 1500.50m), (loImport.Rows[0]["transactiondate"], loImport.Rows[0]["transactionamount"]));
            Assert.StartsWith(lcFolder + "/out/U1_", lcCopy);
            // The copy holds the two records in input order, with commas instead of tabs and a
            // trailing comma, then the success message without its count. Only the start and end
            // of each line are compared, which leaves the format of the date and time fields in
            // the middle unchecked.
            string[] laCopy = File.ReadAllLines(lcCopy);
            Assert.Equal(3, laCopy.Length);
            Assert.StartsWith("PAY2,DR,RTGS,N002,", laCopy[1]);
            Assert.EndsWith(",ACC2,IFSC2,20,2,", laCopy[1]);
            Assert.Equal("Record Import SuccessFully.Total Record Import ", laCopy[2]);
        }

        [Fact]
        public void RtgsNeftImport_returns_null_and_logs_a_value_the_table_type_refuses()
        {
            string lcFolder = Standin.NewFolder();
            string lcInput = Path.Combine(lcFolder, "neft.txt");
            // "many" in the amount field cannot fill the amount column. The job returns null, sets
            // no copy path, leaves a message starting "Error Message:" and writes its method name
            // to the error log.
            File.WriteAllText(lcInput, "PAY1\tCR\tNEFT\tN001\t2026-12-13\t10:15\tACC1\tIFSC1\tmany\t1\n");
            var loLdcommon = Standin.Ldcommon();

            Assert.Null(new riskinfo().RtgsNeftImport(1, loLdcommon, lcInput, lcFolder, out string lcCopy));

            Assert.Null(lcCopy);
            Assert.StartsWith("Error Message:", loLdcommon.gcErrormessage);
            Assert.Contains("RtgsNeftImport", File.ReadAllText(loLdcommon.gcErrorlogfile));
        }

        [Fact]
        public void RtgsNeftImport_returns_null_for_a_file_without_a_valid_line()
        {
            string lcFolder = Standin.NewFolder();
            string lcInput = Path.Combine(lcFolder, "neft.txt");
            // With no tab-separated line the job returns null and no copy, and sets a fixed
            // message rather than an error.
            File.WriteAllText(lcInput, "not a transfer line\n");
            var loLdcommon = Standin.Ldcommon();

            Assert.Null(new riskinfo().RtgsNeftImport(1, loLdcommon, lcInput, lcFolder, out string lcCopy));

            Assert.Null(lcCopy);
            Assert.Equal("There is no valid Record in Rtgs/Neft Now File to Import !!!", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Symphony margin rows over fixed columns. Called with no rows, it gives the empty margin
        /// file of the refusal test.
        /// </summary>
        private static string Symphonymargin(string tcFolder, params string[] taRows) => Xml(Standin.Rows(
            "CACCNO CUST_CODE MARGIN_AMT DEPOSITANDDEBENTURE_VALUE TOTAL_VALUE TOTAL_ASSET SAFTYROPERTYVALUE TOTAL_COST MORTGAGE MARGIN_VALUE", taRows),
            Path.Combine(tcFolder, "margin.xml"));

        [Fact]
        public void Symphonydirectdeposit_writes_both_files_for_the_accounts_of_the_schema()
        {
            // x1.rpstpdetail lists C1 and C2. x2.rpstpdetail is emptied, then refilled from a
            // generated sequence with C1 to C32768, which includes C9. C9 is expected in neither
            // output file.
            Load("x1.rpstpdetail", "'C1'", "'C2'");
            Load("x2.rpstpdetail");
            Standin.Execute("insert into x2.rpstpdetail select concat('C', seq) from seq_1_to_32768");
            // The config row whose fourth value matches the last argument "1. DISPAYSTIPSEQ". Its
            // values come back as the first row of the file table.
            Load("directdeposit_config", "'file', 'รายละเอียดการตั้งหนี้', 'DDCODE', '1. DISPAYSTIPSEQ', 'TITLE'");
            string lcFolder = Standin.NewFolder();
            // Worked through the expected files: K1 has deposit 30 and margin 100, giving
            // "K1D-70,". K2 has 10 and 10, which is 0, and gets no line. In the second file K1's
            // safety value 5.5 gives "K1,5.5D", while K2 has none. C9 appears in neither file. The
            // customer code " K1 " is trimmed.
            string lcMargin = Symphonymargin(lcFolder,
                "CACCNO=C1;CUST_CODE= K1 ;MARGIN_AMT=100;DEPOSITANDDEBENTURE_VALUE=30;SAFTYROPERTYVALUE=5.5",
                "CACCNO=C2;CUST_CODE=K2;MARGIN_AMT=10;DEPOSITANDDEBENTURE_VALUE=10",
                "CACCNO=C9;CUST_CODE=K9;MARGIN_AMT=1;SAFTYROPERTYVALUE=1");
            var loLdcommon = Standin.Ldcommon();

            new riskinfo().Symphonydirectdeposit("OTHERS.", lcFolder + "/s", out DataTable loFilename, loLdcommon, lcMargin, "dd.txt", "V",
                gdTransactiondate, "mf.txt", "1. DISPAYSTIPSEQ");

            Assert.Equal("นำข้อมูลเข้าระบบเอกสารเสร็จ .", loLdcommon.gcErrormessage);
            // The file table starts with the four config values followed by two DBNulls. The rows
            // after it give the two written paths in Ph_Path, deposit file first, each joined to
            // the folder with a backslash.
            Assert.Equal(new object[] { "รายละเอียดการตั้งหนี้", "DDCODE", "1. DISPAYSTIPSEQ", "TITLE", DBNull.Value, DBNull.Value }, loFilename.Rows[0].ItemArray);
            Assert.Equal(new[] { lcFolder + "/s\\dd.txt", lcFolder + "/s\\mf.txt" }, loFilename.Rows.Cast<DataRow>().Skip(1).Select(loRow => loRow["Ph_Path"]));
            Assert.Equal(new[] { "K1D-70," }, File.ReadAllLines(lcFolder + "/s\\dd.txt"));
            Assert.Equal(new[] { "K1,5.5D" }, File.ReadAllLines(lcFolder + "/s\\mf.txt"));
            // One imported record per file, matching the single line in each.
            Assert.Equal(new object[] { 1m, 1m }, Standin.Stats(lcFolder).Rows.Cast<DataRow>().Select(loRow => loRow["importedrecords"]));
        }

        [Fact]
        public void Symphonydirectdeposit_refuses_an_empty_margin_file()
        {
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon();

            // The margin file has columns but no rows. The job stops with a message and returns no
            // file table.
            new riskinfo().Symphonydirectdeposit("OTHERS.", lcFolder, out DataTable loFilename, loLdcommon, Symphonymargin(lcFolder), "dd.txt", "V",
                gdTransactiondate, "mf.txt", "1. DISPAYSTIPSEQ");

            Assert.Equal("Invalid margin information file.", loLdcommon.gcErrormessage);
            Assert.Null(loFilename);
        }

        // The margin file, with the margin table named like it.
        private static string Segregation()
        {
            // F1 has two margin rows, one with CLEARING_ORG 1. F2 is left out by the "= 'F1'"
            // filter. The margin file goes in its own folder, so Stats on the output folder finds
            // only the job's files.
            Load("odinmargin", "7, 'F1'");
            Load("lfseg_seggregation", "'F1', 'F1', '4', '2', 100, 200", "'F2', 'F2', '4', '2', 1, 2");
            return Xml(Standin.Rows("FIRM_ID REP_FIRM_ID CLEARING_ORG CD_EXCESS_OR_SHORTFALL LD_EXCESS_OR_SHORTFALL",
                "FIRM_ID=F1;REP_FIRM_ID=F1;CD_EXCESS_OR_SHORTFALL=10.5;LD_EXCESS_OR_SHORTFALL=2",
                "FIRM_ID=F1;REP_FIRM_ID=F1;CLEARING_ORG=1;CD_EXCESS_OR_SHORTFALL=3",
                "FIRM_ID=F2;REP_FIRM_ID=F2;CD_EXCESS_OR_SHORTFALL=4"), Path.Combine(Standin.NewFolder(), "odinmargin.xml"));
        }

        [Fact]
        public void Odindirectdeposit_writes_the_deposit_and_repledge_files_and_counts_their_lines()
        {
            string lcMargin = Segregation();
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon();

            // The filter is appended to SQL after a column name, so it starts with a space and its
            // operator. 0.5 is the last argument.
            new riskinfo().Odindirectdeposit("= 'F1'", lcFolder, out DataTable loFilename, loLdcommon, lcMargin, "odin.txt", "CEG", gdTransactiondate, 0.5);

            Assert.Equal("Success", loLdcommon.gcErrormessage);
            // The first FILENAME is empty; the deposit and repledge files follow. The deposit line
            // is the 10.5 of F1's row without clearing org, and the CLEARING_ORG 1 row's 3 is not
            // written. The repledge amount 6.25 equals (10.5 + 2) × 0.5.
            Assert.Equal(new[] { "", lcFolder + "\\odin.txt", lcFolder + "\\repledge_odin.txt" }, loFilename.Rows.Cast<DataRow>().Select(loRow => Convert.ToString(loRow["FILENAME"])));
            Assert.Equal(new[] { "F1;10.5" }, File.ReadAllLines(lcFolder + "\\odin.txt"));
            Assert.Equal(new[] { "RRCD3331F1;6.25" }, File.ReadAllLines(lcFolder + "\\repledge_odin.txt"));
            Assert.Equal(new object[] { 1m, 1m }, Standin.Stats(lcFolder).Rows.Cast<DataRow>().Select(loRow => loRow["importedrecords"]));
        }

        [Fact]
        public void Greekdirectdeposit_writes_the_money_deposit_file_and_counts_its_lines()
        {
            string lcMargin = Segregation();
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon();

            // Writes only the money deposit file, with the same "F1;10.5" line as the Odin job.
            new riskinfo().Greekdirectdeposit("= 'F1'", lcFolder, out _, loLdcommon, lcMargin, "greek.txt", "SSEG_MTM", gdTransactiondate, 0.5);

            Assert.Equal("Success", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "F1;10.5" }, File.ReadAllLines(lcFolder + "\\greek.txt"));
            Assert.Equal(1m, Standin.Stats(lcFolder).Rows[0]["importedrecords"]);
        }

        [Fact]
        public void Odindirectdeposit_refuses_a_firm_without_a_direct_deposit_account()
        {
            string lcMargin = Segregation();
            // Removing F1's lfseg_seggregation row leaves the firm without an account row. The job
            // stops with the LFSEG_MONEY_ACCT message and no file table.
            Standin.Execute("delete from lfseg_seggregation where firm_id = 'F1'");
            var loLdcommon = Standin.Ldcommon();

            new riskinfo().Odindirectdeposit("= 'F1'", Standin.NewFolder(), out DataTable loFilename, loLdcommon, lcMargin, "odin.txt", "CEG", gdTransactiondate, 0.5);

            Assert.Equal("No Direct Deposit Account!Verify LFSEG_MONEY_ACCT", loLdcommon.gcErrormessage);
            Assert.Null(loFilename);
        }

        // Without a leading space the filter makes the second query SQL that the server refuses.
        [Fact]
        public void Odindirectdeposit_reports_SQL_the_server_refuses_in_the_error_message()
        {
            string lcMargin = Segregation();
            var loLdcommon = Standin.Ldcommon();

            new riskinfo().Odindirectdeposit("IN ('F1')", Standin.NewFolder(), out DataTable loFilename, loLdcommon, lcMargin, "odin.txt", "CEG", gdTransactiondate, 0.5);

            // The message joins the server's error text, "\nMethod:" with the job name and
            // "<br>Line:" with a positive number. Only the shape of that number is checked.
            Assert.Matches("^Error:FUNCTION orcl.FIRM_IDIN does not exist\nMethod:Odindirectdeposit<br>Line:[1-9][0-9]*$", loLdcommon.gcErrormessage);
            Assert.Null(loFilename);
        }

        // Each call after the first finds the adapter that the call before released.
        [Fact]
        public void Odin_and_Greek_refuse_an_empty_file_name_on_a_library_whose_adapter_an_earlier_call_released()
        {
            var loLdcommon = Standin.Ldcommon();
            // Odin, Greek, Odin on one library. ??= opens a new connection only where the previous
            // call left gcConn null. "odinmargin.xml" names no written file, and the asserted
            // message shows each call stops at the empty file name.
            foreach (bool llOdin in new[] { true, false, true })
            {
                loLdcommon.gcConn ??= Standin.Ldcommon().gcConn;
                DataTable loFilename;
                if (llOdin) new riskinfo().Odindirectdeposit("= 'F1'", Standin.NewFolder(), out loFilename, loLdcommon, "odinmargin.xml", "", "CEG", gdTransactiondate, 0.5);
                else new riskinfo().Greekdirectdeposit("= 'F1'", Standin.NewFolder(), out loFilename, loLdcommon, "odinmargin.xml", "", "SSEG_MTM", gdTransactiondate, 0.5);

                Assert.Equal("File Name Required!Invalid Input Parameter", loLdcommon.gcErrormessage);
                Assert.Null(loFilename);
            }
        }

        /// <summary>
        /// Bank rows of the payment export config. The success test passes two rows; the refusal
        /// test passes one and gets the header-and-detail message.
        /// </summary>
        private static string Payconfig(string tcFolder, params string[] taRows) =>
            Xml(Standin.Rows("Bankcode Bankacctnum Chequeno", taRows), Path.Combine(tcFolder, "pay.xml"));

        private static bool Paytoreleasesave(string tcFolder, string tcPayxml, Ldcommon.ldclasslibrary loLdcommon, out string tcExport)
        {
            // Four formula rows: field 11 Payout 1500.5 with voucher code 1, field 12 Margin 250
            // with its own bank BKX, field 13 with amount 0, and field 12 Setup 40 without a bank.
            // The zero row gets no export line.
            string lcFormula = Xml(Standin.Rows("payformulafield payparamname LEADCOLUMN pxlno nnetvalue Cpaywithtds Ccollectvouchno Bankacctnum Bankcode PayPeriod Legendnarration1 Legendnarration2 Legendnarration3 payformulaname deleted",
                "payformulafield=11;payparamname=A;nnetvalue=1500.5;Cpaywithtds=0;Ccollectvouchno=1;payformulaname=Payout;PayPeriod=DEC",
                "payformulafield=12;payparamname=B;nnetvalue=250;Cpaywithtds=1;Ccollectvouchno=5;Bankacctnum=BA5;Bankcode=BKX;payformulaname=Margin",
                "payformulafield=13;payparamname=C;nnetvalue=0;Cpaywithtds=1;Ccollectvouchno=5",
                "payformulafield=12;payparamname=D;nnetvalue=40;Cpaywithtds=0;Ccollectvouchno=5;payformulaname=Setup"), Path.Combine(tcFolder, "formula.xml"));
            string lcTransfer = Xml(Standin.Rows("Bankacctnum Chequeno", "Bankacctnum=BKX;Chequeno=77"), Path.Combine(tcFolder, "transfer.xml"));
            loLdcommon.gcFinancialyear = "2026";
            // n1 to n4 reappear in every export line after the amount, and "NSE" is the exchange.
            return new riskinfo().Paytoreleasesave(tcPayxml, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(), loLdcommon, lcFormula, lcTransfer,
                tcFolder + "/pay", "NSE", gdTransactiondate, "n1", "n2", "n3", "n4", out tcExport, 1, 0, 3);
        }

        [Fact]
        public void Paytoreleasesave_writes_one_payout_line_per_non_zero_formula_row()
        {
            // trsrno 42, 7 and 9 for glref BA1, BA5 and BKX appear zero-padded to seven digits
            // after "Accountreference" and the padded reference, e.g. BA1 becomes 0000042.
            Load("mastrem (firmcode, finyear, trans, glref, trsrno)", "'orcl', '2026', 'Accountreference', 'BA1', 42", "'orcl', '2026', 'Accountreference', 'BA5', 7",
                "'orcl', '2026', 'Accountreference', 'BKX', 9");
            Load("banks", "'BK1', 'First Bank', 'MASTUSER', '*'");
            Load("tb_tradetail", "'orcl', 11, '1', '0', 'BK1'", "'orcl', 12, '5', '1', 'BKX'");
            Load("voulcontrol", "300, 100, 200");
            // Field 11's NARR11 appears in the first export line. The second and third lines show
            // NSE in that place.
            Load("uncomseq", "'orcl', '11', 'NSE', 0, 'NARR11'", "'orcl', '12', 'NSE', 1, 'NARR12'");
            string lcFolder = Standin.NewFolder();
            // The firm number matches the firmcode 'orcl' of every row loaded above.
            var loLdcommon = Standin.Ldcommon("orcl");

            Assert.True(Paytoreleasesave(lcFolder, Payconfig(lcFolder, "Bankcode=BK1;Bankacctnum=BA1;Chequeno=500", "Bankcode=BK2;Bankacctnum=BA2;Chequeno=900"), loLdcommon, out string lcExport));

            // The message counts 4, though the zero-amount row leaves the file with three lines.
            Assert.Equal("Export Completed Count= 4", loLdcommon.gcErrormessage);
            // The export name carries the run date from DateTime.Now, not the transaction date, so
            // the test builds it the same way.
            Assert.Equal(lcFolder + "/pay\\PAYEXP_" + DateTime.Now.ToString("ddMMyyyy") + ".TXT", lcExport);
            Assert.Equal(new[] {
                "AccountreferenceBA1  000004213/12/2026BK1NARR11Payout1001500.5HDFC111500.5n1n2n3n400DEC013",
                "AccountreferenceBA5  000000713/12/2026BKXNSEMargin77250HDFC12250n1n2n3n40BKX0053",
                // Cpaywithtds 0 with voucher code 5: the bank of the setup row, the transfer's next cheque.
                "AccountreferenceBKX  000000913/12/2026BKXNSESetup7840HDFC1240n1n2n3n4000053" }, File.ReadAllLines(lcExport));
        }

        [Fact]
        public void Paytoreleasesave_refuses_a_config_file_without_header_and_detail()
        {
            string lcFolder = Standin.NewFolder();
            var loLdcommon = Standin.Ldcommon("orcl");

            // One config row is refused: false, the message, and no export path.
            Assert.False(Paytoreleasesave(lcFolder, Payconfig(lcFolder, "Bankcode=BK1;Bankacctnum=BA1;Chequeno=500"), loLdcommon, out string lcExport));

            Assert.StartsWith("Looks Payment Export Config File is not properly supplied.", loLdcommon.gcErrormessage);
            Assert.Null(lcExport);
        }

        /// <summary>
        /// Typed long and DateTime columns, so the written schema carries those types.
        /// </summary>
        private static string Paypending(string tcFolder, params (string, long, DateTime)[] taRows)
        {
            DataTable loTable = new DataTable();
            loTable.Columns.Add("CustNumber");
            loTable.Columns.Add("Policyhistoryuid", typeof(long));
            loTable.Columns.Add("PayPendingDate", typeof(DateTime));
            foreach (var (lcCustomer, lnUid, ldDate) in taRows) loTable.Rows.Add(lcCustomer, lnUid, ldDate);
            return Xml(loTable, Path.Combine(tcFolder, "paypending.xml"));
        }

        /// <summary>
        /// One "companies|custnumber|paypending|due" text per quote in a fixed order. The due date
        /// is yyyy-MM-dd, or empty when it is not a DateTime.
        /// </summary>
        private static string[] Quotes() => Standin.Query("select * from quote order by companies, custnumber").Rows.Cast<DataRow>()
            .Select(loRow => string.Join("|", loRow["companies"], loRow["custnumber"], loRow["paypending"], loRow["paypendingdue"] is DateTime ldDue ? ldDue.ToString("yyyy-MM-dd") : "")).ToArray();

        [Fact]
        public void UpdatePayPending_marks_the_listed_quotes_of_the_firm()
        {
            // F2 also has customer C1, so the result shows whether only the library's firm is
            // changed.
            Load("quote (companies, custnumber, quoteuid)", "'F1', 'C1', 1", "'F1', 'C2', 2", "'F1', 'C3', 3", "'F2', 'C1', 1");
            var loLdcommon = Standin.Ldcommon("F1");

            // C9 has no quote and does not make the call fail.
            string lcList = Paypending(Standin.NewFolder(),
                ("C1", 1, new DateTime(2026, 12, 20)), ("C2", 2, new DateTime(2026, 12, 21)), ("C9", 9, new DateTime(2026, 12, 22)));

            Assert.True(new riskinfo().UpdatePayPending(loLdcommon, lcList));

            // F1's C1 and C2 get flag 1 and their dates. F1's C3 and F2's C1 keep 0 and no date.
            Assert.Equal(new[] { "F1|C1|1|2026-12-20", "F1|C2|1|2026-12-21", "F1|C3|0|", "F2|C1|0|" }, Quotes());
            Assert.Null(loLdcommon.gcConn);
            // Again with a new connection on the same library, whose adapter the first call released.
            loLdcommon.gcConn = Standin.Ldcommon("F1").gcConn;
            Assert.True(new riskinfo().UpdatePayPending(loLdcommon, lcList));
        }

        [Fact]
        public void UpdatePayPending_changes_nothing_when_the_list_cannot_be_read()
        {
            Load("quote (companies, custnumber, quoteuid)", "'F1', 'C1', 1");
            string lcFolder = Standin.NewFolder();
            // No schema and only a CustNumber column. The call returns false with a message
            // starting "1000: " and the quote stays unmarked.
            File.WriteAllText(Path.Combine(lcFolder, "paypending.xml"), "<NewDataSet><ROW><CustNumber>C1</CustNumber></ROW></NewDataSet>");
            var loLdcommon = Standin.Ldcommon("F1");

            Assert.False(new riskinfo().UpdatePayPending(loLdcommon, Path.Combine(lcFolder, "paypending.xml")));

            Assert.StartsWith("1000: ", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "F1|C1|0|" }, Quotes());
        }
    }
}
