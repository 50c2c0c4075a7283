/*
 * Loads a client risk listing from Oracle into the adClientmaster table for the firms and document
 * periodicities a caller selects. Odclientmaster first checks that the shared connection on the
 * passed ldclasslibrary is open and that a 64-bit OS runs a 64-bit process. It then assembles one
 * large SQL text from literal fragments, resource strings and firm and periodicity filter
 * fragments. Odbindlist turns comma-separated selections into named Oracle bind parameters whose
 * placeholders are spliced into those fragments. The query runs through a data adapter stored on
 * the ldclasslibrary, and row counts, empty results and failures are reported back through its
 * gcErrormessage field and its error log rather than by return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace riskdetails
{
    public partial class riskinfo :BLL.BllDisposable
    {
        // The result of Odclientmaster.
        public DataTable adClientmaster;

        /// <summary>
        /// Reports only through adClientmaster and loLdcommon.gcErrormessage: connection and
        /// bitness problems return early and exceptions are caught and logged, so nothing is thrown
        /// to the caller. tcFirmFilter and tcPeriodicityselected are comma-separated lists.
        /// tnLoginFirm is compared with 0, and tnIgnoreinactiveclient and tnIpaddressfile with 1;
        /// any other value takes the other branch. tdTransactiondate and loLdcommon.gnFinancialyear
        /// enter the SQL as text, not as bind parameters.
        /// </summary>
        public void Odclientmaster(string tcFirmFilter,
            Ldcommon.ldclasslibrary loLdcommon,DateTime tdTransactiondate,
            string tcPeriodicityselected,int tnLoginFirm,int tnIgnoreinactiveclient,int tnIpaddressfile)
        {
            // Declared outside the try so the catch block can pass the SQL built so far to the
            // error log; if the failure happens before building starts, the logged text is empty.
            string lcSql = string.Empty;

            try
            {

                // Nothing in this method opens gcConn, so a closed or broken shared connection
                // ends the call here with the Connectiondisconnected message and adClientmaster
                // unchanged.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Resources.General.Connectiondisconnected;
                    return;
                }
                // On a 64-bit OS a 32-bit process is refused. On a 32-bit OS this check is skipped
                // entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = Resources.General.Pleaseinstallx64version;
                        // The shared connection is closed before returning, so the caller has to
                        // reopen it before any later call on this object can pass the first guard.
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); };
                        return;
                    }
                }

                // There is one fragment per table alias that the SQL below filters by firm, and
                // each gets the same firm list so the alias filters stay in step.
                // lcFirmgroupfilter starts with where, and all the others start with and, because
                // of where each is appended.
                string lcFirmgroupfilter = string.Empty;
                string lcCommoncondition = string.Empty;
                string lcPeriodicityfilter = string.Empty;
                string lccondition1 = string.Empty;
                string lccondition2 = string.Empty;
                string lccondition3 = string.Empty;
                string lccondition4 = string.Empty;
                string lccondition5 = string.Empty;
                string lccondition6 = string.Empty;
                // Collects the bind parameters from both Odbindlist calls. They are attached to
                // the select command just before Fill, and a fresh list per call keeps one call's
                // parameters out of the next.
                List<OracleParameter> loParameters = new List<OracleParameter>();


                // A null tcFirmFilter throws on Trim here and ends in the catch block. A blank or
                // all-space filter falls to the else branch and uses the logged-in firm number.
                if (tcFirmFilter.Trim() != string.Empty)
                {
                    // Only when tnLoginFirm is 0 does the caller's list replace the logged-in
                    // firm. For input 12,15 the placeholder text :pfirm0,:pfirm1 is reused in
                    // eight fragments while only two parameters are created, which works because
                    // the command binds by name.
                    if (tnLoginFirm == 0)
                    {
                        string lcFirmlist = Odbindlist(tcFirmFilter, "pfirm", loParameters);
                        lcFirmgroupfilter += " where b.firm_number in (" + lcFirmlist + ")";
                        lcCommoncondition += " and a.firm_number in (" + lcFirmlist + ")";
                        lccondition1 += " and z.firm_number in (" + lcFirmlist + ")";
                        lccondition2 += " and c.firm_number in (" + lcFirmlist + ")";
                        lccondition3 += " and x.firm_number in (" + lcFirmlist + ")";
                        lccondition4 += " and c1.firm_number in (" + lcFirmlist + ")";
                        lccondition5 += " and x.firm_number in (" + lcFirmlist + ")";
                        lccondition6 += " and c.firm_number in (" + lcFirmlist + ")";
                    }
                    else
                    {
                        // Any nonzero tnLoginFirm ignores tcFirmFilter and restricts to
                        // gcFirmnumber. That value is pasted into the SQL as text rather than
                        // bound, so it must already be a valid comma-separated value list for an
                        // in clause.
                        lcFirmgroupfilter += " where b.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lcCommoncondition += " and a.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lccondition1 += " and z.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lccondition2 += " and c.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lccondition3 += " and x.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lccondition4 += " and c1.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lccondition5 += " and x.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                        lccondition6 += " and c.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    }

                }
                else
                {
                    // A blank filter builds the same fragments as the nonzero tnLoginFirm branch,
                    // all from gcFirmnumber.
                    lcFirmgroupfilter += " where b.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lcCommoncondition += " and a.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lccondition1 += " and z.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lccondition2 += " and c.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lccondition3 += " and x.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lccondition4 += " and c1.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lccondition5 += " and x.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                    lccondition6 += " and c.firm_number in (" + loLdcommon.gcFirmnumber + ")";
                }



                // The periodicity restriction reaches only the first select branch, through
                // lcPeriodicityfilter. The pperiod prefix keeps its parameter names apart from the
                // pfirm ones, so both lists can share one parameter collection. Input made only of
                // commas, spaces and quotes yields in (null), which matches no row.
                if (!string.IsNullOrEmpty(tcPeriodicityselected))
                {
                    lcPeriodicityfilter = " and a.document_periodicity in (" + Odbindlist(tcPeriodicityselected, "pperiod", loParameters) + ")";

                }


                // The adapter fills this table, which is then handed to adClientmaster whether or
                // not it holds rows.
                DataTable ladClientmaster = new DataTable();


                lcSql = string.Empty;
                // This is the first union branch and reads client_details_master as a. Its group
                // ratings are real only in the caa1 set, with caa2 and caa3 fixed at '000'.
                // replace turns each '27' in firm_group into '+'. oversea_pan_yn becomes Y when
                // INTERNATIONALGROUPSTRUCTURE is 20, 21 or 22. Otherwise it is Y only when the
                // stored flag is X and N for any other flag, including null. A null structure
                // counts as '00' and falls through to the flag.
                lcSql = (lcSql + " select financial_year,a.firm_number,a.client_code,a.client_name,a.document_type,a.document_periodicity,a.document_name,replace(a.firm_group,'27','+') firm_group,a.client_pan_number,case when COALESCE(INTERNATIONALGROUPSTRUCTURE,'00') in('20','21','22') then 'Y' else decode(oversea_pan_yn,'X','Y','N') end oversea_pan_yn,a.overall_risk,a.confirm_yn,a.atl_risk,a.compliance_risk, ");
                lcSql = (lcSql + " a.client_parent_name,a.client_parent_pan,a.parent_overall_risk,a.parent_confirm_yn,a.parent_atl_risk,a.parent_compliance_risk,");
                // decode gives the family risk, falling back to the client risk, only when
                // clientcountry is 2, and a single space otherwise. With clientcountry 1 and
                // client_overall_risk 200 this gives country2_overall_risk ' ' and
                // country1_overall_risk 200. With clientcountry 2, a null family risk and a client
                // risk of 300, it gives 300 for both.
                lcSql=(lcSql+" decode(z.clientcountry,2,COALESCE(z.family_overall_risk ,z.client_overall_risk),' ') country2_overall_risk,");
                lcSql=(lcSql + " coalesce(z.client_overall_risk,'000') country1_overall_risk,z.clientcountry country1,");
                lcSql = (lcSql + " c.country_name country2_name,");
                // COALESCE turns a missing rating into the text '000', so this branch never yields
                // null for a group rating. The caa2 and caa3 slots of each group are literal
                // '000'.
                lcSql=(lcSql+" COALESCE(consolidated_overall_risk,'000') caa1_consolidated_overall_risk,COALESCE(consolidated_atl_risk,'000') caa1_consolidated_atlrisk,COALESCE(consolidated_compliance_risk,'000') caa1_consolidated_compliancerisk,");
                lcSql=(lcSql + " '000' caa2_consolidated_overall_risk,'000' caa2_consolidated_atlrisk,'000'  caa2_consolidated_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_consolidated_overall_risk,'000' caa3_consolidated_atlrisk,'000' caa3_consolidated_compliancerisk,");
                lcSql=(lcSql+" COALESCE(individual_overall_risk,'000') caa1_individual_overall_risk,COALESCE(individual_atl_risk,'000') caa1_individual_atlrisk,COALESCE(individual_compliance_risk,'000') caa1_individual_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_individual_overall_risk,'000' caa2_individual_atlrisk,'000' caa2_individual_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_individual_overall_risk,'000' caa3_individual_atlrisk,'000' caa3_individual_compliancerisk,");
                lcSql = (lcSql + " COALESCE(hni_overall_risk,'000') caa1_hni_overall_risk,COALESCE(hni_atl_risk,'000') caa1_hni_atlrisk,COALESCE(hni_compliance_risk,'000') caa1_hni_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_hni_overall_risk,'000' caa2_hni_atlrisk,'000' caa2_hni_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_hni_overall_risk,'000' caa3_hni_atlrisk,'000' caa3_hni_compliancerisk,");
                lcSql=(lcSql+" COALESCE(indcompany_overall_risk,'000') caa1_indcompany_overall_risk,COALESCE(indcompany_atl_risk,'000') caa1_indcompany_atlrisk,COALESCE(indcompany_compliance_risk,'000') caa1_indcompany_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_indcompany_overall_risk,'000' caa2_indcompany_atlrisk,'000' caa2_indcompany_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indcompany_overall_risk,'000' caa3_indcompany_atlrisk,'000' caa3_indcompany_compliancerisk,");
                lcSql=(lcSql+" COALESCE(nbind_overall_risk,'000') caa1_nbind_overall_risk,COALESCE(nbind_atl_risk,'000') caa1_nbind_atlrisk,COALESCE(nbind_compliance_risk,'000') caa1_nbind_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_nbind_overall_risk,'000' caa2_nbind_atlrisk,'000' caa2_nbind_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_nbind_overall_risk,'000' caa3_nbind_atlrisk,'000' caa3_nbind_compliancerisk,");
                lcSql=(lcSql+" COALESCE(multi_overall_risk,'000') caa1_multi_overall_risk,COALESCE(multi_atl_risk,'000') caa1_multi_atlrisk,COALESCE(multi_compliance_risk,'000') caa1_multi_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_multi_overall_risk,'000' caa2_multi_atlrisk,'000' caa2_multi_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_multi_overall_risk,'000' caa3_multi_atlrisk,'000' caa3_multi_compliancerisk,");
                lcSql=(lcSql+" COALESCE(indforeign_overall_risk,'000') caa1_indforeign_overall_risk,COALESCE(indforeign_atl_risk,'000') caa1_indforeign_atlrisk,COALESCE(indforeign_compliance_risk,'000') caa1_indforeign_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_indforeign_overall_risk,'000' caa2_indforeign_atlrisk,'000' caa2_indforeign_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indforeign_overall_risk,'000' caa3_indforeign_atlrisk,'000' caa3_indforeign_compliancerisk,");
                lcSql=(lcSql+" COALESCE(indotherentity_overall_risk,'000') caa1_indotherentity_overall_risk,COALESCE(indotherentity_atl_risk,'000') caa1_indotherentity_atlrisk,COALESCE(indotherentity_compliance_risk,'000') caa1_indotherentity_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_indotherentity_overall_risk,'000' caa2_indotherentity_atlrisk,'000' caa2_indotherentity_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indotherentity_overall_risk,'000' caa3_indotherentity_atlrisk,'000' caa3_indotherentity_compliancerisk,");
                lcSql=(lcSql+" COALESCE(indind_overall_risk,'000') caa1_indind_overall_risk,COALESCE(indind_atl_risk,'000') caa1_indind_atlrisk,COALESCE(indind_compliance_risk,'000') caa1_indind_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_indind_overall_risk,'000' caa2_indind_atlrisk,'000' caa2_indind_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indind_overall_risk,'000' caa3_indind_atlrisk,'000' caa3_indind_compliancerisk,");
                lcSql=(lcSql+" COALESCE(legalentity_overall_risk,'000') caa1_legalentity_overall_risk,COALESCE(legalentity_atl_risk,'000') caa1_legalentity_atlrisk,COALESCE(legalentity_compliance_risk,'000') caa1_legalentity_compliancerisk,");
                lcSql = (lcSql + " '000' caa2_legalentity_overall_risk,'000' caa2_legalentity_atlrisk,'000' caa2_legalentity_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_legalentity_overall_risk,'000' caa3_legalentity_atlrisk,'000' caa3_legalentity_compliancerisk,");
                lcSql=(lcSql+" COALESCE(lawfirmprofession_overall_risk,'000') caa1lawfirmprofession_overall_risk,COALESCE(lawfirmprofession_atl_risk,'000') caa1lawfirmprofession_atlrisk,COALESCE(lawfirmprofession_compliance_risk,'000') caa1lawfirmprofession_compliancerisk,");
                lcSql = (lcSql + " '000' caa2lawfirmprofession_overall_risk,'000' caa2lawfirmprofession_atlrisk,'000' caa2lawfirmprofession_compliancerisk,");
                lcSql = (lcSql + " '000' caa3lawfirmprofession_overall_risk,'000' caa3lawfirmprofession_atlrisk,'000' caa3lawfirmprofession_compliancerisk,");
                // Attendance columns are constant '000' in the first two branches and come from
                // the z13 aggregate only in the third branch.
                lcSql = (lcSql + " '000' attendance_overall_risk, '000' attendance_atlrisk,'000' attendance_compliancerisk");
                lcSql = (lcSql + " from client_details_master a");
                lcSql = (lcSql + " where  substr(a.client_code,1,1) not in('T','D','I','F') " + lcCommoncondition + "" + lcPeriodicityfilter);
                // Branches are joined by the UnionAll resource text. Union columns are matched by
                // position, not by alias, so any column added to or moved within one branch needs
                // a counterpart at the same position in each of the others.
                lcSql = (lcSql + Resources.General.UnionAll);
                // The second branch reads client_details_master as x and carries group ratings in
                // the caa2 set only, with caa1 and caa3 fixed at '000'.
                lcSql += " select financial_year, x.firm_number, x.client_code, x.client_name, x.document_type, x.document_periodicity, x.document_name,";
                lcSql += " x.firm_group, x.client_pan_number, case when COALESCE(INTERNATIONALGROUPSTRUCTURE,'00') in('20','21','22') then 'Y' else decode(oversea_pan_yn,'X','Y','N') end oversea_pan_yn,a.overall_risk, a.confirm_yn, a.atl_risk, a.compliance_risk,";
                // Parent risk columns are null in this branch, while the first branch reads them
                // from the table. Nothing here substitutes '000' for them.
                lcSql = (lcSql + " a.client_parent_name, a.client_parent_pan,null parent_overall_risk,null parent_confirm_yn,null parent_atl_risk,null  parent_compliance_risk, ");
                // Here country1_overall_risk is fixed at '000' and country2_overall_risk is
                // overall_risk, or '000' when that is null.
                lcSql = lcSql + " '000' country1_overall_risk,null country1,COALESCE(overall_risk,'000') country2_overall_risk, y.country_name country2_name,";
                lcSql += " '000' caa1_consolidated_overall_risk,'000' caa1_consolidated_atlrisk,'000' caa1_consolidated_compliancerisk,";
                lcSql = (lcSql + " COALESCE(consolidated_overall_risk,'000') caa2_consolidated_overall_risk,COALESCE(consolidated_atl_risk,'000') caa2_consolidated_atlrisk,COALESCE(consolidated_compliance_risk,'000') caa2_consolidated_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_consolidated_overall_risk,'000' caa3_consolidated_atlrisk,'000' caa3_consolidated_compliancerisk,");
                lcSql += " '000' caa1_individual_overall_risk,'000' caa1_individual_atlrisk,'000' caa1_individual_compliancerisk,";
                lcSql = (lcSql + " COALESCE(individual_overall_risk,'000') caa2_individual_overall_risk,COALESCE(individual_atl_risk,'000') caa2_individual_atlrisk,COALESCE(individual_compliance_risk,'000') caa2_individual_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_individual_overall_risk,'000' caa3_individual_atlrisk,'000' caa3_individual_compliancerisk,");
                lcSql += " '000' caa1_hni_overall_risk,'000' caa1_hni_atlrisk,'000' caa1_hni_compliancerisk,";
                lcSql = (lcSql + " COALESCE(hni_overall_risk,'000') caa2_hni_overall_risk,COALESCE(hni_atl_risk,'000') caa2_hni_atlrisk,COALESCE(hni_compliance_risk,'000') caa2_hni_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_hni_overall_risk,'000' caa3_hni_atlrisk,'000' caa3_hni_compliancerisk,");
                lcSql += " '000' caa1_indcompany_overall_risk,'000' caa1_indcompany_atlrisk,'000' caa1_indcompany_compliancerisk,";
                lcSql = (lcSql + " COALESCE(indcompany_overall_risk,'000') caa2_indcompany_overall_risk,COALESCE(indcompany_atl_risk,'000') caa2_indcompany_atlrisk,COALESCE(indcompany_compliance_risk,'000') caa2_indcompany_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indcompany_overall_risk,'000' caa3_indcompany_atlrisk,'000' caa3_indcompany_compliancerisk,");
                lcSql += " '000' caa1_nbind_overall_risk,'000' caa1_nbind_atlrisk,'000' caa1_nbind_compliancerisk,";
                lcSql = (lcSql + " COALESCE(nbind_overall_risk,'000') caa2_nbind_overall_risk,COALESCE(nbind_atl_risk,'000') caa2_nbind_atlrisk,COALESCE(nbind_compliance_risk,'000') caa2_nbind_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_nbind_overall_risk,'000' caa3_nbind_atlrisk,'000' caa3_nbind_compliancerisk,");
                lcSql += " '000' caa1_multi_overall_risk,'000' caa1_multi_atlrisk,'000' caa1_multi_compliancerisk,";
                lcSql = (lcSql + " COALESCE(multi_overall_risk,'000') caa2_multi_overall_risk,COALESCE(multi_atl_risk,'000') caa2_multi_atlrisk,COALESCE(multi_compliance_risk,'000') caa2_multi_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_multi_overall_risk,'000' caa3_multi_atlrisk,'000' caa3_multi_compliancerisk,");
                lcSql += " '000' caa1_indforeign_overall_risk,'000' caa1_indforeign_atlrisk,'000' caa1_indforeign_compliancerisk,";
                lcSql = (lcSql + " COALESCE(indforeign_overall_risk,'000') caa2_indforeign_overall_risk,COALESCE(indforeign_atl_risk,'000') caa2_indforeign_atlrisk,COALESCE(indforeign_compliance_risk,'000') caa2_indforeign_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indforeign_overall_risk,'000' caa3_indforeign_atlrisk,'000' caa3_indforeign_compliancerisk,");
                lcSql += " '000' caa1_indotherentity_overall_risk,'000' caa1_indotherentity_atlrisk,'000' caa1_indotherentity_compliancerisk,";
                lcSql = (lcSql + " COALESCE(indotherentity_overall_risk,'000') caa2_indotherentity_overall_risk,COALESCE(indotherentity_atl_risk,'000') caa2_indotherentity_atlrisk,COALESCE(indotherentity_compliance_risk,'000') caa2_indotherentity_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indotherentity_overall_risk,'000' caa3_indotherentity_atlrisk,'000' caa3_indotherentity_compliancerisk,");
                lcSql += " '000' caa1_indind_overall_risk,'000' caa1_indind_atlrisk,'000' caa1_indind_compliancerisk,";
                lcSql = (lcSql + " COALESCE(indind_overall_risk,'000') caa2_indind_overall_risk,COALESCE(indind_atl_risk,'000') caa2_indind_atlrisk,COALESCE(indind_compliance_risk,'000') caa2_indind_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_indind_overall_risk,'000' caa3_indind_atlrisk,'000' caa3_indind_compliancerisk,");
                lcSql += " '000' caa1_legalentity_overall_risk,'000' caa1_legalentity_atlrisk,'000' caa1_legalentity_compliancerisk,";
                lcSql = (lcSql + " COALESCE(legalentity_overall_risk,'000') caa2_legalentity_overall_risk,COALESCE(legalentity_atl_risk,'000') caa2_legalentity_atlrisk,COALESCE(legalentity_compliance_risk,'000') caa2_legalentity_compliancerisk,");
                lcSql = (lcSql + " '000' caa3_legalentity_overall_risk,'000' caa3_legalentity_atlrisk,'000' caa3_legalentity_compliancerisk,");
                lcSql += " '000' caa1lawfirmprofession_overall_risk,'000' caa1lawfirmprofession_atlrisk,'000' caa1lawfirmprofession_compliancerisk,";
                lcSql = (lcSql + " COALESCE(lawfirmprofession_overall_risk,'000') caa2lawfirmprofession_overall_risk,COALESCE(lawfirmprofession_atl_risk,'000') caa2lawfirmprofession_atlrisk,COALESCE(lawfirmprofession_compliance_risk,'000') caa2lawfirmprofession_compliancerisk,");
                lcSql = (lcSql + " '000' caa3lawfirmprofession_overall_risk,'000' caa3lawfirmprofession_atlrisk,'000' caa3lawfirmprofession_compliancerisk,");
                lcSql = (lcSql + " '000' attendance_overall_risk, '000' attendance_atlrisk,'000' attendance_compliancerisk");
                lcSql = (lcSql + " from client_details_master x");
                lcSql = (lcSql + Resources.General.UnionAll);
                // The third branch reads client_details_master as c and fills each group rating
                // from three joins of client_risk_details_master_all. A z alias groups by firm,
                // year and PAN with min. An x alias matches row by row on firm and client code. A
                // y alias groups like z but with max. These feed the caa1, caa2 and caa3 sets in
                // that order, so ratings 100 and 300 in one group give caa1 100 and caa3 300.
                lcSql += " select financial_year, c.firm_number, c.client_code,c.client_name,";
                lcSql += " c.document_type,";
                // The oversea flag is read from q1, a second copy of client_details_master matched
                // on firm and client code, not from c itself.
                lcSql += " c.document_periodicity, c.document_name,c.firm_group, c.client_pan_number, case when COALESCE(INTERNATIONALGROUPSTRUCTURE,'00') in('20','21','22') then 'Y' else decode(q1.oversea_pan_yn,'X','Y','N') end oversea_pan_yn,c.overall_risk,c.confirm_yn,c.atl_risk,c.compliance_risk,";
                // Parent ratings come from q, joined on firm and the client's parent PAN, so a
                // client with no parent PAN or no matching risk row gets nulls here rather than
                // '000'.
                lcSql = (lcSql + " c.client_parent_name,c.client_parent_pan,q.parent_overall_risk,q.parent_confirm_yn,q.parent_atl_risk,q.parent_compliance_risk,");
                // Both country risks are fixed at '000' in this branch, and country2_name is read
                // from cm.
                lcSql = (lcSql + " '000' country1_overall_risk,null country1,'000' country2_overall_risk,cm.country_name country2_name,");
                lcSql += " COALESCE(z2.consolidated_overall_risk,'000') caa1_consolidated_overall_risk,COALESCE(z2.consolidated_atl_risk,'000') caa1_consolidated_atlrisk,COALESCE(z2.consolidated_compliance_risk,'000') caa1_consolidated_compliancerisk,";
                lcSql = (lcSql + " COALESCE(x2.consolidated_overall_risk,'000') caa2_consolidated_overall_risk,COALESCE(x2.consolidated_atl_risk,'000') caa2_consolidated_atlrisk,COALESCE(x2.consolidated_compliance_risk,'000') caa2_consolidated_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y2.consolidated_overall_risk,'000') caa3_consolidated_overall_risk,COALESCE(y2.consolidated_atl_risk,'000') caa3_consolidated_atlrisk,COALESCE(y2.consolidated_compliance_risk,'000') caa3_consolidated_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z3.individual_overall_risk,'000') caa1_individual_overall_risk,COALESCE(z3.individual_atl_risk,'000') caa1_individual_atlrisk,COALESCE(z3.individual_compliance_risk,'000') caa1_individual_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x3.individual_overall_risk,'000') caa2_individual_overall_risk,COALESCE(x3.individual_atl_risk,'000') caa2_individual_atlrisk,COALESCE(x3.individual_compliance_risk,'000') caa2_individual_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y3.individual_overall_risk,'000') caa3_individual_overall_risk,COALESCE(y3.individual_atl_risk,'000') caa3_individual_atlrisk,COALESCE(y3.individual_compliance_risk,'000') caa3_individual_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z4.hni_overall_risk,'000') caa1_hni_overall_risk,COALESCE(z4.hni_atl_risk,'000') caa1_hni_atlrisk,COALESCE(z4.hni_compliance_risk,'000') caa1_hni_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x4.hni_overall_risk,'000') caa2_hni_overall_risk,COALESCE(x4.hni_atl_risk,'000') caa2_hni_atlrisk,COALESCE(x4.hni_compliance_risk,'000') caa2_hni_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y4.hni_overall_risk,'000') caa3_hni_overall_risk,COALESCE(y4.hni_atl_risk,'000') caa3_hni_atlrisk,COALESCE(y4.hni_compliance_risk,'000') caa3_hni_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z5.indcompany_overall_risk,'000') caa1_indcompany_overall_risk,COALESCE(z5.indcompany_atl_risk,'000') caa1_indcompany_atlrisk,COALESCE(z5.indcompany_compliance_risk,'000') caa1_indcompany_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x5.indcompany_overall_risk,'000') caa2_indcompany_overall_risk,COALESCE(x5.indcompany_atl_risk,'000') caa2_indcompany_atlrisk,COALESCE(x5.indcompany_compliance_risk,'000') caa2_indcompany_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y5.indcompany_overall_risk,'000') caa3_indcompany_overall_risk,COALESCE(y5.indcompany_atl_risk,'000') caa3_indcompany_atlrisk,COALESCE(y5.indcompany_compliance_risk,'000') caa3_indcompany_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z6.nbind_overall_risk,'000') caa1_nbind_overall_risk,COALESCE(z6.nbind_atl_risk,'000') caa1_nbind_atlrisk,COALESCE(z6.nbind_compliance_risk,'000') caa1_nbind_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x6.nbind_overall_risk,'000') caa2_nbind_overall_risk,COALESCE(x6.nbind_atl_risk,'000') caa2_nbind_atlrisk,COALESCE(x6.nbind_compliance_risk,'000') caa2_nbind_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y6.nbind_overall_risk,'000') caa3_nbind_overall_risk,COALESCE(y6.nbind_atl_risk,'000') caa3_nbind_atlrisk,COALESCE(y6.nbind_compliance_risk,'000') caa3_nbind_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z7.multi_overall_risk,'000') caa1_multi_overall_risk,COALESCE(z7.multi_atl_risk,'000') caa1_multi_atlrisk,COALESCE(z7.multi_compliance_risk,'000') caa1_multi_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x7.multi_overall_risk,'000') caa2_multi_overall_risk,COALESCE(x7.multi_atl_risk,'000') caa2_multi_atlrisk,COALESCE(x7.multi_compliance_risk,'000') caa2_multi_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y7.multi_overall_risk,'000') caa3_multi_overall_risk,COALESCE(y7.multi_atl_risk,'000') caa3_multi_atlrisk,COALESCE(y7.multi_compliance_risk,'000') caa3_multi_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z8.indforeign_overall_risk,'000') caa1_indforeign_overall_risk,COALESCE(z8.indforeign_atl_risk,'000') caa1_indforeign_atlrisk,COALESCE(z8.indforeign_compliance_risk,'000') caa1_indforeign_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x8.indforeign_overall_risk,'000') caa2_indforeign_overall_risk,COALESCE(x8.indforeign_atl_risk,'000') caa2_indforeign_atlrisk,COALESCE(x8.indforeign_compliance_risk,'000') caa2_indforeign_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y8.indforeign_overall_risk,'000') caa3_indforeign_overall_risk,COALESCE(y8.indforeign_atl_risk,'000') caa3_indforeign_atlrisk,COALESCE(y8.indforeign_compliance_risk,'000') caa3_indforeign_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z9.indotherentity_overall_risk,'000') caa1_indotherentity_overall_risk,COALESCE(z9.indotherentity_atl_risk,'000') caa1_indotherentity_atlrisk,COALESCE(z9.indotherentity_compliance_risk,'000') caa1_indotherentity_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x9.indotherentity_overall_risk,'000') caa2_indotherentity_overall_risk,COALESCE(x9.indotherentity_atl_risk,'000') caa2_indotherentity_atlrisk,COALESCE(x9.indotherentity_compliance_risk,'000') caa2_indotherentity_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y9.indotherentity_overall_risk,'000') caa3_indotherentity_overall_risk,COALESCE(y9.indotherentity_atl_risk,'000') caa3_indotherentity_atlrisk,COALESCE(y9.indotherentity_compliance_risk,'000') caa3_indotherentity_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z10.indind_overall_risk,'000') caa1_indind_overall_risk,COALESCE(z10.indind_atl_risk,'000') caa1_indind_atlrisk,COALESCE(z10.indind_compliance_risk,'000') caa1_indind_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x10.indind_overall_risk,'000') caa2_indind_overall_risk,COALESCE(x10.indind_atl_risk,'000') caa2_indind_atlrisk,COALESCE(x10.indind_compliance_risk,'000') caa2_indind_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y10.indind_overall_risk,'000') caa3_indind_overall_risk,COALESCE(y10.indind_atl_risk,'000') caa3_indind_atlrisk,COALESCE(y10.indind_compliance_risk,'000') caa3_indind_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z11.legalentity_overall_risk,'000') caa1_legalentity_overall_risk,COALESCE(z11.legalentity_atl_risk,'000') caa1_legalentity_atlrisk,COALESCE(z11.legalentity_compliance_risk,'000') caa1_legalentity_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x11.legalentity_overall_risk,'000') caa2_legalentity_overall_risk,COALESCE(x11.legalentity_atl_risk,'000') caa2_legalentity_atlrisk,COALESCE(x11.legalentity_compliance_risk,'000') caa2_legalentity_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y11.legalentity_overall_risk,'000') caa3_legalentity_overall_risk,COALESCE(y11.legalentity_atl_risk,'000') caa3_legalentity_atlrisk,COALESCE(y11.legalentity_compliance_risk,'000') caa3_legalentity_compliancerisk,");
                lcSql = (lcSql + " COALESCE(z12.lawfirmprofession_overall_risk,'000') caa1lawfirmprofession_overall_risk,COALESCE(z12.lawfirmprofession_atl_risk,'000') caa1lawfirmprofession_atlrisk,COALESCE(z12.lawfirmprofession_compliance_risk,'000') caa1lawfirmprofession_compliancerisk,");
                lcSql = (lcSql + " COALESCE(x12.lawfirmprofession_overall_risk,'000') caa2lawfirmprofession_overall_risk,COALESCE(x12.lawfirmprofession_atl_risk,'000') caa2lawfirmprofession_atlrisk,COALESCE(x12.lawfirmprofession_compliance_risk,'000') caa2lawfirmprofession_compliancerisk,");
                lcSql = (lcSql + " COALESCE(y12.lawfirmprofession_overall_risk,'000') caa3lawfirmprofession_overall_risk,COALESCE(y12.lawfirmprofession_atl_risk,'000') caa3lawfirmprofession_atlrisk,COALESCE(y12.lawfirmprofession_compliance_risk,'000') caa3lawfirmprofession_compliancerisk,");
                // Attendance ratings use only the min aggregate z13. There is no row-level or max
                // counterpart for them, which is why the first two branches use constants.
                lcSql = (lcSql + " COALESCE(z13.attendance_overall_risk,'000') attendance_overall_risk, COALESCE(z13.attendance_atl_risk,'000') attendance_atlrisk,COALESCE(z13.attendance_compliance_risk,'000') attendance_compliancerisk");
                lcSql = (lcSql + " from client_details_master c");
                // The join list begins here. lccondition1 through lccondition6 and
                // lcFirmgroupfilter put the firm restriction inside the on clauses of their
                // aliases. In a left outer join that only limits which rows attach; it never drops
                // rows of the left-hand side.
                lcSql=(lcSql+" left outer join client_countries z on a.firm_number=z.firm_number and a.client_code=z.client_code and z.clientcountry in (1,2,3) "+ lccondition1);
                lcSql = (lcSql + " left outer join country_master y on  a.country_code=y.country_code ");
                // cm joins only client_countries rows whose country_code is not 0, while c1
                // further down takes only country_code 0 with clientcountry 2.
                lcSql = (lcSql + " left outer join client_countries cm on c1.firm_number=cm.firm_number and c1.client_code=cm.client_code and cm.country_code!=0");
                lcSql=(lcSql+" left outer join country_master c on z.country_code=c.country_code"+lccondition2);
                // q is keyed on firm and PAN only, so several risk rows for one parent PAN repeat
                // the client row once per match.
                lcSql = (lcSql + " left outer join client_risk_details_master q on c.firm_number=q.firm_number  and c.client_parent_pan=q.client_pan ");
                lcSql = (lcSql + " left outer join client_details_master q1 on c.firm_number=q1.firm_number and c.client_code=q1.client_code");
                lcSql = (lcSql + " left outer join client_countries a on x.firm_number=a.firm_number and x.client_code=a.client_code and a.clientcountry =2 " + lccondition3);
                // This is the aggregate for the caa1 consolidated set: min per firm, financial
                // year and PAN. Because financial_year stays in the group key, a PAN with rows in
                // two years yields two z2 rows.
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) consolidated_overall_risk,min(consolidated_atl_risk) consolidated_atl_risk,min(consolidated_compliance_risk) consolidated_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z2");
                // The text after z2 is completed from resource strings placed around
                // tdTransactiondate formatted with Templatedateformat, followed by lccondition6.
                // The date therefore enters as literal text. The same pattern follows x2, without
                // a firm fragment, and y2, with lccondition5.
                lcSql = lcSql + Resources.General.datetimesplit + tdTransactiondate.ToString(Resources.General.Templatedateformat) + Resources.General.ChrW39 + Resources.General.comma + Resources.General.ChrW39 + lccondition6;
                // The x aliases select rows without grouping. A client code with more than one row
                // in client_risk_details_master_all, for instance one per financial_year value,
                // therefore joins once per row.
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating parent_overall_risk,consolidated_atl_risk parent_atl_risk,consolidated_compliance_risk parent_compliance_risk,confirm_yn parent_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a  ");
                lcSql = (lcSql + " ) x2");
                lcSql = (lcSql + " on c.firm_number=x2.firm_number and c.client_code=x2.client_code");
                lcSql = lcSql + Resources.General.datetimesplit + tdTransactiondate.ToString(Resources.General.Templatedateformat) + Resources.General.ChrW39 + Resources.General.comma + Resources.General.ChrW39;
                // This is the max counterpart of z2 and feeds the caa3 consolidated columns. If
                // all of a PAN's rows carry the same rating, caa1 and caa3 agree.
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) consolidated_overall_risk,max(consolidated_atl_risk) consolidated_atl_risk,max(consolidated_compliance_risk) consolidated_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y2");
                lcSql = lcSql + Resources.General.datetimesplit + tdTransactiondate.ToString(Resources.General.Templatedateformat) + Resources.General.ChrW39 + Resources.General.comma + Resources.General.ChrW39 + lccondition5;
                // From z3 on, the min and max aggregates match c.firm_number and q1.client_pan
                // rather than the client code. They therefore gather ratings of every row sharing
                // that PAN within the firm, and a null q1.client_pan leaves them unmatched, so
                // they show as '000'.
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) individual_overall_risk,min(consolidated_atl_risk) individual_atl_risk,min(consolidated_compliance_risk) individual_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z3");
                lcSql = (lcSql + " on  c.firm_number=z3.firm_number and q1.client_pan=z3.client_pan_number");
                // The x3 row-level join uses the client code, so caa2 individual ratings follow
                // the client's own rows even when the PAN-based caa1 and caa3 find nothing.
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating individual_overall_risk,consolidated_atl_risk individual_atl_risk,consolidated_compliance_risk individual_compliance_risk,confirm_yn individual_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a ");
                lcSql = (lcSql + " ) x3");
                lcSql = (lcSql + " on c.firm_number=x3.firm_number and c.client_code=x3.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) individual_overall_risk,max(consolidated_atl_risk) individual_atl_risk,max(consolidated_compliance_risk) individual_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y3");
                lcSql = (lcSql + " on  c.firm_number=y3.firm_number and q1.client_pan=y3.client_pan_number");
                // lcFirmgroupfilter is the only firm fragment that starts with where, and it is
                // appended right after this on clause.
                lcSql = (lcSql + " left outer join firm_details_master b on a.firm_number=b.firm_number" + lcFirmgroupfilter + "");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) hni_overall_risk,min(consolidated_atl_risk) hni_atl_risk,min(consolidated_compliance_risk) hni_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z4");
                lcSql = (lcSql + " on  c.firm_number=z4.firm_number and q1.client_pan=z4.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating hni_overall_risk,consolidated_atl_risk hni_atl_risk,consolidated_compliance_risk hni_compliance_risk,confirm_yn hni_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a ");
                lcSql = (lcSql + " ) x4");
                lcSql = (lcSql + " on c.firm_number=x4.firm_number and c.client_code=x4.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) hni_overall_risk,max(consolidated_atl_risk) hni_atl_risk,max(consolidated_compliance_risk) hni_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y4");
                lcSql = (lcSql + " on  c.firm_number=y4.firm_number and q1.client_pan=y4.client_pan_number");
                lcSql = (lcSql + " left outer join firm_details_master b on x.firm_number=b.firm_number " + lcFirmgroupfilter + "");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) indcompany_overall_risk,min(consolidated_atl_risk) indcompany_atl_risk,min(consolidated_compliance_risk) indcompany_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z5");
                lcSql = (lcSql + " on  c.firm_number=z5.firm_number and q1.client_pan=z5.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating indcompany_overall_risk,consolidated_atl_risk indcompany_atl_risk,consolidated_compliance_risk indcompany_compliance_risk,confirm_yn indcompany_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x5");
                lcSql = (lcSql + " on c.firm_number=x5.firm_number and c.client_code=x5.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) indcompany_overall_risk,max(consolidated_atl_risk) indcompany_atl_risk,max(consolidated_compliance_risk) indcompany_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y5");
                lcSql = (lcSql + " on  c.firm_number=y5.firm_number and q1.client_pan=y5.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) nbind_overall_risk,min(consolidated_atl_risk) nbind_atl_risk,min(consolidated_compliance_risk) nbind_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z6");
                // Only the z6 join also requires financial_year to equal
                // loLdcommon.gnFinancialyear, pasted in as text. The other z and y aggregates
                // match every year, so they return one joined row per year present for the PAN.
                lcSql = (lcSql + " on  c.firm_number=z6.firm_number and q1.client_pan=z6.client_pan_number and z6.financial_year=" + loLdcommon.gnFinancialyear.ToString() + "");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating nbind_overall_risk,consolidated_atl_risk nbind_atl_risk,consolidated_compliance_risk nbind_compliance_risk,confirm_yn nbind_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x6");
                lcSql = (lcSql + " on c.firm_number=x6.firm_number and c.client_code=x6.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) nbind_overall_risk,max(consolidated_atl_risk) nbind_atl_risk,max(consolidated_compliance_risk) nbind_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y6");
                lcSql = (lcSql + " on  c.firm_number=y6.firm_number and q1.client_pan=y6.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) multi_overall_risk,min(consolidated_atl_risk) multi_atl_risk,min(consolidated_compliance_risk) multi_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z7");
                lcSql = (lcSql + " on  c.firm_number=z7.firm_number and q1.client_pan=z7.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating multi_overall_risk,consolidated_atl_risk multi_atl_risk,consolidated_compliance_risk multi_compliance_risk,confirm_yn multi_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x7");
                lcSql = (lcSql + " on c.firm_number=x7.firm_number and c.client_code=x7.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) multi_overall_risk,max(consolidated_atl_risk) multi_atl_risk,max(consolidated_compliance_risk) multi_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y7");
                lcSql = (lcSql + " on  c.firm_number=y7.firm_number and q1.client_pan=y7.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) indforeign_overall_risk,min(consolidated_atl_risk) indforeign_atl_risk,min(consolidated_compliance_risk) indforeign_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z8");
                lcSql = (lcSql + " on  c.firm_number=z8.firm_number and q1.client_pan=z8.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating indforeign_overall_risk,consolidated_atl_risk indforeign_atl_risk,consolidated_compliance_risk indforeign_compliance_risk,confirm_yn indforeign_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x8");
                lcSql = (lcSql + " on c.firm_number=x8.firm_number and c.client_code=x8.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) indforeign_overall_risk,max(consolidated_atl_risk) indforeign_atl_risk,max(consolidated_compliance_risk) indforeign_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y8");
                lcSql = (lcSql + " on  c.firm_number=y8.firm_number and q1.client_pan=y8.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) indotherentity_overall_risk,min(consolidated_atl_risk) indotherentity_atl_risk,min(consolidated_compliance_risk) indotherentity_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z9");
                lcSql = (lcSql + " on  c.firm_number=z9.firm_number and q1.client_pan=z9.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating indotherentity_overall_risk,consolidated_atl_risk indotherentity_atl_risk,consolidated_compliance_risk indotherentity_compliance_risk,confirm_yn indotherentity_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x9");
                lcSql = (lcSql + " on c.firm_number=x9.firm_number and c.client_code=x9.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) indotherentity_overall_risk,max(consolidated_atl_risk) indotherentity_atl_risk,max(consolidated_compliance_risk) indotherentity_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y9");
                lcSql = (lcSql + " on  c.firm_number=y9.firm_number and q1.client_pan=y9.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) indind_overall_risk,min(consolidated_atl_risk) indind_atl_risk,min(consolidated_compliance_risk) indind_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z10");
                lcSql = (lcSql + " on  c.firm_number=z10.firm_number and q1.client_pan=z10.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating indind_overall_risk,consolidated_atl_risk indind_atl_risk,consolidated_compliance_risk indind_compliance_risk,confirm_yn indind_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x10");
                lcSql = (lcSql + " on c.firm_number=x10.firm_number and c.client_code=x10.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) indind_overall_risk,max(consolidated_atl_risk) indind_atl_risk,max(consolidated_compliance_risk) indind_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y10");
                lcSql = (lcSql + " on  c.firm_number=y10.firm_number and q1.client_pan=y10.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) legalentity_overall_risk,min(consolidated_atl_risk) legalentity_atl_risk,min(consolidated_compliance_risk) legalentity_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z11");
                lcSql = (lcSql + " on  c.firm_number=z11.firm_number and q1.client_pan=z11.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating legalentity_overall_risk,consolidated_atl_risk legalentity_atl_risk,consolidated_compliance_risk legalentity_compliance_risk,confirm_yn legalentity_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x11");
                lcSql = (lcSql + " on c.firm_number=x11.firm_number and c.client_code=x11.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) legalentity_overall_risk,max(consolidated_atl_risk) legalentity_atl_risk,max(consolidated_compliance_risk) legalentity_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y11");
                lcSql = (lcSql + " on  c.firm_number=y11.firm_number and q1.client_pan=y11.client_pan_number");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) lawfirmprofession_overall_risk,min(consolidated_atl_risk) lawfirmprofession_atl_risk,min(consolidated_compliance_risk) lawfirmprofession_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z12");
                lcSql = (lcSql + " on  c.firm_number=z12.firm_number and q1.client_pan=z12.client_pan_number");
                lcSql = (lcSql + " left outer join (select consolidated_risk_rating lawfirmprofession_overall_risk,consolidated_atl_risk lawfirmprofession_atl_risk,consolidated_compliance_risk lawfirmprofession_compliance_risk,confirm_yn lawfirmprofession_confirm_yn,client_pan_number,firm_number,client_code,financial_year from client_risk_details_master_all a");
                lcSql = (lcSql + " ) x12");
                lcSql = (lcSql + " on c.firm_number=x12.firm_number and c.client_code=x12.client_code");
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,max(consolidated_risk_rating) lawfirmprofession_overall_risk,max(consolidated_atl_risk) lawfirmprofession_atl_risk,max(consolidated_compliance_risk) lawfirmprofession_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) y12");
                lcSql = (lcSql + " on  c.firm_number=y12.firm_number and q1.client_pan=y12.client_pan_number");
                // z13 is the only source of the attendance ratings selected in this branch.
                lcSql = (lcSql + " left outer join (select client_pan_number,firm_number,financial_year,min(consolidated_risk_rating) attendance_overall_risk,min(consolidated_atl_risk) attendance_atl_risk,min(consolidated_compliance_risk) attendance_compliance_risk");
                lcSql = (lcSql + " from client_risk_details_master_all a");
                lcSql = (lcSql + " group by firm_number,financial_year,client_pan_number) z13");
                lcSql = (lcSql + " on  c.firm_number=z13.firm_number and q1.client_pan=z13.client_pan_number");
                // c1 is limited to clientcountry 2 with country_code 0, plus the firm restriction
                // in lccondition4.
                lcSql = (lcSql + " left outer join client_countries c1 on c.firm_number=c1.firm_number and c.client_code=c1.client_code and c1.clientcountry =2 and c1.country_code=0 " + lccondition4);
                // This last firm_details_master join carries no firm fragment of its own.
                lcSql = (lcSql + " left outer join firm_details_master b on c.firm_number=b.firm_number ");
                // This is the closing where of the third branch. It applies the same client code
                // prefix exclusion and firm condition as the first branch, but not the periodicity
                // filter.
                lcSql = (lcSql + " where substr(c.client_code,1,1) not in('T','D','I','F') " + lcCommoncondition);

                // A value of 1 keeps only acceptance_status C or A and appends the
                // Activefinancialyear resource condition. Any other value applies neither, so
                // inactive clients stay in.
                if (tnIgnoreinactiveclient == 1)
                {
                    lcSql += " and c.acceptance_status in ('C','A')";
                    lcSql += Resources.General.Activefinancialyear;
                }
                // The correlated count keeps a row only when client_countries holds at least one
                // clientcountry 2 row for the x firm and client code; a count of 0 drops it.
                lcSql = (lcSql + " and ( select count(*) from client_countries a1");
                lcSql = (lcSql + " where x.firm_number=a1.firm_number and x.client_code=a1.client_code and a1.clientcountry =2");
                lcSql = (lcSql + " )>0");
                // This starts the outer projection that shapes the final columns. It is followed
                // by from and, optionally, Specialnavigationfilter.
                lcSql += " select firm_number,client_code,client_name,document_type,document_periodicity,document_name,firm_group,";
                // client_pan takes the parent PAN when oversea_pan_yn is X, otherwise the client's
                // own PAN. With flag X, own PAN P1 and parent PAN P2, it gives P2.
                lcSql += (" case when oversea_pan_yn='X' then  client_parent_pan else  client_pan_number end client_pan , ");
                lcSql += (" case when COALESCE(INTERNATIONALGROUPSTRUCTURE,'00') in('20','21','22') then 'Y' else decode(oversea_pan_yn,'X','Y','N') end oversea_pan_yn,");
                // client_parent_name becomes null when it equals client_name. Because a null on
                // either side makes != unknown, a null name on either side also yields null.
                lcSql += (" case when client_name!=client_parent_name then client_parent_name else null end client_parent_name,country2_name,country1_overall_risk,country1,");
                // country2_overall_risk falls back to country1_overall_risk only when null. The
                // single space the first branch's decode can return is not null and is kept.
                lcSql += (" case when country2_overall_risk is null then country1_overall_risk else country2_overall_risk end country2_overall_risk,");
                // The remaining columns pass through unchanged, and their order here sets the
                // column order of the table Fill produces.
                lcSql += (" caa1_consolidated_overall_risk,caa1_consolidated_atlrisk,caa1_consolidated_compliancerisk,");
                lcSql += (" caa2_consolidated_overall_risk,caa2_consolidated_atlrisk,caa2_consolidated_compliancerisk,");
                lcSql += (" caa3_consolidated_overall_risk,caa3_consolidated_atlrisk,caa3_consolidated_compliancerisk,");
                lcSql += (" caa1_individual_overall_risk,caa1_individual_atlrisk,caa1_individual_compliancerisk,");
                lcSql += (" caa2_individual_overall_risk,caa2_individual_atlrisk,caa2_individual_compliancerisk,");
                lcSql += (" caa3_individual_overall_risk,caa3_individual_atlrisk,caa3_individual_compliancerisk,");
                lcSql += (" caa1_hni_overall_risk,caa1_hni_atlrisk,caa1_hni_compliancerisk,");
                lcSql += (" caa2_hni_overall_risk,caa2_hni_atlrisk,caa2_hni_compliancerisk,");
                lcSql += (" caa3_hni_overall_risk,caa3_hni_atlrisk,caa3_hni_compliancerisk,");
                lcSql += (" caa1_indcompany_overall_risk,caa1_indcompany_atlrisk,caa1_indcompany_compliancerisk,");
                lcSql += (" caa2_indcompany_overall_risk,caa2_indcompany_atlrisk,caa2_indcompany_compliancerisk,");
                lcSql += (" caa3_indcompany_overall_risk,caa3_indcompany_atlrisk,caa3_indcompany_compliancerisk,");
                lcSql += (" caa1_nbind_overall_risk,caa1_nbind_atlrisk,caa1_nbind_compliancerisk,");
                lcSql += (" caa2_nbind_overall_risk,caa2_nbind_atlrisk,caa2_nbind_compliancerisk,");
                lcSql += (" caa3_nbind_overall_risk,caa3_nbind_atlrisk,caa3_nbind_compliancerisk,");
                lcSql += (" caa1_multi_overall_risk,caa1_multi_atlrisk,caa1_multi_compliancerisk,");
                lcSql += (" caa2_multi_overall_risk,caa2_multi_atlrisk,caa2_multi_compliancerisk,");
                lcSql += (" caa3_multi_overall_risk,caa3_multi_atlrisk,caa3_multi_compliancerisk,");
                lcSql += (" caa1_indforeign_overall_risk,caa1_indforeign_atlrisk,caa1_indforeign_compliancerisk,");
                lcSql += (" caa2_indforeign_overall_risk,caa2_indforeign_atlrisk,caa2_indforeign_compliancerisk,");
                lcSql += (" caa3_indforeign_overall_risk,caa3_indforeign_atlrisk,caa3_indforeign_compliancerisk,");
                lcSql += (" caa1_indotherentity_overall_risk,caa1_indotherentity_atlrisk,caa1_indotherentity_compliancerisk,");
                lcSql += (" caa2_indotherentity_overall_risk,caa2_indotherentity_atlrisk,caa2_indotherentity_compliancerisk,");
                lcSql += (" caa3_indotherentity_overall_risk,caa3_indotherentity_atlrisk,caa3_indotherentity_compliancerisk,");
                lcSql += (" caa1_indind_overall_risk,caa1_indind_atlrisk,caa1_indind_compliancerisk,");
                lcSql += (" caa2_indind_overall_risk,caa2_indind_atlrisk,caa2_indind_compliancerisk,");
                lcSql += (" caa3_indind_overall_risk,caa3_indind_atlrisk,caa3_indind_compliancerisk,");
                lcSql += (" caa1_legalentity_overall_risk,caa1_legalentity_atlrisk,caa1_legalentity_compliancerisk,");
                lcSql += (" caa2_legalentity_overall_risk,caa2_legalentity_atlrisk,caa2_legalentity_compliancerisk,");
                lcSql += (" caa3_legalentity_overall_risk,caa3_legalentity_atlrisk,caa3_legalentity_compliancerisk,");
                lcSql += (" caa1lawfirmprofession_overall_risk,caa1lawfirmprofession_atlrisk,caa1lawfirmprofession_compliancerisk,");
                lcSql += (" caa2lawfirmprofession_overall_risk,caa2lawfirmprofession_atlrisk,caa2lawfirmprofession_compliancerisk,");
                lcSql += (" caa3lawfirmprofession_overall_risk,caa3lawfirmprofession_atlrisk,caa3lawfirmprofession_compliancerisk,");
                lcSql += (" attendance_overall_risk,attendance_atlrisk,attendance_compliancerisk");
                // Text after from is appended only when gnSpecialnavigation is 1, from
                // Specialnavigationfilter. With any other value nothing is added here before order
                // by.
                lcSql += " from";
                if (loLdcommon.gnSpecialnavigation == 1)
                {
                    lcSql += Resources.General.Specialnavigationfilter;
                }
                // A value of 1 sorts by the Ipaddressorder resource text. Any other value sorts by
                // firm_number then client_code. Both paths end with Orderbyend.
                if (tnIpaddressfile == 1)
                {
                    lcSql += " order by";
                    lcSql += Resources.General.Ipaddressorder;
                    lcSql += Resources.General.Orderbyend;
                }
                else
                {
                    lcSql += " order by";
                    lcSql += " firm_number,client_code";
                    lcSql += Resources.General.Orderbyend;
                }
                // The adapter gets its own connection string: gcConn's string followed by the
                // RiskdetailspasswordTEXT resource and gcPassword. The query therefore runs on a
                // connection the adapter opens and closes around Fill, not on gcConn. The adapter
                // is kept in loLdcommon.moDataadapter, replacing any earlier one.
                loLdcommon.moDataadapter=new OracleDataAdapter(lcSql,loLdcommon.gcConn.ConnectionString+Resources.General.RiskdetailspasswordTEXT+ loLdcommon.gcPassword);
                // By-name binding lets one parameter such as :pfirm0 serve every place its
                // placeholder appears. With the default positional binding, the parameter list
                // would have to match each occurrence in order.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Each collected parameter is attached. When neither Odbindlist call ran or both
                // kept no items, the list is empty and the SQL holds no placeholder, so the two
                // agree.
                foreach (OracleParameter loParameter in loParameters)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParameter);
                }
                // Fill runs the whole query at once and loads every resulting row into memory.
                loLdcommon.moDataadapter.Fill(ladClientmaster);
                // An empty result still replaces adClientmaster with the empty table and sets
                // Norecordfound, so the row count message below is never written.
                if (ladClientmaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Resources.General.Norecordfound;
                    adClientmaster = ladClientmaster;
                    return;
                }
                adClientmaster = ladClientmaster;
                // Only the local references are cleared here; the table stays reachable through
                // adClientmaster.
                lcSql = null;
                ladClientmaster = null;
                // The count message is written only when gcErrormessage does not already start
                // with the General RecordsExtracted text. A null gcErrormessage makes StartsWith
                // throw, so control reaches the catch block with adClientmaster already set.
                if (!loLdcommon.gcErrormessage.StartsWith(Resources.General.RecordsExtracted))
                {
                    // The text is the sysexception RecordsExtracted resource followed by the row
                    // count, so 250 rows gives that resource text then 250.
                    loLdcommon.gcErrormessage = Resources.sysexception.RecordsExtracted + adClientmaster.Rows.Count.ToString();
                }
            }
            catch (Exception loError)
            {
                // This holds a position read from the stack trace for the message. It stays empty
                // when the LineNo pattern is absent or its first match starts at index 0.
                string lcLineNo = string.Empty;
                if (Regex.IsMatch(loError.StackTrace, Resources.General.LineNo))
                {
                    if (Regex.Match(loError.StackTrace, Resources.General.LineNo).Index > 0)
                    {


                        // The substring starts six characters after the first LineNoTEXT
                        // occurrence and runs to the end of the trace, so it can include later
                        // frames. If LineNoTEXT is absent, IndexOf returns -1 and the substring
                        // starts at index 5.
                        lcLineNo = loError.StackTrace.Substring(loError.StackTrace.IndexOf(Resources.General.LineNoTEXT,
                            0) + 6);
                    }
                }
                // The message joins the error resource, the exception text, the method name from
                // reflection and the extracted position, and it overwrites whatever gcErrormessage
                // held.
                loLdcommon.gcErrormessage = Resources.General.ErrorOccuredwhiledeclaringClientdetails + loError.Message +
                    Environment.NewLine + Resources.General.Functionname + System.Reflection.MethodBase.GetCurrentMethod().Name + Resources.General.ErrrPosition  + lcLineNo ;
                // This first log entry carries the outer stack trace, the composed message, the
                // firm number and the SQL built before the failure.
                loLdcommon.WriteToErrorLog(Resources.General.Odclientmaster, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);
                // This second entry covers the inner exception. The null-conditional operator
                // passes null for both trace and message when there is none.
                loLdcommon.WriteToErrorLog(Resources.General.OdclientmasterTEXT,
                    loError.InnerException?.StackTrace, loError.InnerException?.Message ,loLdcommon.gcFirmnumber,"", "");
                // The shared connection is closed on any caught failure, so later calls stop at
                // the Connectiondisconnected guard until the caller reopens it.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); };
            }
        }

        /// <summary>
        /// Turns a comma-separated list into Varchar2 bind parameters appended to toParameters and
        /// returns their placeholders joined by commas, ready for an in clause. Each call on one
        /// command needs a different tcPrefix, otherwise two lists would produce the same parameter
        /// names. A null tcList throws on Split.
        /// </summary>
        private static string Odbindlist(string tcList, string tcPrefix, List<OracleParameter> toParameters)
        {
            // Its count serves both as the next parameter number and as the test for an empty
            // result.
            List<string> loNames = new List<string>();
            foreach (string lcItem in tcList.Split(','))
            {
                // Trimming runs in three steps: whitespace, then surrounding single and double
                // quotes, then whitespace again. With these steps 'A' and " B " both become A or
                // B. Quotes inside a value are kept.
                string lcValue = lcItem.Trim().Trim('\'', '"').Trim();
                if (lcValue.Length == 0)
                {
                    // Empty items, such as those from a doubled comma or a trailing comma, produce
                    // no parameter.
                    continue;
                }
                // Names are numbered by kept items only, so A,,B gives pfirm0 and pfirm1, not
                // pfirm0 and pfirm2.
                string lcName = tcPrefix + loNames.Count.ToString();
                toParameters.Add(new OracleParameter(lcName, OracleDbType.Varchar2) { Value = lcValue });
                loNames.Add(":" + lcName);
            }
            // With no kept items this returns the text null, so in (null) matches no row.
            // Otherwise "'A', \"B\",,C" with prefix pfirm returns :pfirm0,:pfirm1,:pfirm2 and
            // binds A, B and C.
            return loNames.Count == 0 ? "null" : string.Join(",", loNames);
        }

    }
}
