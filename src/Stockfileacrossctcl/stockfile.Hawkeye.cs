/*
 * Builds four comma-separated export files from one DataTable of scrip rows, in two passes that
 * apply the same filters. The first pass only counts the rows each file will take, because those
 * counts are part of the file names. The names are then added to tblHkFilename and the writers are
 * opened with their headers. The second pass writes the lines and counts them again. After the
 * writers are closed, each file's size, last write time and line count are reported through
 * loLdcommon.setUserImportFilesstat. Any exception closes the writers, sets gcErrormessage, writes
 * the error log and closes an open connection, and is not rethrown.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using Ldcommon;
using BLL;


namespace Stockfileacrossctcl
{
    /* Marker_Name : BLL_017
	 Purpose : Generates the hawkeye, buy, max buy and spooning export files
*/
    public partial class stockfile : BllDisposable
    {
        /* Marker_Name : BLL_0171
		 Purpose : Generates the hawkeye, buy, max buy and spooning export files
		 Parameters : 
					[1] loLdcommon			>Ldcommon Object for error handling, import file status and the db connection
					[2] tblHawkeye			>Non empty datatable to be used for computations
					[3] tcHawkeyeversioncontrol	>Version name; rows are written only when it is Hawkeye, it is also written into the import file status
					[4] tnAboveage			>Notional days limit, 0 switches it off
					[5] tnIgnoreCashapprovedscrip	>If 1, only the scrips whose stkapprovedscrip is 0 are taken
					[6] tnCostaverageprice		>If any of [6] to [9] is 1, the quantity is written to the max buy file, else the average broker price
					[7] tnGlobalaverageprice
					[8] tnPortfolioprice
					[9] tnGlobalnetaverage
					[10] tdPoadate			>Date used in the file names
					[11] tcPathname			>Folder in which the files are written
					[12] tcExportdatafor		>Not used
					[13] tblHkFilename			>Datatable of the format fsgridcol,fsgridval to which the generated file names are added
					[14] tnFirstoperation		>Not used
		 Return : 
						- Writes the files and adds their names to tblHkFilename; errors are set in loLdcommon.gcErrormessage and the error log
		 Algorithm: 
					1)Counts the entries for the hawkeye, buy, max buy and spooning files
					2)Builds the file names from the path, master no, counts and tdPoadate and adds them to tblHkFilename
					3)Opens the files and writes the headers
					4)For each row with scripcode != 16, quantity >= 0 and an allowed approval status
							type D rows go to the hawkeye file, other rows to the buy file
							rows with a cost average price go to the spooning file
							rows with a debit max buy go to the max buy file
					5)Closes the files and records the import file status for each of them
		Date Created : 13 Jan 2015
        */
        public void Hawkeyefilewrite(ldclasslibrary loLdcommon, DataTable tblHawkeye, string tcHawkeyeversioncontrol,
            double tnAboveage, int tnIgnoreCashapprovedscrip, int tnCostaverageprice, int tnGlobalaverageprice,
            int tnPortfolioprice, int tnGlobalnetaverage, DateTime tdPoadate, string tcPathname, string tcExportdatafor,
            ref DataTable tblHkFilename, int tnFirstoperation)
        {
            // Declared outside the try so the catch block can close whichever writers were already
            // open when an exception happened.
            StreamWriter loHwriter = null;
            StreamWriter loBwriter = null;
            StreamWriter loMbwriter = null;
            StreamWriter loVwriter = null;

            try
            {
                // Per-file line counts. Both passes reuse these four variables, so the filters of
                // the two loops must stay identical or the counts in the names will not match the
                // contents.
                long lnHawkeyecount = 0;
                long lnBuyCount = 0;
                long lnMaxBuycount = 0;
                long lnVolWriteCount = 0;

                // Total input rows, skipped rows included. It is reported as the record count for
                // every file in the import status.
                long lnRecordcount = tblHawkeye.Rows.Count;

                string lcHfilename = String.Empty;
                string lcBuyfilename = String.Empty;
                string lcMBuyfilename = String.Empty;
                string lcVolWritefilename = String.Empty;
                string lcVolconfilename = String.Empty;

                DataRow loRow1;
                //1)Count the entries for the Hawkeye,Buy,MaxBuy and Spooning files
                for (int lnRowvar = 0; lnRowvar <= tblHawkeye.Rows.Count - 1; lnRowvar++)
                {
                    // Rows with scripcode 16 are left out of every file. Convert.ToInt16 throws on
                    // a DBNull or out-of-range value, which sends the whole call to the catch
                    // block.
                    if (Convert.ToInt16(tblHawkeye.Rows[lnRowvar][("scripcode")]) != 16)
                    {
                        // Rows with a negative quantity are skipped for all four files.
                        if (Convert.ToInt64(tblHawkeye.Rows[lnRowvar][("quantity")]) >= 0)
                        {
                            // With tnIgnoreCashapprovedscrip 1, only rows whose stkapprovedscrip
                            // is 0 pass; with 0, every row passes. Any other value, for example 2,
                            // lets no row pass. stkapprovedscrip is converted even when the flag
                            // is 0, so a bad value there still throws.
                            if ((Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["stkapprovedscrip"]) == 0 && tnIgnoreCashapprovedscrip == 1)
                                    || tnIgnoreCashapprovedscrip == 0)
                            {
                                // The comparison is case-sensitive after trimming. For any other
                                // version text nothing is counted or written, yet the files are
                                // still created with only their headers and with zero counts in
                                // their names.
                                if (tcHawkeyeversioncontrol.Trim() == "Hawkeye")
                                {
                                    // Convert.ToString turns a DBNull type into an empty string,
                                    // so such rows take the buy branch, not the hawkeye one.
                                    if (Convert.ToString(tblHawkeye.Rows[lnRowvar]["type"]) == "D")
                                    {
                                        // Math.Floor applies only to exceededmrg. A value of 0.7
                                        // floors to 0 and does not count on its own, while -0.3
                                        // floors to -1 and does count. exceededbrw, credit,
                                        // varmarginrate and debitmaxbuy count when they are
                                        // non-zero at all.
                                        if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])) != 0
                                                ||
                                                (
                                                    (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]) != 0
                                            || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"]) != 0
                                            || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"]) != 0
                                            || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"]) != 0)
                                                )
                                            )
                                        {
                                            lnHawkeyecount = lnHawkeyecount + 1;
                                        }
                                    }
                                    else
                                    {
                                        // Same inclusion test as the type D branch, applied here
                                        // to rows of every other type for the buy file.
                                        if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])) != 0
                                            || (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]) != 0
                                            || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"]) != 0
                                            || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"]) != 0
                                            || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"]) != 0))
                                        {
                                            // Both branches add one to the buy count, so type C
                                            // and any other non-D type are treated alike.
                                            if (Convert.ToString(tblHawkeye.Rows[lnRowvar]["type"]) == "C")
                                            {
                                                lnBuyCount = lnBuyCount + 1;
                                            }
                                            else
                                            {
                                                lnBuyCount = lnBuyCount + 1;
                                            }
                                        }
                                    }

                                    // costaverageprice is floored, so 0.9 counts as zero and is
                                    // left out of the spooning file, while 1.2 or -0.5 is counted.
                                    // This check and the max buy one below ignore type and the
                                    // inclusion test above, so one row can be counted for several
                                    // files.
                                    if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["costaverageprice"])) != 0)
                                    {
                                        lnVolWriteCount = lnVolWriteCount + 1;
                                    }

                                    // Unlike the inclusion test, debitmaxbuy is floored here. A
                                    // value of 0.5 makes a row count for the hawkeye or buy file
                                    // but not for the max buy file.
                                    if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"])) != 0)
                                    {
                                        lnMaxBuycount = lnMaxBuycount + 1;
                                    }
                                }
                            }
                        }
                    }
                }
                //Compute the Hawkeye,Buy,MaxBuy,Volume and Spooning file names
                lcHfilename = tcPathname + "\\"
                        + Convert.ToString(tblHawkeye.Rows[0]["masterno"]).Trim()
                        + "hawkeye-" + lnHawkeyecount.ToString() + "-"
                        + tdPoadate.ToString("ddMMyyyy") + ".txt";

                // Every name is built from the folder, the trimmed masterno of the first row and
                // tdPoadate as ddMMyyyy with no separators. For masterno "A1" and 3 buy rows this
                // gives tcPathname\A1buyfile-3-<ddMMyyyy>.txt. Rows[0] needs a non-empty table; an
                // empty one throws while building the names and ends in the catch block.
                lcBuyfilename = tcPathname + "\\"
                                 + Convert.ToString(tblHawkeye.Rows[0]["masterno"]).Trim()
                                 + "buyfile-"
                                 + lnBuyCount.ToString() + "-"
                                 + tdPoadate.ToString("ddMMyyyy") + ".txt";

                lcMBuyfilename = tcPathname + "\\"
                         + Convert.ToString(tblHawkeye.Rows[0]["masterno"]).Trim()
                                 + "maxbuyfile-"
                                 + lnMaxBuycount.ToString()
                                 + "-" + tdPoadate.ToString("ddMMyyyy") + ".txt";

                // This name has no count part, unlike the other four.
                lcVolWritefilename = tcPathname + "\\"
                        + Convert.ToString(tblHawkeye.Rows[0]["masterno"]).Trim()
                                 + "volbasedpricefile-"
                         + tdPoadate.ToString("ddMMyyyy") + ".txt";

                lcVolconfilename = tcPathname + "\\"
                         + Convert.ToString(tblHawkeye.Rows[0]["masterno"]).Trim()
                                 + "spooning-"
                                 + lnVolWriteCount.ToString() + "-" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                //Put the Hawkeye files into tblhkfilename
                //this will be used to display the files that are generated in the command button file


                loRow1 = null;
                // The names are added before any file is opened, so they stay in tblHkFilename
                // even if opening or writing fails later.
                loRow1 = tblHkFilename.NewRow();
                loRow1["fsgridcol"] = lcHfilename;
                // The hawkeye entry gets fsgridval 0 and the four others get 1.
                loRow1["fsgridval"] = 0;
                tblHkFilename.Rows.Add(loRow1);
                loRow1 = tblHkFilename.NewRow();
                loRow1["fsgridcol"] = lcBuyfilename;
                loRow1["fsgridval"] = 1;
                tblHkFilename.Rows.Add(loRow1);

                loRow1 = tblHkFilename.NewRow();
                loRow1["fsgridcol"] = lcMBuyfilename;
                loRow1["fsgridval"] = 1;
                tblHkFilename.Rows.Add(loRow1);

                loRow1 = tblHkFilename.NewRow();
                loRow1["fsgridcol"] = lcVolWritefilename;
                loRow1["fsgridval"] = 1;
                tblHkFilename.Rows.Add(loRow1);

                loRow1 = tblHkFilename.NewRow();
                loRow1["fsgridcol"] = lcVolconfilename;
                loRow1["fsgridval"] = 1;
                tblHkFilename.Rows.Add(loRow1);
                //4)Open the files
                loHwriter = new StreamWriter(lcHfilename);
                // StreamWriter(path) creates the file or overwrites one of the same name, so a
                // second run with the same masterno, date and counts replaces the earlier output.
                // The hawkeye and buy files share this header.
                loHwriter.WriteLine("Scripcode,FaceValue,InternalDate,TypesOfCorporateActions CreditAfter+debit,"
                            + "ExceededMargin,ExceededBorrowing, hawkeyeprice");

                loBwriter = new StreamWriter(lcBuyfilename);
                loBwriter.WriteLine("Scripcode,FaceValue,InternalDate,TypesOfCorporateActions CreditAfter+debit,"
                        + "ExceededMargin,ExceededBorrowing, hawkeyeprice");
                // Each max buy line carries four values under these names and then the fixed value
                // 3.4.
                loMbwriter = new StreamWriter(lcMBuyfilename);
                loMbwriter.WriteLine("Scripcode,FaceValue,DebitMaxBuy,Quantity");

                // The spooning file takes the rows selected by costaverageprice and is written
                // under the lcVolconfilename name.
                loVwriter = new StreamWriter(lcVolconfilename);
                loVwriter.WriteLine("Scripcode,"
                            + " Scrip/(Scrip-Fo),"
                            + " Face Value,"
                            + " Balance,"
                            + " Max Int Spread,"
                            + " Bid Product,"
                            + " Master No,"
                            + " Date ");

                // The counts above named the files; the writing pass counts the lines it writes.
                lnHawkeyecount = 0;
                lnBuyCount = 0;
                lnMaxBuycount = 0;
                lnVolWriteCount = 0;
                //write into the hawkeye,buy,maxbuy and spooning files
                for (int lnRowvar = 0; lnRowvar <= tblHawkeye.Rows.Count - 1; lnRowvar++)
                {
                    // Same row filters as the counting loop. Any change here must also be made
                    // there, or the counts in the file names will no longer match the lines
                    // written.
                    if (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["scripcode"]) != 16)
                    {
                        if (Convert.ToInt64(tblHawkeye.Rows[lnRowvar]["quantity"]) >= 0)
                        {
                            if ((Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["stkapprovedscrip"]) == 0 && tnIgnoreCashapprovedscrip == 1)
                        || tnIgnoreCashapprovedscrip == 0)
                            {
                                if (tcHawkeyeversioncontrol.Trim() == "Hawkeye")
                                {
                                    double ldMvalue = Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["hawkeyeprice"]);
                                    double ldMVol = 0;
                                    if (Convert.ToString(tblHawkeye.Rows[lnRowvar]["type"]) == "D")
                                    {
                                        // ldMVol is normally 1 minus volume, rounded to two
                                        // places; for example, volume 0.25 gives 0.75.
                                        // notionalhawk is read only when tnAboveage is non-zero
                                        // and notiondays reaches it, and a value of 0 there sets a
                                        // fixed 0.01. With tnAboveage 10, notiondays 12 and
                                        // notionalhawk 0 the result is 0.01; with notiondays 9 it
                                        // is 1 - volume.
                                        if (Convert.ToInt32(tblHawkeye.Rows[lnRowvar]["notiondays"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["notionalhawk"]) == 0)
                                            {
                                                ldMVol = Math.Round(0.01, 2);
                                            }
                                            else
                                            {
                                                ldMVol = Math.Round(1 - (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["volume"])), 2);
                                            }
                                        }
                                        else
                                        {
                                            ldMVol = Math.Round(1 - (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["volume"])), 2);

                                        }
                                        // The same test as the counting one above, so the file name
                                        // carries the number of lines written.
                                        if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])) != 0
                                       || (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]) != 0
                                       || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"]) != 0
                                       || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"]) != 0
                                       || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"]) != 0))
                                        {
                                            // The third column is floored exceededmrg plus credit,
                                            // varmarginrate and debitmaxbuy, with varmarginrate
                                            // dropped when locked or mobilephone is 1. Example:
                                            // exceededmrg 2.7, credit 10, varmarginrate 5 and
                                            // debitmaxbuy 3 give 20, or 15 when locked is 1. The
                                            // fourth column is exceededbrw, or "0" when locked,
                                            // mobilephone or halted is 1. The fifth is ldMVol,
                                            // followed by a trailing comma. Numbers are formatted
                                            // with the current culture.
                                            loHwriter.WriteLine(tblHawkeye.Rows[lnRowvar]["stkcode"].ToString().Trim() + "," + Convert.ToString(tblHawkeye.Rows[lnRowvar]["faceval"]) +
                                                "," + Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"])
                                                + (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["locked"]) == 1 || Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["mobilephone"]) == 1 ? 0 :
                                                Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"]))
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"])).ToString() +
                                                "," + (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["locked"]) == 1 || Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["mobilephone"]) == 1 || Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["halted"]) == 1 ? "0" :
                                                Convert.ToString(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]))) + "," +
                                                Convert.ToString(ldMVol) + ",");
                                            // Counted only after the line is written, so the count
                                            // in the name equals the lines in the file.
                                            lnHawkeyecount = lnHawkeyecount + 1;
                                        }
                                    }
                                    else
                                    {
                                        // Same ldMVol rule as for type D rows.
                                        if (Convert.ToInt32(tblHawkeye.Rows[lnRowvar]["notiondays"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["notionalhawk"]) == 0)
                                            {
                                                ldMVol = Math.Round(0.01, 2);
                                            }
                                            else
                                            {
                                                ldMVol = Math.Round(1 - (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["volume"])), 2);
                                            }
                                        }
                                        else
                                        {
                                            ldMVol = Math.Round(1 - (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["volume"])), 2);
                                        }
                                        if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])) != 0
                                       || (Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]) != 0
                                       || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"]) != 0
                                       || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"]) != 0
                                       || Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"]) != 0))
                                        {
                                            // The type C branch and the other branch write the
                                            // same line and count it the same way.
                                            if (Convert.ToString(tblHawkeye.Rows[lnRowvar]["type"]) == "C")
                                            {
                                                // Buy lines differ from hawkeye lines in two ways.
                                                // varmarginrate is always added to the third column,
                                                // and exceededbrw is replaced by "0" only when
                                                // halted is 1; locked and mobilephone are not read.
                                                // With the example values above the third column is
                                                // 20 whatever locked holds.
                                                loBwriter.WriteLine(tblHawkeye.Rows[lnRowvar]["stkcode"].ToString().Trim() + "," + Convert.ToString(tblHawkeye.Rows[lnRowvar]["faceval"]) +
                                                "," + Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"])).ToString() +
                                                "," + (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["halted"]) == 1 ? "0" :
                                                Convert.ToString(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]))) + "," + Convert.ToString(ldMVol) + ",");

                                                lnBuyCount = lnBuyCount + 1;

                                            }
                                            else
                                            {
                                                loBwriter.WriteLine(tblHawkeye.Rows[lnRowvar]["stkcode"].ToString().Trim() + "," + Convert.ToString(tblHawkeye.Rows[lnRowvar]["faceval"]) +
                                                "," + Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededmrg"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["credit"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["varmarginrate"])
                                                + Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"])).ToString() +
                                                "," + (Convert.ToInt16(tblHawkeye.Rows[lnRowvar]["halted"]) == 1 ? "0" :
                                                Convert.ToString(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["exceededbrw"]))) + "," + Convert.ToString(ldMVol) + ",");
                                                lnBuyCount = lnBuyCount + 1;
                                            }
                                        }
                                    }
                                    // Runs for every row that passed the filters, whatever its
                                    // type, so one row can also appear in the hawkeye or buy file
                                    // and in the max buy file.
                                    if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["costaverageprice"])) != 0)
                                    {
                                        // The second column is newmasterno when it is non-empty
                                        // after trimming, else partycode. The third column is
                                        // scripcode only in the newmasterno case and empty
                                        // otherwise. Columns four and five are floored
                                        // costaverageprice and creditmaxbuy, so 99.8 and 12.3
                                        // print as 99 and 12. Every line ends with a literal field
                                        // of four single quotes.
                                        loVwriter.WriteLine(tblHawkeye.Rows[lnRowvar]["stkcode"].ToString().Trim() + "," +
                                            (!String.IsNullOrEmpty(Convert.ToString(tblHawkeye.Rows[lnRowvar]["newmasterno"]).Trim()) ? Convert.ToString(tblHawkeye.Rows[lnRowvar]["newmasterno"]).Trim() : Convert.ToString(tblHawkeye.Rows[lnRowvar]["partycode"]).Trim()) +
                                            "," + (!String.IsNullOrEmpty(Convert.ToString(tblHawkeye.Rows[lnRowvar]["newmasterno"]).Trim()) ? Convert.ToString(tblHawkeye.Rows[lnRowvar]["scripcode"]) : "") + "," +
                                            Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["costaverageprice"])).ToString() + "," + Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["creditmaxbuy"])).ToString() + ",''''");
                                        lnVolWriteCount = lnVolWriteCount + 1;
                                    }
                                    if (Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"])) != 0)
                                    {
                                        // The third column is floored debitmaxbuy, so 7.9 prints
                                        // as 7. The fourth is the raw quantity when any of
                                        // tnCostaverageprice, tnGlobalaverageprice,
                                        // tnPortfolioprice or tnGlobalnetaverage is 1. Otherwise
                                        // it is avgbrkprice rounded to two places, so 101.456
                                        // gives 101.46.
                                        loMbwriter.WriteLine(tblHawkeye.Rows[lnRowvar]["stkcode"].ToString().Trim() + "," + Convert.ToString(tblHawkeye.Rows[lnRowvar]["faceval"]) +
                                                "," + Math.Floor(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["debitmaxbuy"])).ToString() + "," +
                                                (tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1 ? Convert.ToString(tblHawkeye.Rows[lnRowvar]["quantity"]) : Convert.ToString(Math.Round(Convert.ToDouble(tblHawkeye.Rows[lnRowvar]["avgbrkprice"]), 2))) +
                                                ",3.4");
                                        lnMaxBuycount = lnMaxBuycount + 1;
                                    }
                                }
                            }
                        }
                    }

                }
                //Close the files
                if (loHwriter != null)
                {
                    // Close flushes the buffered lines to disk. It must run before the status
                    // calls below, which read each file's length and last write time.
                    loHwriter.Close();
                }

                if (loBwriter != null)
                {
                    loBwriter.Close();
                }

                if (loMbwriter != null)
                {
                    loMbwriter.Close();
                }

                if (loVwriter != null)
                {
                    loVwriter.Close();
                }

                // One status record per file. Each record has lnRecordcount as the input total and
                // the second-pass count as the lines written. The stored name is the full path
                // followed by "/hawkeye V", the version text and "b100-0.txt".
                loLdcommon.setUserImportFilesstat(DateTime.Now, "hawkeyecentral", lcHfilename + "/hawkeye V" +
                tcHawkeyeversioncontrol + "b100-0.txt", "", "", 0,
                        lnRecordcount, lnHawkeyecount, new FileInfo(lcHfilename).Length, File.GetLastWriteTime(lcHfilename), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "hawkeyecentral", lcBuyfilename + "/hawkeye V" + tcHawkeyeversioncontrol
                        + "b100-0.txt", "", "", 0, lnRecordcount, lnBuyCount,
                        new FileInfo(lcBuyfilename).Length, File.GetLastWriteTime(lcBuyfilename), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "hawkeyecentral", lcMBuyfilename + "/hawkeye V" + tcHawkeyeversioncontrol
                        + "b100-0.txt", "", "", 0, lnRecordcount, lnMaxBuycount,
                        new FileInfo(lcMBuyfilename).Length, File.GetLastWriteTime(lcMBuyfilename), 0, 0);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "hawkeyecentral", lcVolconfilename + "/hawkeye V" + tcHawkeyeversioncontrol
                        + "b100-0.txt", "", "", 0, lnRecordcount, lnVolWriteCount, new FileInfo(lcVolconfilename).Length,
                        File.GetLastWriteTime(lcVolconfilename), 0, 0);

                // Dispose after Close does no further work on a StreamWriter; the references are
                // then cleared.
                loHwriter?.Dispose();
                loBwriter?.Dispose();
                loMbwriter?.Dispose();
                loVwriter?.Dispose();
                loHwriter = null;
                loBwriter = null;
                loMbwriter = null;
                loVwriter = null;
                // Only the local reference is cleared; the caller's DataTable and its rows are
                // untouched.
                tblHawkeye = null;

                // A message already in gcErrormessage that starts with "-Error" is kept; any other
                // value is replaced with "Success".
                if (!loLdcommon.gcErrormessage.StartsWith("-Error"))
                {
                    loLdcommon.gcErrormessage = "Success";
                }
            }
            catch (Exception ex)
            {
                // lcErrorline stays empty when the stack trace holds no "line <digits>" text.
                String lcErrorline = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @"line \d+").Index > 0)
                    {
                        // Takes everything from six characters past the first "line" in the stack
                        // trace to its end, so the text may include the rest of the trace.
                        lcErrorline = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 6);
                    }
                }
                // Writers already closed in the try block may be closed again here, and Close or
                // Dispose on a closed StreamWriter does not throw. Files opened before the failure
                // stay on disk, holding the lines written up to that point.
                if (loHwriter != null)
                {
                    loHwriter.Close();
                }

                if (loBwriter != null)
                {
                    loBwriter.Close();
                }

                if (loMbwriter != null)
                {
                    loMbwriter.Close();
                }

                if (loVwriter != null)
                {
                    loVwriter.Close();
                }

                loHwriter?.Dispose();
                loBwriter?.Dispose();
                loMbwriter?.Dispose();
                loVwriter?.Dispose();

                // The message always starts with "-Error: ", the prefix the success check above
                // looks for. GetCurrentMethod().Name gives "Hawkeyefilewrite".
                loLdcommon.gcErrormessage = "-Error: " + ex.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name
                        + " Current line number, or occured line no :" + lcErrorline;
                // The exception is not rethrown, so callers learn of the failure only through
                // gcErrormessage and this log entry.
                loLdcommon.WriteToErrorLog("Hawkeyefilewrite", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", "");

                // gcConn is closed only on this failure path and only when it is open.
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
            }
        }
    }
}
