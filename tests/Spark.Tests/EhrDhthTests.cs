using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Threading.Tasks;
using Cda2Fhir.Core.Models.EHRDataPHR;
using Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH;
using PHR.DataAccess.ADO;
using Xunit;

namespace Spark.Tests
{
    public class EhrDhthTests
    {
        private const string Database = "data source=127.0.0.1;initial catalog=PHR;persist security info=True;user id=sa;password=x;MultipleActiveResultSets=True;App=EntityFramework";

        // As EHRController.GetConnectionStringPHR answers: the Entity Framework form for the default
        // database, nothing for a province without one.
        private static readonly DataAction Layer = new DataAction(code => code == null
            ? new EntityConnectionStringBuilder { Provider = "System.Data.SqlClient", Metadata = "res://*/EHRModel.csdl|res://*/EHRModel.ssdl|res://*/EHRModel.msl", ProviderConnectionString = Database }.ConnectionString
            : null);

        private static Dictionary<string, object> Row(string table, string id)
        {
            using (var connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection())
            {
                connection.ConnectionString = Database;
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "select * from [dbo].[" + table + "] where [ID] = @id";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@id";
                parameter.Value = id;
                command.Parameters.Add(parameter);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    var row = new Dictionary<string, object>();
                    for (var i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.GetValue(i);
                    return row;
                }
            }
        }

        [Fact]
        public async Task InsertHSSK_CNS_WritesThePartsTiedToTheRecord_AndAnswersTheirIds()
        {
            var record = Guid.NewGuid().ToString();
            var link = new HSSK_LINK_HSSK_CN { SOCCCD = "079080000001", HOTENKH = "Nguyễn Văn A" };
            link.DIACHILIENHE.TENTINH = "Tỉnh thử";
            var cn = new HSSK_CN { HOSOSUCKHOEID = record, SOCMND = "0123", MASOHOSO = "HS-1" };
            cn.CUTRUKHAIBAO.TUYENCUTRU = "Xã";
            var ids = await Layer.PHRDHTH_HSSK_CN.InsertHSSK_CNSAsync(link, cn, new HSSK_CN_BODY { HOSOSUCKHOEID = record, NGAYLAPHOSO = "01/02/2024" },
                "APP", null, "token-1", "API/EHR/SaveHSSK_CNAsync");

            Assert.Equal(3, ids.Count);
            var person = Row("DHTH_HSSK_LINK_HSSK_CN", ids[0]);
            Assert.Equal(record, person["HOSOSUCKHOEID"]);
            Assert.Equal("Nguyễn Văn A", person["HOTENKH"]);
            Assert.Equal("Tỉnh thử", person["DIACHILIENHE_TENTINH"]);
            Assert.Equal("token-1", person["nguoinhap"]);
            Assert.Equal("API/EHR/SaveHSSK_CNAsync", person["api"]);
            Assert.Equal("Xã", Row("DHTH_HSSK_CN", ids[1])["CUTRUKHAIBAO_TUYENCUTRU"]);
            Assert.Equal("01/02/2024", Row("DHTH_HSSK_CN_BODY", ids[2])["NGAYLAPHOSO"]);
        }

        [Fact]
        public async Task InsertHSSK_TT_LUC_SINHS_WritesOnlyThePartsSent_AndNothingWithoutADatabase()
        {
            var record = Guid.NewGuid().ToString();
            var ids = await Layer.PHRDHTH_HSSK_TT_LUC_SINH.InsertHSSK_TT_LUC_SINHSAsync(new EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH(),
                new HSSK_TT_LUC_SINH { HOSOSUCKHOEID = record, KETQUAAPGAR5P = "9" }, "APP", null, "token-1", "API");
            Assert.Equal("9", Row("DHTH_HSSK_TT_LUC_SINH", Assert.Single(ids))["KETQUAAPGAR5P"]);

            Assert.Null(await Layer.PHRDHTH_HSSK_TT_LUC_SINH.InsertHSSK_TT_LUC_SINHSAsync(new EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH(),
                new HSSK_TT_LUC_SINH { HOSOSUCKHOEID = record }, "APP", "99", "token-1", "API"));
        }
    }
}
