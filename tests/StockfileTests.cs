using System;
using System.Data;
using System.IO;
using Stockfileacrossctcl;
using Xunit;

namespace Tests
{
    public class StockfileTests
    {
        [Fact]
        public void Errorfilewrite_writes_the_error_file_and_records_it()
        {
            var loLdcommon = Standin.Ldcommon();
            string lcPath = Path.Combine(Standin.NewFolder(), "out");
            DataTable loErrors = Standin.Table("CPART_NO", "DPOMAIL_DATE", "PACK_REQ", "balancePack");
            loErrors.Rows.Add(" P1 ", "2026-12-01", "3.7", "1.2");
            loErrors.Rows.Add("P2", "2026-12-02", "5", "0");
            DataTable loFiles = Standin.Table("File_Name", "Row_Count");

            new stockfile().Errorfilewrite(loLdcommon, loErrors, new DateTime(2026, 12, 13), lcPath, ref loFiles);

            string lcFile = lcPath + "\\ErrorfileDetails_20261213.TXT";
            Assert.Equal("Error file generated at..", loLdcommon.gcErrormessage);
            Assert.Equal(lcFile, loFiles.Rows[0]["File_Name"]);
            Assert.Equal(new[] { "Part No,PO Date,Pack Req,BalancePack", "P1,2026-12-01,3,1,", "P2,2026-12-02,5,0," },
                File.ReadAllLines(lcFile));
            DataTable loStats = Standin.Stats(lcFile + ".Loc");
            Assert.Equal(2m, loStats.Rows[0]["importedrecords"]);
            Assert.Equal(new FileInfo(lcFile).Length, Convert.ToInt64(loStats.Rows[0]["filesize"]));
        }
    }
}
