/*
 * Checks the save routes of api/EHR: where each section lands, the copy in HPHR and the locator,
 * the async saves into the province databases, error bodies, and validation of the personal
 * record. Sections are posted through EhrData.Post as anonymous objects. Single-row sections get
 * one object and the others get an array. The databases are then opened directly to count rows
 * under the test's HSSK_Id. Record gives a valid personal record that the last test spoils one
 * field at a time.
 */
using System;
using System.Linq;
using System.Net;
using EHR.DataService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    public class EhrControllerSaveTests
    {
        private const string App = "EHR-TESTS";

        /// <summary>
        /// An anonymous object, so the last test turns it into a JObject to edit a field. Its "79"
        /// province is what the locator check looks for.
        /// </summary>
        private static object Record(Guid id, string code) => new
        {
            HSSK_Id = id, HO_TEN = "NGUYỄN VĂN " + code, NAM_SINH = 1980, THANG_SINH = 5, NGAY_SINH = 7, GIOI_TINH = 1,
            NOI_O_MA_TINH = "79", NOI_O_MA_HUYEN = "760", NOI_O_MA_XA = "26734", MA_TINH = "79", COS_MATHE_DANGKY = code
        };

        [Fact]
        public void TheSaves_LandInTheDatabaseTheirSourcePicks_WithTheCopyInHphrAndTheLocator()
        {
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            // TT_LUC_SINH and SKSS take a single object, and the rest take arrays. VANDE_KHAC
            // sends three rows so the counts show that every row was kept.
            var sections = new (string, object)[]
            {
                ("SaveHSSK_CN", Record(id, code)),
                ("SaveHSSK_TT_LUC_SINH", new { HSSK_Id = id }),
                ("SaveHSSK_YTSK", new[] { new { HSSK_Id = id, YTSK_Id = 1, DA_BO = false, MO_TA = "Hút thuốc", nguoinhap = "NV01" } }),
                ("SaveHSSK_KTAT", new[] { new { HSSK_Id = id, KTAT_Id = 2, MOTA = "Cận thị" } }),
                ("SaveHSSK_PTHUAT", new[] { new { HSSK_Id = id } }),
                ("SaveHSSK_SKSS", new { HSSK_Id = id }),
                ("SaveHSSK_VANDE_KHAC", new[] { new { HSSK_Id = id }, new { HSSK_Id = id }, new { HSSK_Id = id } }),
                ("SaveHSSK_DIUNG", new[] { new { HSSK_Id = id, DIUNG_Id = 3, MOTA = "Penicillin" } }),
                ("SaveHSSK_DIUNG_GD", new[] { new { HSSK_Id = id, DIUNG_Id = 4, MOTA = "Phấn hoa", NGUOI_MAC = "Mẹ" } }),
                ("SaveHSSK_BENHTAT", new[] { new { HSSK_Id = id, LBENH_CN_Id = 5, MAC_BENH = true, MOTA = "Tăng huyết áp" } }),
                ("SaveHSSK_BENHTATGD", new[] { new { HSSK_Id = id } }),
                ("SaveHSSK_TCHUNG_UVAN", new[] { new { HSSK_Id = id } }),
                ("SaveHSSK_BHYT", new[] { new { HSSK_Id = id, MA_THE = "DN" + code, MA_DKBD = EhrData.Clinic } }),
            };
            // Each synchronous save answers the bare body "true".
            foreach (var (action, body) in sections)
                Assert.Equal("true", EhrData.Post("api/EHR/" + action + query, body).Content.ReadAsStringAsync().Result);

            using (var phr = EhrData.Open("PHR"))
            {
                Assert.Equal(code, phr.HSSK_CN.Single(x => x.HSSK_Id == id).COS_MATHE_DANGKY);
                Assert.Equal("NV01", phr.HSSK_YTSK.Single(x => x.HSSK_Id == id).nguoinhap);
                // The expected counts follow the order of the list below. Only VANDE_KHAC has 3,
                // and TCHUNG_UVAN and BHYT are absent because they land in EHR.
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 3, 1, 1, 1, 1 }, new[]
                {
                    phr.HSSK_TT_LUC_SINH.Count(x => x.HSSK_Id == id), phr.HSSK_YTSK.Count(x => x.HSSK_Id == id), phr.HSSK_KTAT.Count(x => x.HSSK_Id == id),
                    phr.HSSK_PTHUAT.Count(x => x.HSSK_Id == id), phr.HSSK_SKSS.Count(x => x.HSSK_Id == id), phr.HSSK_VANDE_KHAC.Count(x => x.HSSK_Id == id),
                    phr.HSSK_DIUNG.Count(x => x.HSSK_Id == id), phr.HSSK_DIUNG_GD.Count(x => x.HSSK_Id == id), phr.HSSK_BENHTAT.Count(x => x.HSSK_Id == id),
                    phr.HSSK_BENHTAT_GD.Count(x => x.HSSK_Id == id)
                });
                // locators keep hssk_id as a string, so the Guid is compared in its string form.
                var hsskId = id.ToString();
                // At least one of this person's locators must carry the code and the "79" province
                // as matinhthanhhokhau.
                Assert.Contains(phr.locators.Where(l => l.hssk_id == hsskId).ToList(), l => l.cos_mathe_dangky == code && l.matinhthanhhokhau == "79");
            }
            // The immunisation advice and the insurance card come from the hospitals: the EHR database.
            using (var ehr = EhrData.Open("EHR"))
            {
                Assert.Equal(1, ehr.HSSK_TCHUNG_UVAN.Count(x => x.HSSK_Id == id));
                Assert.Equal("DN" + code, ehr.HSSK_BHYT.Single(x => x.HSSK_Id == id).MA_THE);
            }
            // The HPHR copy is checked inside EhrData.Eventually instead of being read once. The
            // lambda opens a fresh context on each call, so each check sees the current rows.
            Assert.True(EhrData.Eventually(() =>
            {
                using (var hphr = EhrData.Open("HPHR"))
                    return hphr.HSSK_CN.Any(x => x.HSSK_Id == id) && hphr.HSSK_DIUNG.Any(x => x.HSSK_Id == id) && hphr.HSSK_BHYT.Any(x => x.HSSK_Id == id)
                        && hphr.HSSK_VANDE_KHAC.Count(x => x.HSSK_Id == id) == 3;
            }));
        }

        [Fact]
        public void TheAsyncSaves_LandInTheProvincesDatabaseTheirSourcePicks_AndAnswerTheRows()
        {
            EhrData.Ready();
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            // The async saves also carry the province as MaTinhThanhSoYTe.
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTinhThanhSoYTe=" + EhrData.Province;
            // Note the sync route is SaveHSSK_BENHTATGD while the async one is
            // SaveHSSK_BENHTAT_GDAsync. Its three rows are counted as 3 in PHR98.
            var sections = new (string, object)[]
            {
                ("SaveHSSK_YTSKAsync", new[] { new { HSSK_Id = id, YTSK_Id = 11, DA_BO = false, MO_TA = "Rượu" } }),
                ("SaveHSSK_KTATAsync", new[] { new { HSSK_Id = id, KTAT_Id = 12, MOTA = "Tay" } }),
                ("SaveHSSK_PTHUATAsync", new[] { new { HSSK_Id = id } }),
                ("SaveHSSK_SKSSAsync", new { HSSK_Id = id }),
                ("SaveHSSK_VANDE_KHACAsync", new[] { new { HSSK_Id = id } }),
                ("SaveHSSK_DIUNGAsync", new[] { new { HSSK_Id = id, DIUNG_Id = 13, MOTA = "Tôm" } }),
                ("SaveHSSK_DIUNG_GDAsync", new[] { new { HSSK_Id = id, DIUNG_Id = 14, MOTA = "Bụi", NGUOI_MAC = "Bố" } }),
                ("SaveHSSK_BENHTATAsync", new[] { new { HSSK_Id = id, LBENH_CN_Id = 15, MAC_BENH = true, MOTA = "Tiểu đường" } }),
                ("SaveHSSK_BENHTAT_GDAsync", new[] { new { HSSK_Id = id }, new { HSSK_Id = id }, new { HSSK_Id = id } }),
                ("SaveHSSK_TCHUNG_UVANAsync", new[] { new { HSSK_Id = id } }),
                ("SaveHSSK_BHYTAsync", new[] { new { HSSK_Id = id, MA_THE = "DN" + code, MA_DKBD = EhrData.Clinic } }),
            };
            foreach (var (action, body) in sections)
            {
                var response = EhrData.Post("api/EHR/" + action + query, body);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var saved = JToken.Parse(response.Content.ReadAsStringAsync().Result);
                // An async save answers the saved data back: an array for list sections, whose
                // first element is checked, or an object for SKSS. Either way it carries the
                // HSSK_Id.
                Assert.Equal(id, (Guid)(saved is JArray ? saved[0] : saved)["HSSK_Id"]);
            }

            // The patient's and the back end's sections go to the province's EHR database, the others to its PHR database.
            using (var ehr = EhrData.Open("EHR98"))
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, new[]
                {
                    ehr.HSSK_YTSK.Count(x => x.HSSK_Id == id), ehr.HSSK_KTAT.Count(x => x.HSSK_Id == id), ehr.HSSK_PTHUAT.Count(x => x.HSSK_Id == id),
                    ehr.HSSK_SKSS.Count(x => x.HSSK_Id == id), ehr.HSSK_VANDE_KHAC.Count(x => x.HSSK_Id == id), ehr.HSSK_DIUNG.Count(x => x.HSSK_Id == id),
                    ehr.HSSK_DIUNG_GD.Count(x => x.HSSK_Id == id)
                });
            // The four counts are BENHTAT 1, BENHTAT_GD 3, TCHUNG_UVAN 1 and BHYT 1, in that
            // order.
            using (var phr = EhrData.Open("PHR98"))
                Assert.Equal(new[] { 1, 3, 1, 1 }, new[]
                {
                    phr.HSSK_BENHTAT.Count(x => x.HSSK_Id == id), phr.HSSK_BENHTAT_GD.Count(x => x.HSSK_Id == id),
                    phr.HSSK_TCHUNG_UVAN.Count(x => x.HSSK_Id == id), phr.HSSK_BHYT.Count(x => x.HSSK_Id == id)
                });

            // The same async save with an unlisted token is answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, EhrData.Post("api/EHR/SaveHSSK_YTSKAsync?token=unlisted&ApplicationCode=" + App + "&MaTinhThanhSoYTe=" + EhrData.Province,
                new[] { new { HSSK_Id = id, YTSK_Id = 16, DA_BO = false } }).StatusCode);
        }

        [Fact]
        public void AFailingSaveOrRead_AnswersTheMessage_WithoutTheStackTrace()
        {
            // Each save has an unlisted token and an empty MaTinhThanhSoYTe.
            foreach (var action in new[] { "SaveHSSK_KTATAsync", "SaveHSSK_PTHUATAsync", "SaveHSSK_BENHTATAsync" })
            {
                var response = EhrData.Post("api/EHR/" + action + "?token=unlisted&ApplicationCode=" + App + "&MaTinhThanhSoYTe=", new[] { new { HSSK_Id = Guid.NewGuid() } });
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                var body = response.Content.ReadAsStringAsync().Result;
                Assert.Contains("token không hợp lệ", body);
                // The pattern matches a key starting with StackTrace that is followed directly by
                // a string value. A null value, or a body with no such key, passes.
                Assert.DoesNotMatch("StackTrace[A-Za-z]*\":\"", body);
            }
            // The read gets a valid token but an empty IDDotKhamChuaBenh.
            var read = Api.Get("api/EHR/GetChiPhiTheoDotKhamChuaBenh?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&Ma_CSKCB=&IDDotKhamChuaBenh=");
            Assert.False((bool)read["Success"]);
            Assert.Equal("IDDotKhamChuaBenh is null", (string)read["Error"]["Message"]);
            // The cast gives null whether StackTraceString is absent or null, so either passes.
            Assert.Null((string)read["Error"]["StackTraceString"]);
        }

        [Fact]
        public void APersonalRecord_WithoutNameOrPlaceOrWithAWrongSex_IsNotSaved()
        {
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            // Each change spoils one field: an empty name, GIOI_TINH 4, no ward code, or a birth
            // year one past the current year.
            foreach (var change in new Action<JObject>[] { r => r["HO_TEN"] = "", r => r["GIOI_TINH"] = 4, r => r["NOI_O_MA_XA"] = null, r => r["NAM_SINH"] = DateTime.Now.Year + 1 })
            {
                // A new id per change, so a row left by one case cannot be mistaken for another's.
                var id = Guid.NewGuid();
                var record = JObject.FromObject(Record(id, EhrData.Code()));
                change(record);
                // Each spoiled record is answered with 500, and no PHR row exists under its id.
                Assert.Equal(HttpStatusCode.InternalServerError, EhrData.Post("api/EHR/SaveHSSK_CN" + query, record).StatusCode);
                using (var phr = EhrData.Open("PHR"))
                    Assert.False(phr.HSSK_CN.Any(x => x.HSSK_Id == id));
            }
        }
    }
}
