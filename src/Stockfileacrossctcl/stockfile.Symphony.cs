/*
 * Exports stock rows from a DataTable into pipe-delimited text files: one US and one SG file for
 * each Livemrktid value and, when tnIpaddress is 1, one extra pair of aging files that spans all
 * markets. Every path it creates is appended to the caller's tblSymphonyFilename, with whilecount
 * 0 for US or aging files and 1 for SG files. Rows are written only when Intstockfilesr is 18 and
 * the trimmed version control is "LIVE". After each US/SG pair is closed, and for the aging pair
 * at the end, the lines written and the file size are reported through setUserImportFilesstat.
 * Success or failure is reported in loLdcommon.gcErrormessage; exceptions are not rethrown.
 */
namespace Stockfileacrossctcl
{
    using System;
    using System.Data;
    using BLL;
    using System.IO;
    public  partial class stockfile:BllDisposable
    {
        #region "ACROSS"
        /// <summary>
        /// tblSymphonydetails must have at least one row, and rows with the same Livemrktid must be
        /// adjacent, because StreamWriter(path) truncates an existing file. A market that shows up
        /// again later would have its earlier lines erased. tcPathname is joined to the file name
        /// with no separator, so it must end in one. For example, Livemrktid " 7 " gives tcPathname
        /// + "Symphony_7_US_" + tdPoadate as yyyy-MM-dd + ".txt". tblSymphonyFilename needs the
        /// columns filenameout and whilecount.
        /// </summary>
        public void Symphonyfilewrite(Ldcommon.ldclasslibrary loLdcommon, DataTable tblSymphonydetails, string tcSymphonyversioncontrol, double tnAboveage, DateTime tdPoadate,
         int tnIpaddress, string tcPathname, ref DataTable tblSymphonyFilename,string tcExchangeOperation)
        {
            // Each writer starts as null so that both the normal cleanup and the catch block can
            // tell which files were actually opened.
            StreamWriter loSw, loLightbladeAgingRaw, loSwsg, loLightbladeAgingsgRaw;
           
            // lnRowcount and lnSrowcount count US and SG lines for the current market and are
            // reset at each market change.
            long lnRowcount = 0;
            long lnLrowcount = 0;
            // lnLgrowcount and lnLrowcount count lines in the aging files, which stay open for the
            // whole run, so they are never reset.
            long lnSrowcount = 0;
            long lnLgrowcount = 0;
            loSw = null;
            loSwsg = null;
            loLightbladeAgingRaw = null;
            loLightbladeAgingsgRaw = null;
            try
            {
                string lcstockfilename = "", lcstockfilenamesg = "", lclightbladeagingfilename, lclightbladeagingfilenamesg;

                // Reading Rows[0] throws on an empty table, and control goes to the catch block
                // before any file is created.
                lcstockfilename = tcPathname + "Symphony_" + System.Convert.ToString(tblSymphonydetails.Rows[0]["Livemrktid"]).Trim() + "_US_" + tdPoadate.ToString("yyyy-MM-dd") + ".txt";
                lcstockfilenamesg = tcPathname + "Symphony_" + System.Convert.ToString(tblSymphonydetails.Rows[0]["Livemrktid"]).Trim() + "_SG_" + tdPoadate.ToString("yyyy-MM-dd") + ".txt";
                DataRow loDatarow;
                // The paths are added to the caller's table before the writers are opened. If an
                // open fails, the caller's table still lists a path for a file that may not exist.
                loDatarow = tblSymphonyFilename.NewRow();
                loDatarow["filenameout"] = lcstockfilename;
                loDatarow["whilecount"] = 0;
                tblSymphonyFilename.Rows.Add(loDatarow);

                loDatarow = tblSymphonyFilename.NewRow();
                loDatarow["filenameout"] = lcstockfilenamesg;
                loDatarow["whilecount"] = 1;
                tblSymphonyFilename.Rows.Add(loDatarow);

                lclightbladeagingfilename = "";
                lclightbladeagingfilenamesg = "";
                // Only when tnIpaddress is 1 is a single date-stamped aging pair created; it has
                // no market id in its name and collects US and SG lines from every market.
                if (tnIpaddress == 1)
                {
                    lclightbladeagingfilename = tcPathname + "LightbladeStockAging_" + tdPoadate.ToString("yyyy-MM-dd") + ".txt";
                    lclightbladeagingfilenamesg = tcPathname + "LightbladeStockAgingsg_" + tdPoadate.ToString("yyyy-MM-dd") + ".txt";

                    loDatarow = tblSymphonyFilename.NewRow();
                    loDatarow["filenameout"] = lclightbladeagingfilename;
                    loDatarow["whilecount"] = 0;
                    tblSymphonyFilename.Rows.Add(loDatarow);

                    loDatarow = tblSymphonyFilename.NewRow();
                    loDatarow["filenameout"] = lclightbladeagingfilenamesg;
                    loDatarow["whilecount"] = 1;
                    tblSymphonyFilename.Rows.Add(loDatarow);
                    // StreamWriter(path) creates the file or overwrites it, so a rerun on the same
                    // tdPoadate replaces earlier output.
                    loLightbladeAgingRaw = new StreamWriter(lclightbladeagingfilename);
                    loLightbladeAgingsgRaw = new StreamWriter(lclightbladeagingfilenamesg);

                }


                loSw = new StreamWriter(lcstockfilename);
                loSwsg = new StreamWriter(lcstockfilenamesg);
                // intRowcount is the total row count of the whole input and is passed as the input
                // count in every statistics call, even though each file covers only one market.
                long intRowcount = tblSymphonydetails.Rows.Count;
                // The comparison uses the untrimmed id while the file names use the trimmed one.
                // Two ids that differ only by spaces therefore reopen, and so truncate, the same
                // path.
                string concodevalue = System.Convert.ToString(tblSymphonydetails.Rows[0]["Livemrktid"]);
                int intloop;
                for (intloop = 0; intloop <= tblSymphonydetails.Rows.Count - 1; intloop++)
                {
                    // On a change of market, the current US/SG pair is closed, its statistics are
                    // logged, the per-market counters are reset, and a new pair is opened and
                    // registered.
                    if (concodevalue != System.Convert.ToString(tblSymphonydetails.Rows[intloop]["Livemrktid"]))
                    {
                        // The writers are closed before FileInfo.Length is read so that buffered
                        // lines are flushed and the reported size matches the file contents.
                        if (loSw != null) { loSw.Close(); }
                        if (loSwsg != null) { loSwsg.Close(); }
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "", lcstockfilename + "-" + tcSymphonyversioncontrol, "", "", 0, intRowcount, lnRowcount, new FileInfo(lcstockfilename).Length, File.GetLastWriteTime(lcstockfilename), 0, 0.0);
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "", lcstockfilenamesg + "-" + tcSymphonyversioncontrol, "", "", 0, intRowcount, lnSrowcount, new FileInfo(lcstockfilenamesg).Length, File.GetLastWriteTime(lcstockfilenamesg), 0, 0.0);
                        concodevalue = System.Convert.ToString(tblSymphonydetails.Rows[intloop]["Livemrktid"]);
                        lnRowcount = 0;
                        lnSrowcount = 0;

                        lcstockfilename = tcPathname + "Symphony_" + System.Convert.ToString(tblSymphonydetails.Rows[intloop]["Livemrktid"]).Trim() + "_US_" + tdPoadate.ToString("yyyy-MM-dd") + ".txt";
                        lcstockfilenamesg = tcPathname + "Symphony_" + System.Convert.ToString(tblSymphonydetails.Rows[intloop]["Livemrktid"]).Trim() + "_SG_" + tdPoadate.ToString("yyyy-MM-dd") + ".txt";

                        loSw = new StreamWriter(lcstockfilename);
                        loSwsg = new StreamWriter(lcstockfilenamesg);

                        loDatarow = tblSymphonyFilename.NewRow();
                        loDatarow["filenameout"] = lcstockfilename;
                        loDatarow["whilecount"] = 0;
                        tblSymphonyFilename.Rows.Add(loDatarow);

                        loDatarow = tblSymphonyFilename.NewRow();
                        loDatarow["filenameout"] = lcstockfilenamesg;
                        loDatarow["whilecount"] = 1;
                        tblSymphonyFilename.Rows.Add(loDatarow);
                    }
                    // Rows that fail this filter or the LIVE check below still count toward
                    // intRowcount and can still trigger a market change, so they can produce empty
                    // files.
                    if (System.Convert.ToInt16(tblSymphonydetails.Rows[intloop]["Intstockfilesr"]) == 18)
                    {
                        if (tcSymphonyversioncontrol.Trim() == "LIVE")
                        {
                            double lnPrice = System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["Npanetamt"]);
                            double lnDiscountpercentage = System.Math.Round(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["nbasecost"]), 2);
                            double lnFinalprice;
                            if (System.Convert.ToInt32(tblSymphonydetails.Rows[intloop]["agelmonths"]) >= tnAboveage && tnAboveage != 0)
                            {
                                if (System.Convert.ToInt16(tblSymphonydetails.Rows[intloop]["Ingapstockonly"]) == 0)
                                {
                                    lnFinalprice = System.Math.Round(0.01, 2);
                                }
                                else
                                {
                                    lnFinalprice = System.Math.Round(1 - System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["cDisc_pert"]), 2);
                                }
                            }
                            else
                            {
                                lnFinalprice = System.Math.Round((1 - System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["cDisc_pert"])), 2);
                            }

                            // Each stock value is floored before testing, so a row with usa 0.4
                            // and ind 0.9 floors to 0 and 0 and is skipped.
                            if (System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originusastock"])) != 0 || System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originindstock"])) != 0)
                            {
                                // The US line is cItemNo|cUPC|floor(usa)+floor(ind)|nFeedprice.
                                // For example, usa 3.7 and ind 2.2 write a quantity of 5.
                                loSw.WriteLine(
                                        tblSymphonydetails.Rows[intloop]["cItemNo"].ToString().Trim() + "|" +
                                        System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cUPC"]) + "|" +
                                        System.Convert.ToString(System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originusastock"])) + System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originindstock"])))
                                        + "|" + System.Convert.ToString(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["nFeedprice"]))
                                        );

                                lnRowcount = lnRowcount + 1;

                                if (tnIpaddress == 1)
                                {

                                    // The aging US line is an exact copy of the US line, written
                                    // only when the aging files were opened.
                                    loLightbladeAgingRaw.WriteLine(
                                                    tblSymphonydetails.Rows[intloop]["cItemNo"].ToString().Trim() + "|" +
                                                    System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cUPC"]) + "|" +
                                                    System.Convert.ToString(System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originusastock"])) + System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originindstock"])))
                                                    + "|" + System.Convert.ToString(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["nFeedprice"]))
                                                    );

                                    lnLrowcount = lnLrowcount + 1;

                                }
                            }
                            
                            
                            // The SG file is decided independently of the US test, so one row can
                            // go to the US file, the SG file, both or neither.
                            if (System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originsgstock"])) != 0)
                            {
                                // The SG line is cItemNo|alt code|alt desc|floor(sg)|nFeedprice.
                                // When the trimmed cAltupc is non-empty, it supplies the code and
                                // cAltdesc supplies the description. Otherwise the code comes from
                                // the trimmed cAltitemno and the description is empty.
                                loSwsg.WriteLine(
                                        tblSymphonydetails.Rows[intloop]["cItemNo"].ToString().Trim() + "|" +
                                        (!string.IsNullOrEmpty(System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltupc"]).Trim()) ? System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltupc"]).Trim() : System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltitemno"]).Trim()) + "|" +
                                        (!string.IsNullOrEmpty(System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltupc"]).Trim()) ? System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltdesc"]) : "") + "|" +
                                        System.Convert.ToString(System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originsgstock"])))
                                        + "|" + System.Convert.ToString(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["nFeedprice"]))
                                        );
                                // lnSrowcount feeds the SG statistics call for the current market.
                                lnSrowcount = lnSrowcount + 1;

                                if (tnIpaddress == 1)
                                {

                                    // The aging SG line repeats the SG line exactly.
                                    loLightbladeAgingsgRaw.WriteLine(
                                                    tblSymphonydetails.Rows[intloop]["cItemNo"].ToString().Trim() + "|" +
                                                    (!string.IsNullOrEmpty(System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltupc"]).Trim()) ? System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltupc"]).Trim() : System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltitemno"]).Trim()) + "|" +
                                                    (!string.IsNullOrEmpty(System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltupc"]).Trim()) ? System.Convert.ToString(tblSymphonydetails.Rows[intloop]["cAltdesc"]) : "") + "|" +
                                                    System.Convert.ToString(System.Math.Floor(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["originsgstock"])))
                                                    + "|" + System.Convert.ToString(System.Convert.ToDouble(tblSymphonydetails.Rows[intloop]["nFeedprice"]))
                                                    );

                                    lnLgrowcount = lnLgrowcount + 1;

                                }
                            }
                        }
                    }
                }
                // The last market's pair is never closed inside the loop, so it is closed here and
                // its statistics are logged just after.
                if (loSw != null) { loSw.Close(); }
                if (loLightbladeAgingRaw != null) { loLightbladeAgingRaw.Close(); }
                if (loSwsg != null) { loSwsg.Close(); }
                if (loLightbladeAgingsgRaw != null) { loLightbladeAgingsgRaw.Close(); }
                // This logs the final market pair; earlier pairs were logged at their market
                // change.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "", lcstockfilename + "-" + tcSymphonyversioncontrol, "", "", 0, intRowcount, lnRowcount, new FileInfo(lcstockfilename).Length, File.GetLastWriteTime(lcstockfilename), 0, 0.0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "", lcstockfilenamesg + "-" + tcSymphonyversioncontrol, "", "", 0, intRowcount, lnSrowcount, new FileInfo(lcstockfilenamesg).Length, File.GetLastWriteTime(lcstockfilenamesg), 0, 0.0);



                // The aging files get one statistics entry each, covering the lines written across
                // all markets.
                if (tnIpaddress == 1)
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "", lclightbladeagingfilename + "-" + tcSymphonyversioncontrol, "", "", 0, intRowcount, lnLrowcount, new FileInfo(lclightbladeagingfilename).Length, File.GetLastWriteTime(lclightbladeagingfilename), 0, 0.0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "", lclightbladeagingfilenamesg + "-" + tcSymphonyversioncontrol, "", "", 0, intRowcount, lnLgrowcount, new FileInfo(lclightbladeagingfilenamesg).Length, File.GetLastWriteTime(lclightbladeagingfilenamesg), 0, 0.0);
                }
                // Dispose after Close releases the writers, and setting them to null keeps later
                // checks from reusing closed instances.
                if (loSw != null) loSw.Dispose();
                if (loLightbladeAgingRaw != null) loLightbladeAgingRaw.Dispose();
                if (loSwsg != null) loSwsg.Dispose();
                if (loLightbladeAgingsgRaw != null) loLightbladeAgingsgRaw.Dispose();
                loSw = null; loLightbladeAgingRaw = null; loSwsg = null;loLightbladeAgingsgRaw = null;
                tblSymphonydetails = null;
                // An existing message that already starts with "Error:" is kept rather than
                // replaced by the success text.
                if (!(loLdcommon.gcErrormessage.StartsWith("Error:")))
                {
                    loLdcommon.gcErrormessage = "Success: On Successful execution Records Exported to file.";
                }

            }

            catch (Exception ex)
            {
                string errorline = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        errorline = ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6);
                    }
                }
                // Closing here releases the file handles, but any file already written stays on
                // disk with partial content.
                if (loSw != null) { loSw.Close(); }
                if (loLightbladeAgingRaw != null) { loLightbladeAgingRaw.Close(); }
                if (loSwsg != null) { loSwsg.Close(); }
                if (loLightbladeAgingsgRaw != null) { loLightbladeAgingsgRaw.Close(); }
                if (loSw != null) loSw.Dispose();
                if (loLightbladeAgingRaw != null) loLightbladeAgingRaw.Dispose();
                if (loSwsg != null) loSwsg.Dispose();
                if (loLightbladeAgingsgRaw != null) loLightbladeAgingsgRaw.Dispose();
                // The message starts with "Error:", which is the prefix the success check above
                // looks for.
                loLdcommon.gcErrormessage = "Error:" + ex.Message + System.Environment.NewLine + "FunctionName:" + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine + "line no:" + errorline;
                // The error is logged under the "StockfileACROSS" source with the firm number from
                // loLdcommon.
                loLdcommon.WriteToErrorLog("StockfileACROSS", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", "");
                // The shared connection on loLdcommon is closed on failure, so a caller that
                // reuses it must reopen it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
            }
        }


        #endregion

    }
}
