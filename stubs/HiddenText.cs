// Stand-ins for the holders of text that the code hides from its reader (numbered or named
// lookups). They exist so that the files compile. None of them decodes anything or gives text in
// place of the hidden one: every member throws NotSupportedException, so the jobs built on them
// stop there (the README lists them among the jobs that cannot work).
using System;

namespace Ldcommon
{
    /// <summary>The type of ldclasslibrary.gcMessages.</summary>
    public class HiddenMessages
    {
        public string GetMessage(int tnNumber)
        {
            throw Hidden("gcMessages.GetMessage", tnNumber);
        }

        public static NotSupportedException Hidden(string tcLookup, int tnNumber)
        {
            return Hidden(tcLookup + "(" + tnNumber + ")");
        }

        public static NotSupportedException Hidden(string tcLookup)
        {
            return new NotSupportedException("The text behind " + tcLookup + " is hidden from this code and is not decoded.");
        }
    }
}

namespace StnDLL
{
    public static class clstext
    {
        public static string gcTextFor(int tnNumber) => throw Ldcommon.HiddenMessages.Hidden("clstext.gcTextFor", tnNumber);
    }
}

namespace riskdetails
{
    using Ldcommon;

    public static class HiddenStrings
    {
        public static string CFS(int tnNumber) => throw HiddenMessages.Hidden("CFS", tnNumber);
    }

    public static class StringTable
    {
        public static string Get(int tnNumber) => throw HiddenMessages.Hidden("StringTable.Get", tnNumber);
    }

    public static class Messagelbl
    {
        public static string Message(int tnNumber) => throw HiddenMessages.Hidden("Messagelbl.Message", tnNumber);
        public static string MessageException => throw HiddenMessages.Hidden("Messagelbl.MessageException");
        public static string MessageStacktrace => throw HiddenMessages.Hidden("Messagelbl.MessageStacktrace");
    }

    public static class Valuelbl
    {
        public static string Accfirmnumber => throw HiddenMessages.Hidden("Valuelbl.Accfirmnumber");
        public static string Accmemberfirmnumber => throw HiddenMessages.Hidden("Valuelbl.Accmemberfirmnumber");
        public static string BlankMissMatchMBDMM => throw HiddenMessages.Hidden("Valuelbl.BlankMissMatchMBDMM");
        public static string C_1_year_holding_period => throw HiddenMessages.Hidden("Valuelbl.C_1_year_holding_period");
        public static string Col_FILENAME => throw HiddenMessages.Hidden("Valuelbl.Col_FILENAME");
        public static string Col_HEDGE_FUND_FLAG => throw HiddenMessages.Hidden("Valuelbl.Col_HEDGE_FUND_FLAG");
        public static string Col_RELIDD => throw HiddenMessages.Hidden("Valuelbl.Col_RELIDD");
        public static string Col_STOCK_HOLD_FLAG => throw HiddenMessages.Hidden("Valuelbl.Col_STOCK_HOLD_FLAG");
        public static string Col_cum1 => throw HiddenMessages.Hidden("Valuelbl.Col_cum1");
        public static string Col_cum2 => throw HiddenMessages.Hidden("Valuelbl.Col_cum2");
        public static string Col_cum3 => throw HiddenMessages.Hidden("Valuelbl.Col_cum3");
        public static string Col_cum4 => throw HiddenMessages.Hidden("Valuelbl.Col_cum4");
        public static string Col_cum5 => throw HiddenMessages.Hidden("Valuelbl.Col_cum5");
        public static string Col_cum6 => throw HiddenMessages.Hidden("Valuelbl.Col_cum6");
        public static string Col_cum7 => throw HiddenMessages.Hidden("Valuelbl.Col_cum7");
        public static string Col_cum8 => throw HiddenMessages.Hidden("Valuelbl.Col_cum8");
        public static string Col_cum9 => throw HiddenMessages.Hidden("Valuelbl.Col_cum9");
        public static string Col_export1 => throw HiddenMessages.Hidden("Valuelbl.Col_export1");
        public static string Col_interestcostloss => throw HiddenMessages.Hidden("Valuelbl.Col_interestcostloss");
        public static string Col_stockcode => throw HiddenMessages.Hidden("Valuelbl.Col_stockcode");
        public static string Col_vadrealisedloss => throw HiddenMessages.Hidden("Valuelbl.Col_vadrealisedloss");
        public static string Col_valueprice => throw HiddenMessages.Hidden("Valuelbl.Col_valueprice");
        public static string ColumnNameFirmnumber => throw HiddenMessages.Hidden("Valuelbl.ColumnNameFirmnumber");
        public static string Comma => throw HiddenMessages.Hidden("Valuelbl.Comma");
        public static string Comma_1 => throw HiddenMessages.Hidden("Valuelbl.Comma_1");
        public static string Comma_2 => throw HiddenMessages.Hidden("Valuelbl.Comma_2");
        public static string Comma_3 => throw HiddenMessages.Hidden("Valuelbl.Comma_3");
        public static string Comma_4 => throw HiddenMessages.Hidden("Valuelbl.Comma_4");
        public static string Comma_5 => throw HiddenMessages.Hidden("Valuelbl.Comma_5");
        public static string Comma_6 => throw HiddenMessages.Hidden("Valuelbl.Comma_6");
        public static string HeaderCumballOptoput => throw HiddenMessages.Hidden("Valuelbl.HeaderCumballOptoput");
        public static string HeaderCumballvDholdings => throw HiddenMessages.Hidden("Valuelbl.HeaderCumballvDholdings");
        public static string Hyphen => throw HiddenMessages.Hidden("Valuelbl.Hyphen");
        public static string Hyphen2 => throw HiddenMessages.Hidden("Valuelbl.Hyphen2");
        public static string MISFORMATIVE_payoff_on_Long_position => throw HiddenMessages.Hidden("Valuelbl.MISFORMATIVE_payoff_on_Long_position");
        public static string MISFORMATIVE_payoff_on_Short_position => throw HiddenMessages.Hidden("Valuelbl.MISFORMATIVE_payoff_on_Short_position");
        public static string ORDER_BUY => throw HiddenMessages.Hidden("Valuelbl.ORDER_BUY");
        public static string Orderby => throw HiddenMessages.Hidden("Valuelbl.Orderby");
        public static string Other_haircut => throw HiddenMessages.Hidden("Valuelbl.Other_haircut");
        public static string Slash => throw HiddenMessages.Hidden("Valuelbl.Slash");
        public static string Slash_1 => throw HiddenMessages.Hidden("Valuelbl.Slash_1");
        public static string ValueE => throw HiddenMessages.Hidden("Valuelbl.ValueE");
        public static string blankSpace => throw HiddenMessages.Hidden("Valuelbl.blankSpace");
        public static string blanks => throw HiddenMessages.Hidden("Valuelbl.blanks");
        public static string column_i => throw HiddenMessages.Hidden("Valuelbl.column_i");
        public static string regex_column_i => throw HiddenMessages.Hidden("Valuelbl.regex_column_i");
        public static string segregated_2year_haircut => throw HiddenMessages.Hidden("Valuelbl.segregated_2year_haircut");
    }
}

namespace riskdetails.Resources
{
    using Ldcommon;

    public static class General
    {
        public static string Activefinancialyear => throw HiddenMessages.Hidden("Resources.General.Activefinancialyear");
        public static string ChrW39 => throw HiddenMessages.Hidden("Resources.General.ChrW39");
        public static string Connectiondisconnected => throw HiddenMessages.Hidden("Resources.General.Connectiondisconnected");
        public static string ErrorOccuredwhiledeclaringClientdetails => throw HiddenMessages.Hidden("Resources.General.ErrorOccuredwhiledeclaringClientdetails");
        public static string ErrrPosition => throw HiddenMessages.Hidden("Resources.General.ErrrPosition");
        public static string Functionname => throw HiddenMessages.Hidden("Resources.General.Functionname");
        public static string Ipaddressorder => throw HiddenMessages.Hidden("Resources.General.Ipaddressorder");
        public static string LineNo => throw HiddenMessages.Hidden("Resources.General.LineNo");
        public static string LineNoTEXT => throw HiddenMessages.Hidden("Resources.General.LineNoTEXT");
        public static string Norecordfound => throw HiddenMessages.Hidden("Resources.General.Norecordfound");
        public static string Odclientmaster => throw HiddenMessages.Hidden("Resources.General.Odclientmaster");
        public static string OdclientmasterTEXT => throw HiddenMessages.Hidden("Resources.General.OdclientmasterTEXT");
        public static string Orderbyend => throw HiddenMessages.Hidden("Resources.General.Orderbyend");
        public static string Pleaseinstallx64version => throw HiddenMessages.Hidden("Resources.General.Pleaseinstallx64version");
        public static string RecordsExtracted => throw HiddenMessages.Hidden("Resources.General.RecordsExtracted");
        public static string RiskdetailspasswordTEXT => throw HiddenMessages.Hidden("Resources.General.RiskdetailspasswordTEXT");
        public static string Specialnavigationfilter => throw HiddenMessages.Hidden("Resources.General.Specialnavigationfilter");
        public static string Templatedateformat => throw HiddenMessages.Hidden("Resources.General.Templatedateformat");
        public static string UnionAll => throw HiddenMessages.Hidden("Resources.General.UnionAll");
        public static string comma => throw HiddenMessages.Hidden("Resources.General.comma");
        public static string datetimesplit => throw HiddenMessages.Hidden("Resources.General.datetimesplit");
    }

    public static class sysexception
    {
        public static string RecordsExtracted => throw HiddenMessages.Hidden("Resources.sysexception.RecordsExtracted");
    }
}
