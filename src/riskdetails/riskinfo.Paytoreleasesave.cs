/*
 * Builds a payment export text file from XML payment settings and Oracle lookups. It first checks
 * the open connection, the process bitness and the three XML files. It then loads the two-row bank
 * config, a glref-keyed mastrem table, a bank list, the payment formula rows, the transaction
 * rules and a header-account table. For each formula row with a non-zero net value, it resolves a
 * bank code, a bank account number and a cheque or sequence number, fetches a serial and a payee
 * text, builds four narrations and writes one record line. Cheque counters are kept in the loaded
 * DataTables. loLdcommon's connection and data adapter are shared by every query and are disposed
 * in the finally block.
 */
using BLL;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace riskdetails
{
    public partial class riskinfo : BllDisposable
    {
        /// <summary>
        /// Returns true and sets tcPaymentexportfile to the written file's path on success. On any
        /// failure it returns false with the reason in loLdcommon.gcErrormessage, and
        /// tcPaymentexportfile stays null. tnRtgsgeneratechequeno and tnUsecommonsequence choose
        /// where each row's cheque number comes from, and tnPurpose is written as the last field of
        /// every line.
        /// </summary>
        public bool Paytoreleasesave(string tcPayxmlfile, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters, Ldcommon.ldclasslibrary loLdcommon, string tcPayformulaxmlfile, string tcPaytrfxmlfile, string tcFilepath, string tcExchangecode, DateTime tdVoucherdate, string tcNarrationline1, string tcNarrationline2, string tcNarrationline3, string tcNarrationline4, out string tcPaymentexportfile, int tnRtgsgeneratechequeno, int tnUsecommonsequence, int tnPurpose)
        {
            // Declared before the try so the catch block can log the last SQL text that was built.
            string lcSqlcommand = string.Empty;
            // An out parameter must be assigned on every path, so it starts as null and is set
            // only just before the successful return.
            tcPaymentexportfile = null;
            // Held outside the try so every failure path, including the catch, can close a writer
            // that is already open.
            StreamWriter tw = null;
            DataTable loRegi_Ds, loDatasetmastrem, loDatasetbanks, loDatasetmoludef, loDatasetTrtrul, loDd;
            int lnSerial;
            string lcExpfilepath;
            string lcEdifilename;
            DataTable loUnitno;
            string lcFilename;
            OracleCommand loCommand;
            try
            {
                // Every query below runs on this shared connection, so it must already be open.
                // This return does not close anything itself, but the finally block still disposes
                // the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection Not Open , Pl. check";
                    return false;
                }
                // Only a 32-bit process running on a 64-bit OS is rejected. On a 32-bit OS this
                // whole check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "This application has been built on a 64 bit Operating System. It will not run on a 32 bit Operating System. Hence Cannot process gstr1 files.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return false;
                    }
                }

                // The three files are checked in turn, and the first missing one stops the export
                // before any file is read.
                if (File.Exists(tcPayxmlfile) == false)
                {
                    loLdcommon.gcErrormessage = "Payment Export Config File " + tcPayxmlfile + " Not Found. Contact Helpdesk.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }

                if (File.Exists(tcPayformulaxmlfile) == false)
                {
                    loLdcommon.gcErrormessage = "Payment Export Formula File " + tcPayformulaxmlfile + " Not Found. Contact Helpdesk.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }

                if (File.Exists(tcPaytrfxmlfile) == false)
                {
                    loLdcommon.gcErrormessage = "Payment Transaction File " + tcPaytrfxmlfile + " Not Found. Contact Helpdesk.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }

                // The config XML is read into a single table whose two rows act as the two default
                // bank sources. Row 0 serves Ccollectvouchno 1 or 2, and row 1 serves every other
                // code. A file giving one row or three rows is rejected below.
                loRegi_Ds = new DataTable();
                XmlReadMode loXmlMode = loRegi_Ds.ReadXml(tcPayxmlfile);
                if (loRegi_Ds.Rows.Count != 2)
                {
                    loLdcommon.gcErrormessage = "Looks Payment Export Config File is not properly supplied. It suppose to have Header &  Detail";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }

                loDatasetmastrem = new DataTable();

                // A null trans is returned as 'TREG'. The table is later keyed on glref, so two
                // rows with the same glref would make the PrimaryKey assignment throw and send
                // control to the catch block.
                lcSqlcommand = lcSqlcommand + "select coalesce(Mastrem.trans,'TREG') as trans,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cslno,";
                lcSqlcommand = lcSqlcommand + "Mastrem.glref,";
                lcSqlcommand = lcSqlcommand + "Mastrem.caddress,";
                lcSqlcommand = lcSqlcommand + "Mastrem.ccity,";
                lcSqlcommand = lcSqlcommand + "Mastrem.ccompany,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cestatuscode,";
                lcSqlcommand = lcSqlcommand + "Mastrem.ccontactpers,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cfax,";
                lcSqlcommand = lcSqlcommand + "Mastrem.e_mail,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cPanno,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cstatecode,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cinternet,";
                lcSqlcommand = lcSqlcommand + "Mastrem.cpan";
                lcSqlcommand = lcSqlcommand + " from mastrem";
                lcSqlcommand = lcSqlcommand + " where mastrem.firmcode = :firmcode";
                lcSqlcommand = lcSqlcommand + " Order by mastrem.glref";
                // BindByName makes the :firmcode placeholder bind by its name rather than by its
                // position.
                loCommand = new OracleCommand(lcSqlcommand, loLdcommon.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmcode", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatasetmastrem);
                // The glref key lets Rows.Find locate a row from the upper-cased, trimmed
                // Ccollectvouchno value further down.
                loDatasetmastrem.PrimaryKey = new DataColumn[] { loDatasetmastrem.Columns["glref"] };

                loDatasetbanks = new DataTable();
                // The filter string keeps only MASTUSER bank rows with party code '*'. The table
                // is keyed on acctcode so that a formula row's Bankcode can be found with
                // Rows.Find for its bank name.
                loDatasetbanks = loLdmasters.getBankmaster(1, 1, " and banks.trans='MASTUSER' and banks.Party_code='*'", "", "", 1, loLdcommon);
                loDatasetbanks.PrimaryKey = new DataColumn[] { loDatasetbanks.Columns["acctcode"] };

                loDatasetmoludef = new DataTable();
                XmlReadMode loXmlMode2 = loDatasetmoludef.ReadXml(tcPayformulaxmlfile);
                // The composite key means two formula rows with the same payformulafield and
                // payparamname make this assignment throw.
                loDatasetmoludef.PrimaryKey = new DataColumn[] { loDatasetmoludef.Columns["payformulafield"], loDatasetmoludef.Columns["payparamname"] };
                // With CODECOLUMN ordering, rows are re-sorted by LEADCOLUMN and then pxlno, and
                // ToTable replaces the table. Lines are therefore written in that order.
                if (loLdcommon.gcReportorder.Trim() == "CODECOLUMN")
                {
                    loDatasetmoludef.DefaultView.Sort = "LEADCOLUMN,pxlno";
                    loDatasetmoludef = loDatasetmoludef.DefaultView.ToTable();
                }

                loDatasetTrtrul = new DataTable();
                // Rows here are matched on Bankacctnum, and their Chequeno values act as running
                // cheque counters for the current run.
                XmlReadMode loXmlMode1 = loDatasetTrtrul.ReadXml(tcPaytrfxmlfile);

                loDd = new DataTable();
                lcSqlcommand = string.Empty;
                // The first half of the union returns the firm's real TB_TRADETAIL settings with
                // nSorter 0. The second half adds, for each header account, a row with '2' in the
                // three setting columns and nSorter 1. GROUP BY removes duplicates, and the ORDER
                // BY puts the real rows ahead of the added ones.
                lcSqlcommand = lcSqlcommand + "select cHeaderaccount,Cpaywithtds,Ccollectvouchno,Bankcode ";
                lcSqlcommand = lcSqlcommand + " from ";
                lcSqlcommand = lcSqlcommand + "(";
                lcSqlcommand = lcSqlcommand + "select cHeaderaccount,Cpaywithtds,Ccollectvouchno,Bankcode,0 as nSorter from TB_TRADETAIL";
                lcSqlcommand = lcSqlcommand + " where firmcode =  :firmcode";
                lcSqlcommand = lcSqlcommand + " union all";
                lcSqlcommand = lcSqlcommand + " select cHeaderaccount,'2' as Cpaywithtds,'2' as Ccollectvouchno,'2' as Bankcode,1 as nSorter";
                lcSqlcommand = lcSqlcommand + " from TB_TRADETAIL";
                lcSqlcommand = lcSqlcommand + " where firmcode =  :firmcode";
                lcSqlcommand = lcSqlcommand + " ) a";
                lcSqlcommand = lcSqlcommand + " group by cHeaderaccount,cpaywithtds,ccollectvouchno,bankcode,nSorter";
                lcSqlcommand = lcSqlcommand + " order by nsorter, cHeaderaccount,cPaywithtds,ccollectvouchno";
                loCommand = new OracleCommand(lcSqlcommand, loLdcommon.gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmcode", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDd);

                // lnX is never changed, so every record carries 0 in that field.
                int lnX = 0;
                lcExpfilepath = "";
                // The directory is created from tcFilepath before the blank check. When tcFilepath
                // is blank, the system temp path is then used as the export folder.
                if (loLdcommon.Createdirectory(tcFilepath) == false)
                {
                    loLdcommon.gcErrormessage = "Unable to create the Export Directory , Pl. check with Software Vendor";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }
                if (tcFilepath.Trim() == "")
                {
                    lcExpfilepath = Path.GetTempPath();
                }
                else
                {
                    lcExpfilepath = tcFilepath.Trim();
                }

                loUnitno = new DataTable();

                // The file name is PAYEXP_ followed by the current day, month and four-digit year,
                // then .TXT. The StreamWriter overwrites any existing file, so a second run on the
                // same day replaces the first run's file.
                lcEdifilename = lcExpfilepath + @"\PAYEXP_" + DateTime.Now.ToString("ddMMyyyy") + ".TXT";
                tw = new StreamWriter(lcEdifilename);
                // Every formula row is visited. Rows with a zero net value produce no line and are
                // flagged in the else branch at the end of the loop.
                for (int i = 0; i <= loDatasetmoludef.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(loDatasetmoludef.Rows[i]["nnetvalue"]) != 0)
                    {
                        lcSqlcommand = string.Empty;
                        // Fill adds rows to whatever the table already holds, so loUnitno is
                        // emptied before each row's mastrem lookup.
                        loUnitno?.Clear();

                        // This text is used both as the trans filter of the mastrem serial query
                        // and as the prefix of the payment name.
                        string pcFillmatchstring = "Accountreference";
                        string pcBankaccountnumber = string.Empty;
                        string pcBankcode = string.Empty;
                        Int64 lnChequeno = 0;

                        // When Cpaywithtds is 0, the bank comes from the header-account settings
                        // or the config rows. Otherwise it is taken from the formula row itself,
                        // in the else branch further down.
                        if (Convert.ToInt32(loDatasetmoludef.Rows[i]["Cpaywithtds"]) == 0)
                        {
                            // Because && binds tighter than ||, this branch runs when
                            // tnRtgsgeneratechequeno is 0 or the code is not 1, 2 or 3. In this
                            // branch the cheque number comes from the in-memory counters. The else
                            // branch therefore covers only a non-zero flag together with code 1, 2
                            // or 3.
                            if (tnRtgsgeneratechequeno == 0 || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() != "1" && Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() != "2" && Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() != "3")
                            {
                                DataRow[] loFindrow;
                                // Each "2" in the code is replaced with "1" before the lookup. A
                                // row with code "2" therefore searches loDd for Ccollectvouchno 1
                                // under the header account named by payformulafield.
                                loFindrow = loDd.Select("cHeaderaccount=" + Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]) + " and Ccollectvouchno=" + Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Replace("2", "1") + "");
                                // The config rows are used when nothing matched or when the code
                                // is 1, 2 or 3. With the flag at 0, code 3 reaches this test and
                                // takes config row 1.
                                if (loFindrow.Length == 0 || (Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "1" || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "2" || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "3"))
                                {
                                    if (Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "1" || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "2")
                                    {
                                        // The current Chequeno is used for this line and then
                                        // incremented in the config table. For example, if
                                        // Chequeno is 1000, this line gets 1000 and the next row
                                        // that uses config row 0 gets 1001.
                                        pcBankcode = Convert.ToString(loRegi_Ds.Rows[0]["Bankcode"]);
                                        pcBankaccountnumber = Convert.ToString(loRegi_Ds.Rows[0]["Bankacctnum"]);
                                        lnChequeno = Convert.ToInt64(loRegi_Ds.Rows[0]["Chequeno"]);
                                        loRegi_Ds.Rows[0]["Chequeno"] = Convert.ToInt64(loRegi_Ds.Rows[0]["Chequeno"]) + 1;
                                    }
                                    else
                                    {
                                        // This is the same take-then-increment step, done on
                                        // config row 1.
                                        pcBankcode = Convert.ToString(loRegi_Ds.Rows[1]["Bankcode"]);
                                        pcBankaccountnumber = Convert.ToString(loRegi_Ds.Rows[1]["Bankacctnum"]);
                                        lnChequeno = Convert.ToInt64(loRegi_Ds.Rows[1]["Chequeno"]);
                                        loRegi_Ds.Rows[1]["Chequeno"] = Convert.ToInt64(loRegi_Ds.Rows[1]["Chequeno"]) + 1;
                                    }
                                }
                                else if (loFindrow.Length != 0)
                                {
                                    pcBankcode = Convert.ToString(loFindrow[0]["Bankcode"]);
                                    DataRow[] loBankmasrow;
                                    loBankmasrow = loDatasetTrtrul.Select("Bankacctnum='" + Convert.ToString(loFindrow[0]["Bankcode"]) + "'");
                                    if (loBankmasrow.Length != 0)
                                    {
                                        pcBankaccountnumber = Convert.ToString(loBankmasrow[0]["Bankacctnum"]);
                                        lnChequeno = Convert.ToInt64(loBankmasrow[0]["Chequeno"]);
                                        loBankmasrow[0]["Chequeno"] = Convert.ToInt64(loBankmasrow[0]["Chequeno"]) + 1;
                                    }
                                    else
                                    {
                                        // The export stops here. Lines already written stay in the
                                        // file, because the writer is only closed, and
                                        // tcPaymentexportfile remains null.
                                        loLdcommon.gcErrormessage = "Bank Account No " + pcBankcode + " with the setting defined for " + Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]) + " is not found in Bank Master Table" + Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]);
                                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                                        {
                                            loLdcommon.gcConn.Close();
                                        }
                                        if (tw != null)
                                        {
                                            tw.Close();
                                        }
                                        return false;
                                    }

                                }
                            }
                            else
                            {
                                // This path is reached only when tnRtgsgeneratechequeno is
                                // non-zero and the code is 1, 2 or 3. In that case the switch
                                // below always finds a case, and the number is read from a
                                // sequence table instead of the counters.
                                DataTable loClcvoucherno = new DataTable();
                                // When tnUsecommonsequence is 0, the voulcontrol column is chosen
                                // by code: lbnk for 3, lctq for 1 and dctq for 2. Any other value
                                // reads clcl from uncomseq.
                                if (tnUsecommonsequence == 0)
                                {
                                    switch (Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim())
                                    {
                                        case "3":
                                            lcSqlcommand = "select lbnk as sequence from voulcontrol";
                                            break;

                                        case "1":
                                            lcSqlcommand = "select lctq as sequence from voulcontrol";
                                            break;

                                        case "2":
                                            lcSqlcommand = "select dctq as sequence from voulcontrol";
                                            break;

                                    }

                                }
                                else
                                {
                                    lcSqlcommand = "select clcl as sequence from uncomseq";
                                }

                                // These queries take no parameters and have no WHERE clause, so
                                // only the first row returned is used.
                                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                                loLdcommon.moDataadapter.Fill(loClcvoucherno);

                                if (loClcvoucherno.Rows.Count != 0)
                                {
                                    // The method reads the sequence value but does not change it.
                                    // Every row that takes this path gets the value the table
                                    // holds at that moment.
                                    lnChequeno = Convert.ToInt64(loClcvoucherno.Rows[0]["sequence"]);
                                }
                                else
                                {
                                    if (tw != null)
                                    {
                                        tw.Close();
                                    }
                                    loLdcommon.gcErrormessage = "Look collections Sequence table doesn't Contain necessary record containing budgeted account";
                                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                                    {
                                        loLdcommon.gcConn.Close();
                                    }
                                    return false;
                                }

                                // Since the code here is always 1, 2 or 3, the test below holds.
                                // The bank therefore comes from config row 0 for codes 1 and 2,
                                // and from row 1 for code 3.
                                DataRow[] loFindrow1 = loDd.Select("cHeaderaccount=" + Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]) + " and Ccollectvouchno=" + Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Replace("2", "1") + "");
                                if (loFindrow1.Length == 0 || (Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "1" || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "2" || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "3"))
                                {
                                    if (Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "1" || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() == "2")
                                    {
                                        pcBankcode = Convert.ToString(loRegi_Ds.Rows[0]["Bankcode"]);
                                        pcBankaccountnumber = Convert.ToString(loRegi_Ds.Rows[0]["Bankacctnum"]);
                                        // The config counter is still advanced, even though this
                                        // line's cheque number came from the sequence table.
                                        loRegi_Ds.Rows[0]["Chequeno"] = Convert.ToInt64(loRegi_Ds.Rows[0]["Chequeno"]) + 1;
                                    }
                                    else
                                    {
                                        pcBankcode = Convert.ToString(loRegi_Ds.Rows[1]["Bankcode"]);
                                        pcBankaccountnumber = Convert.ToString(loRegi_Ds.Rows[1]["Bankacctnum"]);
                                        loRegi_Ds.Rows[1]["Chequeno"] = Convert.ToInt64(loRegi_Ds.Rows[1]["Chequeno"]) + 1;
                                    }
                                }
                                else
                                {
                                    // This mirrors the rule lookup above: the settings row's
                                    // Bankcode is matched against Bankacctnum in the transaction
                                    // rules.
                                    pcBankcode = Convert.ToString(loFindrow1[0]["Bankcode"]);
                                    DataRow[] loBankmasrow;
                                    loBankmasrow = loDatasetTrtrul.Select("Bankacctnum='" + Convert.ToString(loFindrow1[0]["Bankcode"]) + "'");
                                    if (loBankmasrow.Length != 0)
                                    {
                                        pcBankaccountnumber = Convert.ToString(loBankmasrow[0]["Bankacctnum"]);
                                        loBankmasrow[0]["Chequeno"] = Convert.ToInt64(loBankmasrow[0]["Chequeno"]) + 1;
                                    }
                                    else
                                    {
                                        loLdcommon.gcErrormessage = "Bank Account No " + pcBankcode + " with the setting defined for " + Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]) + " is not found in Bank Master Table" + Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]);
                                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                                        {
                                            loLdcommon.gcConn.Close();
                                        }
                                        if (tw != null)
                                        {
                                            tw.Close();
                                        }
                                        return false;
                                    }

                                }
                                // The sequence table is per row, so it is released before the next
                                // iteration.
                                loClcvoucherno?.Dispose();
                                loClcvoucherno = null;
                            }
                        }
                        else
                        {
                            // With a non-zero Cpaywithtds, the formula row supplies both the bank
                            // account number and the bank code.
                            pcBankaccountnumber = Convert.ToString(loDatasetmoludef.Rows[i]["Bankacctnum"]);
                            pcBankcode = Convert.ToString(loDatasetmoludef.Rows[i]["Bankcode"]);
                            if (tnRtgsgeneratechequeno == 0 || Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() != "1" && Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() != "2" && Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim() != "3")
                            {
                                DataRow[] loFindrow;
                                // The cheque counter is found by matching the bank code against
                                // Bankacctnum. If no rule row matches, lnChequeno stays 0 and no
                                // error is raised.
                                loFindrow = loDatasetTrtrul.Select("Bankacctnum='" + pcBankcode + "'");
                                if (loFindrow.Length != 0)
                                {
                                    lnChequeno = Convert.ToInt64(loFindrow[0]["Chequeno"]);
                                    loFindrow[0]["Chequeno"] = Convert.ToInt64(loFindrow[0]["Chequeno"]) + 1;
                                }

                            }
                            else
                            {
                                // This is the same sequence-table read as the earlier branch. The
                                // bank values taken from the formula row are left unchanged.
                                DataTable loClcvoucherno = new DataTable();
                                if (tnUsecommonsequence == 0)
                                {
                                    switch (Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]).Trim())
                                    {
                                        case "3":
                                            lcSqlcommand = "select lbnk as sequence from voulcontrol";
                                            break;

                                        case "1":
                                            lcSqlcommand = "select lctq as sequence from voulcontrol";
                                            break;

                                        case "2":
                                            lcSqlcommand = "select dctq as sequence from voulcontrol";
                                            break;

                                    }

                                }
                                else
                                {
                                    lcSqlcommand = "select clcl as sequence from uncomseq";
                                }

                                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                                loLdcommon.moDataadapter.Fill(loClcvoucherno);

                                if (loClcvoucherno.Rows.Count != 0)
                                {
                                    lnChequeno = Convert.ToInt64(loClcvoucherno.Rows[0]["sequence"]);
                                }
                                else
                                {
                                    if (tw != null)
                                    {
                                        tw.Close();
                                    }
                                    loLdcommon.gcErrormessage = "Look collections Sequence table doesn't Contain necessary record containing budgeted account";
                                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                                    {
                                        loLdcommon.gcConn.Close();
                                    }
                                    return false;
                                }
                                loClcvoucherno?.Dispose();
                                loClcvoucherno = null;
                            }
                        }
                        // The raw code is used in the error text below, as the mastrem key for the
                        // narrations, and, trimmed, as a late field of the record.
                        string pcAcco = Convert.ToString(loDatasetmoludef.Rows[i]["Ccollectvouchno"]);
                        // A row that ends up without a bank account number stops the whole export
                        // rather than being skipped.
                        if (string.IsNullOrEmpty(pcBankaccountnumber))
                        {
                            loLdcommon.gcErrormessage = "Bank account number not defined for " + pcBankcode + " for " + pcAcco + ".";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            if (tw != null)
                            {
                                tw.Close();
                            }
                            return false;
                        }

                        // The firm number is used as the schema prefix of the table name. The row
                        // must match the financial year, the resolved bank account number as
                        // glref, and the fixed trans text.
                        lcSqlcommand = "select * from " + loLdcommon.gcFirmnumber + ".mastrem";
                        lcSqlcommand = lcSqlcommand + " where finyear=:finyear and glref=:glref and trans=:trans";
                        loCommand = new OracleCommand(lcSqlcommand, loLdcommon.gcConn);
                        loCommand.BindByName = true;
                        loCommand.Parameters.Add("finyear", loLdcommon.gcFinancialyear);
                        loCommand.Parameters.Add("glref", pcBankaccountnumber);
                        loCommand.Parameters.Add("trans", pcFillmatchstring);
                        loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                        loLdcommon.moDataadapter.Fill(loUnitno);
                        // No matching mastrem row means no serial can be built, so the export is
                        // abandoned.
                        if (loUnitno.Rows.Count == 0)
                        {
                            if (tw != null)
                            {
                                tw.Close();
                            }
                            loLdcommon.gcErrormessage = "Sorry table Mastrem Is Empty";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return false;
                        }
                        // trsrno from the first matching row becomes the serial that forms the
                        // tail of the payment name.
                        lnSerial = Convert.ToInt32(loUnitno.Rows[0]["trsrno"]);
                        lcFilename = lnSerial.ToString().Trim();
                        // For example, account "AB1" with serial 42 gives "Accountreference", then
                        // "AB1  " padded to five characters, then "0000042". Values longer than
                        // the pad widths are not cut.
                        string pcPaymentname = pcFillmatchstring + pcBankaccountnumber.PadRight(5, ' ') + lcFilename.PadLeft(7, '0');
                        // These fields are fixed for every line. lnCount is never changed, so it
                        // is always written as 0.
                        string pcBank2gaccount = "";
                        string pcBranchname = "HDFC";
                        string pcCsno = "";
                        string pcEmail = "";
                        string pcPayype = "";
                        int lnCount = 0;

                        // The clcl flag is looked up by firm, by the formula row's payformulafield
                        // as trans, and by exchange code.
                        DataTable loUncomseq = new DataTable();
                        lcSqlcommand = "Select clcl from ";
                        lcSqlcommand = lcSqlcommand + " Uncomseq";
                        lcSqlcommand = lcSqlcommand + " where firmcode =:firmcode";
                        lcSqlcommand = lcSqlcommand + " and trans=:trans";
                        lcSqlcommand = lcSqlcommand + " and exchangecode=:exchangecode";
                        loCommand = new OracleCommand(lcSqlcommand, loLdcommon.gcConn);
                        loCommand.BindByName = true;
                        loCommand.Parameters.Add("firmcode", loLdcommon.gcFirmnumber);
                        loCommand.Parameters.Add("trans", Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]));
                        loCommand.Parameters.Add("exchangecode", tcExchangecode);
                        loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                        loLdcommon.moDataadapter.Fill(loUncomseq);

                        // The payee defaults to the exchange code. Row 0 is read without a count
                        // check, so a missing Uncomseq row raises an exception, which the catch
                        // block handles.
                        string pcPayTo = tcExchangecode;
                        // When the flag is 0, the payee text is replaced by resultdet from the
                        // first Uncomseq row for this firm and trans, whatever its exchange code.
                        // If no row exists, the exchange code stays.
                        if (Convert.ToInt16(loUncomseq.Rows[0]["clcl"]) == 0)
                        {
                            loUncomseq?.Clear();
                            lcSqlcommand = "Select resultdet as narration from ";
                            lcSqlcommand = lcSqlcommand + " Uncomseq";
                            lcSqlcommand = lcSqlcommand + " where firmcode =:firmcode";
                            lcSqlcommand = lcSqlcommand + " and trans=:trans";
                            loCommand = new OracleCommand(lcSqlcommand, loLdcommon.gcConn);
                            loCommand.BindByName = true;
                            loCommand.Parameters.Add("firmcode", loLdcommon.gcFirmnumber);
                            loCommand.Parameters.Add("trans", Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]));
                            loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                            loLdcommon.moDataadapter.Fill(loUncomseq);
                            if (loUncomseq.Rows.Count != 0)
                            {
                                pcPayTo = Convert.ToString(loUncomseq.Rows[0]["narration"]);
                            }
                        }
                        loUncomseq?.Dispose();
                        loUncomseq = null;

                        // The caller's narration lines are used unless a mastrem row matches the
                        // code. In that case all four are rebuilt below.
                        string pcNarration1 = tcNarrationline1;
                        string pcNarration2 = tcNarrationline2;
                        string pcNarration3 = tcNarrationline3;
                        string pcNarration4 = tcNarrationline4;

                        // The match is on glref, using the upper-cased, trimmed code. The bank
                        // name comes from the bank list keyed on acctcode, or is empty when the
                        // formula row's Bankcode is not found.
                        DataRow loDealerFindrow = loDatasetmastrem.Rows.Find(pcAcco.ToUpper().Trim());
                        if (loDealerFindrow != null)
                        {
                            DataRow loBnkrow = loDatasetbanks.Rows.Find(loDatasetmoludef.Rows[i]["Bankcode"]);

                            // Each of the four narrations is built by PaymentnarrationLegend with
                            // the same bank name, period, legend texts and formula field. They
                            // differ only in the mastrem column passed first: cstatecode,
                            // cestatuscode, cinternet and cpan in turn.
                            pcNarration1 = (PaymentnarrationLegend(Convert.ToString(loDealerFindrow["cstatecode"]), loBnkrow != null ? Convert.ToString(loBnkrow["Bankname"]) : string.Empty, String.IsNullOrEmpty(Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"])) ? "" : Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration1"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration2"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration3"]), Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"])));
                            pcNarration2 = (PaymentnarrationLegend(Convert.ToString(loDealerFindrow["cestatuscode"]), loBnkrow != null ? Convert.ToString(loBnkrow["Bankname"]) : string.Empty, String.IsNullOrEmpty(Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"])) ? "" : Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration1"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration2"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration3"]), Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"])));
                            pcNarration3 = (PaymentnarrationLegend(Convert.ToString(loDealerFindrow["cinternet"]), loBnkrow != null ? Convert.ToString(loBnkrow["Bankname"]) : string.Empty, String.IsNullOrEmpty(Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"])) ? "" : Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration1"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration2"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration3"]), Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"])));
                            pcNarration4 = (PaymentnarrationLegend(Convert.ToString(loDealerFindrow["cpan"]), loBnkrow != null ? Convert.ToString(loBnkrow["Bankname"]) : string.Empty, String.IsNullOrEmpty(Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"])) ? "" : Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration1"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration2"]), Convert.ToString(loDatasetmoludef.Rows[i]["Legendnarration3"]), Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"])));

                        }

                        // The order of the appends below is the record layout. The net value is
                        // written twice, as the seventh and eleventh fields.
                        string lcString = string.Empty;
                        lcString = pcPaymentname + "";
                        // In a custom .NET date format, "/" is replaced by the current culture's
                        // date separator.
                        lcString = lcString + tdVoucherdate.ToString("dd/MM/yyyy") + "";
                        lcString = lcString + pcBankcode + "";
                        lcString = lcString + pcPayTo + "";
                        lcString = lcString + loDatasetmoludef.Rows[i]["payformulaname"].ToString() + "";
                        lcString = lcString + lnChequeno.ToString().Trim() + "";
                        // Converting the double to a string uses the current culture, so the
                        // decimal separator depends on the machine's settings.
                        lcString = lcString + Convert.ToString(Convert.ToDouble(loDatasetmoludef.Rows[i]["nnetvalue"])) + "";
                        lcString = lcString + pcBank2gaccount + "";
                        lcString = lcString + pcBranchname + "";
                        lcString = lcString + Convert.ToString(loDatasetmoludef.Rows[i]["payformulafield"]) + "";
                        lcString = lcString + Convert.ToString(Convert.ToDouble(loDatasetmoludef.Rows[i]["nnetvalue"])) + "";
                        lcString = lcString + pcCsno + "";
                        lcString = lcString + pcNarration1 + "";
                        lcString = lcString + pcNarration2 + "";
                        lcString = lcString + pcNarration3 + "";
                        lcString = lcString + pcNarration4 + "";
                        lcString = lcString + Convert.ToString(lnX) + "";
                        lcString = lcString + "";
                        // The formula row's own Bankcode is written here as well, and an empty or
                        // null value becomes an empty string.
                        lcString = lcString + (string.IsNullOrEmpty(Convert.ToString(loDatasetmoludef.Rows[i]["Bankcode"])) ? "" : Convert.ToString(loDatasetmoludef.Rows[i]["Bankcode"])) + "";
                        lcString = lcString + "";
                        lcString = lcString + (string.IsNullOrEmpty(Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"])) ? "" : Convert.ToString(loDatasetmoludef.Rows[i]["PayPeriod"])) + "";
                        lcString = lcString + "";
                        lcString = lcString + pcEmail + "";
                        lcString = lcString + "";
                        lcString = lcString + Convert.ToString(lnCount) + "";
                        lcString = lcString + pcPayype + "";
                        lcString = lcString + "";
                        lcString = lcString + "";
                        lcString = lcString + pcAcco.Trim() + "";
                        lcString = lcString + "";
                        // The caller's purpose code closes every record.
                        lcString = lcString + tnPurpose.ToString() + "";

                        // WriteLine ends each record with Environment.NewLine.
                        tw.WriteLine(lcString);

                    }
                    else
                    {
                        // Zero-value rows are flagged only in the in-memory formula table. This
                        // requires a deleted column, otherwise the assignment throws and the
                        // export fails.
                        loDatasetmoludef.Rows[i]["deleted"] = "1";
                    }
                }
                // The writer is closed so the file is complete before its path is handed back.
                if (tw != null)
                {
                    tw.Close();
                }
                tcPaymentexportfile = lcEdifilename;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The reported count is the number of formula rows, including zero-value rows that
                // produced no line.
                loLdcommon.gcErrormessage = "Export Completed Count= " + loDatasetmoludef.Rows.Count.ToString();
                // The writer is already closed, so this disposal and the table disposals below
                // only release memory.
                tw?.Dispose();
                tw = null;
                loDatasetmoludef?.Dispose();
                loDatasetmoludef = null;
                loDatasetmastrem?.Dispose();
                loDatasetmastrem = null;
                loDatasetTrtrul?.Dispose();
                loDatasetTrtrul = null;
                loDd?.Dispose();
                loDd = null;
                loUnitno?.Dispose();
                loUnitno = null;
                loRegi_Ds?.Dispose();
                loRegi_Ds = null;

                return true;
            }
            catch (Exception ex)
            {
                // When the stack trace mentions "line", the text starting six characters after its
                // first occurrence is put into the error message.
                string lcLineno = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"line"))
                {
                    if (Regex.Match(ex.StackTrace, @"line").Index > 0)
                    {
                        lcLineno = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 6);
                    }
                }
                loLdcommon.gcErrormessage = "Error while Processing: " + ex.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "() LineNo :" + lcLineno;
                // The error is logged under the REISSUE tag with the stack trace, the message, the
                // firm and the last SQL text built.
                loLdcommon.WriteToErrorLog("REISSUE", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSqlcommand);
                if (tw != null)
                {
                    tw.Close();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return false;
            }
            finally
            {
                // This runs after every return, successful or not. It disposes the adapter and the
                // connection and sets gcConn to null, so a later call needs a newly supplied open
                // connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
