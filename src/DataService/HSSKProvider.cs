using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace EHR.DataService
{
    /// <summary>
    /// Reads and saves personal health records (HSSK_CN) and their sections in one EHR, PHR or HPHR
    /// database. A person is found by the card code (COS_MATHE) or the registration code
    /// (COS_MATHE_DANGKY) and may have several records (HSSK_Id), newest ngaycapnhat first; records
    /// marked InActive are left out. Where a source (NguonEHR) is given to a read, the rows entered
    /// by that source itself (NGUON_NHAP, nguonnhaplieu) are left out: a system asking for the history
    /// gets what the others recorded.
    /// </summary>
    public class HSSKProvider
    {
        /// <summary>The personal health record of form 831.</summary>
        public class HoSo831
        {
            public ThongTinHanhChinh ThongTinHanhChinh { get; set; }
            public List<HSSK_BHYT> BHYT { get; set; } = new List<HSSK_BHYT>();
            public List<HSSK_TT_LUC_SINH> TT_LUC_SINH { get; set; } = new List<HSSK_TT_LUC_SINH>();
            public List<HSSK_YTSK> YTSK { get; set; } = new List<HSSK_YTSK>();
            public List<HSSK_KTAT> KTAT { get; set; } = new List<HSSK_KTAT>();
            public List<HSSK_PTHUAT> PTHUAT { get; set; } = new List<HSSK_PTHUAT>();
            public List<HSSK_SKSS> SKSS { get; set; } = new List<HSSK_SKSS>();
            public List<HSSK_VANDE_KHAC> VANDE_KHAC { get; set; } = new List<HSSK_VANDE_KHAC>();
            public List<HSSK_DIUNG> DIUNG { get; set; } = new List<HSSK_DIUNG>();
            public List<HSSK_DIUNG_GD> DIUNG_GD { get; set; } = new List<HSSK_DIUNG_GD>();
            public List<HSSK_BENHTAT> BENHTAT { get; set; } = new List<HSSK_BENHTAT>();
            public List<HSSK_BENHTAT_GD> BENHTAT_GD { get; set; } = new List<HSSK_BENHTAT_GD>();
            public List<HSSK_TCHUNG_UVAN> TCHUNG_UVAN { get; set; } = new List<HSSK_TCHUNG_UVAN>();
            public List<HSSK_TIEM_CHUNG> TIEM_CHUNG { get; set; } = new List<HSSK_TIEM_CHUNG>();
            public List<ThongTinDieuTri> ThongTinDieuTri { get; set; } = new List<ThongTinDieuTri>();
            public List<KetQuaCanLamSang> KetQuaCanLamSang { get; set; } = new List<KetQuaCanLamSang>();
        }

        /// <summary>The administrative part of form 831, from the person's newest record.</summary>
        public class ThongTinHanhChinh
        {
            public Guid HSSK_Id { get; set; }
            public string MA_HSSKCN { get; set; }
            public string HO_TEN { get; set; }
            public int? NGAY_SINH { get; set; }
            public int? THANG_SINH { get; set; }
            public int NAM_SINH { get; set; }
            public int? GIOI_TINH { get; set; }
            public int? DAN_TOC { get; set; }
            public int? TON_GIAO { get; set; }
            public int? MA_QGIA { get; set; }
            public string NGHE_NGHIEP { get; set; }
            public string NHOM_MAU { get; set; }
            public string HE_RH { get; set; }
            public string CMND { get; set; }
            public string DIA_CHI { get; set; }
            public string DIEN_THOAI { get; set; }
            public string DIEN_THOAI_DD { get; set; }
            public string EMAIL { get; set; }
            public string HO_TEN_BO { get; set; }
            public string HO_TEN_ME { get; set; }
            public string HO_TEN_NCSC { get; set; }
            public string COS_MATHE { get; set; }
            public string COS_MATHE_DANGKY { get; set; }
            public DateTime? NgayCapNhat { get; set; }
        }

        /// <summary>A department stay of a visit (HS_khambenh, HS_khambenh_dt).</summary>
        public class ThongTinDieuTri
        {
            public Guid hssk_id { get; set; }
            public string ma_lk { get; set; }
            public string ma_cskcb { get; set; }
            public string ten_cskcb { get; set; }
            public DateTime? ngay_batdau { get; set; }
            public DateTime? ngay_ketthuc { get; set; }
            public string ket_qua_dtri { get; set; }
            public string tinh_trang_rv { get; set; }
            public string ma_khoa { get; set; }
            public string ten_khoa { get; set; }
            public string ma_benh { get; set; }
            public string ten_benh { get; set; }
            public string ma_benh_khac { get; set; }
        }

        /// <summary>A lab or imaging result of a visit (HS_can_lamsang, KQ_can_lam_sang).</summary>
        public class KetQuaCanLamSang
        {
            public Guid hssk_id { get; set; }
            public string ma_lk { get; set; }
            public DateTime? ngay_kq { get; set; }
            public string ma_xetnghiem { get; set; }
            public string ten_xetnghiem { get; set; }
            public string ma_ketqua { get; set; }
            public string ten_ketqua { get; set; }
            public string gia_tri { get; set; }
            public string chi_so_an_toan { get; set; }
            public string don_vi_tinh { get; set; }
            public string ket_luan { get; set; }
        }

        /// <summary>
        /// Inserts or updates the rows of one section, each found by its key (an empty Guid key gets a
        /// new id; an identity key of 0 is a new row), and gives back the saved rows in data. Saving a
        /// section of a record (tableName, a LoaiHoSo's Description) stamps the record's ngaycapnhat;
        /// PACS's image list comes with the image's own id and no table name.
        /// </summary>
        public void SaveHSSK(EHREntities ctx, Guid hsskId, string tableName, ref IList data)
        {
            var model = ((IObjectContextAdapter)ctx).ObjectContext.MetadataWorkspace;
            var saved = (IList)Activator.CreateInstance(data.GetType());
            foreach (var row in data)
            {
                var type = row.GetType();
                var keys = model.GetItems<EntityType>(DataSpace.CSpace).Single(e => e.Name == type.Name).KeyMembers.Select(k => type.GetProperty(k.Name)).ToList();
                if (keys.Count == 1 && keys[0].GetValue(row) is Guid id && id == Guid.Empty) keys[0].SetValue(row, Guid.NewGuid());
                var set = ctx.Set(type);
                var key = keys.Select(k => k.GetValue(row)).ToArray();
                // A new row of a table with an identity key comes with 0, and the database gives its id.
                var existing = key.Length == 1 && key[0] is int n && n == 0 ? null : set.Find(key);
                if (existing == null) existing = set.Add(row);
                else ctx.Entry(existing).CurrentValues.SetValues(row);
                saved.Add(existing);
            }
            if (!string.IsNullOrEmpty(tableName))
            {
                var record = ctx.HSSK_CN.Find(hsskId);
                if (record != null) record.ngaycapnhat = DateTime.Now;
            }
            ctx.SaveChanges();
            data = saved;
        }

        /// <summary>The person's newest record by card or registration code, or null.</summary>
        public HSSK_CN GetHSSK_CN(EHREntities ctx, string MaDangKyOrMaThe, NguonEHR? nguonEHR = null) => TheoMa(ctx, MaDangKyOrMaThe, nguonEHR).FirstOrDefault();

        /// <summary>
        /// The records of a person found by the administrative details: the ID number alone, or the
        /// name, sex and birth date with the phone number or an insurance card.
        /// </summary>
        public List<HSSK_CN> GetHSSK_CN(EHREntities ctx, BoHanhChanhTimKiem search)
        {
            if (search == null || !search.IsValid()) return new List<HSSK_CN>();
            string cmnd = search.SoCMND, hoTen = search.HoVaTen, dienThoai = search.SoDienThoai, theBHYT = search.SoTheBHYT;
            bool theoCMND = !string.IsNullOrEmpty(cmnd), theoDienThoai = !string.IsNullOrEmpty(dienThoai), theoThe = !string.IsNullOrEmpty(theBHYT);
            bool theoTen = !string.IsNullOrEmpty(hoTen) && search.NgaySinh.HasValue && search.GioiTinh.HasValue;
            var ngaySinh = search.NgaySinh ?? DateTime.MinValue;
            int nam = ngaySinh.Year, thang = ngaySinh.Month, ngay = ngaySinh.Day;
            int? gioiTinh = search.GioiTinh;
            return ctx.HSSK_CN.Where(x => x.InActive != true && ((theoCMND && x.CMND == cmnd)
                    || (theoTen && x.HO_TEN == hoTen && x.GIOI_TINH == gioiTinh && x.NAM_SINH == nam && x.THANG_SINH == thang && x.NGAY_SINH == ngay
                        && ((theoDienThoai && (x.DIEN_THOAI == dienThoai || x.DIEN_THOAI_DD == dienThoai))
                            || (theoThe && ctx.HSSK_BHYT.Any(b => b.HSSK_Id == x.HSSK_Id && b.MA_THE == theBHYT))))))
                .OrderByDescending(x => x.ngaycapnhat).ToList();
        }

        /// <summary>The records matching every detail given in the survey search (the name in part).</summary>
        public List<HSSK_CN> GetHSSK_CN(EHREntities ctx, HSSK_CNSearch search)
        {
            var query = ctx.HSSK_CN.Where(x => x.InActive != true);
            if (!string.IsNullOrEmpty(search.HO_TEN)) query = query.Where(x => x.HO_TEN.Contains(search.HO_TEN));
            if (search.NAM_SINH.HasValue) query = query.Where(x => x.NAM_SINH == search.NAM_SINH.Value);
            if (search.GIOI_TINH.HasValue) query = query.Where(x => x.GIOI_TINH == search.GIOI_TINH);
            if (!string.IsNullOrEmpty(search.CMND)) query = query.Where(x => x.CMND == search.CMND);
            if (!string.IsNullOrEmpty(search.DIEN_THOAI)) query = query.Where(x => x.DIEN_THOAI == search.DIEN_THOAI || x.DIEN_THOAI_DD == search.DIEN_THOAI);
            if (!string.IsNullOrEmpty(search.MaDangKy)) query = query.Where(x => x.COS_MATHE == search.MaDangKy || x.COS_MATHE_DANGKY == search.MaDangKy);
            if (!string.IsNullOrEmpty(search.MA_DOT_CC)) query = query.Where(x => x.MA_DOT_CC == search.MA_DOT_CC);
            if (!string.IsNullOrEmpty(search.NOI_O_MA_TINH)) query = query.Where(x => x.NOI_O_MA_TINH == search.NOI_O_MA_TINH);
            if (!string.IsNullOrEmpty(search.NOI_O_MA_HUYEN)) query = query.Where(x => x.NOI_O_MA_HUYEN == search.NOI_O_MA_HUYEN);
            if (!string.IsNullOrEmpty(search.NOI_O_MA_XA)) query = query.Where(x => x.NOI_O_MA_XA == search.NOI_O_MA_XA);
            return query.OrderByDescending(x => x.ngaycapnhat).ToList();
        }

        public HSSK_CN GetHSSK_CNById(EHREntities ctx, Guid HSSK_Id) => ctx.HSSK_CN.Find(HSSK_Id);

        /// <summary>The ids of every record of the person.</summary>
        public List<string> GetListHSSKID(EHREntities ctx, string MaDangKy) => ListHSSKID(ctx, MaDangKy, null);

        /// <summary>The ids of the person's records, but those the given source entered.</summary>
        public List<string> GetListHSSKIDOfHSSK_CN(EHREntities ctx, string MaDangKyOrMaThe, NguonEHR nguonEHR) => ListHSSKID(ctx, MaDangKyOrMaThe, nguonEHR);

        /// <summary>The rows of one section (T's table) of the records, but those the given source entered.</summary>
        public List<T> GetHistory<T>(EHREntities ctx, List<string> hsskIds, NguonEHR nguonEHR) => Rows<T>(ctx, hsskIds, nguonEHR);

        /// <summary>
        /// The form 831 of a person from the record hssk_cn (the administrative part) and the
        /// sections of the records ids (hssk_cn's own when none): the administrative part alone, or
        /// with the sections, and with the treatments and lab results when layDieuTri.
        /// </summary>
        public HoSo831 GetHoSo831(EHREntities ctx, HSSK_CN hssk_cn, List<string> ids, bool chiHanhChinh = false, bool layDieuTri = true)
        {
            if (hssk_cn == null) return null;
            if (ids == null || ids.Count == 0) ids = new List<string> { hssk_cn.HSSK_Id.ToString() };
            var hoSo = new HoSo831 { ThongTinHanhChinh = HanhChinh(hssk_cn) };
            if (chiHanhChinh) return hoSo;
            hoSo.BHYT = Rows<HSSK_BHYT>(ctx, ids, null);
            hoSo.TT_LUC_SINH = Rows<HSSK_TT_LUC_SINH>(ctx, ids, null);
            hoSo.YTSK = Rows<HSSK_YTSK>(ctx, ids, null);
            hoSo.KTAT = Rows<HSSK_KTAT>(ctx, ids, null);
            hoSo.PTHUAT = Rows<HSSK_PTHUAT>(ctx, ids, null);
            hoSo.SKSS = Rows<HSSK_SKSS>(ctx, ids, null);
            hoSo.VANDE_KHAC = Rows<HSSK_VANDE_KHAC>(ctx, ids, null);
            hoSo.DIUNG = Rows<HSSK_DIUNG>(ctx, ids, null);
            hoSo.DIUNG_GD = Rows<HSSK_DIUNG_GD>(ctx, ids, null);
            hoSo.BENHTAT = Rows<HSSK_BENHTAT>(ctx, ids, null);
            hoSo.BENHTAT_GD = Rows<HSSK_BENHTAT_GD>(ctx, ids, null);
            hoSo.TCHUNG_UVAN = Rows<HSSK_TCHUNG_UVAN>(ctx, ids, null);
            hoSo.TIEM_CHUNG = Rows<HSSK_TIEM_CHUNG>(ctx, ids, null);
            if (layDieuTri)
            {
                var values = new List<object>();
                string inList = InList(ids, values);
                hoSo.ThongTinDieuTri = ctx.Database.SqlQuery<ThongTinDieuTri>("select c.hssk_id, c.ma_lk, c.ma_cskcb, l.ten_cskcb, c.ngay_batdau, c.ngay_ketthuc, h.dien_giai as ket_qua_dtri, i.dien_giai as tinh_trang_rv, d.ma_khoa, coalesce(d.ten_khoa, k.dien_giai) as ten_khoa, d.ma_benh, d.ten_benh, d.ma_benh_khac"
                    + " from HS_khambenh c left join HS_khambenh_dt d on c.hs_id = d.hs_id left join ket_qua_dtri h on c.ket_qua_dtri = h.ket_qua_dtri left join tinh_trang_rv i on c.tinh_trang_rv = i.tinh_trang_rv"
                    + " left join khoa k on d.ma_khoa = k.ma_khoa left join cskcb l on c.ma_cskcb = l.ma_cskcb where c.hssk_id in (" + inList + ") order by c.ngay_batdau desc", values.ToArray()).ToList();
                hoSo.KetQuaCanLamSang = ctx.Database.SqlQuery<KetQuaCanLamSang>("select c.hssk_id, c.ma_lk, a.ngay_kq, a.ma_xetnghiem, a.ten_xetnghiem, b.ma_ketqua, b.ten_ketqua, b.gia_tri, b.chi_so_an_toan, b.don_vi_tinh, a.ket_luan"
                    + " from HS_khambenh c inner join HS_khambenh_dt d on c.hs_id = d.hs_id inner join HS_can_lamsang a on d.hs_dt_id = a.hs_dt_id left join KQ_can_lam_sang b on a.hs_can_lamsang_id = b.hs_can_lamsang_id"
                    + " where c.hssk_id in (" + inList + ") order by a.ngay_kq desc", values.ToArray()).ToList();
            }
            return hoSo;
        }

        /// <summary>The form 831 of each of the person's record codes (MA_HSSKCN), from the newest record of the code.</summary>
        public List<HoSo831> GetHoSo831ByMaDangKy(EHREntities ctx, string MaDangKy, bool chiHanhChinh, bool layDieuTri) =>
            TheoMa(ctx, MaDangKy, null).ToList().GroupBy(x => x.MA_HSSKCN)
                .Select(g => GetHoSo831(ctx, g.First(), g.Select(x => x.HSSK_Id.ToString()).ToList(), chiHanhChinh, layDieuTri)).ToList();

        public Task<HSSK_CN> GetHSSK_CNByIDAsync(string HSSKCN_ID, EHREntities ctx) => ctx.HSSK_CN.FindAsync(Guid.Parse(HSSKCN_ID));

        /// <summary>The records of any of the codes, newest first.</summary>
        public async Task<List<dynamic>> GetHSSK_CNByMaDangKyAsync(List<string> MaDangKy, EHREntities ctx)
        {
            var codes = MaDangKy.Where(m => !string.IsNullOrEmpty(m)).ToList();
            var records = await ctx.HSSK_CN.Where(x => x.InActive != true && (codes.Contains(x.COS_MATHE) || codes.Contains(x.COS_MATHE_DANGKY)))
                .OrderByDescending(x => x.ngaycapnhat).ToListAsync();
            return records.Cast<dynamic>().ToList();
        }

        /// <summary>
        /// The form 831 (administrative part and sections) of the newest soLuong records of a
        /// quarantine batch (MA_DOT_CC). An instance method, as its callers bind it at run time.
        /// </summary>
        public async Task<List<HoSo831>> GetListHoSo831Async(string MA_DOT_CC, EHREntities ctx, int soLuong)
        {
            if (string.IsNullOrEmpty(MA_DOT_CC)) return new List<HoSo831>();
            var records = await ctx.HSSK_CN.Where(x => x.InActive != true && x.MA_DOT_CC == MA_DOT_CC)
                .OrderByDescending(x => x.ngaycapnhat).Take(soLuong).ToListAsync();
            return records.Select(r => GetHoSo831(ctx, r, null, false, false)).ToList();
        }

        private static IQueryable<HSSK_CN> TheoMa(EHREntities ctx, string ma, NguonEHR? nguonEHR)
        {
            if (string.IsNullOrEmpty(ma)) return ctx.HSSK_CN.Where(x => false);
            int? nguon = (int?)nguonEHR;
            return ctx.HSSK_CN.Where(x => x.InActive != true && (x.COS_MATHE == ma || x.COS_MATHE_DANGKY == ma) && (nguon == null || x.NGUON_NHAP != nguon))
                .OrderByDescending(x => x.ngaycapnhat);
        }

        private static List<string> ListHSSKID(EHREntities ctx, string ma, NguonEHR? nguonEHR) =>
            TheoMa(ctx, ma, nguonEHR).Select(x => x.HSSK_Id).ToList().Select(id => id.ToString()).ToList();

        // The rows of T's table for the records, but those entered by the source, where the table keeps one.
        private static List<T> Rows<T>(EHREntities ctx, List<string> ids, NguonEHR? nguonEHR)
        {
            if (ids == null || ids.Count == 0) return new List<T>();
            var values = new List<object>();
            var sql = "select * from " + DbSetExtensions.GetTableName(typeof(T)) + " where HSSK_Id in (" + InList(ids, values) + ")";
            var source = new[] { "nguonnhaplieu", "NGUON_NHAP" }.FirstOrDefault(name => typeof(T).GetProperty(name) != null);
            if (nguonEHR != null && source != null)
            {
                sql += " and (" + source + " is null or " + source + " <> {" + values.Count + "})";
                values.Add((int)nguonEHR);
            }
            return ctx.Database.SqlQuery<T>(sql, values.ToArray()).ToList();
        }

        // "{0},{1},..." for the distinct ids, their Guids added to values.
        private static string InList(List<string> ids, List<object> values)
        {
            var names = new List<string>();
            foreach (var id in ids.Distinct())
            {
                names.Add("{" + values.Count + "}");
                values.Add(Guid.Parse(id));
            }
            return string.Join(",", names);
        }

        private static ThongTinHanhChinh HanhChinh(HSSK_CN x) => new ThongTinHanhChinh
        {
            HSSK_Id = x.HSSK_Id,
            MA_HSSKCN = x.MA_HSSKCN,
            HO_TEN = x.HO_TEN,
            NGAY_SINH = x.NGAY_SINH,
            THANG_SINH = x.THANG_SINH,
            NAM_SINH = x.NAM_SINH,
            GIOI_TINH = x.GIOI_TINH,
            DAN_TOC = x.DAN_TOC,
            TON_GIAO = x.TON_GIAO,
            MA_QGIA = x.MA_QGIA,
            NGHE_NGHIEP = x.NGHE_NGHIEP,
            NHOM_MAU = x.NHOM_MAU,
            HE_RH = x.HE_RH,
            CMND = x.CMND,
            DIA_CHI = x.DIA_CHI,
            DIEN_THOAI = x.DIEN_THOAI,
            DIEN_THOAI_DD = x.DIEN_THOAI_DD,
            EMAIL = x.EMAIL,
            HO_TEN_BO = x.HO_TEN_BO,
            HO_TEN_ME = x.HO_TEN_ME,
            HO_TEN_NCSC = x.HO_TEN_NCSC,
            COS_MATHE = x.COS_MATHE,
            COS_MATHE_DANGKY = x.COS_MATHE_DANGKY,
            NgayCapNhat = x.ngaycapnhat
        };
    }

    /// <summary>The administrative details a person is searched by (GetHoSo831ByBoHanhChanh).</summary>
    public class BoHanhChanhTimKiem
    {
        public string HoVaTen { get; set; }
        public DateTime? NgaySinh { get; set; }
        public int? GioiTinh { get; set; }
        public string SoCMND { get; set; }
        public string SoTheBHYT { get; set; }
        public string SoDienThoai { get; set; }

        /// <summary>An ID number, or the name, sex and birth date with a phone number or an insurance card.</summary>
        public bool IsValid() => !string.IsNullOrEmpty(SoCMND)
            || (!string.IsNullOrEmpty(HoVaTen) && NgaySinh.HasValue && GioiTinh.HasValue && (!string.IsNullOrEmpty(SoDienThoai) || !string.IsNullOrEmpty(SoTheBHYT)));
    }

    /// <summary>The survey's search of records (KhaoSat SearchHSSK_CN): each detail given narrows it.</summary>
    public class HSSK_CNSearch
    {
        public string HO_TEN { get; set; }
        public int? NAM_SINH { get; set; }
        public int? GIOI_TINH { get; set; }
        public string CMND { get; set; }
        public string DIEN_THOAI { get; set; }
        /// <summary>The card or registration code.</summary>
        public string MaDangKy { get; set; }
        public string MA_DOT_CC { get; set; }
        public string NOI_O_MA_TINH { get; set; }
        public string NOI_O_MA_HUYEN { get; set; }
        public string NOI_O_MA_XA { get; set; }
    }
}
