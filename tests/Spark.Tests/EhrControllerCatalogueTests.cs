/*
 * Tests the catalogue routes under api/EHR: those that check the token, those called with an empty
 * token, and the lab-test catalogue read from Mongo. Each test puts rows into the "PHR" and
 * "PHR98" databases or the dmxetnghiem collection. It then removes the matching
 * MemoryCache.Default entries so the next call reads the store, and compares the codes answered
 * with those it put in. The removed keys follow the pattern "EHR.DataService." + table + "-" +
 * filter, with nothing after the dash for the unfiltered lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Caching;
using EHR.DataService;
using MongoDB.Driver;
using Spark.Models;
using Xunit;

namespace Spark.Tests
{
    public class EhrControllerCatalogueTests
    {
        private const string App = "EHR-TESTS";
        /// <summary>
        /// Shared by the two tests that draw numeric catalogue codes.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// The (string) cast also turns numeric codes such as MA_QGIA into text, which is why the
        /// numeric checks compare against number.ToString().
        /// </summary>
        private static List<string> Codes(string url, string field) => Api.Get(url).Select(row => (string)row[field]).ToList();

        [Fact]
        public void TheTokenCheck_RefusesAnEmptyOrUnlistedToken_AndTheCallIsTracked()
        {
            var token = Tokens.List(App);
            // Both an empty token and an unlisted one are refused with 500 on this route.
            foreach (var refused in new[] { "", "unlisted" })
                Assert.Equal(HttpStatusCode.InternalServerError, Api.Send(HttpMethod.Get, "api/EHR/LoadDMQuocGia?token=" + refused + "&ApplicationCode=" + App).StatusCode);

            Assert.Equal(HttpStatusCode.OK, Api.Send(HttpMethod.Get, "api/EHR/LoadDMQuocGia?token=" + token + "&ApplicationCode=" + App).StatusCode);
            // The Tracking collection lives in the Mongo database named by Settings.MongoUrl.
            var tracking = EhrData.Mongo(new MongoUrl(Settings.MongoUrl).DatabaseName).GetCollection<Tracking>("Tracking");
            // The whole collection is searched, so this only proves that at least one entry for
            // the QUOC_GIA table carries this token in its User.
            Assert.Contains(tracking.FindAll(), t => t.Table == "EHR.DataService.QUOC_GIA" && t.User != null && t.User.Contains(token));
        }

        [Fact]
        public void TheTokenCheckedCatalogues_AnswerTheRowsPutIn_TheSecondTimeFromTheCache()
        {
            string tinh = EhrData.Code(), quan = EhrData.Code(), xa = EhrData.Code();
            // The upper bound int.MaxValue - 1 is exclusive, so the largest draw is int.MaxValue -
            // 2. The number + 1 saved later is then at most int.MaxValue - 1 and cannot overflow.
            int number = random.Next(1000, int.MaxValue - 1);
            using (var db = EhrData.Open("PHR"))
            {
                db.TINHs.Add(new TINH { MA_TINH = tinh, TEN_TINH = "Tỉnh " + tinh });
                db.QUAN_HUYEN.Add(new QUAN_HUYEN { MA_QUAN = quan, TEN_QUAN = "Quận", MA_TINH = tinh });
                // This district belongs to another fresh province, so the list filtered by
                // MaTinhThanh must leave it out.
                db.QUAN_HUYEN.Add(new QUAN_HUYEN { MA_QUAN = EhrData.Code(), TEN_QUAN = "Quận khác", MA_TINH = EhrData.Code() });
                db.PHUONG_XA.Add(new PHUONG_XA { MA_XA = xa, TEN_XA = "Phường", MA_QUAN = quan, MA_HUYEN = quan, MA_TINH = tinh });
                // This ward is in the same province but a different district, so the exact ward
                // check holds only if MaQuanHuyen is also applied.
                db.PHUONG_XA.Add(new PHUONG_XA { MA_XA = EhrData.Code(), TEN_XA = "Phường khác", MA_QUAN = EhrData.Code(), MA_TINH = tinh });
                db.QUOC_GIA.Add(new QUOC_GIA { MA_QGIA = number, TEN_QGIA = "Nước" });
                db.DAN_TOC.Add(new DAN_TOC { MA_DAN_TOC = number, TEN_DAN_TOC = "Dân tộc" });
                db.SaveChanges();
            }
            // These removals run after SaveChanges. The first read of each catalogue then misses
            // the cache and sees the new rows.
            foreach (var table in new[] { "TINH", "QUAN_HUYEN", "PHUONG_XA", "QUOC_GIA", "DAN_TOC" })
                MemoryCache.Default.Remove("EHR.DataService." + table + "-");
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;

            Assert.Contains(tinh, Codes("api/EHR/LoadDMTinhThanh" + query, "MA_TINH"));
            Assert.Contains(quan, Codes("api/EHR/LoadDMQuanHuyen" + query, "MA_QUAN"));
            // Filtered by the fresh province, the answer must be exactly the one district put in.
            Assert.Equal(new[] { quan }, Codes("api/EHR/LoadDMQuanHuyen" + query + "&MaTinhThanh=" + tinh, "MA_QUAN"));
            Assert.Contains(xa, Codes("api/EHR/LoadDMPhuongXa" + query, "MA_XA"));
            Assert.Equal(new[] { xa }, Codes("api/EHR/LoadDMPhuongXa" + query + "&MaTinhThanh=" + tinh + "&MaQuanHuyen=" + quan, "MA_XA"));
            // This read fills the QUOC_GIA cache entry that the final check relies on.
            Assert.Contains(number.ToString(), Codes("api/EHR/LoadDMQuocGia" + query, "MA_QGIA"));
            Assert.Contains(number.ToString(), Codes("api/EHR/LoadDMDanToc" + query, "MA_DAN_TOC"));

            using (var db = EhrData.Open("PHR"))
            {
                // The country added after the catalogue was read goes only to the database.
                db.QUOC_GIA.Add(new QUOC_GIA { MA_QGIA = number + 1, TEN_QGIA = "Nước mới" });
                db.SaveChanges();
            }
            // The new country is missing from the answer, which shows that the second read came
            // from the cache filled earlier.
            Assert.DoesNotContain((number + 1).ToString(), Codes("api/EHR/LoadDMQuocGia" + query, "MA_QGIA"));
        }

        [Fact]
        public void TheOpenCatalogues_AnswerTheRowsPutIn_AndAProvincesClinicsByPlace()
        {
            EhrData.Ready();
            string khoa = EhrData.Code(), clinic = EhrData.Code(), other = EhrData.Code(), quan = EhrData.Code(), xa = EhrData.Code();
            // No number + 1 is used here, so the full range up to int.MaxValue is drawn.
            int number = random.Next(1000, int.MaxValue);
            using (var db = EhrData.Open("PHR"))
            {
                db.GIOI_TINH.Add(new GIOI_TINH { MA_GIOI_TINH = number, TEN_GIOI_TINH = "Giới" });
                db.TON_GIAO.Add(new TON_GIAO { MA_TON_GIAO = number, TEN_TON_GIAO = "Tôn giáo" });
                db.KHUYET_TAT.Add(new KHUYET_TAT { MA_KHUYET_TAT = number, TEN_KHUYET_TAT = "Khuyết tật" });
                db.KHOAs.Add(new KHOA { MA_KHOA = khoa, DIEN_GIAI = "Khoa" });
                // The clinic is written both to the PHR catalogue and, with a district and a ward,
                // to PHR98. The other clinic shares only the province.
                db.CSKCBs.Add(new CSKCB { MA_CSKCB = clinic, TEN_CSKCB = "Cơ sở", MA_TINH = EhrData.Province });
                db.SaveChanges();
            }
            using (var db = EhrData.Open("PHR98"))
            {
                db.CSKCBs.Add(new CSKCB { MA_CSKCB = clinic, TEN_CSKCB = "Cơ sở", MA_TINH = EhrData.Province, MA_QH = quan, MA_PX = xa });
                db.CSKCBs.Add(new CSKCB { MA_CSKCB = other, TEN_CSKCB = "Cơ sở khác", MA_TINH = EhrData.Province, MA_QH = EhrData.Code(), MA_PX = EhrData.Code() });
                db.SaveChanges();
            }
            // The province-filtered clinic entry has the province code after the dash, so it is
            // removed along with the unfiltered ones.
            foreach (var table in new[] { "GIOI_TINH-", "TON_GIAO-", "KHUYET_TAT-", "KHOA-", "CSKCB-", "CSKCB-" + EhrData.Province })
                MemoryCache.Default.Remove("EHR.DataService." + table);
            // The token and ApplicationCode are sent empty, and these catalogues still answer.
            const string query = "?token=&ApplicationCode=";
            const string province = query + "&MaTinhThanhSoYTe=" + EhrData.Province;

            Assert.Contains(number.ToString(), Codes("api/EHR/LoadDMGioiTinh" + query, "MA_GIOI_TINH"));
            Assert.Contains(number.ToString(), Codes("api/EHR/LoadDMTonGiao" + query, "MA_TON_GIAO"));
            Assert.Contains(number.ToString(), Codes("api/EHR/LoadDMKhuyetTat" + query, "MA_KHUYET_TAT"));
            Assert.Contains(khoa, Codes("api/EHR/LoadDMKhoa" + query, "MA_KHOA"));
            Assert.Contains(clinic, Codes("api/EHR/LoadDMCSKCB" + query, "MA_CSKCB"));
            // Superset allows other clinics of the province as long as both clinics put in are
            // present.
            Assert.Superset(new HashSet<string> { clinic, other }, new HashSet<string>(Codes("api/EHR/LoadDMCSKCBbyMaTinhThanh" + province + "&MaTinhThanh=" + EhrData.Province, "MA_CSKCB")));
            // Filtering by district and then by ward leaves only the clinic that has them, never
            // the other clinic.
            Assert.Equal(new[] { clinic }, Codes("api/EHR/LoadDMCSKCBbyMaQuanHuyen" + province + "&MaQuanHuyen=" + quan, "MA_CSKCB"));
            Assert.Equal(new[] { clinic }, Codes("api/EHR/LoadDMCSKCBbyMaPhuongXa" + province + "&MaPhuongXa=" + xa, "MA_CSKCB"));
        }

        [Fact]
        public void TheLabTestCatalogue_ComesFromMongo_TheSecondTimeFromTheCache()
        {
            var tests = EhrData.Mongo(new MongoUrl(Settings.MongoUrl).DatabaseName).GetCollection<dmxetnghiem>("dmxetnghiem");
            // The province is fresh, so its cache entry cannot have been filled by an earlier run.
            string first = EhrData.Code(), later = EhrData.Code(), province = EhrData.Code();
            tests.Insert(new dmxetnghiem { _id = first, mabyt = first, tenxetnghiem = "Glucose", donvi = "mmol/L" });

            // The first read by this province loads the collection, including first, into the
            // cache.
            Assert.Contains(first, Codes("api/EHR/LoadDMXetNghiem?token=&ApplicationCode=&MaTinhThanhSoYTe=" + province, "_id"));
            tests.Insert(new dmxetnghiem { _id = later, mabyt = later, tenxetnghiem = "Ure" });
            // The async route called with the same province answers the cached list. The test
            // inserted later right before this call, yet later is missing from the answer.
            var cached = Codes("api/EHR/LoadDMXetNghiemAsync?token=&ApplicationCode=&MaTinhThanhSoYTe=" + province, "_id");
            Assert.Contains(first, cached);
            Assert.DoesNotContain(later, cached);
        }
    }
}
