/*
 * Checks that read routes of api/EHR answer a saved record, by registration code and by
 * administrative details. The first test saves through the API and also writes a copy into the
 * "EHR" database. The second writes a record with a visit into "EHR98" and a record under a
 * different id into "PHR", so the id answered shows which database a route read. Record builds an
 * HSSK_CN in which the one code serves as MA_HSSKCN, CMND, COS_MATHE_DANGKY and the tail of the
 * phone number.
 */
using System;
using System.Linq;
using System.Net;
using EHR.DataService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    public class EhrControllerReadTests
    {
        private const string App = "EHR-TESTS";

        private static HSSK_CN Record(Guid id, string code) => new HSSK_CN
        {
            HSSK_Id = id, MA_HSSKCN = code, HO_TEN = "TRẦN THỊ " + code, NAM_SINH = 1990, THANG_SINH = 2, NGAY_SINH = 3, GIOI_TINH = 2,
            CMND = code, DIEN_THOAI_DD = "0909" + code, COS_MATHE_DANGKY = code, ngaycapnhat = DateTime.Now
        };

        [Fact]
        public void ASavedRecord_ComesBackByItsRegistrationCode()
        {
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            // Only the save of the personal record has its status checked. Its place codes are
            // filled in like those of a valid record.
            var saved = EhrData.Post("api/EHR/SaveHSSK_CN" + query, new
            {
                HSSK_Id = id, HO_TEN = "TRẦN THỊ " + code, NAM_SINH = 1990, GIOI_TINH = 2, NOI_O_MA_TINH = "79", NOI_O_MA_HUYEN = "760", NOI_O_MA_XA = "26734", COS_MATHE_DANGKY = code
            });
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // This allergy row is what GetPHRByMaDangKy answers under DIUNG further down.
            EhrData.Post("api/EHR/SaveHSSK_DIUNG" + query, new[] { new { HSSK_Id = id, DIUNG_Id = 7, MOTA = "Hải sản" } });
            // The hospitals' copy of the record, in the EHR database the locator falls back to.
            using (var ehr = EhrData.Open("EHR"))
            {
                ehr.HSSK_CN.Add(Record(id, code));
                ehr.SaveChanges();
            }

            // GetHSSK_CN answers a single object, while the two by-MaDangKy routes answer arrays
            // holding one record.
            Assert.Equal(id, (Guid)Api.Get("api/EHR/GetHSSK_CN" + query + "&MaDangKyOrMaThe=" + code)["HSSK_Id"]);
            var phr = Api.Get("api/EHR/GetPHRByMaDangKy" + query + "&MaDangKy=" + code).Single();
            Assert.Equal(id, (Guid)phr["ThongTinHanhChinh"]["HSSK_Id"]);
            Assert.Contains(phr["DIUNG"], d => (string)d["MOTA"] == "Hải sản");
            Assert.Equal(id, (Guid)Api.Get("api/EHR/GetHoSo831ByMaDangKy" + query + "&MaDangKy=" + code).Single()["ThongTinHanhChinh"]["HSSK_Id"]);
        }

        [Fact]
        public void ARecord_ComesBackByItsAdministrativeDetails_WithItsVisits()
        {
            EhrData.Ready();
            // Two ids for the same code: the route answers id when it read EHR98 and phrId when it
            // read PHR.
            Guid id = Guid.NewGuid(), phrId = Guid.NewGuid();
            var code = EhrData.Code();
            using (var ehr = EhrData.Open("EHR98"))
            {
                ehr.HSSK_CN.Add(Record(id, code));
                ehr.SaveChanges();
                EhrData.Visit(ehr, id, "BN" + code, "LK" + code);
            }
            using (var db = EhrData.Open("PHR"))
            {
                db.HSSK_CN.Add(Record(phrId, code));
                db.SaveChanges();
            }
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            // The search carries only SoCMND, which Record sets to the code.
            var search = new { SoCMND = code };

            // The sync and async forms of GetHoSo831ByBoHanhChanh must both report Success and
            // answer the EHR98 record.
            foreach (var action in new[] { "GetHoSo831ByBoHanhChanh", "GetHoSo831ByBoHanhChanhAsync" })
            {
                var found = JToken.Parse(EhrData.Post("api/EHR/" + action + query + "&MaTinhThanhSoYTe=" + EhrData.Province, search).Content.ReadAsStringAsync().Result);
                Assert.True((bool)found["Success"]);
                Assert.Equal(id, (Guid)found["Data"]["ThongTinHanhChinh"]["HSSK_Id"]);
            }
            // GetPHRByBoHanhChanh is called without a province and answers the PHR record, phrId.
            Assert.Equal(phrId, (Guid)JToken.Parse(EhrData.Post("api/EHR/GetPHRByBoHanhChanh" + query, search).Content.ReadAsStringAsync().Result)["Data"]["ThongTinHanhChinh"]["HSSK_Id"]);
            var visits = JToken.Parse(EhrData.Post("api/EHR/GetDotVaoVienByBoHanhChanh" + query + "&MaTinhThanhSoYTe=" + EhrData.Province, search).Content.ReadAsStringAsync().Result)["Data"];
            // The visit id joins the clinic code and the visit's LK code with "^^^^", the form
            // EhrData.Visit's visit is answered in.
            Assert.Equal(EhrData.Clinic + "^^^^LK" + code, (string)visits["ThongTinVaoVien"].Single()["Encounter"]["id"]["value"]);

            // An unlisted token on this async route is answered with 203 rather than 400 or 500.
            Assert.Equal(HttpStatusCode.NonAuthoritativeInformation,
                EhrData.Post("api/EHR/GetHoSo831ByBoHanhChanhAsync?token=unlisted&ApplicationCode=" + App + "&MaTinhThanhSoYTe=" + EhrData.Province, search).StatusCode);
        }
    }
}
