/*
 * Shared helpers for the EHRController tests. They open the Entity Framework model on a named SQL
 * Server catalog, make short unique codes, reach the Mongo warehouse, post JSON, poll for a
 * condition, seed a complete visit, and register province 98 once per process. Ready must run
 * before any test that goes through the controller with province 98. It writes the TINH and CSKCB
 * rows into the PHR catalog and then drops every cached copy of those lists, so the controller
 * reads them afresh.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using EHR.DataService;
using MongoDB.Driver;
using Newtonsoft.Json;
using Spark.Controllers;

namespace Spark.Tests
{
    /// <summary>
    /// Data of the EHRController tests: the databases opened as EHRController opens them, and the
    /// province 98 (databases EHR98, PHR98, HPHR98) with its clinic 98001.
    /// </summary>
    public static class EhrData
    {
        public const string Province = "98", Clinic = "98001";

        /// <summary>
        /// Only the catalog changes between calls; the EHRModel metadata resources and the
        /// SqlClient provider stay fixed, so the one model opens EHR, PHR and the per-province
        /// catalogs alike.
        /// </summary>
        public static EHREntities Open(string database) => new EHREntities(new EntityConnectionStringBuilder
        {
            Provider = "System.Data.SqlClient",
            Metadata = "res://*/EHRModel.csdl|res://*/EHRModel.ssdl|res://*/EHRModel.msl",
            ProviderConnectionString = "data source=127.0.0.1;initial catalog=" + database + ";user id=sa;password=sa"
        }.ConnectionString);

        /// <summary>
        /// A new Guid's 32 hex digits are cut to the first 10 and upper-cased, which is unique
        /// enough for tests to filter their own rows by it.
        /// </summary>
        public static string Code() => Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();

        /// <summary>
        /// Each call builds a new client from Settings.MongoUrl and goes through the driver's
        /// GetServer API.
        /// </summary>
        public static MongoDatabase Mongo(string name) => new MongoClient(new MongoUrl(Settings.MongoUrl)).GetServer().GetDatabase(name);

        /// <summary>
        /// Serializes the body with Json.NET and sends it as UTF-8 application/json through
        /// Api.Send.
        /// </summary>
        public static HttpResponseMessage Post(string url, object body) =>
            Api.Send(HttpMethod.Post, url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

        /// <summary>Waits a few seconds for what a save copies in the background.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            // Polls at most 50 times, 100 ms apart, so about five seconds. The final check after
            // the loop gives the answer, so a condition that is true at once is evaluated twice.
            for (var i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        /// <summary>
        /// A visit of the person to the clinic 98001 (registration maLk, patient maBn), with a drug, an
        /// ultrasound, an operation (group 8) and a glucose result; answers the visit's id.
        /// </summary>
        public static Guid Visit(EHREntities db, Guid hsskId, string maBn, string maLk)
        {
            // The ids chain the rows: the visit owns the department detail, the detail owns the
            // drug order and the lab header, the order owns the drug, and the lab header owns the
            // result.
            Guid visit = Guid.NewGuid(), detail = Guid.NewGuid(), order = Guid.NewGuid(), lab = Guid.NewGuid();
            // Values passed in are bound as the {0}, {1}, ... parameters of ExecuteSqlCommand.
            void Sql(string sql, params object[] values) => db.Database.ExecuteSqlCommand(sql, values);
            Sql("insert into HS_khambenh (hs_id, hssk_id, ma_bn, ma_lk, ma_cskcb, ngay_batdau, ngay_ketthuc, ket_qua_dtri, tinh_trang_rv, can_nang) values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, 1, 1, 60.5)",
                visit, hsskId, maBn, maLk, Clinic, new DateTime(2024, 3, 1, 8, 0, 0), new DateTime(2024, 3, 5, 10, 0, 0));
            Sql("insert into HS_khambenh_dt (hs_dt_id, hs_id, ma_khoa, ten_khoa, ma_benh, ten_benh, ma_benh_khac, ma_loai_kcb) values ({0}, {1}, 'K01', 'Khoa Nội', 'I10', 'Tăng huyết áp', 'E11', 1)", detail, visit);
            Sql("insert into HS_chidinh_thuoc (chidinh_id, hs_dt_id, ngay_yl) values ({0}, {1}, {2})", order, detail, new DateTime(2024, 3, 2, 9, 0, 0));
            Sql("insert into HS_don_thuoc (don_thuoc_id, chidinh_id, ma_hoat_chat, ten_thuoc, so_dang_ky, ham_luong, duong_dung, lieu_dung, don_vi_tinh, so_luong) values ({0}, {1}, 'AMLO', 'Amlodipin', 'VD-1', '5mg', 'Uống', '1 viên/ngày', 'viên', 10)", Guid.NewGuid(), order);
            // The ultrasound is in service group 2 and the operation, on the next line, in group
            // 8; both are keyed to the detail id.
            Sql("insert into HS_dichvu (hsdv_id, hs_id, ma_dich_vu, ten_dich_vu, ma_nhom, so_luong, don_vi_tinh, ma_benh, ma_khoa, ma_bacsi, ngay_yl, ngay_kq) values ({0}, {1}, 'SA01', 'Siêu âm bụng', '2', 1, 'lần', 'I10', 'K01', 'BS01', {2}, {2})", Guid.NewGuid(), detail, new DateTime(2024, 3, 2, 10, 0, 0));
            Sql("insert into HS_dichvu (hsdv_id, hs_id, ma_dich_vu, ten_dich_vu, ma_nhom, so_luong, don_vi_tinh, ma_benh, ma_khoa, ma_bacsi, ngay_yl, ngay_kq) values ({0}, {1}, 'PT01', 'Cắt ruột thừa', '8', 1, 'lần', 'K35', 'K01', 'BS02', {2}, {2})", Guid.NewGuid(), detail, new DateTime(2024, 3, 3, 10, 0, 0));
            // Deleting before inserting leaves exactly one catalog row for PT01, however many
            // times a visit is seeded.
            Sql("delete from DMDichVu where MA_DICH_VU = 'PT01'");
            Sql("insert into DMDichVu (MA_DICH_VU, ten_dichvu) values ('PT01', 'Cắt ruột thừa')");
            // Lab header first, then its glucose result, which is keyed to the same lab id.
            Sql("insert into HS_can_lamsang (hs_can_lamsang_id, hs_dt_id, ngay_kq, ket_luan, mo_ta, ma_bac_si, ten_bac_si, ma_xetnghiem, ten_xetnghiem) values ({0}, {1}, {2}, 'Bình thường', 'Xét nghiệm máu', 'BS03', 'Bác sĩ C', 'GLU', 'Glucose')", lab, detail, new DateTime(2024, 3, 2, 12, 0, 0));
            Sql("insert into KQ_can_lam_sang (kq_can_lamsang_id, hs_can_lamsang_id, ma_ketqua, ten_ketqua, gia_tri, chi_so_an_toan, don_vi_tinh) values ({0}, {1}, 'GLU', 'Glucose', '5.2', '3.9-6.4', 'mmol/L')", Guid.NewGuid(), lab);
            return visit;
        }

        /// <summary>
        /// Lazy runs the setup once per process even when tests run in parallel, and an exception
        /// from the first run is thrown again to every later caller.
        /// </summary>
        private static readonly Lazy<bool> ready = new Lazy<bool>(() =>
        {
            // The TINH rows hold the password in the form this converter produces.
            var password = Common.Winforms.Converter.Encrypt("sa");
            using (var db = Open("PHR"))
            {
                // The existence checks let the setup run against a catalog that already holds
                // province 98 or clinic 98001.
                if (!db.TINHs.Any(t => t.MA_TINH == Province))
                    db.TINHs.Add(new TINH
                    {
                        MA_TINH = Province, TEN_TINH = "Tỉnh thử", servername = "127.0.0.1", databasename = "EHR98", username = "sa", password = password,
                        phrservername = "127.0.0.1", phrdatabasename = "PHR98", phrusername = "sa", phrpassword = password,
                        hphrservername = "127.0.0.1", hphrdatabasename = "HPHR98", hphrusername = "sa", hphrpassword = password
                    });
                if (!db.CSKCBs.Any(c => c.MA_CSKCB == Clinic))
                    db.CSKCBs.Add(new CSKCB { MA_CSKCB = Clinic, TEN_CSKCB = "Bệnh viện thử", MA_TINH = Province });
                db.SaveChanges();
            }
            // The province and clinic lists EHRController keeps are read again with them.
            foreach (var key in new[] { "EHR.DataService.TINH-PHR", "EHR.DataService.TINH-", "EHR.DataService.CSKCB-" })
                MemoryCache.Default.Remove(key);
            // Sets EHRController's private static ListTinh to null through reflection, so the
            // controller loads the province list again.
            typeof(EHRController).GetField("ListTinh", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return true;
        });

        /// <summary>
        /// Reading Value forces the one-time setup; the result itself is discarded.
        /// </summary>
        public static void Ready() => _ = ready.Value;
    }
}
