/*
 * Checks the rules of the DHTH saves at two levels. One test calls the data layer directly through
 * a DataAction whose connection lookup gives the default PHR catalog for a null province and null
 * for any other. Through it, inserting a birth record writes a row with the sent field and a
 * masked token as its entering user, and a province with no database gets null back. The other
 * test posts to the controller with a required block or newborn field left out and expects 400
 * with the field named.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH;
using Newtonsoft.Json.Linq;
using PHR.DataAccess.ADO;
using Xunit;

namespace Spark.Tests
{
    /// <summary>Rules of the DHTH saves (their jobs: EhrControllerWarehouseTests).</summary>
    public class EhrDhthTests
    {
        private const string App = "DHTH-TESTS";

        // As EHRController.GetConnectionStringPHR answers: the Entity Framework form for the default
        // database, nothing for a province without one.
        private static readonly DataAction Layer = new DataAction(code => code == null
            ? new EntityConnectionStringBuilder { Provider = "System.Data.SqlClient", Metadata = "res://*/EHRModel.csdl|res://*/EHRModel.ssdl|res://*/EHRModel.msl", ProviderConnectionString = "data source=127.0.0.1;initial catalog=PHR;user id=sa;password=sa" }.ConnectionString
            : null);

        [Fact]
        public async Task TheInsertLayer_WritesOnlyThePartsSent_AndNothingWithoutADatabase()
        {
            // A new Guid as HOSOSUCKHOEID lets the select below find only this insert's row.
            var record = Guid.NewGuid().ToString();
            // The newborn part is empty and the province is null, so the row goes to the default
            // PHR catalog.
            var ids = await Layer.PHRDHTH_HSSK_TT_LUC_SINH.InsertHSSK_TT_LUC_SINHSAsync(new EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH(),
                new HSSK_TT_LUC_SINH { HOSOSUCKHOEID = record, KETQUAAPGAR5P = "9" }, App, null, "token-1", "API");
            // Assert.Single requires exactly one id back. The expected text is the sent Apgar
            // value, then the token cut to its first four characters followed by three stars.
            using (var db = EhrData.Open("PHR"))
                Assert.Equal("9 toke***", db.Database.SqlQuery<string>("select KETQUAAPGAR5P || ' ' || nguoinhap from DHTH_HSSK_TT_LUC_SINH where ID = {0} and HOSOSUCKHOEID = {1}", Assert.Single(ids), record).Single());

            // Province 99 has no connection string in Layer, so nothing is written and the insert
            // answers null.
            Assert.Null(await Layer.PHRDHTH_HSSK_TT_LUC_SINH.InsertHSSK_TT_LUC_SINHSAsync(new EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH(),
                new HSSK_TT_LUC_SINH { HOSOSUCKHOEID = record }, App, "99", "token-1", "API"));
        }

        [Fact]
        public void TheSaves_RefuseAMissingRequiredBlockOrNewbornField_NamingIt()
        {
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTinhThanhSoYTe=";
            var address = new { TENTINH = "Tỉnh" };
            // The link block has no DIACHILIENHE and the body block is left out entirely; the
            // first missing field named in the answer should be DIACHILIENHE.
            var record = JObject.FromObject(new
            {
                HSSK_LINK_HSSK_CN = new { SOCCCD = "1", HOTENKH = "A", GIOITINH = "1", NGAYSINH = "01/01/1980", DIACHITHUONGTRUK = address },
                HSSK_CN = new { HOSOSUCKHOEID = "1", SOCMND = "1", MASOHOSO = "1", CUTRUKHAIBAO = new { TUYENCUTRU = "1" }, HONNHANKHAMSUCKHOE = new { } }
            });
            var noContactAddress = EhrData.Post("api/EHR/SaveHSSK_CNAsync" + query, record);
            Assert.Equal(HttpStatusCode.BadRequest, noContactAddress.StatusCode);
            Assert.Contains("DIACHILIENHE is required", noContactAddress.Content.ReadAsStringAsync().Result);

            // The newborn block carries a weight but no blood group, so the save must refuse it by
            // naming NHOMMAU.
            var noBloodGroup = EhrData.Post("api/EHR/SaveHSSK_TT_LUC_SINHAsync" + query, new { HSSK_TAM_THOI_BE_MOI_SINH = new { CANNANG = "3200" }, HSSK_TT_LUC_SINH = new { HOSOSUCKHOEID = "1" } });
            Assert.Equal(HttpStatusCode.BadRequest, noBloodGroup.StatusCode);
            Assert.Contains("NHOMMAU is required", noBloodGroup.Content.ReadAsStringAsync().Result);
        }
    }
}
