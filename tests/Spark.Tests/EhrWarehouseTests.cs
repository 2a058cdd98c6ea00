/*
 * Pins down rules of the warehouse reports using documents written straight into the Mongo
 * collection as BsonDocuments, each set on a date no other test uses. The admissions report counts
 * inpatient records by the first department's payer and by sex. The visit report counts clinic
 * visits inside the range across all departments. A record missing its sex makes both reports
 * answer 500, and the date range is checked before the token.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    /// <summary>Rules of the warehouse reports (their jobs: EhrControllerWarehouseTests).</summary>
    public class EhrWarehouseTests
    {
        private const string App = "DWH-TESTS";

        /// <summary>
        /// Builds one department subdocument: a null payer is stored as BsonNull, and each long
        /// becomes a visit whose ThoiGianTiepDon it sets.
        /// </summary>
        private static BsonDocument Khoa(string doiTuong, params long[] visits) => new BsonDocument
        {
            { "DoiTuongVaoVien", doiTuong == null ? BsonNull.Value : (BsonValue)doiTuong },
            { "DieuTriPhongKham", new BsonArray(visits.Select(v => new BsonDocument("ThoiGianTiepDon", v))) }
        };

        /// <summary>
        /// Takes the token as an argument so a token that is not listed can be sent.
        /// </summary>
        private static HttpResponseMessage Admissions(string tuNgay, string denNgay, string token) =>
            Api.Send(HttpMethod.Get, $"api/EHR/GetDanhSachNhapVien?token={token}&ApplicationCode={App}&MaTinhThanhSoYTe=&MaTinh=&MaCSKCB=&TuNgay={tuNgay}&DenNgay={denNgay}");

        /// <summary>
        /// Asks for a one-day range with a listed token.
        /// </summary>
        private static HttpResponseMessage Visits(string day) =>
            Api.Send(HttpMethod.Get, $"api/EHR/GetHoatDongKhamBenh?token={Tokens.List(App)}&ApplicationCode={App}&MaTinhThanhSoYTe=&MaTinh=&MaCSKCB=&TuNgay={day}&DenNgay={day}");

        [Fact]
        public void GetDanhSachNhapVien_CountsInpatientsOfTheRangeByTheFirstDepartmentsPayer()
        {
            var clinic = EhrData.Code();
            var treatments = EhrData.Mongo(Settings.DWHDatabase).GetCollection("p_thongtindieutri_new");
            // The expected rows come from these five records. The first two, one at the day's
            // first second and one at its last, give BHYT Nam 2, so the range is inclusive at both
            // ends and case differences in sex, record type and payer still group together. The
            // first record's second department, Dịch vụ, is not counted. The record with a null
            // payer gives Dịch vụ Nữ 1. The outpatient record and the record of the next day give
            // no row.
            foreach (var treatment in new[]
            {
                new BsonDocument { { "GioiTinh", "nam" }, { "LoaiBenhAn", "Nội trú" }, { "NgayVaoVien", 18500315000000 }, { "DieuTriKhoa", new BsonArray { Khoa("bhyt"), Khoa("Dịch vụ") } } },
                new BsonDocument { { "GioiTinh", "Nam" }, { "LoaiBenhAn", "NỘI TRÚ" }, { "NgayVaoVien", 18500315235959 }, { "DieuTriKhoa", new BsonArray { Khoa("BHYT") } } },
                new BsonDocument { { "GioiTinh", "Nữ" }, { "LoaiBenhAn", "Nội trú" }, { "NgayVaoVien", 18500315120000 }, { "DieuTriKhoa", new BsonArray { Khoa(null) } } },
                new BsonDocument { { "GioiTinh", "Nam" }, { "LoaiBenhAn", "Ngoại trú" }, { "NgayVaoVien", 18500315120000 } },
                new BsonDocument { { "GioiTinh", "Nam" }, { "LoaiBenhAn", "Nội trú" }, { "NgayVaoVien", 18500316000000 } },
            })
                treatments.Insert(treatment.Add("MaCSKCB", clinic).Add("TenCSKCB", "Bệnh viện thử"));

            var response = Admissions("15/03/1850", "15/03/1850", Tokens.List(App));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Rows are filtered by this clinic, written as "payer sex count" and sorted, so the
            // report's row order does not matter.
            Assert.Equal(new[] { "BHYT Nam 2", "Dịch vụ Nữ 1" }, JArray.Parse(response.Content.ReadAsStringAsync().Result)
                .Where(r => (string)r["MaCSKCB"] == clinic).Select(r => $"{r["DoiTuong"]} {r["GioiTinh"]} {r["SoLuong"]}").OrderBy(r => r));
        }

        [Fact]
        public void GetHoatDongKhamBenh_CountsTheVisitsOfTheRange_InEveryDepartment()
        {
            var clinic = EhrData.Code();
            // The first department has one visit on the day before the range and the second has
            // two inside it; a count of 2 shows every department is searched and only visits
            // within the range are counted.
            EhrData.Mongo(Settings.DWHDatabase).GetCollection("p_thongtindieutri_new").Insert(new BsonDocument
            {
                { "MaCSKCB", clinic }, { "TenCSKCB", "Bệnh viện thử" }, { "GioiTinh", "Nam" }, { "LoaiBenhAn", "Ngoại trú" },
                { "DieuTriKhoa", new BsonArray { Khoa("BHYT", 18480314090000), Khoa("BHYT", 18480315090000, 18480315100000) } }
            });
            var row = JArray.Parse(Visits("15/03/1848").Content.ReadAsStringAsync().Result).Single(r => (string)r["MaCSKCB"] == clinic);
            Assert.Equal(2m, (decimal)row["SoLuong"]);
        }

        [Fact]
        public void TheReports_AnswerARecordTheyCannotRead_With500()
        {
            // A record without its sex, on a day of its own.
            EhrData.Mongo(Settings.DWHDatabase).GetCollection("p_thongtindieutri_new").Insert(new BsonDocument
            {
                { "MaCSKCB", EhrData.Code() }, { "GioiTinh", BsonNull.Value }, { "LoaiBenhAn", "Nội trú" }, { "NgayVaoVien", 18470315090000 },
                { "DieuTriKhoa", new BsonArray { Khoa("BHYT", 18470315090000) } }
            });
            // GioiTinh is null here, and both reports must answer 500 for it.
            Assert.Equal(HttpStatusCode.InternalServerError, Visits("15/03/1847").StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, Admissions("15/03/1847", "15/03/1847", Tokens.List(App)).StatusCode);
        }

        [Fact]
        public void TheReports_CheckTheRangeBeforeTheToken()
        {
            // With a reversed range and a token that is not listed, the answer names the range, so
            // the range is checked first; the same token with a valid range then gets the token
            // message.
            Assert.Contains("TuNgay>DenNgay", Admissions("16/03/1850", "15/03/1850", "unlisted").Content.ReadAsStringAsync().Result);
            Assert.Contains("token không hợp lệ", Admissions("15/03/1850", "15/03/1850", "unlisted").Content.ReadAsStringAsync().Result);
        }
    }
}
