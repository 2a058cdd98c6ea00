/*
 * Exercises the EHIS and PHIS read routes against a person written straight into two databases.
 * Save writes the same HSSK_CN row into Settings.EHRDatabase and Settings.HPHRDatabase, puts the
 * section rows only into the HPHR one, and returns the code the routes are queried by. Get builds
 * the query string with the fixed application code and an empty MaTinhThanhSoYTe. Rows also
 * requires status 200 and parses the body. Each test gets a listed token from Tokens.List before
 * calling, and the last test also uses a code that was never listed to check refusals.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using EHR.DataService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    public class EhisPhisTests
    {
        /// <summary>
        /// Sent as ApplicationCode on every request and also passed to Tokens.List, so the token
        /// and the application code in a query come from the same value.
        /// </summary>
        private const string App = "EHIS";

        // A person's record in the EHR database (the ids) and in the HPHR database with its section rows; gives the person's code.
        private static string Save(Guid id, params object[] rows)
        {
            // The one code fills MA_HSSKCN, COS_MATHE_DANGKY and part of HO_TEN, so a route
            // searching MaDangKyOrMaThe by either code field finds this person.
            string code = EhrData.Code();
            // Each database gets its own context, which is disposed after its SaveChanges; the EHR
            // database is written first and the HPHR one second.
            foreach (var database in new[] { Settings.EHRDatabase, Settings.HPHRDatabase })
                using (var db = EhrData.Open(database))
                {
                    // ngaycapnhat is a fixed value rather than the current time, so the first test
                    // can compare the answered CreateDate exactly.
                    db.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, MA_HSSKCN = code, HO_TEN = "PHẠM VĂN " + code, NAM_SINH = 1979, GIOI_TINH = 1, COS_MATHE_DANGKY = code, NGUON_NHAP = (int)NguonEHR.PHR, ngaycapnhat = new DateTime(2024, 6, 1) });
                    // Set(row.GetType()) picks the entity set from each row's runtime type, so
                    // callers can pass any mix of section types in rows.
                    if (database == Settings.HPHRDatabase)
                        foreach (var row in rows) db.Set(row.GetType()).Add(row);
                    // One SaveChanges per database commits the person together with its sections.
                    // With no rows, only the person is saved, as in the first and last tests.
                    db.SaveChanges();
                }
            return code;
        }

        /// <summary>
        /// An empty code leaves MaDangKyOrMaThe with no value, which is how the last test reaches
        /// the empty-code refusal.
        /// </summary>
        private static HttpResponseMessage Get(string route, string code, string token) =>
            Api.Send(HttpMethod.Get, $"api/{route}?token={token}&ApplicationCode={App}&MaTinhThanhSoYTe=&MaDangKyOrMaThe={code}");

        /// <summary>
        /// The status is asserted before parsing, so a refused call fails on the status and not on
        /// bad JSON. The result may be an array, an object or a JSON null, and callers tell these
        /// apart.
        /// </summary>
        private static JToken Rows(string route, string code, string token)
        {
            var response = Get(route, code, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ThePersonalRecordIsAnswered_BySyncAndAsyncRoutes()
        {
            var id = Guid.NewGuid();
            string code = Save(id), token = Tokens.List(App);
            foreach (var route in new[] { "EHIS/GetHSSK_CN", "EHIS/GetHSSK_CNAsync" })
            {
                // Single also proves that exactly one row comes back for the code, from both the
                // sync and the async route.
                var record = Rows(route, code, token).Single();
                Assert.Equal(id, (Guid)record["HSSK_Id"]);
                // The date of the last change is answered as CreateDate.
                Assert.Equal(new DateTime(2024, 6, 1), (DateTime)record["CreateDate"]);
            }
        }

        [Fact]
        public void EachMappedSectionAnswersItsRows()
        {
            var id = Guid.NewGuid();
            // MA_THE is "DN" plus the first 13 hex digits of the id, 15 characters in all, so the
            // card changes with the id.
            string code = Save(id,
                new HSSK_YTSK { HSSK_Id = id, YTSK_Id = 1, TAN_SUAT = "hằng ngày" },
                new HSSK_DIUNG { HSSK_Id = id, DIUNG_Id = 2, MOTA = "penicillin" },
                new HSSK_BENHTAT { HSSK_Id = id, LBENH_CN_Id = 3, MAC_BENH = true },
                new HSSK_KTAT { HSSK_Id = id, KTAT_Id = 4, MOTA = "thị lực" },
                new HSSK_DIUNG_GD { HSSK_Id = id, DIUNG_Id = 5, NGUOI_MAC = "mẹ" },
                new HSSK_BHYT { BHYT_ID = Guid.NewGuid(), HSSK_Id = id, MA_THE = "DN" + id.ToString("N").Substring(0, 13), MA_DKBD = "79001" });
            string token = Tokens.List(App);
            // Sync and async routes alternate across the sections. Single on each answer shows
            // that only this person's one row of that section is returned.
            Assert.Equal("hằng ngày", (string)Rows("EHIS/GetHSSK_YTSK", code, token).Single()["TAN_SUAT"]);
            Assert.Equal("penicillin", (string)Rows("EHIS/GetHSSK_DIUNGAsync", code, token).Single()["MOTA"]);
            Assert.True((bool)Rows("EHIS/GetHSSK_BENHTAT", code, token).Single()["MAC_BENH"]);
            Assert.Equal("thị lực", (string)Rows("EHIS/GetHSSK_KTATAsync", code, token).Single()["MOTA"]);
            Assert.Equal("mẹ", (string)Rows("EHIS/GetHSSK_DIUNG_GD", code, token).Single()["NGUOI_MAC"]);
            Assert.Equal("79001", (string)Rows("EHIS/GetHSSK_BHYTAsync", code, token).Single()["MA_DKBD"]);
        }

        [Fact]
        public void ARawSectionIsAnsweredAsItsRows_BySyncAndAsyncRoutes()
        {
            var id = Guid.NewGuid();
            string code = Save(id, new HSSK_TT_LUC_SINH { HSSK_Id = id, nguoinhap = "bs. An" }), token = Tokens.List(App);
            // The raw section's own field name, nguoinhap, is kept in the answer from both routes.
            foreach (var route in new[] { "EHIS/GetHSSK_TT_LUC_SINH", "EHIS/GetHSSK_TT_LUC_SINHAsync" })
                Assert.Equal("bs. An", (string)Rows(route, code, token).Single()["nguoinhap"]);
        }

        [Fact]
        public void PhisAnswersTheHistory_ButWhatTheHisEntered()
        {
            var id = Guid.NewGuid();
            // The two allergy rows differ only in nguonnhaplieu: one is entered as NguonEHR.PHR
            // and the other as NguonEHR.NORVOVAN_HIS.
            string code = Save(id,
                new HSSK_DIUNG { HSSK_Id = id, DIUNG_Id = 1, nguonnhaplieu = (int)NguonEHR.PHR },
                new HSSK_DIUNG { HSSK_Id = id, DIUNG_Id = 2, nguonnhaplieu = (int)NguonEHR.NORVOVAN_HIS });
            string token = Tokens.List(App);
            // PHIS drops the row whose nguonnhaplieu is NORVOVAN_HIS and keeps only DIUNG_Id 1.
            Assert.Equal(new[] { 1 }, Rows("PHIS/GetHSSK_DIUNG", code, token).Select(r => (int)r["DIUNG_Id"]));
            // EHIS answers both rows. They are sorted first because the route's order is not part
            // of the check.
            Assert.Equal(new[] { 1, 2 }, Rows("EHIS/GetHSSK_DIUNG", code, token).Select(r => (int)r["DIUNG_Id"]).OrderBy(i => i));
            Assert.Equal(id, (Guid)Rows("PHIS/GetHSSK_CNAsync", code, token).Single()["HSSK_Id"]);
        }

        [Fact]
        public void AnUnlistedTokenOrAnEmptyCodeIsRefused_AndAnUnknownPersonAnswersNull()
        {
            // unlisted is a fresh code that is never passed to Tokens.List, so it serves as a
            // token that is not listed.
            string code = Save(Guid.NewGuid()), token = Tokens.List(App), unlisted = EhrData.Code();
            // With an unlisted token, every one of these four routes, sync or async and EHIS or
            // PHIS, answers 400.
            foreach (var route in new[] { "EHIS/GetHSSK_CN", "EHIS/GetHSSK_CNAsync", "PHIS/GetHSSK_BHYT", "PHIS/GetHSSK_CNAsync" })
                Assert.Equal(HttpStatusCode.BadRequest, Get(route, code, unlisted).StatusCode);
            // An EHIS route and a PHIS route both answer the same Message text, prefix included.
            foreach (var route in new[] { "EHIS/GetHSSK_CN", "PHIS/GetHSSK_BHYT" })
                Assert.Equal("GetHSSK_CN_EHIS: token không hợp lệ", (string)JToken.Parse(Get(route, code, unlisted).Content.ReadAsStringAsync().Result)["Message"]);
            // A listed token with an empty code is refused, and the body names the MaDangKyOrMaThe
            // parameter.
            Assert.Contains("MaDangKyOrMaThe đang rỗng", Get("EHIS/GetHSSK_YTSK", "", token).Content.ReadAsStringAsync().Result);
            // A code that was never saved gives status 200 with a JSON null body, not an empty
            // array.
            foreach (var route in new[] { "EHIS/GetHSSK_CN", "EHIS/GetHSSK_CNAsync", "PHIS/GetHSSK_SKSS", "PHIS/GetHSSK_CNAsync" })
                Assert.Equal(JTokenType.Null, Rows(route, EhrData.Code(), token).Type);
        }
    }
}
