/*
 * Calls the api/KhaoSat endpoints over HTTP and checks their answers against the EHR and PHR
 * databases. Most requests carry the token that Tokens.List gives for the application code, the
 * application code itself and an optional province code in the query string. Endpoints are also
 * called with the token "unlisted" to check that they answer 400. Tests write their own rows under
 * codes from EhrData.Code, then evict the matching MemoryCache entries so the controller reads the
 * catalogues again. A helper registers a province whose database has lost its catalogue tables, to
 * check that failures come back as 400 with no Spark stack trace.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Caching;
using EHR.DataService;
using Newtonsoft.Json.Linq;
using Spark.Controllers;
using Xunit;

namespace Spark.Tests
{
    /// <summary>The survey API (api/KhaoSat) on the default databases and the province 98 of EhrData.</summary>
    public class KhaoSatControllerTests
    {
        /// <summary>
        /// Every request is sent with this application code, and Tokens.List turns it into the
        /// token the endpoints accept.
        /// </summary>
        private const string App = "KHAOSAT-TESTS";

        /// <summary>
        /// When province is left at its default, MaTinhThanhSoYTe is still sent, with an empty
        /// value.
        /// </summary>
        private static string Query(string token, string province = "") =>
            "?token=" + token + "&ApplicationCode=" + App + "&MaTinhThanhSoYTe=" + province;

        /// <summary>
        /// Reads the body synchronously through Result, blocking until the content has arrived.
        /// </summary>
        private static JToken Json(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        private static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>A new province whose EHR database has lost its catalogue tables TINH, CSKCB, QUAN_HUYEN and PHUONG_XA.</summary>
        private static string ProvinceWithoutCatalogues()
        {
            // Ready runs before the PHR database is opened so the databases exist before a
            // province is added to it.
            EhrData.Ready();
            var code = EhrData.Code();
            using (var db = EhrData.Open("PHR"))
            {
                // The new province points at a database named EHR plus the code, and its password
                // is stored through Converter.Encrypt.
                db.TINHs.Add(new TINH { MA_TINH = code, TEN_TINH = "Tỉnh hỏng", servername = "127.0.0.1", databasename = "EHR" + code, username = "sa", password = Common.Winforms.Converter.Encrypt("sa") });
                db.SaveChanges();
            }
            // That database is opened by name and its four catalogue tables are dropped, so every
            // catalogue query against it fails.
            using (var db = EhrData.Open("EHR" + code))
                foreach (var table in new[] { "TINH", "CSKCB", "QUAN_HUYEN", "PHUONG_XA" })
                    db.Database.ExecuteSqlCommand("drop table " + table);
            // The province list EHRController keeps is read again with it.
            MemoryCache.Default.Remove("EHR.DataService.TINH-PHR");
            // The field is private and static, so it is cleared through reflection. If the field
            // were renamed, GetField would return null and SetValue would throw.
            typeof(EHRController).GetField("ListTinh", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return code;
        }

        /// <summary>
        /// The payload is anonymous, so its property names must match what SaveHSSK_CN binds. The
        /// phone is "09" plus the first eight characters of the code, so Substring throws for a
        /// shorter code. CreateBy ("ks" plus the code) is used later to find the record by account.
        /// </summary>
        private static object Record(Guid id, string code) => new
        {
            HSSK_Id = id, MA_HSSKCN = code, MA_HOGD = code, HO_TEN = "PHẠM VĂN " + code, NAM_SINH = 1975, THANG_SINH = 2, NGAY_SINH = 3, GIOI_TINH = 1,
            NOI_O_MA_TINH = "79", NOI_O_MA_HUYEN = "760", NOI_O_MA_XA = "26734", DIEN_THOAI = "09" + code.Substring(0, 8), COS_MATHE_DANGKY = code, CreateBy = "ks" + code
        };

        [Fact]
        public void TheCatalogues_AnswerTheRowsPutIn_ByProvinceAndDistrict_ToAListedToken()
        {
            // The district and ward sit under a province code from EhrData.Code, so the filtered
            // queries can return only these rows.
            string tinh = EhrData.Code(), quan = EhrData.Code(), xa = EhrData.Code();
            using (var db = EhrData.Open("EHR"))
            {
                db.QUAN_HUYEN.Add(new QUAN_HUYEN { MA_QUAN = quan, TEN_QUAN = "Quận thử", MA_TINH = tinh });
                db.PHUONG_XA.Add(new PHUONG_XA { MA_XA = xa, TEN_XA = "Xã thử", MA_QUAN = quan, MA_TINH = tinh });
                db.SaveChanges();
            }
            // These cache keys end with an empty suffix, which matches the default database.
            // Removing them makes the next request read the rows just added.
            MemoryCache.Default.Remove("EHR.DataService.QUAN_HUYEN-");
            MemoryCache.Default.Remove("EHR.DataService.PHUONG_XA-");
            var query = Query(Tokens.List(App)) + "&MaTinhThanh=" + tinh;

            // With an empty token and no province filter, the full district list still comes back
            // and includes the new district. With the listed token and the filter, that district
            // is the only row.
            Assert.Contains(Api.Get("api/KhaoSat/LoadDMQuanHuyen" + Query("")), q => (string)q["MA_QUAN"] == quan);
            Assert.Equal(quan, (string)Api.Get("api/KhaoSat/LoadDMQuanHuyen" + query).Single()["MA_QUAN"]);
            // LoadDMQuanHuyen_KS is a second route to the district lookup and gives the same
            // single row.
            Assert.Equal(quan, (string)Api.Get("api/LoadDMQuanHuyen_KS" + query).Single()["MA_QUAN"]);
            Assert.Equal(xa, (string)Api.Get("api/KhaoSat/LoadDMPhuongXaAsync" + query + "&MaQuanHuyen=" + quan).Single()["MA_XA"]);
            // The unlisted token is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, Api.Send(HttpMethod.Get, "api/KhaoSat/LoadDMQuanHuyenAsync" + Query("unlisted") + "&MaTinhThanh=" + tinh).StatusCode);
        }

        [Fact]
        public void TheCatalogues_OfADatabaseWithoutTheirTables_AnswerTheFailure_WithoutItsStack()
        {
            // Every endpoint gets the same filters. Each must fail because the province's database
            // has no catalogue tables, whatever the filter says.
            var query = Query(Tokens.List(App), ProvinceWithoutCatalogues()) + "&MaTinhThanh=79";
            foreach (var url in new[] { "LoadDMTinhThanh", "LoadDMCSKCB", "LoadDMQuanHuyen", "LoadDMQuanHuyenAsync", "LoadDMPhuongXa", "LoadDMPhuongXaAsync" })
            {
                var answer = Api.Send(HttpMethod.Get, "api/KhaoSat/" + url + query + "&MaQuanHuyen=760");
                Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                // The body must not contain a stack frame from the Spark namespace, so the failure
                // is answered as a message alone.
                Assert.DoesNotContain(" at Spark.", Text(answer));
            }
        }

        [Fact]
        public void TheSaves_LandInTheEhrDatabase_AndAreAnswered()
        {
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            var query = Query(Tokens.List(App));

            // SaveHSSK_CN answers the literal true, while the section saves answer the saved rows
            // as JSON.
            Assert.Equal("true", EhrData.Post("api/KhaoSat/SaveHSSK_CN" + query, Record(id, code)).Content.ReadAsStringAsync().Result);
            var ytsk = Json(EhrData.Post("api/KhaoSat/SaveHSSK_YTSKAsync" + query, new[] { new { HSSK_Id = id, YTSK_Id = 7, MO_TA = "Rượu" } }));
            Assert.Equal("Rượu", (string)ytsk.Single()["MO_TA"]);
            // The route is written in lower case here. ASP.NET routing matches it to the same
            // controller whatever the case.
            var benhTat = Json(EhrData.Post("api/khaosat/SaveHSSK_BENHTAT_KS" + query, new[] { new { HSSK_Id = id, LBENH_CN_Id = 4, MAC_BENH = true, MOTA = "Hen" } }));
            Assert.Equal(4, (int)benhTat.Single()["LBENH_CN_Id"]);
            var the = Json(EhrData.Post("api/KhaoSat/SaveHSSK_BHYTAsync" + query, new[] { new { BHYT_ID = Guid.NewGuid(), HSSK_Id = id, MA_THE = "HT" + code } }));
            Assert.Equal("HT" + code, (string)the.Single()["MA_THE"]);

            // Each section is read back from the EHR database by HSSK_Id, which shows that the
            // answers above match what was stored.
            using (var db = EhrData.Open("EHR"))
            {
                Assert.Equal(code, db.HSSK_CN.Single(x => x.HSSK_Id == id).COS_MATHE_DANGKY);
                Assert.Equal("Rượu", db.HSSK_YTSK.Single(x => x.HSSK_Id == id).MO_TA);
                Assert.True(db.HSSK_BENHTAT.Single(x => x.HSSK_Id == id).MAC_BENH);
                Assert.Equal("HT" + code, db.HSSK_BHYT.Single(x => x.HSSK_Id == id).MA_THE);
            }
            Assert.Equal(HttpStatusCode.BadRequest, EhrData.Post("api/KhaoSat/SaveHSSK_KTATAsync" + Query("unlisted"), new[] { new { HSSK_Id = id, KTAT_Id = 1 } }).StatusCode);
            // An unlisted token is refused on the save routes too, and the refusal carries no
            // stack trace.
            var refused = EhrData.Post("api/khaosat/SaveHSSK_BENHTAT_KS" + Query("unlisted"), new[] { new { HSSK_Id = id, LBENH_CN_Id = 5 } });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.DoesNotContain(" at Spark.", Text(refused));
        }

        [Fact]
        public void TheRecords_AreFoundBySearch_WithTheirCard_ById_AndByAccount()
        {
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            var query = Query(Tokens.List(App));
            EhrData.Post("api/KhaoSat/SaveHSSK_CN" + query, Record(id, code));
            // The card is saved through the route without Async, and the search below returns it
            // together with the record.
            EhrData.Post("api/KhaoSat/SaveHSSK_BHYT" + query, new[] { new { BHYT_ID = Guid.NewGuid(), HSSK_Id = id, MA_THE = "HS" + code } });

            // Searching by MaDangKy finds exactly this record. The answer pairs the record under
            // HSSK_CN with its card under THONG_TIN_THE_BHYT.
            var found = Json(EhrData.Post("api/KhaoSat/SearchHSSK_CN" + query, new { MaDangKy = code })).Single();
            Assert.Equal(id, (Guid)found["HSSK_CN"]["HSSK_Id"]);
            Assert.Equal("HS" + code, (string)found["THONG_TIN_THE_BHYT"]["MA_THE"]);
            Assert.Equal(code, (string)Api.Get("api/KhaoSat/GetHSSK_CN" + query + "&HSSKCN_ID=" + id)["MA_HSSKCN"]);
            Assert.Equal(code, (string)Api.Get("api/KhaoSat/GetHSSK_CNAsync" + query + "&HSSKCN_ID=" + id)["MA_HSSKCN"]);
            // The account is looked up as "KS" plus the code, while the record was saved with
            // CreateBy "ks" plus the code, so the match ignores case.
            Assert.Equal(id, (Guid)Api.Get("api/KhaoSat/GetListHSSK_CNByAccount" + query + "&UserName=KS" + code).Single()["HSSK_Id"]);
            // A search with a null body is answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, EhrData.Post("api/KhaoSat/SearchHSSK_CNAsync" + query, null).StatusCode);
            foreach (var url in new[] { "GetHSSK_CN?HSSKCN_ID=" + id, "GetHSSK_CNAsync?HSSKCN_ID=" + id, "GetListHSSK_CNByAccount?UserName=KS" + code })
                Assert.Equal(HttpStatusCode.BadRequest, Api.Send(HttpMethod.Get, "api/KhaoSat/" + url + Query("unlisted").Replace('?', '&')).StatusCode);
        }

        [Fact]
        public void TheHoSo831_OfARecord_IsAnsweredByIdAndByCode()
        {
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            var query = Query(Tokens.List(App));
            EhrData.Post("api/KhaoSat/SaveHSSK_CN" + query, Record(id, code));
            // The Async form answers the records of the person's quarantine batch.
            using (var db = EhrData.Open("EHR"))
                db.Database.ExecuteSqlCommand("update HSSK_CN set MA_DOT_CC = {0} where HSSK_Id = {1}", code, id);

            // The lookup by id answers a list even for one record, and its administrative part
            // carries the MA_HSSKCN saved above.
            Assert.Equal(code, (string)Api.Get("api/KhaoSat/GetHoSo831ByHSSKCN_ID" + query + "&HSSKCN_ID=" + id).Single()["ThongTinHanhChinh"]["MA_HSSKCN"]);
            // The Async lookup by code finds the record through the batch code set above.
            Assert.Equal(id, (Guid)Api.Get("api/KhaoSat/GetHoSo831ByMaDangKyAsync" + query + "&MaDangKy=" + code).Single()["ThongTinHanhChinh"]["HSSK_Id"]);
            Assert.Equal(HttpStatusCode.BadRequest, Api.Send(HttpMethod.Get, "api/KhaoSat/GetHoSo831ByHSSKCN_IDAsync" + Query("unlisted") + "&HSSKCN_ID=" + id).StatusCode);
        }

        [Fact]
        public void AUserSaved_IsListedByNameAndClinic_WithoutItsPassword_AndOnlyToAListedToken()
        {
            EhrData.Ready();
            var name = "ks" + EhrData.Code();
            var branch = EhrData.Code();
            using (var db = EhrData.Open("PHR98"))
            {
                // The clinic code also fills the clinic's province field, so the lookup by MaCSKCB
                // can match only this clinic.
                db.CSKCBs.Add(new CSKCB { MA_CSKCB = branch, TEN_CSKCB = "Trạm thử", MaTinhThanh_CSKCB = branch });
                db.SaveChanges();
            }
            // This cache key ends with EhrData.Province, the same province the query sends.
            MemoryCache.Default.Remove("EHR.DataService.CSKCB-" + EhrData.Province);
            var query = Query(Tokens.List(App), EhrData.Province);

            var saved = EhrData.Post("api/KhaoSat/SaveUser" + query, new { UserName = name, Password = "mật khẩu", FullName = "Người thử", BranchCode = branch });
            // SaveUser answers the string True serialised as JSON, hence the quotes.
            Assert.Equal("\"True\"", saved.Content.ReadAsStringAsync().Result);
            using (var db = EhrData.Open("PHR98"))
                Assert.Equal("mật khẩu", Common.Winforms.Converter.Decrypt(db.Users.Single(u => u.UserName == name).Password));
            // The name is sent in upper case but was stored in lower case, so the lookup by user
            // name ignores case.
            var byName = Api.Get("api/KhaoSat/LoadDMUserByUserName" + query + "&UserName=" + name.ToUpper()).Single();
            Assert.Equal(name, (string)byName["UserName"]);
            // Password is present in the answer but null, so the stored value is not sent out.
            Assert.Equal(JTokenType.Null, byName["Password"].Type);
            var byClinic = Api.Get("api/KhaoSat/LoadDMUserByMaCSKCB" + query + "&MaCSKCB=" + branch).Single();
            Assert.Equal(name, (string)byClinic["UserName"]);
            Assert.Equal(JTokenType.Null, byClinic["Password"].Type);
            var unlisted = Query("unlisted", EhrData.Province);
            // The plain and the Async forms of both lookups must refuse the unlisted token.
            foreach (var url in new[] { "LoadDMUserByUserName?UserName=" + name, "LoadDMUserByMaCSKCB?MaCSKCB=" + branch, "LoadDMUserByUserNameAsync?UserName=" + name, "LoadDMUserByMaCSKCBAsync?MaCSKCB=" + branch })
                Assert.Equal(HttpStatusCode.BadRequest, Api.Send(HttpMethod.Get, "api/KhaoSat/" + url + unlisted.Replace('?', '&')).StatusCode);
        }

        [Fact]
        public void CapNhatMaTheQuocGia_WritesTheNationalCode_OfThePersonFoundByNameBirthAndPhone()
        {
            var id = Guid.NewGuid();
            var code = EhrData.Code();
            // The national code combines a prefix, a code from EhrData.Code and a suffix, so it
            // differs from the codes other tests use.
            var maThe = "QG" + EhrData.Code() + "1234";
            EhrData.Post("api/KhaoSat/SaveHSSK_CN" + Query(Tokens.List(App)), Record(id, code));

            // The person is matched by name, birth date, sex and phone. The name is sent in mixed
            // case while it was stored in upper case, and the birth date is built from the stored
            // year, month and day fields.
            var answer = EhrData.Post("api/KhaoSat/CapNhatMaTheQuocGia" + Query(Tokens.List(App)), new
            {
                MaTheOrMaDangKy = maThe, HoVaTen = "Phạm Văn " + code, NgaySinh = new DateTime(1975, 2, 3), GioiTinh = 1, SoDienThoai = "09" + code.Substring(0, 8)
            });
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            using (var db = EhrData.Open("EHR"))
                Assert.Equal(maThe, db.HSSK_CN.Single(x => x.HSSK_Id == id).COS_MATHE);
        }
    }
}
