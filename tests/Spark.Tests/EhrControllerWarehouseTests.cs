/*
 * Runs the two EHR warehouse reports and the two DHTH saves end to end over HTTP. The report test
 * writes one treatment document into the warehouse's Mongo collection on a random day far in the
 * past. It then asks the visit report for that single day, checks the clinic's row, and sends an
 * unparsable start date to the admissions report. The save test posts a personal record and a
 * birth record for province 98 and counts one row per returned id in the matching DHTH tables of
 * PHR98. It then shows that a missing MASOHOSO or an altered token is refused with 400.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using DataWareHouse.Library.Models.DongBo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    /// <summary>The jobs of EHRController.VisitCountsAndDhthSaves: the warehouse reports and the DHTH saves.</summary>
    public class EhrControllerWarehouseTests
    {
        private const string App = "EHR-TESTS";
        private static readonly Random random = new Random();

        /// <summary>
        /// Turns a time into the yyyyMMddHHmmss number that warehouse documents store as a long, so
        /// 09:05:00 on any day ends in 090500.
        /// </summary>
        private static long At(DateTime time) => long.Parse(time.ToString("yyyyMMddHHmmss"));

        [Fact]
        public void TheReports_CountTheVisitsAndListTheAdmissionsOfTheRange()
        {
            // A day of its own, long ago, so that only this test's documents fall in it.
            var day = new DateTime(1900, 1, 1).AddDays(random.Next(0, 30000));
            // A fresh clinic code lets the Single below find this document's row even if another
            // run picked the same day.
            var clinic = EhrData.Code();
            var treatments = EhrData.Mongo(Settings.DWHDatabase).GetCollection<ThongTinDieuTri_New>("p_thongtindieutri_new");
            // One department holds two clinic visits, at 08:00 and 09:00 of the day, so the visit
            // report should give that clinic a count of 2 under the department's payer BHYT and
            // the sex Nam.
            treatments.Insert(new ThongTinDieuTri_New
            {
                MaCSKCB = clinic, TenCSKCB = "Bệnh viện thử", GioiTinh = "Nam", LoaiBenhAn = "Ngoại trú",
                DieuTriKhoa = new List<DieuTriKhoa> { new DieuTriKhoa { DoiTuongVaoVien = "BHYT", DieuTriPhongKham = new List<DieuTriPhongKham> { new DieuTriPhongKham { ThoiGianTiepDon = At(day.AddHours(8)) }, new DieuTriPhongKham { ThoiGianTiepDon = At(day.AddHours(9)) } } } }
            });
            // The province and clinic filters are sent empty, and both ends of the range are the
            // same day in dd/MM/yyyy.
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTinhThanhSoYTe=&MaTinh=&MaCSKCB=&TuNgay=" + day.ToString("dd/MM/yyyy") + "&DenNgay=" + day.ToString("dd/MM/yyyy");

            // Single fails if the clinic has no row or more than one, so payer and sex must group
            // into exactly one row.
            var visits = Api.Get("api/EHR/GetHoatDongKhamBenh" + query).Single(r => (string)r["MaCSKCB"] == clinic);
            Assert.Equal(new object[] { "BHYT", "Nam", 2m }, new object[] { (string)visits["DoiTuong"], (string)visits["GioiTinh"], (decimal)visits["SoLuong"] });
            // GetDanhSachNhapVien's counts: EhrWarehouseTests.
            var badDate = Api.Send(HttpMethod.Get, "api/EHR/GetDanhSachNhapVien" + query.Replace("TuNgay=", "TuNgay=x"));
            Assert.Equal(HttpStatusCode.BadRequest, badDate.StatusCode);
            Assert.DoesNotContain("StackTrace", badDate.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Counts the rows with the given ID in a table of PHR98, the PHR database registered for
        /// province 98, which is where the saves below write.
        /// </summary>
        private static int Rows(string table, string id)
        {
            using (var db = EhrData.Open("PHR98"))
                return db.Database.SqlQuery<int>("select count(*) from " + table + " where ID = {0}", id).Single();
        }

        [Fact]
        public void TheDhthSaves_StoreTheirParts_AndAnswerTheIds()
        {
            // Registers province 98 and its databases before the save resolves MaTinhThanhSoYTe to
            // them.
            EhrData.Ready();
            var code = EhrData.Code();
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTinhThanhSoYTe=" + EhrData.Province;
            var address = new { SONHA = "1", TENTINH = "Tỉnh", TENHUYEN = "Huyện", TENXA = "Xã" };
            // Kept as a JObject so one field can be blanked later and the same record posted
            // again.
            var record = JObject.FromObject(new
            {
                HSSK_LINK_HSSK_CN = new { SOCCCD = code, HOTENKH = "TRẦN THỊ B", GIOITINH = "2", NGAYSINH = "01/02/1990", DIACHITHUONGTRUK = address, DIACHILIENHE = address },
                HSSK_CN = new { HOSOSUCKHOEID = code, SOCMND = code, MASOHOSO = code, CUTRUKHAIBAO = new { TUYENCUTRU = "1" }, HONNHANKHAMSUCKHOE = new { NGAYVAODOAN = "01/01/2020" } },
                HSSK_CN_BODY = new { HOSOSUCKHOEID = code, NGAYLAPHOSO = "01/03/2024" }
            });

            // INFO holds one id per part, in the order link, personal record, body, and each id
            // must be found in exactly one row of its table.
            var ids = JToken.Parse(EhrData.Post("api/EHR/SaveHSSK_CNAsync" + query, record).Content.ReadAsStringAsync().Result)["INFO"].Select(i => (string)i).ToList();
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Rows("DHTH_HSSK_LINK_HSSK_CN", ids[0]), Rows("DHTH_HSSK_CN", ids[1]), Rows("DHTH_HSSK_CN_BODY", ids[2]) });
            var birth = EhrData.Post("api/EHR/SaveHSSK_TT_LUC_SINHAsync" + query, new { HSSK_TAM_THOI_BE_MOI_SINH = new { HOSOSUCKHOEID = code, NHOMMAU = "O" }, HSSK_TT_LUC_SINH = new { HOSOSUCKHOEID = code } });
            // This save answers a bare array: the newborn part's id first, then the birth
            // record's.
            ids = JToken.Parse(birth.Content.ReadAsStringAsync().Result).Select(i => (string)i).ToList();
            Assert.Equal(new[] { 1, 1 }, new[] { Rows("DHTH_HSSK_TAM_THOI_BE_MOI_SINH", ids[0]), Rows("DHTH_HSSK_TT_LUC_SINH", ids[1]) });

            // Setting MASOHOSO to null turns the accepted record into one the controller refuses,
            // naming the field in its message.
            record["HSSK_CN"]["MASOHOSO"] = null;
            var missing = EhrData.Post("api/EHR/SaveHSSK_CNAsync" + query, record);
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            Assert.Contains("MASOHOSO is required", missing.Content.ReadAsStringAsync().Result);
            // Putting x before the token value turns it into a token that is not listed, which is
            // also answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, EhrData.Post("api/EHR/SaveHSSK_CNAsync" + query.Replace("token=", "token=x"), record).StatusCode);
        }
    }
}
