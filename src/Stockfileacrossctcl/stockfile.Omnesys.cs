/*
 * Turns the rows of tblOmnesysdetails into pipe-delimited text files. Each FORMNO group gets a set
 * of seven files. When tnIpaddress is 1, a second set of seven files also collects lines from
 * every group. Rows are read in table order. When FORMNO changes, the current group's files are
 * closed, logged through setUserImportFilesstat with their line counts, and reopened under the new
 * FORMNO. Each row passes shared filters and is then written in one of three layouts, chosen by
 * the version code N, C or R. Every file path is added to tblOmnesysFilename, and an exception
 * inside the main block closes the writers, stores an error message and closes the shared
 * connection.
 */
using System;
using System.Data;
using System.IO;
using BLL;
using System.Text.RegularExpressions;

namespace Stockfileacrossctcl
{
    public partial class stockfile : BllDisposable
    {
        /// <summary>
        /// Produces files, rows appended to tblOmnesysFilename and a message in
        /// loLdcommon.gcErrormessage; nothing is returned. tblOmnesysdetails must have at least one
        /// row, with rows grouped by FORMNO. tblOmnesysFilename must already have FILENAME and
        /// FILETYPE columns. tnIpaddress 1 turns on the mirror files. tnFirstoperation and
        /// tnSecondoperation only shape file names. Failures inside the try are caught, not
        /// rethrown, so callers learn about them only from gcErrormessage.
        /// </summary>
        public void Omnesysfilewrite(Ldcommon.ldclasslibrary loLdcommon, DataTable tblOmnesysdetails, string tcOmnesysversioncontrol, double tnAboveage, int tnIgnoreCashapprovedscrip, DateTime tdPoadate, int tnIpaddress, string tcPathname, string tcExportdatafor, ref DataTable tblOmnesysFilename, int tnFirstoperation, int tnSecondoperation, string tcMembercode, string tcExchangeOperation)
        {
            // The writers are declared before the try so the catch block can reach them. It closes
            // whichever ones were opened before the failure and skips those still null.
            StreamWriter loFormfile = null;
            StreamWriter loCfile = null;
            StreamWriter loUponfile = null;
            StreamWriter loExcessfile = null;
            StreamWriter loUponfirstfile = null;
            StreamWriter loUponsecondfile = null;
            StreamWriter loGt0file = null;
            // The five writers starting here, plus loIpgt0file, stay null unless tnIpaddress is 1.
            // Every later write to them sits behind the same tnIpaddress check, and every close
            // sits behind a null check.
            StreamWriter loIpgt0file = null;
            StreamWriter loIpuponfile = null;
            StreamWriter loIpexcessfile = null;
            StreamWriter loIpupon2file = null;
            StreamWriter loIpexcess2file = null;
            StreamWriter loIpupon2firstfile = null;
            StreamWriter loIpupon2secondfile = null;
            // Fixed once for the whole run. An exchange operation other than B (after trimming)
            // sends CDPL lines to the second-operation file instead of the first. A null
            // tcExchangeOperation throws on this trim before the try, so the catch below does not
            // record that failure.
            bool lbRecordfiltered = false;

            if (tcExchangeOperation.Trim() != "B")
            {
                lbRecordfiltered = true;
            }

            try
            {
                // These seven counters count the data lines written to the current group's seven
                // files, not the header line each file starts with. They are logged and then reset
                // to zero at every FORMNO change.
                long lnUponrecords = 0;
                long lnExcessrecords = 0;
                long lnUponcasherecords = 0;
                long lnExcesscasherecords = 0;
                long lnOutofpoarecords = 0;
                long lnOutofpoashares = 0;
                long lnGreaterthanzerorecords = 0;
                // These counters belong to the IP files. Those files stay open across all FORMNO
                // groups, so these counts are never reset and cover the whole table when they are
                // logged once at the end.
                long lnIpadddressadduponrecords = 0;
                long lnIpadddressexcessrecords = 0;
                long lnIpadddressexcesscasherecords = 0;
                long lnIpadddressexcessshares = 0;
                long lnIpadddressaddoperation1 = 0;
                long lnIpadddressoutofpoarecords = 0;
                long lnIpadddressgreaterthanzerorecords = 0;

                string lcFileloc = string.Empty;
                string lcFileloc1 = string.Empty;
                string lcFileloc2 = string.Empty;
                string lcFileloc3 = string.Empty;
                string lcFileloc4 = string.Empty;
                string lcFileloc5 = string.Empty;
                string lcFileloc6 = string.Empty;

                // Each name joins the output folder, the first row's trimmed FORMNO, a suffix and
                // the POA date as eight digits (ddMMyyyy). For example, FORMNO "F1 " with suffix C
                // gives F1C followed by the date and .txt. Reading Rows[0] throws on an empty
                // table, and the catch turns that into an error message.
                lcFileloc = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + tdPoadate.ToString("ddMMyyyy") + ".txt";
                lcFileloc1 = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "C" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                lcFileloc2 = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "UPON" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                lcFileloc3 = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "EXCESS" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                // The two operation numbers only go into these two names. For example, 1 and 2
                // give F1UPON1_ and F1UPON2_ before the date. If the numbers are equal, both names
                // are the same path, and opening the second writer fails while the first still
                // holds the file.
                lcFileloc4 = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "UPON" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                lcFileloc5 = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "UPON" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                lcFileloc6 = tcPathname + "\\" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "GT0" + tdPoadate.ToString("ddMMyyyy") + ".txt";

                // The seven names are recorded in the caller's table before any file is opened, so
                // a failure while opening still leaves these rows behind. FILETYPE 0 marks the
                // plain FORMNO file and the other six get 1.
                DataRow row = null;
                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc;
                row["FILETYPE"] = 0;
                tblOmnesysFilename.Rows.Add(row);

                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc1;
                row["FILETYPE"] = 1;
                tblOmnesysFilename.Rows.Add(row);

                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc2;
                row["FILETYPE"] = 1;
                tblOmnesysFilename.Rows.Add(row);

                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc3;
                row["FILETYPE"] = 1;
                tblOmnesysFilename.Rows.Add(row);

                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc4;
                row["FILETYPE"] = 1;
                tblOmnesysFilename.Rows.Add(row);

                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc5;
                row["FILETYPE"] = 1;
                tblOmnesysFilename.Rows.Add(row);

                row = tblOmnesysFilename.NewRow();
                row["FILENAME"] = lcFileloc6;
                row["FILETYPE"] = 1;
                tblOmnesysFilename.Rows.Add(row);

                string lcUpone = string.Empty;
                string lcExcess = string.Empty;
                string lcUpone2 = string.Empty;
                string lcExcess2 = string.Empty;
                string lcUpone2_1 = string.Empty;
                string lcUpone2_2 = string.Empty;
                string lcGt0 = string.Empty;

                // IP file names carry no FORMNO except the GT0 one, which takes the first row's
                // FORMNO. That is why one set of IP files can take lines from every group without
                // being reopened.
                if (tnIpaddress == 1)
                {
                    lcUpone = tcPathname + "\\UponIPADDDRESS" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                    lcExcess = tcPathname + "\\ExcessIPADDDRESS" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                    lcUpone2 = tcPathname + "\\UPON2IPADDDRESS" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                    lcExcess2 = tcPathname + "\\EXCESS2IPADDDRESS" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                    lcUpone2_1 = tcPathname + "\\UPON2IPADDDRESS" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                    lcUpone2_2 = tcPathname + "\\UPON2IPADDDRESS" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                    lcGt0 = tcPathname + "\\IPADDDRESS" + tblOmnesysdetails.Rows[0]["FORMNO"].ToString().Trim() + "GT0" + tdPoadate.ToString("ddMMyyyy") + ".txt";

                    // The same registration as for the group files: the IP Upon file gets FILETYPE
                    // 0 and the other six IP files get 1. These seven rows are added once per
                    // call.
                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcUpone;
                    row["FILETYPE"] = 0;
                    tblOmnesysFilename.Rows.Add(row);

                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcExcess;
                    row["FILETYPE"] = 1;
                    tblOmnesysFilename.Rows.Add(row);

                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcUpone2;
                    row["FILETYPE"] = 1;
                    tblOmnesysFilename.Rows.Add(row);

                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcExcess2;
                    row["FILETYPE"] = 1;
                    tblOmnesysFilename.Rows.Add(row);

                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcUpone2_1;
                    row["FILETYPE"] = 1;
                    tblOmnesysFilename.Rows.Add(row);

                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcUpone2_2;
                    row["FILETYPE"] = 1;
                    tblOmnesysFilename.Rows.Add(row);

                    row = tblOmnesysFilename.NewRow();
                    row["FILENAME"] = lcGt0;
                    row["FILETYPE"] = 1;
                    tblOmnesysFilename.Rows.Add(row);

                    // Each writer is created and immediately given a header line.
                    // StreamWriter(path) overwrites an existing file with the same name, so
                    // rerunning for the same date replaces earlier output.
                    loIpuponfile = new StreamWriter(lcUpone);
                    loIpuponfile.WriteLine("UPON");
                    loIpexcessfile = new StreamWriter(lcExcess);
                    // The header of the excess IP file depends on the version code. Only R gives
                    // the REMAT wording; N, C and any other code give the plain header.
                    if (tcOmnesysversioncontrol.Trim() == "R")
                    {
                        loIpexcessfile.WriteLine("EXCESS REMAT");
                    }
                    else
                    {
                        loIpexcessfile.WriteLine("EXCESS");
                    }
                    // The UPON2 IP file also switches its header on R. The remaining IP headers
                    // below are fixed whatever the version code.
                    loIpupon2file = new StreamWriter(lcUpone2);
                    if (tcOmnesysversioncontrol.Trim() == "R")
                    {
                        loIpupon2file.WriteLine("UPON 2 REMAT");
                    }
                    else
                    {
                        loIpupon2file.WriteLine("UPON");
                    }
                    loIpexcess2file = new StreamWriter(lcExcess2);
                    loIpexcess2file.WriteLine("EXCESS");
                    loIpupon2firstfile = new StreamWriter(lcUpone2_1);
                    loIpupon2firstfile.WriteLine("UPON OPERATION1");
                    loIpupon2secondfile = new StreamWriter(lcUpone2_2);
                    loIpupon2secondfile.WriteLine("UPON OPERATION2");
                    loIpgt0file = new StreamWriter(lcGt0);
                    loIpgt0file.WriteLine("EXCESS REMAT");
                }

                // The group files are opened after the IP files. If one of these opens throws, the
                // IP writers already opened are still closed by the catch.
                loFormfile = new StreamWriter(lcFileloc);
                loFormfile.WriteLine("UPON");
                loCfile = new StreamWriter(lcFileloc1);
                // The C file and the UPON file change their header text when the version code is
                // R. The header is written before any data lines, so it is always the first line
                // of the file.
                if (tcOmnesysversioncontrol.Trim() == "R")
                {
                    loCfile.WriteLine("EXCESS REMAT");
                }
                else
                {
                    loCfile.WriteLine("EXCESS");
                }
                loUponfile = new StreamWriter(lcFileloc2);
                if (tcOmnesysversioncontrol.Trim() == "R")
                {
                    loUponfile.WriteLine("UPON 2 REMAT");
                }
                else
                {
                    loUponfile.WriteLine("UPON");
                }
                loExcessfile = new StreamWriter(lcFileloc3);
                loExcessfile.WriteLine("EXCESS");
                loUponfirstfile = new StreamWriter(lcFileloc4);
                loUponfirstfile.WriteLine("UPON OPERATION1");
                loUponsecondfile = new StreamWriter(lcFileloc5);
                loUponsecondfile.WriteLine("UPON OPERATION2");
                loGt0file = new StreamWriter(lcFileloc6);
                loGt0file.WriteLine("EXCESS REMAT");

                // This is the row count of the whole table, and every group's log entries pass it.
                // It is not the size of the group being logged.
                long lnRowcount = tblOmnesysdetails.Rows.Count;
                // Tracks the current group. The comparison below uses the untrimmed FORMNO text,
                // while the file names use the trimmed value.
                string lcFormnowalue = Convert.ToString(tblOmnesysdetails.Rows[0]["FORMNO"]);
                for (int lnCounter = 0; (lnCounter <= tblOmnesysdetails.Rows.Count - 1); lnCounter++)
                {
                    // A FORMNO change ends the current group. Rows must arrive grouped by FORMNO:
                    // if a value reappears after another group, its files are reopened, and the
                    // new StreamWriter overwrites what the earlier rows wrote.
                    if (lcFormnowalue != Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]))
                    {
                        // Closing flushes any buffered text to disk. This must happen before
                        // FileInfo.Length and File.GetLastWriteTime are read below, or the logged
                        // sizes would miss unflushed lines. The IP writers stay open through group
                        // changes.
                        if (loFormfile != null)
                        {
                            loFormfile.Close();
                        }

                        if (loCfile != null)
                        {
                            loCfile.Close();
                        }

                        if (loUponfile != null)
                        {
                            loUponfile.Close();
                        }

                        if (loExcessfile != null)
                        {
                            loExcessfile.Close();
                        }

                        if (loUponfirstfile != null)
                        {
                            loUponfirstfile.Close();
                        }

                        if (loUponsecondfile != null)
                        {
                            loUponsecondfile.Close();
                        }

                        if (loGt0file != null)
                        {
                            loGt0file.Close();
                        }

                        // There is one log entry per closed file. Each records the path tagged
                        // with the version code, the total row count, that file's data-line count
                        // for the finished group, the file size and its last write time.
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnUponrecords, new FileInfo(lcFileloc).Length, File.GetLastWriteTime(lcFileloc), 0, 0d);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc1 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnExcessrecords, new FileInfo(lcFileloc1).Length, File.GetLastWriteTime(lcFileloc1), 0, 0d);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc2 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnUponcasherecords, new FileInfo(lcFileloc2).Length, File.GetLastWriteTime(lcFileloc2), 0, 0d);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc3 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnExcesscasherecords, new FileInfo(lcFileloc3).Length, File.GetLastWriteTime(lcFileloc3), 0, 0d);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc4 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnOutofpoarecords, new FileInfo(lcFileloc4).Length, File.GetLastWriteTime(lcFileloc4), 0, 0d);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc5 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnOutofpoashares, new FileInfo(lcFileloc5).Length, File.GetLastWriteTime(lcFileloc5), 0, 0d);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc6 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnGreaterthanzerorecords, new FileInfo(lcFileloc6).Length, File.GetLastWriteTime(lcFileloc6), 0, 0d);

                        // Switches the tracked group to this row's FORMNO before the counters are
                        // reset and the next set of files is opened, so the current row is counted
                        // in the new group.
                        lcFormnowalue = Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]);

                        // The counters go back to zero only after the log calls above have used
                        // them. Moving this reset earlier would log zero lines for every finished
                        // group.
                        lnUponrecords = 0;
                        lnExcessrecords = 0;
                        lnUponcasherecords = 0;
                        lnExcesscasherecords = 0;
                        lnOutofpoarecords = 0;
                        lnOutofpoashares = 0;
                        lnGreaterthanzerorecords = 0;

                        // The names are rebuilt from this row's FORMNO with the same suffixes and
                        // date as the first group, so each group's seven files differ only in the
                        // FORMNO part.
                        lcFileloc = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + tdPoadate.ToString("ddMMyyyy") + ".txt";
                        lcFileloc1 = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + "C" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                        lcFileloc2 = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + "UPON" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                        lcFileloc3 = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + "EXCESS" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                        lcFileloc4 = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + "UPON" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                        lcFileloc5 = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + "UPON" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyyyy") + ".txt";
                        lcFileloc6 = tcPathname + "\\" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["FORMNO"]).Trim() + "GT0" + tdPoadate.ToString("ddMMyyyy") + ".txt";

                        // The new group's writers are opened with the same header rules as the
                        // first set, so every group file starts with the same header line for a
                        // given version code.
                        loFormfile = new StreamWriter(lcFileloc);
                        loFormfile.WriteLine("UPON");
                        loCfile = new StreamWriter(lcFileloc1);
                        if (tcOmnesysversioncontrol.Trim() == "R")
                        {
                            loCfile.WriteLine("EXCESS REMAT");
                        }
                        else
                        {
                            loCfile.WriteLine("EXCESS");
                        }
                        loUponfile = new StreamWriter(lcFileloc2);
                        if (tcOmnesysversioncontrol.Trim() == "R")
                        {
                            loUponfile.WriteLine("UPON 2 REMAT");
                        }
                        else
                        {
                            loUponfile.WriteLine("UPON");
                        }
                        loExcessfile = new StreamWriter(lcFileloc3);
                        loExcessfile.WriteLine("EXCESS");
                        loUponfirstfile = new StreamWriter(lcFileloc4);
                        loUponfirstfile.WriteLine("UPON OPERATION1");
                        loUponsecondfile = new StreamWriter(lcFileloc5);
                        loUponsecondfile.WriteLine("UPON OPERATION2");
                        loGt0file = new StreamWriter(lcFileloc6);
                        loGt0file.WriteLine("EXCESS REMAT");

                        // Only the seven new group paths are added here; the IP paths were
                        // registered once before the loop. A reappearing FORMNO adds its paths to
                        // the table a second time.
                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc;
                        row["FILETYPE"] = 0;
                        tblOmnesysFilename.Rows.Add(row);

                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc1;
                        row["FILETYPE"] = 1;
                        tblOmnesysFilename.Rows.Add(row);

                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc2;
                        row["FILETYPE"] = 1;
                        tblOmnesysFilename.Rows.Add(row);

                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc3;
                        row["FILETYPE"] = 1;
                        tblOmnesysFilename.Rows.Add(row);

                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc4;
                        row["FILETYPE"] = 1;
                        tblOmnesysFilename.Rows.Add(row);

                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc5;
                        row["FILETYPE"] = 1;
                        tblOmnesysFilename.Rows.Add(row);

                        row = tblOmnesysFilename.NewRow();
                        row["FILENAME"] = lcFileloc6;
                        row["FILETYPE"] = 1;
                        tblOmnesysFilename.Rows.Add(row);
                    }

                    // A row reaches the writers only if its TRNTO is 5 and its CLDPBILLOC is zero
                    // or more; any other row only takes part in FORMNO grouping. Convert.ToInt16
                    // and Convert.ToInt64 throw on DBNull or non-numeric text, which aborts the
                    // whole export through the catch.
                    if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["TRNTO"]) == 5)
                    {
                        if (Convert.ToInt64(tblOmnesysdetails.Rows[lnCounter]["CLDPBILLOC"]) >= 0)
                        {
                            // Because && binds tighter than ||, this reads as (RENNC is 0 and the
                            // flag is 1) or the flag is 0. Flag 0 lets every row through, flag 1
                            // lets only RENNC 0 rows through, and any other flag value lets none
                            // through.
                            if ((Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["RENNC"]) == 0 && tnIgnoreCashapprovedscrip == 1 || tnIgnoreCashapprovedscrip == 0))
                            {
                                // N layout: category B rows go to the plain and C files, other
                                // categories go to the UPON and EXCESS files, and every N row can
                                // also add an operation line and a GT0 line. With a version code
                                // other than N, C or R, the files keep only their headers.
                                if (tcOmnesysversioncontrol.Trim() == "N")
                                {
                                    // lnLogincasheamt is GINV rounded to two decimals; for
                                    // example, 10.456 becomes 10.46. CAFVALUE is read into
                                    // lnCafvalue, and a DBNull in either column throws and ends
                                    // the export.
                                    double lnCafvalue = Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAFVALUE"]);
                                    double lnCafvalue2 = 0;
                                    double lnLogincasheamt = Math.Round(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GINV"]), 2);

                                    if (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CATEGORY"]) == "B")
                                    {
                                        // lnCafvalue2 is 0.01 when tnAboveage is nonzero, AGE
                                        // reaches it and CASHL is 0. In every other case it is 1 -
                                        // CAP rounded to two places. For example, AGE 70, limit 60
                                        // and CASHL 0 give 0.01, while CAP 0.25 otherwise gives
                                        // 0.75. A tnAboveage of 0 turns the age test off.
                                        if (Convert.ToInt32(tblOmnesysdetails.Rows[lnCounter]["AGE"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["CASHL"]) == 0)
                                            {
                                                lnCafvalue2 = Math.Round(0.01, 2);
                                            }
                                            else
                                            {
                                                lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                            }
                                        }
                                        else
                                        {
                                            lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                        }

                                        // A B row qualifies when floored GAF, BALSCRIPS or DETO,
                                        // or raw INV, is nonzero. Flooring means a GAF of 0.6 on
                                        // its own does not qualify, while INV 0.6 does.
                                        if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]) != 0 || Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) != 0 || Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) != 0)
                                        {
                                            // Rows with NCLDPB 1 or BUYERIND 1 go to the C file,
                                            // and the rest go to the plain file. The second C-file
                                            // check below requires both flags to differ from 1, so
                                            // a single row never produces two C-file lines.
                                            if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPB"]) == 1 || Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["BUYERIND"]) == 1)
                                            {
                                                // The quantity is the sum of the floored BALSCRIPS,
                                                // DETO and GAF, and the line is skipped when that
                                                // sum is zero. For example, 10.7, 2.2 and 3.9 give
                                                // 10 + 2 + 3 = 15, while 2, -2 and 0 give no line.
                                                if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) != 0)
                                                {
                                                    // Fields are the trimmed account code,
                                                    // CTCLTRANSPOANO, the quantity, fixed text,
                                                    // lnCafvalue2 and a ~ terminator. Doubles turned
                                                    // into text this way follow the current culture's
                                                    // decimal separator.
                                                    loCfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]))) + "|||Underlying Shares Open Offer||" + lnCafvalue2 + "|~");
                                                    lnExcessrecords += 1;
                                                    if (tnIpaddress == 1)
                                                    {
                                                        // The IP mirror gets the identical text, with its
                                                        // own counter. The tnIpaddress test matches the one
                                                        // that created the writer, so it is never null here.
                                                        loIpexcessfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]))) + "|||Underlying Shares Open Offer||" + lnCafvalue2 + "|~");
                                                        lnIpadddressexcessrecords += 1;
                                                    }
                                                }
                                            }
                                            else if (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]) != 0)
                                            {
                                                // The plain-file line writes GAF unfloored, then
                                                // INV, or 0 when NCLDPBIND is 1, then lnCafvalue2
                                                // and the fixed tail fields. It is reached only when
                                                // neither flag is 1 and raw GAF or INV is nonzero.
                                                loFormfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) + "|||Underlying Shares Missing|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Convert.ToString(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"])) : "0") + "|" + lnCafvalue2 + "|CL||A|~");
                                                lnUponrecords += 1;
                                                if (tnIpaddress == 1)
                                                {
                                                    loIpuponfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) + "|||Underlying Shares Missing|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Convert.ToString(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"])) : "0") + "|" + lnCafvalue2 + "|CL||A|~");
                                                    lnIpadddressadduponrecords += 1;
                                                }
                                            }
                                        }

                                        // This second C-file check uses CLTADIFF instead of GAF.
                                        // For example, BALSCRIPS 5.9, DETO 0 and CLTADIFF 3.2 give
                                        // 5 + 0 + 3 = 8. It runs even when the qualifying test
                                        // above failed.
                                        if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) != 0)
                                        {
                                            if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPB"]) != 1 && Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["BUYERIND"]) != 1)
                                            {
                                                // Inside this branch BUYERIND is not 1, so the
                                                // floored CLTADIFF is always part of the written
                                                // quantity. The text after the quantity matches the
                                                // earlier C-file layout.
                                                loCfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["BUYERIND"]) != 1 ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) : 0)) + "|||Underlying Shares Open Offer||" + lnCafvalue2 + "|~");
                                                lnExcessrecords += 1;
                                                if (tnIpaddress == 1)
                                                {
                                                    loIpexcessfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["BUYERIND"]) != 1 ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) : 0)) + "|||Underlying Shares Open Offer||" + lnCafvalue2 + "|~");
                                                    lnIpadddressexcessrecords += 1;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Non-B rows compute lnCafvalue2 with the same age, CASHL
                                        // and CAP rule as category B, so the same example values
                                        // give the same 0.01 or 0.75.
                                        if (Convert.ToInt32(tblOmnesysdetails.Rows[lnCounter]["AGE"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["CASHL"]) == 0)
                                            {
                                                lnCafvalue2 = Math.Round(0.01, 2);
                                            }
                                            else
                                            {
                                                lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                            }
                                        }
                                        else
                                        {
                                            lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                        }

                                        // Starts at 0 and is added into the excess quantity and
                                        // its test below. Nothing in this branch assigns it
                                        // another value.
                                        double lnNoncafvalue = 0;

                                        // A non-B row yields an UPON file line when floored GAF or
                                        // raw INV is nonzero. CLTATYPE S chooses the quantity
                                        // layout; any other value, including an empty cell,
                                        // chooses the Rem layout.
                                        if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]) != 0)
                                        {
                                            if (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CLTATYPE"]) == "S")
                                            {
                                                // In the S layout the quantity is floored GAF, or
                                                // raw INV when NCLDPBIND is 1, and the INV field
                                                // then becomes 0. For example, NCLDPBIND 1 with INV
                                                // 40.5 writes 40.5 followed later by 0.
                                                loUponfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]))
                                                + "|||Underlying Shares Missing|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Convert.ToString(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"])) : "0") + "|" + lnCafvalue2 + "|CL||A|~");
                                                // This counter covers UPON file lines from both the
                                                // S and Rem layouts, and it is logged against the
                                                // UPON file of the group.
                                                lnUponcasherecords += 1;
                                                if (tnIpaddress == 1)
                                                {
                                                    // The IP copy of an UPON line goes to the UPON2 IP
                                                    // file and is counted by
                                                    // lnIpadddressexcesscasherecords, which is logged
                                                    // against that file at the end.
                                                    loIpupon2file.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]))
                                                    + "|||Underlying Shares Missing|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Convert.ToString(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"])) : "0") + "|" + lnCafvalue2 + "|CL||A|~");
                                                    lnIpadddressexcesscasherecords += 1;
                                                }
                                            }
                                            else
                                            {
                                                // The Rem layout orders the fields differently: Rem,
                                                // lnCafvalue2, INV (or 0), then floored GAF, or
                                                // floored INV when NCLDPBIND is 1, followed by the
                                                // Close Remat text. A reader of this file must tell
                                                // the two layouts apart by the third field.
                                                loUponfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|Rem|" + lnCafvalue2 + "|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Convert.ToString(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"])) : "0") + "|"
                                                + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) : Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]))) + "||Close Remat||A|~");
                                                lnUponcasherecords += 1;
                                                if (tnIpaddress == 1)
                                                {
                                                    loIpupon2file.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|Rem|" + lnCafvalue2 + "|" + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Convert.ToString(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"])) : "0") + "|"
                                                    + (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["NCLDPBIND"]) != 1 ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) : Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["INV"]))) + "||Close Remat||A|~");
                                                    lnIpadddressexcesscasherecords += 1;
                                                }
                                            }
                                        }

                                        // The excess quantity is floored BALSCRIPS plus floored
                                        // DETO plus floored CLTADIFF plus lnNoncafvalue. For
                                        // example, 4.8, 1.1 and -0.5 give 4 + 1 - 1 = 4. A zero
                                        // total writes nothing.
                                        if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) + lnNoncafvalue != 0)
                                        {
                                            loExcessfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) + lnNoncafvalue) + "|||Underlying Shares Open Offer||" + lnCafvalue2 + "|~");
                                            lnExcesscasherecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                // The IP copy goes to the EXCESS2 IP file and is
                                                // counted by lnIpadddressexcessshares.
                                                loIpexcess2file.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["BALSCRIPS"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) + lnNoncafvalue) + "|||Underlying Shares Open Offer||" + lnCafvalue2 + "|~");
                                                lnIpadddressexcessshares += 1;
                                            }
                                        }
                                    }

                                    // Any N row, whatever its category, adds a CDPL line when
                                    // floored CDPL is nonzero. lbRecordfiltered, fixed before the
                                    // loop, picks the first- or second-operation file for the
                                    // entire run.
                                    if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) != 0)
                                    {
                                        if (lbRecordfiltered == false)
                                        {
                                            // Fields are the account, IEO, then ISINCODE, or
                                            // SCRIPCODE when ISINCODE is blank. ISINNAME is
                                            // written only alongside an ISINCODE. Then come
                                            // floored CDPL and CDPCLEXCHOLDERC with two decimals
                                            // ("{0:0.00}" turns 1234.5 into 1234.50), and a fixed
                                            // run of mostly empty fields with two zeros and a ~
                                            // end.
                                            loUponfirstfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + string.Format("{0:0.00}", Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||A||NA||||||||||||||0|||||||||||||||||||||||0|~");
                                            // Counts lines written to the first-operation file.
                                            // That count is logged with the file built from
                                            // tnFirstoperation.
                                            lnOutofpoarecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2firstfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + string.Format("{0:0.00}", Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||A||NA||||||||||||||0|||||||||||||||||||||||0|~");
                                                lnIpadddressaddoperation1 += 1;
                                            }
                                        }
                                        else
                                        {
                                            // The second-operation file gets the same layout. Its
                                            // count is kept in lnOutofpoashares, which is logged
                                            // against the file named from tnSecondoperation.
                                            loUponsecondfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + string.Format("{0:0.00}", Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||A||NA||||||||||||||0|||||||||||||||||||||||0|~");
                                            lnOutofpoashares += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2secondfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + string.Format("{0:0.00}", Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||A||NA||||||||||||||0|||||||||||||||||||||||0|~");
                                                lnIpadddressoutofpoarecords += 1;
                                            }
                                        }
                                    }

                                    // A GT0 line is written whenever raw GAF is nonzero. GAF goes
                                    // out through Convert.ToString without flooring, so 2.5 stays
                                    // 2.5. The C and R layouts do not write to the GT0 files.
                                    if (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) != 0)
                                    {
                                        loGt0file.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["GAF"]) + "||A|~");
                                        lnGreaterthanzerorecords += 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loIpgt0file.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["GAF"]) + "||A|~");
                                            lnIpadddressgreaterthanzerorecords += 1;
                                        }
                                    }
                                }
                                else if (tcOmnesysversioncontrol.Trim() == "C")
                                {
                                    // C layout: qualifying rows go to the plain file, S rows with
                                    // a CLTADIFF also go to the EXCESS file, and CDPL rows go to
                                    // the operation files. In this layout the C, UPON and GT0
                                    // files keep only their header lines.
                                    double lnCafvalue = Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAFVALUE"]);
                                    double lnCafvalue2 = 0;
                                    double lnLogincasheamt = Math.Round(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GINV"]), 2);

                                    // lnCafvalue2 follows the same rule as in the N layout, but
                                    // here it is applied to every row without a category split.
                                    if (Convert.ToInt32(tblOmnesysdetails.Rows[lnCounter]["AGE"]) >= tnAboveage && tnAboveage != 0)
                                    {
                                        if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["CASHL"]) == 0)
                                        {
                                            lnCafvalue2 = Math.Round(0.01, 2);
                                        }
                                        else
                                        {
                                            lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                        }
                                    }
                                    else
                                    {
                                        lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                    }

                                    // A C row qualifies when any of six quantities is nonzero.
                                    // Unlike the N layout, these are tested raw, so a NETQTY of
                                    // 0.3 alone is enough.
                                    if (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["MARGINQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) != 0)
                                    {
                                        // S rows put floor(NETQTY + PLEDGEQTY) in the third field
                                        // and B rows put 0; B rows instead fill CLTADIFF and
                                        // floor(NETQTY) further along. For example, S with NETQTY
                                        // 100.6 and PLEDGEQTY 20 writes 120. BUYSELL values other
                                        // than S or B get 0 in all three places. The line ends
                                        // with SEGMENT and has no ~.
                                        loFormfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "S" ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"])).ToString() : "0") + "||" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]) + "|" + lnCafvalue2 + "||"
                                            + (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "B" ? Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) : 0) + "|" + lnLogincasheamt + "|" + (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "B" ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"])).ToString() : "0") + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SEGMENT"]));
                                        // Counts plain-file lines for the group. The IP copy below
                                        // uses the same text and its own lifetime counter.
                                        lnUponrecords += 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loIpuponfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "S" ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"])).ToString() : "0") + "||" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]) + "|" + lnCafvalue2 + "||"
                                                + (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "B" ? Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) : 0) + "|" + lnLogincasheamt + "|" + (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "B" ? Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"])).ToString() : "0") + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SEGMENT"]));
                                            lnIpadddressadduponrecords += 1;
                                        }
                                    }

                                    // An EXCESS line needs BUYSELL S and a nonzero raw CLTADIFF.
                                    // It writes floored CLTADIFF (7.9 becomes 7), lnCafvalue2,
                                    // lnLogincasheamt and SEGMENT.
                                    if (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "S" && Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) != 0)
                                    {
                                        loExcessfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) + "||" + lnCafvalue2 + "|" + lnLogincasheamt + "||" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SEGMENT"]));
                                        lnExcesscasherecords += 1;
                                        if (tnIpaddress == 1)
                                        {
                                            loIpexcess2file.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"])) + "||" + lnCafvalue2 + "|" + lnLogincasheamt + "||" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SEGMENT"]));
                                            lnIpadddressexcessshares += 1;
                                        }
                                    }

                                    // C layout CDPL lines floor CDPCLEXCHOLDERC and add the
                                    // per-unit ratio with two decimals. For example, CDPL 100 and
                                    // CDPCLEXCHOLDERC 250 write 250 and then 2.50. The ratio is 0
                                    // when CDPL is exactly zero, and the line ends with || rather
                                    // than ~.
                                    if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) != 0)
                                    {
                                        if (lbRecordfiltered == false)
                                        {
                                            loUponfirstfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                + string.Format("{0:0.00}", (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]))) + "||");
                                            lnOutofpoarecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2firstfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                    + string.Format("{0:0.00}", (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]))) + "||");
                                                lnIpadddressaddoperation1 += 1;
                                            }
                                        }
                                        else
                                        {
                                            // Same line sent to the second-operation file when the
                                            // exchange operation is not B, counted by
                                            // lnOutofpoashares.
                                            loUponsecondfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                + string.Format("{0:0.00}", (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]))) + "||");
                                            lnOutofpoashares += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2secondfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                    + string.Format("{0:0.00}", (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]))) + "||");
                                                lnIpadddressoutofpoarecords += 1;
                                            }
                                        }
                                    }
                                }
                                else if (tcOmnesysversioncontrol.Trim() == "R")
                                {
                                    // R layout: S rows go to the plain and C files, other rows go
                                    // to the UPON file, and CDPL rows go to the operation files.
                                    // In this layout the EXCESS and GT0 files get only their
                                    // headers.
                                    double lnCafvalue = Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAFVALUE"]);
                                    double lnCafvalue2 = 0;
                                    double lnLogincasheamt = Math.Round(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GINV"]), 2);

                                    // BUYSELL is compared exactly, so S in any other case or with
                                    // padding falls into the non-S branch below.
                                    if (Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["BUYSELL"]) == "S")
                                    {
                                        if (Convert.ToInt32(tblOmnesysdetails.Rows[lnCounter]["AGE"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["CASHL"]) == 0)
                                            {
                                                lnCafvalue2 = Math.Round(0.01, 2);
                                            }
                                            else
                                            {
                                                lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                            }
                                        }
                                        else
                                        {
                                            lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                        }

                                        // An R sell row qualifies when NETQTY, DETO, CLTADIFF,
                                        // PLEDGEQTY, MARGINQTY or GAF is nonzero. These are tested
                                        // raw, as in the C layout.
                                        if (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["MARGINQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) != 0)
                                        {
                                            // Math.Floor wraps the whole sum, with DETO floored on
                                            // its own first. For example, NETQTY 10.5, DETO 2.7,
                                            // CLTADIFF 0.4 and PLEDGEQTY 1 give 10.5 + 2 + 0.4 + 1
                                            // = 13.9, written as 13. MARGINQTY and GAF - SOLDQTY
                                            // each appear twice; GAF 50 and SOLDQTY 20 give 30|30.
                                            // HAIRCUT comes last.
                                            loFormfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]))
                                                + "|||Underlying Shares Missing|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]) + "|" + lnCafvalue2 + "|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["MARGINQTY"]) + "|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["MARGINQTY"]) + "|" + lnLogincasheamt + "|"
                                                + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"])) + "|" + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"])) + "||" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["HAIRCUT"]));
                                            // Counts R plain-file lines. The same counter is used
                                            // for the N and C plain-file lines, because only one
                                            // layout runs per call.
                                            lnUponrecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpuponfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]))
                                                    + "|||Underlying Shares Missing|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["PLEDGEQTY"]) + "|" + lnCafvalue2 + "|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["MARGINQTY"]) + "|" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["MARGINQTY"]) + "|" + lnLogincasheamt + "|"
                                                    + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"])) + "|" + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"])) + "||" + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["HAIRCUT"]));
                                                lnIpadddressadduponrecords += 1;
                                            }
                                        }

                                        // A nonzero raw SOLDQTY adds a C-file line with floored
                                        // SOLDQTY, independent of whether the plain-file line
                                        // above was written.
                                        if (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"]) != 0)
                                        {
                                            loCfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"])) + "||");
                                            lnExcessrecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpexcessfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["SOLDQTY"])) + "||");
                                                lnIpadddressexcessrecords += 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Rows whose BUYSELL is not S get lnCafvalue2 from the
                                        // same rule, though the UPON layout below does not write
                                        // it.
                                        if (Convert.ToInt32(tblOmnesysdetails.Rows[lnCounter]["AGE"]) >= tnAboveage && tnAboveage != 0)
                                        {
                                            if (Convert.ToInt16(tblOmnesysdetails.Rows[lnCounter]["CASHL"]) == 0)
                                            {
                                                lnCafvalue2 = Math.Round(0.01, 2);
                                            }
                                            else
                                            {
                                                lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                            }
                                        }
                                        else
                                        {
                                            lnCafvalue2 = Math.Round(1 - Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CAP"]), 2);
                                        }

                                        // Non-S rows qualify on NETQTY, DETO, CLTADIFF or GAF.
                                        // PLEDGEQTY and MARGINQTY are not tested here.
                                        if (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) != 0 || Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"]) != 0)
                                        {
                                            // The line opens with [ and E when the trimmed SERIES
                                            // starts with EQ, otherwise O. PadRight(2) stops
                                            // Substring from throwing on short values: "E" becomes
                                            // "E " and maps to O. SERIES itself is written
                                            // untrimmed, and the quantity is floor(NETQTY +
                                            // floor(DETO) + CLTADIFF + GAF).
                                            loUponfile.WriteLine("[" + (tblOmnesysdetails.Rows[lnCounter]["SERIES"].ToString().Trim().PadRight(2, ' ').Substring(0, 2) == "EQ" ? "E" : "O") + "|" + tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SERIES"]) + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|"
                                                + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "|"
                                                + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) + "|");
                                            // Counts UPON file lines for the group. The IP copy is
                                            // counted by lnIpadddressexcesscasherecords, as in the
                                            // N layout.
                                            lnUponcasherecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2file.WriteLine("[" + (tblOmnesysdetails.Rows[lnCounter]["SERIES"].ToString().Trim().PadRight(2, ' ').Substring(0, 2) == "EQ" ? "E" : "O") + "|" + tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SERIES"]) + "|" + Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["CTCLTRANSPOANO"]) + "|"
                                                    + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "|"
                                                    + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["NETQTY"]) + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["DETO"])) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CLTADIFF"]) + Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["GAF"])) + "|");
                                                lnIpadddressexcesscasherecords += 1;
                                            }
                                        }
                                    }

                                    // R layout CDPL lines match the C layout except that the ratio
                                    // uses default double formatting. For example, 250 / 100 is
                                    // written as 2.5, and 1 / 3 gets many digits rather than two.
                                    if (Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) != 0)
                                    {
                                        if (lbRecordfiltered == false)
                                        {
                                            loUponfirstfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||");
                                            lnOutofpoarecords += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2firstfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                    + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||");
                                                lnIpadddressaddoperation1 += 1;
                                            }
                                        }
                                        else
                                        {
                                            // The second-operation variant is chosen by the same
                                            // lbRecordfiltered flag and counted by
                                            // lnOutofpoashares.
                                            loUponsecondfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||");
                                            lnOutofpoashares += 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loIpupon2secondfile.WriteLine(tblOmnesysdetails.Rows[lnCounter]["CLTACCODE"].ToString().Trim() + "|IEO|" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["SCRIPCODE"]).Trim() : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) + "||" + (string.IsNullOrEmpty(Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINCODE"]).Trim()) ? "" : Convert.ToString(tblOmnesysdetails.Rows[lnCounter]["ISINNAME"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||" + Math.Floor(Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"])) + "||"
                                                    + (Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"]) == 0 ? 0 : Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPCLEXCHOLDERC"]) / Convert.ToDouble(tblOmnesysdetails.Rows[lnCounter]["CDPL"])) + "||");
                                                lnIpadddressoutofpoarecords += 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // After the loop, the last group's files and all IP files are closed. This again
                // comes before the logging below, so sizes and write times include every buffered
                // line.
                if (loFormfile != null)
                {
                    loFormfile.Close();
                }

                // The IP writers are null when tnIpaddress is not 1, which is why each close is
                // guarded.
                if (loIpuponfile != null)
                {
                    loIpuponfile.Close();
                }

                if (loCfile != null)
                {
                    loCfile.Close();
                }

                if (loIpexcessfile != null)
                {
                    loIpexcessfile.Close();
                }

                if (loUponfile != null)
                {
                    loUponfile.Close();
                }

                if (loIpupon2file != null)
                {
                    loIpupon2file.Close();
                }

                if (loExcessfile != null)
                {
                    loExcessfile.Close();
                }

                if (loIpexcess2file != null)
                {
                    loIpexcess2file.Close();
                }

                if (loUponfirstfile != null)
                {
                    loUponfirstfile.Close();
                }

                if (loIpupon2firstfile != null)
                {
                    loIpupon2firstfile.Close();
                }

                if (loUponsecondfile != null)
                {
                    loUponsecondfile.Close();
                }

                if (loIpupon2secondfile != null)
                {
                    loIpupon2secondfile.Close();
                }

                // The GT0 writers close last. After this, no writer still holds a file open, so
                // the FileInfo reads below see complete files.
                if (loGt0file != null)
                {
                    loGt0file.Close();
                }

                if (loIpgt0file != null)
                {
                    loIpgt0file.Close();
                }

                //####################### LAST FILE WRITING ################################
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnUponrecords, new FileInfo(lcFileloc).Length, File.GetLastWriteTime(lcFileloc), 0, 0d);
                // Together with the call above it, these log the last FORMNO group. The counters
                // and the lcFileloc names still hold that group's values, because the loop only
                // updates them on a FORMNO change.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc1 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnExcessrecords, new FileInfo(lcFileloc1).Length, File.GetLastWriteTime(lcFileloc1), 0, 0d);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc2 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnUponcasherecords, new FileInfo(lcFileloc2).Length, File.GetLastWriteTime(lcFileloc2), 0, 0d);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc3 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnExcesscasherecords, new FileInfo(lcFileloc3).Length, File.GetLastWriteTime(lcFileloc3), 0, 0d);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc4 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnOutofpoarecords, new FileInfo(lcFileloc4).Length, File.GetLastWriteTime(lcFileloc4), 0, 0d);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc5 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnOutofpoashares, new FileInfo(lcFileloc5).Length, File.GetLastWriteTime(lcFileloc5), 0, 0d);
                loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcFileloc6 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnGreaterthanzerorecords, new FileInfo(lcFileloc6).Length, File.GetLastWriteTime(lcFileloc6), 0, 0d);

                //##################### IPADDDRESS EXPORT FILE LAST WRITING ##########################
                if (tnIpaddress == 1)
                {
                    // The IP files are logged once, with counts accumulated over every group and
                    // the total row count. lcUpone and the other IP names are filled only when
                    // tnIpaddress is 1, which is why this block has the same guard.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcUpone + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressadduponrecords, new FileInfo(lcUpone).Length, File.GetLastWriteTime(lcUpone), 0, 0d);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcExcess + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressexcessrecords, new FileInfo(lcExcess).Length, File.GetLastWriteTime(lcExcess), 0, 0d);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcUpone2 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressexcesscasherecords, new FileInfo(lcUpone2).Length, File.GetLastWriteTime(lcUpone2), 0, 0d);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcExcess2 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressexcessshares, new FileInfo(lcExcess2).Length, File.GetLastWriteTime(lcExcess2), 0, 0d);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcUpone2_1 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressaddoperation1, new FileInfo(lcUpone2_1).Length, File.GetLastWriteTime(lcUpone2_1), 0, 0d);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcUpone2_2 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressoutofpoarecords, new FileInfo(lcUpone2_2).Length, File.GetLastWriteTime(lcUpone2_2), 0, 0d);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "INSERT", lcGt0 + "  ver = " + tcOmnesysversioncontrol + "  EXPORT FILE INCLUDED ", "", "", 0, lnRowcount, lnIpadddressgreaterthanzerorecords, new FileInfo(lcGt0).Length, File.GetLastWriteTime(lcGt0), 0, 0d);
                }

                #region Dispose

                // The writers were already closed above, and StreamWriter.Close performs the
                // dispose, so these calls add no further effect. The null-conditional skips
                // writers that were never created.
                loFormfile?.Dispose();
                loCfile?.Dispose();
                loUponfile?.Dispose();
                loExcessfile?.Dispose();
                loUponfirstfile?.Dispose();
                loUponsecondfile?.Dispose();
                loGt0file?.Dispose();
                loIpgt0file?.Dispose();
                loIpuponfile?.Dispose();
                loIpexcessfile?.Dispose();
                loIpupon2file?.Dispose();
                loIpexcess2file?.Dispose();
                loIpupon2firstfile?.Dispose();
                loIpupon2secondfile?.Dispose();
                #endregion
                //---------------------------------------------------------------------------
                loFormfile = null;
                loCfile = null;
                loUponfile = null;
                loExcessfile = null;
                loUponfirstfile = null;
                loUponsecondfile = null;
                loGt0file = null;
                loIpgt0file = null;
                loIpuponfile = null;
                loIpexcessfile = null;
                loIpupon2file = null;
                loIpexcess2file = null;
                loIpupon2firstfile = null;
                loIpupon2secondfile = null;
                // Setting the parameter to null only drops this method's reference; the caller's
                // DataTable and its rows are untouched.
                tblOmnesysdetails = null;

                // A message that already begins with "Interface file" is kept; any other message
                // is replaced with the success text. A null gcErrormessage would throw here and be
                // handled by the catch.
                if (!loLdcommon.gcErrormessage.StartsWith("Interface file"))
                {
                    loLdcommon.gcErrormessage = "Interface file generated";
                }
            }
            catch (Exception ex)
            {
                // The extended text is filled only when the stack trace mentions SavetoDiskfile
                // after its first character. It keeps the trace from six characters after the
                // first "at" onward.
                string lcErrormessage_Extended = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "SavetoDiskfile"))
                {
                    if (Regex.Match(ex.StackTrace, "SavetoDiskfile").Index > 0)
                    {
                        lcErrormessage_Extended = ex.StackTrace.Substring(ex.StackTrace.IndexOf("at", 0) + 6);
                    }
                }

                // Writers opened before the failure are closed so their files are released.
                // Writers still null are skipped, and closing one that was already closed at a
                // group change does not throw.
                if (loFormfile != null)
                {
                    loFormfile.Close();
                }

                if (loIpuponfile != null)
                {
                    loIpuponfile.Close();
                }

                if (loCfile != null)
                {
                    loCfile.Close();
                }

                if (loIpexcessfile != null)
                {
                    loIpexcessfile.Close();
                }

                if (loUponfile != null)
                {
                    loUponfile.Close();
                }

                if (loIpupon2file != null)
                {
                    loIpupon2file.Close();
                }

                if (loExcessfile != null)
                {
                    loExcessfile.Close();
                }

                if (loIpexcess2file != null)
                {
                    loIpexcess2file.Close();
                }

                if (loUponfirstfile != null)
                {
                    loUponfirstfile.Close();
                }

                if (loIpupon2firstfile != null)
                {
                    loIpupon2firstfile.Close();
                }

                if (loUponsecondfile != null)
                {
                    loUponsecondfile.Close();
                }

                if (loIpupon2secondfile != null)
                {
                    loIpupon2secondfile.Close();
                }

                if (loGt0file != null)
                {
                    loGt0file.Close();
                }

                if (loIpgt0file != null)
                {
                    loIpgt0file.Close();
                }


                // These mirror the success path. Each writer has been closed above, so the
                // null-conditional dispose only covers the remaining null cases.
                loFormfile?.Dispose();
                loCfile?.Dispose();
                loUponfile?.Dispose();
                loExcessfile?.Dispose();
                loUponfirstfile?.Dispose();
                loUponsecondfile?.Dispose();
                loGt0file?.Dispose();
                loIpgt0file?.Dispose();
                loIpuponfile?.Dispose();
                loIpexcessfile?.Dispose();
                loIpupon2file?.Dispose();
                loIpexcess2file?.Dispose();
                loIpupon2firstfile?.Dispose();
                loIpupon2secondfile?.Dispose();

                // The stored message joins a fixed prefix, the exception message, a line break,
                // the current method name via reflection and the extended stack text. Callers only
                // see this string, because the exception does not propagate.
                loLdcommon.gcErrormessage = "eInter/Inter/Thirdparty_Pendingscripexportin.." + ex.Message + Environment.NewLine + " Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  Extended = " + lcErrormessage_Extended;
                // Writes the error log entry with the stack trace, the message built above and the
                // firm number held by loLdcommon.
                loLdcommon.WriteToErrorLog("LdOmnesysFileExportCtrl", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", "");


                // Closes the shared connection if it is still open, so a failed export leaves it
                // closed for the caller.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }
        }
    }
}
