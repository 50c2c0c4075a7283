/*
 * Writes comma-separated holding records from tblOdindetails into sets of text files and logs each
 * finished file through loLdcommon.setUserImportFilesstat. Each set has six files per account (BC,
 * CONSOL, ACCPOA, PORTFOLIO and two GLOBAL files), and there is an optional extra set of IP files.
 * Rows are read in order. When accountno changes, the current six writers are closed and logged,
 * and new per-account files are opened in their place. The version string, cusipcode,
 * cashindicator and the price flags decide which files a row reaches and which amounts it carries.
 * Every created path is appended to tblOdinFilename, and any failure closes all writers and
 * records the error on loLdcommon.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Ldcommon;




namespace Stockfileacrossctcl
{
    public partial class stockfile : BLL.BllDisposable
    {
        #region FillFiles

        /// <summary>
        /// tblOdindetails must hold at least one row, because Rows[0] is read to build the first
        /// file names; an empty table throws, and the catch block handles it. tcPathname is joined
        /// to file names by plain concatenation, so it must already end with a directory separator.
        /// tblOdinFilename must have Fileurl and Filetype columns. Nothing is returned: on success
        /// gcErrormessage becomes "Yes" unless it already starts with "Error", and on failure it
        /// holds an "Error in :" message.
        /// </summary>
        public void Odinfilewrite(ldclasslibrary loLdcommon,
                 DataTable tblOdindetails, String tcOdinVersioncontrol, Double tnAboveage, 
                 int tnIgnoreCashapprovedscrip, DateTime tdPoadate,int tnIpaddress,string tcPathname,string tcExportdatafor,ref DataTable tblOdinFilename,int tnFirstoperation,int tnSecondoperation,string tcExchangeOperation,int tnCostaverageprice,int tnGlobalaverageprice,int tnPortfolioprice,Double tnSarsforsalehaircut,Double tnCreditforsalehaircut,int tnHasindicator, double tnCuspaCfshaircut,int tnGlobalnetaverage)
        {
            // There are twelve writers: six for the current account's files and six IP writers
            // that exist only when tnIpaddress is 1. They are declared outside the try so the
            // catch block can close whichever ones were opened before a failure. Each stays null
            // until it is opened.
            StreamWriter loCustomerSwtr = null;
            StreamWriter loCustomerSwtrconsolidated = null;
            StreamWriter loCustomerSwtrtradaccpoa = null;
            StreamWriter loCustomerSwtrportfolio = null;
            StreamWriter loCustomerSwtrglobalnet = null;
            StreamWriter loCustomerSwtrglobaltotal = null;
            StreamWriter loCustomerSwtrIPbc = null;
            StreamWriter loCustomerSwtrIPconsolidated = null;
            StreamWriter loCustomerSwtrIPtradaccpoa = null;
            StreamWriter loCustomerSwtrIPportfolio = null;
            StreamWriter loCustomerSwtrIPglobalnet = null;
            StreamWriter loCustomerSwtrIPglobaltotal = null;

            try
            {
                // These are per-file record counters for the current account. Each is passed to
                // setUserImportFilesstat when its file is finished, then reset to zero on every
                // account change.
                long lnfnbc = 0, lnfnconsol = 0, lnftradacc = 0, lnfportfolio = 0, lnfglobalnet = 0, lnfglobaltotal = 0;
                // The IP counters are never reset, because the IP writers stay open for the whole
                // run and collect records for every account.
                long lnfnbcip = 0, lnfnconsolip = 0, lnftradaccip = 0, lnfportfolioip = 0, lnfglobalnetip = 0, lnfglobaltotalip = 0;
                string lcFilebc = string.Empty, lcFileconsol = string.Empty, lcFiletradacc = string.Empty, lcFileportfolio = string.Empty, lcFileglobalnet = string.Empty, lcFileglobaltotal = string.Empty;
                
                // Version "2.0" gives the first account fixed file names for every file except the
                // global-total one. Any other version builds per-account names from the first
                // row's trimmed accountno and tdPoadate formatted as ddMMyyyy. Example: accountno
                // " A1 " and tnSecondoperation 2 give tcPathname + "ATP_A1.2.2_" + date + ".TXT"
                // for the global-total file. Later accounts always get per-account names, whatever
                // the version.
                if (tcOdinVersioncontrol.Trim() == "2.0")
                {
                    lcFilebc = tcPathname + "ATP_BC_2.0.TXT";
                    lcFileconsol = tcPathname + "ATP_CONSOL_2.0.TXT";
                    lcFiletradacc = tcPathname + "ATP_ACCPOA_2.0.TXT";
                    lcFileportfolio = tcPathname + "ATP_PORTFOLIO_2.0.TXT";
                    lcFileglobalnet = tcPathname + "ATP_GLOBAL_NET_2.0.TXT";
                    lcFileglobaltotal = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + ".2." + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                }
                else
                {
                    lcFilebc = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + "_BC.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileconsol = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + "_CONSOL.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFiletradacc = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + "_ACCPOA.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileportfolio = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + "_PORTFOLIO.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    // The two GLOBAL names differ only by the operation number. If
                    // tnFirstoperation and tnSecondoperation were equal, both writers would target
                    // one path, and opening the second would fail because the first writer holds
                    // the file open.
                    lcFileglobalnet = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + ".2." + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileglobaltotal = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[0]["accountno"]).Trim() + ".2." + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                }

                // llExchangeoperation is true for any trimmed tcExchangeOperation other than "-1".
                // In the "2.0" branch it sends each GLOBAL record to the global-total file instead
                // of the global-net file, and it switches the preferred symbol from nsesymbol to
                // bsesymbol.
                bool llExchangeoperation=false;
                if (tcExchangeOperation.Trim() != "-1")
                {
                    llExchangeoperation = true;
                }

                // The first account's six paths are registered with the caller before any file is
                // opened. Filetype is 0 only for the BC file and 1 for the other five. The same
                // order and codes are repeated for the IP set and on every account change.
                DataRow tblrows = tblOdinFilename.NewRow();
                tblrows["Fileurl"] = lcFilebc;
                tblrows["Filetype"] = 0;
                tblOdinFilename.Rows.Add(tblrows);

                tblrows = tblOdinFilename.NewRow();
                tblrows["Fileurl"] = lcFileconsol;
                tblrows["Filetype"] = 1;
                tblOdinFilename.Rows.Add(tblrows);

                tblrows = tblOdinFilename.NewRow();
                tblrows["Fileurl"] = lcFiletradacc;
                tblrows["Filetype"] = 1;
                tblOdinFilename.Rows.Add(tblrows);

                tblrows = tblOdinFilename.NewRow();
                tblrows["Fileurl"] = lcFileportfolio;
                tblrows["Filetype"] = 1;
                tblOdinFilename.Rows.Add(tblrows);

                tblrows = tblOdinFilename.NewRow();
                tblrows["Fileurl"] = lcFileglobalnet;
                tblrows["Filetype"] = 1;
                tblOdinFilename.Rows.Add(tblrows);

                tblrows = tblOdinFilename.NewRow();
                tblrows["Fileurl"] = lcFileglobaltotal;
                tblrows["Filetype"] = 1;
                tblOdinFilename.Rows.Add(tblrows);

                // The IP paths stay empty unless tnIpaddress is 1. In that case the IP writers
                // stay null, and every IP write below is guarded by the same flag.
                string lcFileipbc = string.Empty;
                string lcFileipconsol = string.Empty;
                string lcFileiptradacc = string.Empty; 
                string lcFileipportfolio = string.Empty;
                string lcFileipglobalnet = string.Empty;
                string lcFileipglobaltotal = string.Empty; 
                
                if (tnIpaddress == 1)
                {
                    // IP names carry only the date and the operation numbers, not an account
                    // number, so a single IP set serves every account in the run.
                    lcFileipbc = tcPathname + "ATP_IP_BC2_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileipconsol = tcPathname + "ATP_IP_CONSOL2_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileiptradacc = tcPathname + "ATP_IP_ACCPOA2_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileipportfolio = tcPathname + "ATP_IP_PORTFOLIO2_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileipglobalnet = tcPathname + "ATP_IP_GLOBAL2_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                    lcFileipglobaltotal = tcPathname + "ATP_IP_GLOBAL2_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";

                    // The IP paths are registered after the first account's six main paths, with
                    // the same Filetype codes in the same order.
                    DataRow datarow = tblOdinFilename.NewRow();
                    datarow["Fileurl"] = lcFileipbc;
                    datarow["Filetype"] = 0;
                    tblOdinFilename.Rows.Add(datarow);

                    datarow = tblOdinFilename.NewRow();
                    datarow["Fileurl"] = lcFileipconsol;
                    datarow["Filetype"] = 1;
                    tblOdinFilename.Rows.Add(datarow);

                    datarow = tblOdinFilename.NewRow();
                    datarow["Fileurl"] = lcFileiptradacc;
                    datarow["Filetype"] = 1;
                    tblOdinFilename.Rows.Add(datarow);

                    datarow = tblOdinFilename.NewRow();
                    datarow["Fileurl"] = lcFileipportfolio;
                    datarow["Filetype"] = 1;
                    tblOdinFilename.Rows.Add(datarow);

                    datarow = tblOdinFilename.NewRow();
                    datarow["Fileurl"] = lcFileipglobalnet;
                    datarow["Filetype"] = 1;
                    tblOdinFilename.Rows.Add(datarow);

                    datarow = tblOdinFilename.NewRow();
                    datarow["Fileurl"] = lcFileipglobaltotal;
                    datarow["Filetype"] = 1;
                    tblOdinFilename.Rows.Add(datarow);

                    // The IP writers are opened once here and closed only after the loop or in the
                    // catch block; the account-change block never touches them.
                    loCustomerSwtrIPbc = new StreamWriter(lcFileipbc);
                    loCustomerSwtrIPconsolidated = new StreamWriter(lcFileipconsol);
                    loCustomerSwtrIPtradaccpoa = new StreamWriter(lcFileiptradacc);
                    loCustomerSwtrIPportfolio = new StreamWriter(lcFileipportfolio);
                    loCustomerSwtrIPglobalnet = new StreamWriter(lcFileipglobalnet);
                    loCustomerSwtrIPglobaltotal = new StreamWriter(lcFileipglobaltotal);

                }
                // new StreamWriter(path) creates or overwrites the file, so an existing file with
                // the same name for the same tdPoadate is replaced. If any open throws, the catch
                // block closes the writers already opened.
                loCustomerSwtr = new StreamWriter(lcFilebc);
                loCustomerSwtrconsolidated = new StreamWriter(lcFileconsol);
                loCustomerSwtrtradaccpoa = new StreamWriter(lcFiletradacc);
                loCustomerSwtrportfolio = new StreamWriter(lcFileportfolio);
                loCustomerSwtrglobalnet = new StreamWriter(lcFileglobalnet);
                loCustomerSwtrglobaltotal = new StreamWriter(lcFileglobaltotal);
                // lnCount is the row count of the whole table, not of one account. The same total
                // is passed with every file's statistics.
                long lnCount = tblOdindetails.Rows.Count;
                String lcAccoutnnumber = string.Empty;
                



                // Seeding this from row 0 means the first row never triggers the account-change
                // block. The comparison uses the untrimmed accountno, while file names use the
                // trimmed value. Rows are expected to be grouped by accountno: an account that
                // reappears after another one gets new writers on its existing paths, and
                // StreamWriter overwrites those files.
                String lcAccountnumberold = Convert.ToString(tblOdindetails.Rows[0]["accountno"]);
                for (int i = 0; i <= (tblOdindetails.Rows.Count - 1); i++)
                {
                    // On an account change, the six current files are finished and logged, and
                    // then the next account's files are opened. The IP writers carry on unchanged.
                    if (lcAccountnumberold != Convert.ToString(tblOdindetails.Rows[i]["accountno"]))
                    {
                        // Closing first flushes the buffered text, so the FileInfo length and last
                        // write time read below describe the finished file.
                        if (loCustomerSwtr != null) { loCustomerSwtr.Close(); }
                        if (loCustomerSwtrconsolidated != null) { loCustomerSwtrconsolidated.Close(); }
                        if (loCustomerSwtrtradaccpoa != null) { loCustomerSwtrtradaccpoa.Close(); }
                        if (loCustomerSwtrportfolio != null) { loCustomerSwtrportfolio.Close(); }
                        if (loCustomerSwtrglobalnet != null) { loCustomerSwtrglobalnet.Close(); }
                        if (loCustomerSwtrglobaltotal != null) { loCustomerSwtrglobaltotal.Close(); }

                        // There is one setUserImportFilesstat call per finished file. Its
                        // arguments are the current time, an empty time string, the text "<path> ,
                        // <version>_FILE;", two empty strings, 0, the table-wide lnCount, that
                        // file's record counter, its byte length, its last write time, and two
                        // zeros.
                        ldclasslibrary lddataout = loLdcommon;
                        DateTime ldSysdatetime = DateTime.Now;
                        String lcSysTime = String.Empty;
                        // With version "3.0" the text is the full BC path followed by " ,
                        // 3.0_FILE;".
                        String lcAccText = lcFilebc + " , " + tcOdinVersioncontrol + "_FILE;";

                        lddataout.setUserImportFilesstat(ldSysdatetime,
                                         lcSysTime,
                                         lcAccText,
                                         String.Empty,
                                         String.Empty,
                                         0,
                                         lnCount,
                                         lnfnbc,
                                         new System.IO.FileInfo(lcFilebc).Length,
                                         System.IO.File.GetLastWriteTime(lcFilebc),
                                         0,
                                         0);

                        // The CONSOL file is logged with lnfnconsol, following the same argument
                        // pattern as the BC call above.
                        ldclasslibrary lddataoutconsol = loLdcommon;
                        ldSysdatetime = DateTime.Now;
                        lcSysTime = String.Empty;
                        lcAccText = lcFileconsol + " , " + tcOdinVersioncontrol + "_FILE;";
                        lddataoutconsol.setUserImportFilesstat(ldSysdatetime,
                                         lcSysTime,
                                         lcAccText,
                                         String.Empty,
                                         String.Empty,
                                         0,
                                         lnCount,
                                         lnfnconsol,
                                         new System.IO.FileInfo(lcFileconsol).Length,
                                         System.IO.File.GetLastWriteTime(lcFileconsol),
                                         0,
                                         0);

                        // The ACCPOA file is logged with lnftradacc.
                        ldclasslibrary lddataouttradacc = loLdcommon;
                        ldSysdatetime = DateTime.Now;
                        lcSysTime = String.Empty;
                        lcAccText = lcFiletradacc + " , " + tcOdinVersioncontrol + "_FILE;";
                        lddataouttradacc.setUserImportFilesstat(ldSysdatetime,
                                         lcSysTime,
                                         lcAccText,
                                         String.Empty,
                                         String.Empty,
                                         0,
                                         lnCount,
                                         lnftradacc,
                                         new System.IO.FileInfo(lcFiletradacc).Length,
                                         System.IO.File.GetLastWriteTime(lcFiletradacc),
                                         0,
                                         0);

                        // The PORTFOLIO file is logged with lnfportfolio.
                        ldclasslibrary lddatauportfolio = loLdcommon;
                        ldSysdatetime = DateTime.Now;
                        lcSysTime = String.Empty;
                        lcAccText = lcFileportfolio + " , " + tcOdinVersioncontrol + "_FILE;";

                        lddatauportfolio.setUserImportFilesstat(ldSysdatetime,
                                         lcSysTime,
                                         lcAccText,
                                         String.Empty,
                                         String.Empty,
                                         0,
                                         lnCount,
                                         lnfportfolio,
                                         new System.IO.FileInfo(lcFileportfolio).Length,
                                         System.IO.File.GetLastWriteTime(lcFileportfolio),
                                         0,
                                         0);

                        // The global-net file is logged with lnfglobalnet, even when it received
                        // no records.
                        ldclasslibrary lddataoutglobalnet = loLdcommon;
                        ldSysdatetime = DateTime.Now;
                        lcSysTime = String.Empty;
                        lcAccText = lcFileglobalnet + " , " + tcOdinVersioncontrol + "_FILE;";

                        lddataoutglobalnet.setUserImportFilesstat(ldSysdatetime,
                                         lcSysTime,
                                         lcAccText,
                                         String.Empty,
                                         String.Empty,
                                         0,
                                         lnCount,
                                         lnfglobalnet,
                                         new System.IO.FileInfo(lcFileglobalnet).Length,
                                         System.IO.File.GetLastWriteTime(lcFileglobalnet),
                                         0,
                                         0);

                        // The global-total file is logged last, with lnfglobaltotal, matching the
                        // order in which the paths were registered.
                        ldclasslibrary lddataoutglobaltotal = loLdcommon;
                        ldSysdatetime = DateTime.Now;
                        lcSysTime = String.Empty;
                        lcAccText = lcFileglobaltotal + " , " + tcOdinVersioncontrol + "_FILE;";

                        lddataoutglobaltotal.setUserImportFilesstat(ldSysdatetime,
                                         lcSysTime,
                                         lcAccText,
                                         String.Empty,
                                         String.Empty,
                                         0,
                                         lnCount,
                                         lnfglobaltotal,
                                         new System.IO.FileInfo(lcFileglobaltotal).Length,
                                         System.IO.File.GetLastWriteTime(lcFileglobaltotal),
                                         0,
                                         0);

                        // The old account is replaced and the counters are zeroed only after
                        // logging, because the calls above read the old paths and the old
                        // counters.
                        lcAccountnumberold = Convert.ToString(tblOdindetails.Rows[i]["accountno"]);
                        lnfnbc = 0;
                        lnfnconsol = 0;
                        lnftradacc = 0;
                        lnfportfolio = 0;
                        lnfglobalnet = 0;
                        lnfglobaltotal = 0;

                        // New paths always follow the per-account pattern, even in version "2.0".
                        // Example: accountno "B7" gives tcPathname + "ATP_B7_CONSOL.2." + date +
                        // ".TXT".
                        lcFilebc = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[i]["accountno"]).Trim() + "_BC.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                        lcFileconsol = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[i]["accountno"]).Trim() + "_CONSOL.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                        lcFiletradacc = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[i]["accountno"]).Trim() + "_ACCPOA.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                        lcFileportfolio = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[i]["accountno"]).Trim() + "_PORTFOLIO.2." + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                        lcFileglobalnet = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[i]["accountno"]).Trim() + ".2." + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";
                        lcFileglobaltotal = tcPathname + "ATP_" + Convert.ToString(tblOdindetails.Rows[i]["accountno"]).Trim() + ".2." + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".TXT";



                        // The writers are reassigned here. The closed ones from the previous
                        // account are simply dropped, since they were already flushed and logged.
                        loCustomerSwtr = new StreamWriter(lcFilebc);
                        loCustomerSwtrconsolidated = new StreamWriter(lcFileconsol);
                        loCustomerSwtrtradaccpoa = new StreamWriter(lcFiletradacc);
                        loCustomerSwtrportfolio = new StreamWriter(lcFileportfolio);
                        loCustomerSwtrglobalnet = new StreamWriter(lcFileglobalnet);
                        loCustomerSwtrglobaltotal = new StreamWriter(lcFileglobaltotal);

                        // The new account's paths are registered in the same order and with the
                        // same Filetype codes as the first set.
                        tblrows = tblOdinFilename.NewRow();
                        tblrows["Fileurl"] = lcFilebc;
                        tblrows["Filetype"] = 0;
                        tblOdinFilename.Rows.Add(tblrows);

                        tblrows = tblOdinFilename.NewRow();
                        tblrows["Fileurl"] = lcFileconsol;
                        tblrows["Filetype"] = 1;
                        tblOdinFilename.Rows.Add(tblrows);

                        tblrows = tblOdinFilename.NewRow();
                        tblrows["Fileurl"] = lcFiletradacc;
                        tblrows["Filetype"] = 1;
                        tblOdinFilename.Rows.Add(tblrows);

                        tblrows = tblOdinFilename.NewRow();
                        tblrows["Fileurl"] = lcFileportfolio;
                        tblrows["Filetype"] = 1;
                        tblOdinFilename.Rows.Add(tblrows);

                        tblrows = tblOdinFilename.NewRow();
                        tblrows["Fileurl"] = lcFileglobalnet;
                        tblrows["Filetype"] = 1;
                        tblOdinFilename.Rows.Add(tblrows);

                        tblrows = tblOdinFilename.NewRow();
                        tblrows["Fileurl"] = lcFileglobaltotal;
                        tblrows["Filetype"] = 1;
                        tblOdinFilename.Rows.Add(tblrows);

                    }


                    // Only rows with filetypecode 2 and a scripcode of zero or more produce
                    // records. Other rows still count in lnCount and can still trigger an account
                    // change above.
                    if (Convert.ToInt16(tblOdindetails.Rows[i]["filetypecode"]) == 2)
                    {


                        if (Convert.ToInt64(tblOdindetails.Rows[i]["scripcode"]) >= 0)
                        {
                            // tnIgnoreCashapprovedscrip 0 keeps every row, and 1 keeps only rows
                            // whose ishidden is 0. Any other value drops every row, because
                            // neither side of the condition holds.
                            if ((Convert.ToInt16(tblOdindetails.Rows[i]["ishidden"]) == 0 && tnIgnoreCashapprovedscrip == 1) || (tnIgnoreCashapprovedscrip == 0))
                            {
                                // The name written on every record is instrumentdescription, with
                                // instrumentname used when the description is null, DBNull, empty
                                // or whitespace. Convert.ToString turns DBNull into an empty
                                // string, so the fallback also covers missing values.
                                if (!String.IsNullOrWhiteSpace(Convert.ToString(tblOdindetails.Rows[i]["instrumentdescription"])))
                                {
                                    lcAccoutnnumber = tblOdindetails.Rows[i]["instrumentdescription"].ToString();
                                }
                                else
                                {
                                    lcAccoutnnumber = tblOdindetails.Rows[i]["instrumentname"].ToString();
                                }


                                // Version "2.0" splits rows by cusipcode: "-1" rows go to BC and
                                // CONSOL, and all other rows go to ACCPOA and PORTFOLIO; either
                                // kind may also add a GLOBAL record. Any version other than "2.0"
                                // and "3.0" writes no records, but its files are still created,
                                // registered and logged.
                                if (tcOdinVersioncontrol.Trim() == "2.0")
                                {
                                    Convert.ToDouble(tblOdindetails.Rows[i]["unitcost"]);

                                    // CostCuttinedPercentage is 100 minus costprice times 100,
                                    // rounded to two places, so costprice 0.85 gives 15. It is
                                    // fixed at 99.99 instead when tnAboveage is non-zero,
                                    // ageinmonths reaches it, and cusipchange is 0. Setting
                                    // tnAboveage to 0 turns the age rule off.
                                    double CostCuttinedPercentage=0;
                                    if (Convert.ToString(tblOdindetails.Rows[i]["cusipcode"]) == "-1")
                                    {
                                        // Example with tnAboveage 6: ageinmonths 6 with
                                        // cusipchange 0 gives 99.99, while ageinmonths 5 uses the
                                        // costprice formula.
                                        if (Convert.ToInt32(tblOdindetails.Rows[i]["ageinmonths"]) >= tnAboveage && tnAboveage != 0)
                                        {                                            
                                            if (Convert.ToInt16(tblOdindetails.Rows[i]["cusipchange"]) == 0)
                                            {
                                                CostCuttinedPercentage=99.99;
                                            }
                                            else
                                            {
                                                CostCuttinedPercentage = Math.Round(100 - (Convert.ToDouble(tblOdindetails.Rows[i]["costprice"]) * 100), 2);
                                            }
                                        }
                                        else
                                        {
                                            CostCuttinedPercentage = Math.Round(100 - (Convert.ToDouble(tblOdindetails.Rows[i]["costprice"]) * 100), 2);
                                        }
                                     

                                        // A BC record is written when either the floored
                                        // optimizedbcfaceval or the unfloored creditporprice is
                                        // non-zero. For example, 0.7 with a creditporprice of 0 is
                                        // skipped, while -0.2 floors to -1 and is written.
                                        if (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"])) != 0 || Convert.ToDouble(tblOdindetails.Rows[i]["creditporprice"]) != 0)
                                        {                                            
                                            // The fields are: name, trimmed isincode,
                                            // securitydescription, floored optimizedbcfaceval,
                                            // CostCuttinedPercentage, price, creditporprice,
                                            // tnCreditforsalehaircut, price again, then "," or
                                            // ",13" according to tnHasindicator. The price is
                                            // globalcostprice as stored when any of the four price
                                            // flags is 1; otherwise it is costpricein100s rounded
                                            // to two places, so 101.456 gives 101.46. The string
                                            // ends with Environment.NewLine and WriteLine adds its
                                            // own terminator, so each record is followed by an
                                            // empty line.
                                            loCustomerSwtr.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"])).ToString(), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage ==1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(Convert.ToDouble(tblOdindetails.Rows[i]["creditporprice"])), ",", Convert.ToString(tnCreditforsalehaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            // Counters rise only when a record is actually
                                            // written, so they count records per file rather than
                                            // input rows.
                                            lnfnbc = lnfnbc + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                // The IP record is identical to the main one; only
                                                // its counter differs.
                                                loCustomerSwtrIPbc.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"])).ToString(), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(Convert.ToDouble(tblOdindetails.Rows[i]["creditporprice"])), ",", Convert.ToString(tnCreditforsalehaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                                lnfnbcip = lnfnbcip + 1;
                                            }
                                        }

                                        DataRow ldrow = tblOdindetails.Rows[i];
                                        // lnValue adds floored facevaluebalanceaftercuttingperc to
                                        // floored valueoftfecuttingperc. Each part is floored
                                        // separately, so 10.6 and 5.6 give 15, not 16.
                                        double lnValue =Math.Floor(Convert.ToDouble(ldrow["facevaluebalanceaftercuttingperc"]))+Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["valueoftfecuttingperc"]));
                                        
                                        // The CONSOL amount also adds the floored
                                        // optimizedconsolfaceval. Example: 100.7, 50.2 and 20.9
                                        // give 100 + 50 + 20 = 170. A zero total writes nothing.
                                        if ((lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"]))) != 0)
                                        {
                                            // The layout matches BC except for the amount, and a
                                            // single tnCuspaCfshaircut field replaces
                                            // creditporprice and tnCreditforsalehaircut, so CONSOL
                                            // records have one field fewer.
                                            loCustomerSwtrconsolidated.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(tnCuspaCfshaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            lnfnconsol = lnfnconsol + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loCustomerSwtrIPconsolidated.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(tnCuspaCfshaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                                lnfnconsolip = lnfnconsolip + 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The same percentage rule as in the cusipcode "-1" branch
                                        // applies here.
                                        if (Convert.ToInt32(tblOdindetails.Rows[i]["ageinmonths"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblOdindetails.Rows[i]["cusipchange"]) == 0)
                                            {
                                                CostCuttinedPercentage = 99.99;
                                            }
                                            else
                                            {
                                                CostCuttinedPercentage = Math.Round(100 - (Convert.ToDouble(tblOdindetails.Rows[i]["costprice"]) * 100), 2);
                                            }
                                        }
                                        else
                                        {
                                            CostCuttinedPercentage = Math.Round(100 - (Convert.ToDouble(tblOdindetails.Rows[i]["costprice"]) * 100), 2);
                                        }

                                        // For rows whose cashindicator is not "C",
                                        // lnCreditfacevalue carries the BC amount into the
                                        // PORTFOLIO total instead of writing it to ACCPOA. It
                                        // stays 0 for cash rows and for rows that fail the BC
                                        // test.
                                        double lnCreditfacevalue = 0;
                                        if (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"])) != 0 || Convert.ToDouble(tblOdindetails.Rows[i]["creditporprice"]) != 0)
                                        {
                                            // Only rows whose cashindicator is exactly "C"
                                            // (case-sensitive) get an ACCPOA record, laid out
                                            // field for field like a BC record.
                                            if (Convert.ToString(tblOdindetails.Rows[i]["cashindicator"]) == "C")
                                            {
                                                loCustomerSwtrtradaccpoa.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"])).ToString(), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(Convert.ToDouble(tblOdindetails.Rows[i]["creditporprice"])), ",", Convert.ToString(tnCreditforsalehaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                                lnftradacc = lnftradacc + 1;
                                                if (tnIpaddress == 1)
                                                {
                                                    loCustomerSwtrIPtradaccpoa.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"])).ToString(), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(Convert.ToDouble(tblOdindetails.Rows[i]["creditporprice"])), ",", Convert.ToString(tnCreditforsalehaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                                    lnftradaccip = lnftradaccip + 1;
                                                }
                                            }
                                            else
                                            {
                                                // Unlike the other amounts, this value is not
                                                // floored before it is added to the PORTFOLIO total.
                                                lnCreditfacevalue = Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"]);
                                            }
                                        }

                                        double lnValue = Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["facevaluebalanceaftercuttingperc"])) + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["valueoftfecuttingperc"]));

                                        // Example: parts 100.7 and 50.2, optimizedconsolfaceval
                                        // 20.9 and lnCreditfacevalue 30.5 give 150 + 20 + 30.5 =
                                        // 200.5, which is written as the amount. A zero sum writes
                                        // nothing.
                                        if ((lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"])) + lnCreditfacevalue) != 0)
                                        {
                                            // The PORTFOLIO record uses the CONSOL layout, with
                                            // tnCuspaCfshaircut as the single haircut field.
                                            loCustomerSwtrportfolio.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"])) + lnCreditfacevalue), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(tnCuspaCfshaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            lnfportfolio = lnfportfolio + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loCustomerSwtrIPportfolio.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"])) + lnCreditfacevalue), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(tnCuspaCfshaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                                lnfportfolioip = lnfportfolioip + 1;
                                            }
                                        }
                                    }

                                    // GLOBAL records depend only on a non-zero floored
                                    // sarsfacevalue, so rows from either cusipcode branch can
                                    // produce one.
                                    if (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsfacevalue"])) != 0)
                                    {
                                        // Without an exchange operation the record goes to the
                                        // global-net file, and nsesymbol is the preferred symbol.
                                        if (!llExchangeoperation)
                                        {
                                            // After a leading empty field, the fields are:
                                            // operation number (tnFirstoperation if the trimmed
                                            // nsesymbol is non-empty, else tnSecondoperation),
                                            // isincode, name, instrumenttype, nsesymbol or else
                                            // bsesymbol, series only when nsesymbol is used,
                                            // tnSarsforsalehaircut, floored sarsfacevalue, and the
                                            // smaller of the floored quantity and floored
                                            // sarsquantity, followed by a trailing comma. Example:
                                            // quantity 120.4 and sarsquantity 100 give 100. No
                                            // Environment.NewLine is appended here.
                                            loCustomerSwtrglobalnet.WriteLine(string.Concat(",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim())) ? (tnFirstoperation.ToString()) : (tnSecondoperation.ToString()), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", lcAccoutnnumber.Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["instrumenttype"]).Trim(), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim())) ? (Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim()) : (Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim()), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim())) ? (Convert.ToString(tblOdindetails.Rows[i]["series"])) : (""), ",", Convert.ToString(tnSarsforsalehaircut), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsfacevalue"])).ToString(), ",", (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) < Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"])) ? Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) : Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"]))).ToString(), ","));
                                            lnfglobalnet = lnfglobalnet + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loCustomerSwtrIPglobalnet.WriteLine(string.Concat(",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim())) ? (tnFirstoperation.ToString()) : (tnSecondoperation.ToString()), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", lcAccoutnnumber.Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["instrumenttype"]).Trim(), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim())) ? (Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim()) : (Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim()), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim())) ? (Convert.ToString(tblOdindetails.Rows[i]["series"])) : (""), ",", Convert.ToString(tnSarsforsalehaircut), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsfacevalue"])).ToString(), ",", (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) < Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"])) ? Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) : Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"]))).ToString(), ","));
                                                lnfglobalnetip = lnfglobalnetip + 1;
                                            }
                                        }
                                        else
                                        {
                                            // This mirrors the net record. bsesymbol is preferred
                                            // and decides the operation number, and series is
                                            // written only when bsesymbol is empty and nsesymbol
                                            // takes its place.
                                            loCustomerSwtrglobaltotal.WriteLine(string.Concat(",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim())) ? (tnFirstoperation.ToString()) : (tnSecondoperation.ToString()), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", lcAccoutnnumber.Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["instrumenttype"]).Trim(), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim())) ? (Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim()) : (Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim()), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim())) ? ("") : (Convert.ToString(tblOdindetails.Rows[i]["series"])), ",", Convert.ToString(tnSarsforsalehaircut), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsfacevalue"])).ToString(), ",", (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) < Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"])) ? Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) : Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"]))).ToString(), ","));
                                            lnfglobaltotal = lnfglobaltotal + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loCustomerSwtrIPglobaltotal.WriteLine(string.Concat(",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim())) ? (tnFirstoperation.ToString()) : (tnSecondoperation.ToString()), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", lcAccoutnnumber.Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["instrumenttype"]).Trim(), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim())) ? (Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim()) : (Convert.ToString(tblOdindetails.Rows[i]["nsesymbol"]).Trim()), ",", (!String.IsNullOrEmpty(Convert.ToString(tblOdindetails.Rows[i]["bsesymbol"]).Trim())) ? ("") : (Convert.ToString(tblOdindetails.Rows[i]["series"])), ",", Convert.ToString(tnSarsforsalehaircut), ",", Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsfacevalue"])).ToString(), ",", (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) < Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"])) ? Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["quantity"])) : Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["sarsquantity"]))).ToString(), ","));
                                                lnfglobaltotalip = lnfglobaltotalip + 1;
                                            }
                                        }
                                    }
                                }
                                else if (tcOdinVersioncontrol.Trim() == "3.0")
                                {

                                    // Version "3.0" checks BC, CONSOL, ACCPOA and PORTFOLIO
                                    // independently for each row and ignores cusipcode and
                                    // cashindicator. It never writes the GLOBAL files, which
                                    // therefore remain empty but are still logged.
                                    double lnUnitcost = Convert.ToDouble(tblOdindetails.Rows[i]["unitcost"]);
                                    double CostCuttinedPercentage = 0;
                                    // The same age-based percentage rule as in version "2.0"
                                    // applies here.
                                    if (Convert.ToInt32(tblOdindetails.Rows[i]["ageinmonths"]) >= tnAboveage && tnAboveage != 0)
                                    {
                                        if (Convert.ToInt16(tblOdindetails.Rows[i]["cusipchange"]) == 0)
                                        {
                                            CostCuttinedPercentage = 99.99;
                                        }
                                        else
                                        {
                                            CostCuttinedPercentage = Math.Round(100 - (Convert.ToDouble(tblOdindetails.Rows[i]["costprice"]) * 100), 2);
                                        }
                                    }
                                    else
                                    {
                                        CostCuttinedPercentage = Math.Round(100 - (Convert.ToDouble(tblOdindetails.Rows[i]["costprice"]) * 100), 2);
                                    }

                                    // The BC amount here is optimizedbcfaceval minus
                                    // exceptionfacevalue. For example, 250.5 - 50 = 200.5 is
                                    // written as 200 in the amount field and unfloored as 200.5 in
                                    // the seventh field.
                                    double lnTotalfacevalue = Convert.ToDouble(tblOdindetails.Rows[i]["optimizedbcfaceval"]);
                                    double lnTotalfacevalueporfolio = lnTotalfacevalue - Convert.ToDouble(tblOdindetails.Rows[i]["exceptionfacevalue"]);

                                    if (Math.Floor(lnTotalfacevalueporfolio) != 0)
                                    {
                                        // The haircut field is 20 when CostCuttinedPercentage is
                                        // below 20, and tnCreditforsalehaircut otherwise. So 15
                                        // gives 20, while 25 gives the value of
                                        // tnCreditforsalehaircut.
                                        loCustomerSwtr.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Math.Floor(lnTotalfacevalueporfolio), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(lnTotalfacevalueporfolio), ",", Convert.ToString(CostCuttinedPercentage < 20 ? 20 : tnCreditforsalehaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                        lnfnbc = lnfnbc + 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loCustomerSwtrIPbc.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Math.Floor(lnTotalfacevalueporfolio), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(lnTotalfacevalueporfolio), ",", Convert.ToString(CostCuttinedPercentage < 20 ? 20 : tnCreditforsalehaircut), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            lnfnbcip = lnfnbcip + 1;
                                        }
                                    }
                                    DataRow ldrow = tblOdindetails.Rows[i];
                                    // lnValue and the CONSOL total are built as in version "2.0",
                                    // but the haircut field is the constant 20 rather than
                                    // tnCuspaCfshaircut.
                                    double lnValue = Math.Floor(Convert.ToDouble(ldrow["facevaluebalanceaftercuttingperc"])) + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["valueoftfecuttingperc"]));

                                    if ((lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"]))) != 0)
                                    {
                                        loCustomerSwtrconsolidated.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(20), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                        lnfnconsol = lnfnconsol + 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loCustomerSwtrIPconsolidated.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(lnValue + Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["optimizedconsolfaceval"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(20), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            lnfnconsolip = lnfnconsolip + 1;
                                        }
                                    }

                                    // ACCPOA receives only the floored
                                    // facevaluebalanceaftercuttingperc, whatever cashindicator
                                    // holds, in the CONSOL layout with haircut 20.
                                    if (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["facevaluebalanceaftercuttingperc"])) != 0)
                                    {
                                        loCustomerSwtrtradaccpoa.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["facevaluebalanceaftercuttingperc"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(20), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                        lnftradacc = lnftradacc + 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loCustomerSwtrIPtradaccpoa.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["facevaluebalanceaftercuttingperc"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(20), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            lnftradaccip = lnftradaccip + 1;
                                        }
                                    }

                                    // PORTFOLIO receives the floored exceptionfacevalue, written
                                    // twice: once as the amount and again after the price,
                                    // followed by haircut 20. The exception amount is the part
                                    // that was subtracted from the BC amount above.
                                    if (Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["exceptionfacevalue"])) != 0)
                                    {
                                        loCustomerSwtrportfolio.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["exceptionfacevalue"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["exceptionfacevalue"]))), ",", Convert.ToString(20), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                        lnfportfolio = lnfportfolio + 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loCustomerSwtrIPportfolio.WriteLine(string.Concat(lcAccoutnnumber.Trim(), ",", tblOdindetails.Rows[i]["isincode"].ToString().Trim(), ",", Convert.ToString(tblOdindetails.Rows[i]["securitydescription"]), ",", Convert.ToString(Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["exceptionfacevalue"]))), ",", Convert.ToString(CostCuttinedPercentage), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), ",", Convert.ToString(Math.Floor(Convert.ToDouble(tblOdindetails.Rows[i]["exceptionfacevalue"]))), ",", Convert.ToString(20), ",", ((tnCostaverageprice == 1) || (tnGlobalaverageprice == 1) || (tnPortfolioprice == 1) || (tnGlobalnetaverage == 1)) ? (Convert.ToString(tblOdindetails.Rows[i]["globalcostprice"])) : (Convert.ToString(Math.Round(Convert.ToDouble(tblOdindetails.Rows[i]["costpricein100s"]), 2))), (tnHasindicator == 0) ? (",") : (",13"), Environment.NewLine));
                                            lnfportfolioip = lnfportfolioip + 1;
                                        }

                                    }
                                }
                            }
                        }
                    }


                }

                // After the last row every writer is closed, so the final account's files and the
                // IP files are flushed before their sizes are read below.
                if (loCustomerSwtr != null) { loCustomerSwtr.Close(); }
                if (loCustomerSwtrconsolidated != null) { loCustomerSwtrconsolidated.Close(); }
                if (loCustomerSwtrtradaccpoa != null) { loCustomerSwtrtradaccpoa.Close(); }
                if (loCustomerSwtrportfolio != null) { loCustomerSwtrportfolio.Close(); }
                if (loCustomerSwtrglobalnet != null) { loCustomerSwtrglobalnet.Close(); }
                if (loCustomerSwtrglobaltotal != null) { loCustomerSwtrglobaltotal.Close(); }

                if (loCustomerSwtrIPbc != null) { loCustomerSwtrIPbc.Close(); }
                if (loCustomerSwtrIPconsolidated != null) { loCustomerSwtrIPconsolidated.Close(); }
                if (loCustomerSwtrIPtradaccpoa != null) { loCustomerSwtrIPtradaccpoa.Close(); }
                if (loCustomerSwtrIPportfolio != null) { loCustomerSwtrIPportfolio.Close(); }
                if (loCustomerSwtrIPglobalnet != null) { loCustomerSwtrIPglobalnet.Close(); }
                if (loCustomerSwtrIPglobaltotal != null) { loCustomerSwtrIPglobaltotal.Close(); }

                // These calls log the last account's six files; earlier accounts were logged at
                // their account change. In version "2.0" with a single account, these are the
                // fixed-name files chosen at the start.
                loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFilebc + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfnbc, new System.IO.FileInfo(lcFilebc).Length, System.IO.File.GetLastWriteTime(lcFilebc), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileconsol + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfnconsol, new System.IO.FileInfo(lcFileconsol).Length, System.IO.File.GetLastWriteTime(lcFileconsol), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFiletradacc + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnftradacc, new System.IO.FileInfo(lcFiletradacc).Length, System.IO.File.GetLastWriteTime(lcFiletradacc), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileportfolio + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfportfolio, new System.IO.FileInfo(lcFileportfolio).Length, System.IO.File.GetLastWriteTime(lcFileportfolio), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileglobalnet + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfglobalnet, new System.IO.FileInfo(lcFileglobalnet).Length, System.IO.File.GetLastWriteTime(lcFileglobalnet), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileglobaltotal + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfglobaltotal, new System.IO.FileInfo(lcFileglobaltotal).Length, System.IO.File.GetLastWriteTime(lcFileglobaltotal), 0, 0);

                if (tnIpaddress == 1)
                {
                    // The IP statistics are logged once, with counters that cover every account.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileipbc + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfnbcip, new System.IO.FileInfo(lcFileipbc).Length, System.IO.File.GetLastWriteTime(lcFileipbc), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileipconsol + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfnconsolip, new System.IO.FileInfo(lcFileipconsol).Length, System.IO.File.GetLastWriteTime(lcFileipconsol), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileiptradacc + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnftradaccip, new System.IO.FileInfo(lcFileiptradacc).Length, System.IO.File.GetLastWriteTime(lcFileiptradacc), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileipportfolio + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfportfolioip, new System.IO.FileInfo(lcFileipportfolio).Length, System.IO.File.GetLastWriteTime(lcFileipportfolio), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileipglobalnet + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfglobalnetip, new System.IO.FileInfo(lcFileipglobalnet).Length, System.IO.File.GetLastWriteTime(lcFileipglobalnet), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, String.Empty, lcFileipglobaltotal + " , " + tcOdinVersioncontrol + "_FILE;", String.Empty, String.Empty, 0, lnCount, lnfglobaltotalip, new System.IO.FileInfo(lcFileipglobaltotal).Length, System.IO.File.GetLastWriteTime(lcFileipglobaltotal), 0, 0);
                }

                // The writers are disposed and then nulled. If a later step throws, the catch
                // block finds null references and does not touch these finished writers again.
                loCustomerSwtr?.Dispose();
                loCustomerSwtrconsolidated?.Dispose();
                loCustomerSwtrtradaccpoa?.Dispose();
                loCustomerSwtrportfolio?.Dispose();
                loCustomerSwtrglobalnet?.Dispose();
                loCustomerSwtrglobaltotal?.Dispose();
                loCustomerSwtrIPbc?.Dispose();
                loCustomerSwtrIPconsolidated?.Dispose();
                loCustomerSwtrIPtradaccpoa?.Dispose();
                loCustomerSwtrIPportfolio?.Dispose();
                loCustomerSwtrIPglobalnet?.Dispose();
                loCustomerSwtrIPglobaltotal?.Dispose();
                loCustomerSwtr = null;
                loCustomerSwtrconsolidated = null;
                loCustomerSwtrtradaccpoa = null;
                loCustomerSwtrportfolio = null;
                loCustomerSwtrglobalnet = null;
                loCustomerSwtrglobaltotal = null;
                loCustomerSwtrIPbc = null;
                loCustomerSwtrIPconsolidated = null;
                loCustomerSwtrIPtradaccpoa = null;
                loCustomerSwtrIPportfolio = null;
                loCustomerSwtrIPglobalnet = null;
                loCustomerSwtrIPglobaltotal = null;
                // This clears only the local parameter reference; the caller's table is
                // unaffected.
                tblOdindetails = null;

                // Success is signalled by setting gcErrormessage to "Yes", unless an earlier step
                // left a message starting with "Error".
                if ((!((loLdcommon.gcErrormessage.StartsWith("Error")))))
                {
                    loLdcommon.gcErrormessage = "Yes";
                }
            }
            catch (Exception loErr)
            {
                String lcOutput = String.Empty;

                // lcOutput keeps the stack-trace text starting six characters after the first
                // "line". It stays empty when there is no match or the match is at position 0.
                if (Regex.IsMatch(loErr.StackTrace, @"line\s\d*"))
                {
                    if ((Regex.Match(loErr.StackTrace, @"line\s\d*").Index > 0))
                    {
                        lcOutput = loErr.StackTrace.Substring(loErr.StackTrace.IndexOf("line", 0) + 6);
                    }

                }
                // Every writer that is not null is closed and disposed, including ones already
                // closed at an account change. Files written so far stay on disk and stay listed
                // in tblOdinFilename, but no statistics are logged for them.
                if (loCustomerSwtr != null) { loCustomerSwtr.Close(); }
                if (loCustomerSwtrconsolidated != null) { loCustomerSwtrconsolidated.Close(); }
                if (loCustomerSwtrtradaccpoa != null) { loCustomerSwtrtradaccpoa.Close(); }
                if (loCustomerSwtrportfolio != null) { loCustomerSwtrportfolio.Close(); }
                if (loCustomerSwtrglobalnet != null) { loCustomerSwtrglobalnet.Close(); }
                if (loCustomerSwtrglobaltotal != null) { loCustomerSwtrglobaltotal.Close(); }
                if (loCustomerSwtrIPbc != null) { loCustomerSwtrIPbc.Close(); }
                if (loCustomerSwtrIPconsolidated != null) { loCustomerSwtrIPconsolidated.Close(); }
                if (loCustomerSwtrIPtradaccpoa != null) { loCustomerSwtrIPtradaccpoa.Close(); }
                if (loCustomerSwtrIPportfolio != null) { loCustomerSwtrIPportfolio.Close(); }
                if (loCustomerSwtrIPglobalnet != null) { loCustomerSwtrIPglobalnet.Close(); }
                if (loCustomerSwtrIPglobaltotal != null) { loCustomerSwtrIPglobaltotal.Close(); }
                loCustomerSwtr?.Dispose();
                loCustomerSwtrconsolidated?.Dispose();
                loCustomerSwtrtradaccpoa?.Dispose();
                loCustomerSwtrportfolio?.Dispose();
                loCustomerSwtrglobalnet?.Dispose();
                loCustomerSwtrglobaltotal?.Dispose();
                loCustomerSwtrIPbc?.Dispose();
                loCustomerSwtrIPconsolidated?.Dispose();
                loCustomerSwtrIPtradaccpoa?.Dispose();
                loCustomerSwtrIPportfolio?.Dispose();
                loCustomerSwtrIPglobalnet?.Dispose();
                loCustomerSwtrIPglobaltotal?.Dispose();

                // The message combines the exception text, this method's name from reflection and
                // lcOutput. It starts with "Error in :", which is the prefix the success check
                // looks for.
                loLdcommon.gcErrormessage = "Error in :" + loErr.Message + Environment.NewLine
                                               + "In Method :" + MethodInfo.GetCurrentMethod().Name
                                               + "/r/n In Line : " + lcOutput;
                // WriteToErrorLog receives the category "Errors", the stack trace, the composed
                // message and gcFirmnumber.
                loLdcommon.WriteToErrorLog("Errors", loErr.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "",
                    "");


                // The shared connection on loLdcommon is closed if it is open and then set to
                // null, so later users of loLdcommon find gcConn null.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) loLdcommon.gcConn.Close();
                loLdcommon.gcConn = null;


            }
        }

        #endregion

    }
}
