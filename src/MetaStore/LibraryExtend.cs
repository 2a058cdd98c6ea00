/*
 * Extension methods that log entity validation failures with every message and copy personal
 * record data between EHR.DataService types and Spark.Models types, one property at a time. Each
 * record converter wraps its object initializer in a try block. Any exception in it, including the
 * one from a null source, is logged under the converter's name and becomes a null result. The
 * insurance card converter checks for null instead and has no try, so its other failures reach the
 * caller. The three record converters list the same fields in the same order, and a field left out
 * of a list keeps the target type's default.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Claims;

namespace Spark.MetaStore
{
    public static class LibraryExtend
    {
        public const int SoNgayToken = 1;
        public const string FULLNAME = "HoVaTenDangNhap";
        public const string QUANTRIHETHONG = "Account.QuanTriHeThong";

        /// <summary>
        /// Builds one text block from the stack trace, then each failing entity's string form with
        /// each of its validation messages below it, one per line, and passes it with the exception
        /// to the shared logger. The compiler fills in lineNumber and caller at the call site, so
        /// callers pass only the exception. Example: one entity with two errors gives four lines:
        /// trace, entity, message, message.
        /// </summary>
        public static void LogError(
               this System.Data.Entity.Validation.DbEntityValidationException ex, [CallerLineNumber] int lineNumber = 0,
                [CallerMemberName] string caller = null)
        {
            // An exception that was never thrown has a null StackTrace, and concatenation treats
            // null as empty, so the block then starts with just a line break.
            var msg = ex.StackTrace + Environment.NewLine;
            foreach (var eve in ex.EntityValidationErrors)
            {
                msg += eve + Environment.NewLine;

                foreach (var ve in eve.ValidationErrors)
                {
                    msg += ve.ErrorMessage + Environment.NewLine;
                }

            }
              // This method logs and returns without rethrowing, so a caller that must stop on a
              // validation failure has to throw again itself.
              MDB.ExceptionExtend.LogError(ex, msg,"",lineNumber,caller);
        }

        /// <summary>
        /// Copies each listed property from the interface view onto a new HSSK_CN. The passport
        /// number is the only pair whose names differ in case (SoPassport to sopassport), so
        /// renaming either side breaks only that line. A null data throws NullReferenceException on
        /// the first property read, which the catch turns into a logged error and a null return, so
        /// callers must check the result.
        /// </summary>
        public static EHR.DataService.HSSK_CN Convert2HSSKCN(this Spark.Models.IPHR_HSSK_CN data)
        {
            try
            {
                // The new object reaches the caller only if every assignment succeeds, so a
                // failure part-way never returns a half-filled copy.
                return new EHR.DataService.HSSK_CN()
                {
                    bidanh = data.bidanh,
                    bienphaptranhthai_id = data.bienphaptranhthai_id,
                    biethieu = data.biethieu,
                    CMND = data.CMND,
                    CMND_NCSC = data.CMND_NCSC,
                    COS_MATHE = data.COS_MATHE,
                    COS_MATHE_DANGKY = data.COS_MATHE_DANGKY,

                    CreateBy = data.CreateBy,
                    CreateDate = data.CreateDate,
                    cutru_id = data.cutru_id,
                    DAN_TOC = data.DAN_TOC,
                    DIA_CHI = data.DIA_CHI,
                    DIA_CHI_DKTT = data.DIA_CHI_DKTT,
                    HSSK_Id = data.HSSK_Id,
                    DIEN_THOAI = data.DIEN_THOAI,

                    DIEN_THOAI_DD = data.DIEN_THOAI_DD,
                    DIEN_THOAI_DD_NCSC = data.DIEN_THOAI_DD_NCSC,
                    DIEN_THOAI_NCSC = data.DIEN_THOAI_NCSC,
                    EMAIL = data.EMAIL,
                    GIOI_TINH = data.GIOI_TINH,
                    HE_RH = data.HE_RH,
                    honnhan_id = data.honnhan_id,
                    HO_TEN = data.HO_TEN,
                    HO_TEN_BO = data.HO_TEN_BO,
                    HO_TEN_ME = data.HO_TEN_ME,
                    HO_TEN_NCSC = data.HO_TEN_NCSC,
                    InActive = data.InActive,
                    khuyettat_id = data.khuyettat_id,
                    MA_HOGD = data.MA_HOGD,
                    MA_HSSKCN = data.MA_HSSKCN,
                    MA_HUYEN = data.MA_HUYEN,
                    MA_KHUVUC = data.MA_KHUVUC,
                    MA_QGIA = data.MA_QGIA,
                    MA_TINH = data.MA_TINH,
                    MA_XA = data.MA_XA,
                    MOI_QH_CH = data.MOI_QH_CH,
                    MOI_QH_NCSC = data.MOI_QH_NCSC,
                    NDKKS_MA_TINH = data.NDKKS_MA_TINH,

                    NAM_SINH = data.NAM_SINH,
                    ngaydangky = data.ngaydangky,
                    ngaykhhgd = data.ngaykhhgd,
                    NGAY_CAP = data.NGAY_CAP,
                    NGAY_SINH = data.NGAY_SINH,
                    NGHE_NGHIEP = data.NGHE_NGHIEP,
                    ngoaingu_id = data.ngoaingu_id,
                    NGUON_NHAP = data.NGUON_NHAP,
                    nguyenquan = data.nguyenquan,
                    NHOM_MAU = data.NHOM_MAU,
                    noilamviec = data.noilamviec,
                    noisinh = data.noisinh,
                    NOI_CAP = data.NOI_CAP,
                    NOI_O_MA_HUYEN = data.NOI_O_MA_HUYEN,
                    NOI_O_MA_TINH = data.NOI_O_MA_TINH,
                    NOI_O_MA_XA = data.NOI_O_MA_XA,
                    STT = data.STT,
                    tdcm_id = data.tdcm_id,
                    tdvh = data.tdvh,
                    tenthuonggoi = data.tenthuonggoi,
                    TEN = data.TEN,
                    THANG_SINH = data.THANG_SINH,
                    tiengdantoc_id = data.tiengdantoc_id,
                    TON_GIAO = data.TON_GIAO,
                    ThongTinLoi = data.ThongTinLoi,
                    sopassport = data.SoPassport,
                    matinh_den = data.matinh_den,
                    mahuyen_den = data.mahuyen_den,
                    maxa_den = data.maxa_den,
                    diachi_den = data.diachi_den,
                    mahogiadinh_den = data.mahogiadinh_den,
                    trangthai = data.trangthai,
                    dienthoai_bo = data.dienthoai_bo,
                    dienthoai_dd_bo = data.dienthoai_dd_bo,
                    dienthoai_me = data.dienthoai_me,
                    dienthoai_dd_me = data.dienthoai_dd_me,
                    cannang = data.cannang,
                    chieucao = data.chieucao,
                    vongbung = data.vongbung,
                    huyetap = data.huyetap
                };
            }
            catch(Exception e)
            {
                // The number and method name are literals, so moving or renaming this method does
                // not update them; keep them in step by hand.
                MDB.ExceptionExtend.LogError(e, 123, "Convert2HSSKCN");
            }
           
            // Only reached after the catch has logged, because success returns from inside the
            // try.
            return null;
        }

        /// <summary>
        /// Copies in the opposite direction from Convert2HSSKCN, from a concrete HSSK_CN to a new
        /// PHR_HSSK_CN, with the same field list and the passport casing swapped back (sopassport
        /// to SoPassport). When a field is added to the record, add it here, in Convert2HSSKCN and
        /// in Convert2NguoiGiamHo wherever it should travel. An unlisted property is silently left
        /// at its default with no error.
        /// </summary>
        public static Spark.Models.PHR_HSSK_CN Convert2PHRHSSKCN(this EHR.DataService.HSSK_CN data)
        {
            try
            {
                // A null data fails on the first read and ends in the catch. Otherwise the result
                // is a new object and data itself is not changed.
                return new Spark.Models.PHR_HSSK_CN()
                {
                    bidanh = data.bidanh,
                    bienphaptranhthai_id = data.bienphaptranhthai_id,
                    biethieu = data.biethieu,
                    CMND = data.CMND,
                    CMND_NCSC = data.CMND_NCSC,
                    COS_MATHE = data.COS_MATHE,
                    COS_MATHE_DANGKY = data.COS_MATHE_DANGKY,

                    CreateBy = data.CreateBy,
                    CreateDate = data.CreateDate,
                    cutru_id = data.cutru_id,
                    DAN_TOC = data.DAN_TOC,
                    DIA_CHI = data.DIA_CHI,
                    DIA_CHI_DKTT = data.DIA_CHI_DKTT,
                    HSSK_Id = data.HSSK_Id,
                    DIEN_THOAI = data.DIEN_THOAI,

                    DIEN_THOAI_DD = data.DIEN_THOAI_DD,
                    DIEN_THOAI_DD_NCSC = data.DIEN_THOAI_DD_NCSC,
                    DIEN_THOAI_NCSC = data.DIEN_THOAI_NCSC,
                    EMAIL = data.EMAIL,
                    GIOI_TINH = data.GIOI_TINH,
                    HE_RH = data.HE_RH,
                    honnhan_id = data.honnhan_id,
                    HO_TEN = data.HO_TEN,
                    HO_TEN_BO = data.HO_TEN_BO,
                    HO_TEN_ME = data.HO_TEN_ME,
                    HO_TEN_NCSC = data.HO_TEN_NCSC,
                    InActive = data.InActive,
                    khuyettat_id = data.khuyettat_id,
                    MA_HOGD = data.MA_HOGD,
                    MA_HSSKCN = data.MA_HSSKCN,
                    MA_HUYEN = data.MA_HUYEN,
                    MA_KHUVUC = data.MA_KHUVUC,
                    MA_QGIA = data.MA_QGIA,
                    MA_TINH = data.MA_TINH,
                    MA_XA = data.MA_XA,
                    MOI_QH_CH = data.MOI_QH_CH,
                    MOI_QH_NCSC = data.MOI_QH_NCSC,
                    NDKKS_MA_TINH = data.NDKKS_MA_TINH,

                    NAM_SINH = data.NAM_SINH,
                    ngaydangky = data.ngaydangky,
                    ngaykhhgd = data.ngaykhhgd,
                    NGAY_CAP = data.NGAY_CAP,
                    NGAY_SINH = data.NGAY_SINH,
                    NGHE_NGHIEP = data.NGHE_NGHIEP,
                    ngoaingu_id = data.ngoaingu_id,
                    NGUON_NHAP = data.NGUON_NHAP,
                    nguyenquan = data.nguyenquan,
                    NHOM_MAU = data.NHOM_MAU,
                    noilamviec = data.noilamviec,
                    noisinh = data.noisinh,
                    NOI_CAP = data.NOI_CAP,
                    NOI_O_MA_HUYEN = data.NOI_O_MA_HUYEN,
                    NOI_O_MA_TINH = data.NOI_O_MA_TINH,
                    NOI_O_MA_XA = data.NOI_O_MA_XA,
                    STT = data.STT,
                    tdcm_id = data.tdcm_id,
                    tdvh = data.tdvh,
                    tenthuonggoi = data.tenthuonggoi,
                    TEN = data.TEN,
                    THANG_SINH = data.THANG_SINH,
                    tiengdantoc_id = data.tiengdantoc_id,
                    TON_GIAO = data.TON_GIAO,
                    ThongTinLoi = data.ThongTinLoi,
                    SoPassport = data.sopassport,
                    matinh_den = data.matinh_den,
                    mahuyen_den = data.mahuyen_den,
                    maxa_den = data.maxa_den,
                    diachi_den = data.diachi_den,
                    mahogiadinh_den = data.mahogiadinh_den,
                    trangthai = data.trangthai,
                    dienthoai_bo = data.dienthoai_bo,
                    dienthoai_dd_bo = data.dienthoai_dd_bo,
                    dienthoai_me = data.dienthoai_me,
                    dienthoai_dd_me = data.dienthoai_dd_me,
                    cannang = data.cannang,
                    chieucao = data.chieucao,
                    vongbung = data.vongbung,
                    huyetap = data.huyetap
                };
            }
            catch(Exception e)
            {
                // Uses the same literal logging as Convert2HSSKCN, with this method's own name so
                // its entries can be told apart in the log.
                MDB.ExceptionExtend.LogError(e, 219, "Convert2PHRHSSKCN");
            }
            
            // Null here covers both a null source and a failed property read, and the caller
            // cannot tell the two apart.
            return null;
        }
        /// <summary>
        /// Builds a NguoiGiamHo from exactly the same HSSK_CN fields as Convert2PHRHSSKCN, from
        /// bidanh through to cannang, chieucao, vongbung and huyetap, so the two results hold the
        /// same values. Errors take the same log-and-return-null path.
        /// </summary>
        public static Spark.Models.NguoiGiamHo Convert2NguoiGiamHo(this EHR.DataService.HSSK_CN data)
        {
            try
            {
                // HSSK_Id, CreateBy and CreateDate are copied unchanged, so the new object carries
                // the source's identifier and creation values instead of fresh ones.
                return new Spark.Models.NguoiGiamHo()
                {
                    bidanh = data.bidanh,
                    bienphaptranhthai_id = data.bienphaptranhthai_id,
                    biethieu = data.biethieu,
                    CMND = data.CMND,
                    CMND_NCSC = data.CMND_NCSC,
                    COS_MATHE = data.COS_MATHE,
                    COS_MATHE_DANGKY = data.COS_MATHE_DANGKY,

                    CreateBy = data.CreateBy,
                    CreateDate = data.CreateDate,
                    cutru_id = data.cutru_id,
                    DAN_TOC = data.DAN_TOC,
                    DIA_CHI = data.DIA_CHI,
                    DIA_CHI_DKTT = data.DIA_CHI_DKTT,
                    HSSK_Id = data.HSSK_Id,
                    DIEN_THOAI = data.DIEN_THOAI,

                    DIEN_THOAI_DD = data.DIEN_THOAI_DD,
                    DIEN_THOAI_DD_NCSC = data.DIEN_THOAI_DD_NCSC,
                    DIEN_THOAI_NCSC = data.DIEN_THOAI_NCSC,
                    EMAIL = data.EMAIL,
                    GIOI_TINH = data.GIOI_TINH,
                    HE_RH = data.HE_RH,
                    honnhan_id = data.honnhan_id,
                    HO_TEN = data.HO_TEN,
                    HO_TEN_BO = data.HO_TEN_BO,
                    HO_TEN_ME = data.HO_TEN_ME,
                    HO_TEN_NCSC = data.HO_TEN_NCSC,
                    InActive = data.InActive,
                    khuyettat_id = data.khuyettat_id,
                    MA_HOGD = data.MA_HOGD,
                    MA_HSSKCN = data.MA_HSSKCN,
                    MA_HUYEN = data.MA_HUYEN,
                    MA_KHUVUC = data.MA_KHUVUC,
                    MA_QGIA = data.MA_QGIA,
                    MA_TINH = data.MA_TINH,
                    MA_XA = data.MA_XA,
                    MOI_QH_CH = data.MOI_QH_CH,
                    MOI_QH_NCSC = data.MOI_QH_NCSC,
                    NDKKS_MA_TINH = data.NDKKS_MA_TINH,

                    NAM_SINH = data.NAM_SINH,
                    ngaydangky = data.ngaydangky,
                    ngaykhhgd = data.ngaykhhgd,
                    NGAY_CAP = data.NGAY_CAP,
                    NGAY_SINH = data.NGAY_SINH,
                    NGHE_NGHIEP = data.NGHE_NGHIEP,
                    ngoaingu_id = data.ngoaingu_id,
                    NGUON_NHAP = data.NGUON_NHAP,
                    nguyenquan = data.nguyenquan,
                    NHOM_MAU = data.NHOM_MAU,
                    noilamviec = data.noilamviec,
                    noisinh = data.noisinh,
                    NOI_CAP = data.NOI_CAP,
                    NOI_O_MA_HUYEN = data.NOI_O_MA_HUYEN,
                    NOI_O_MA_TINH = data.NOI_O_MA_TINH,
                    NOI_O_MA_XA = data.NOI_O_MA_XA,
                    STT = data.STT,
                    tdcm_id = data.tdcm_id,
                    tdvh = data.tdvh,
                    tenthuonggoi = data.tenthuonggoi,
                    TEN = data.TEN,
                    THANG_SINH = data.THANG_SINH,
                    tiengdantoc_id = data.tiengdantoc_id,
                    TON_GIAO = data.TON_GIAO,
                    ThongTinLoi = data.ThongTinLoi,
                    SoPassport = data.sopassport,
                    matinh_den = data.matinh_den,
                    mahuyen_den = data.mahuyen_den,
                    maxa_den = data.maxa_den,
                    diachi_den = data.diachi_den,
                    mahogiadinh_den = data.mahogiadinh_den,
                    trangthai = data.trangthai,
                    dienthoai_bo = data.dienthoai_bo,
                    dienthoai_dd_bo = data.dienthoai_dd_bo,
                    dienthoai_me = data.dienthoai_me,
                    dienthoai_dd_me = data.dienthoai_dd_me,
                    cannang = data.cannang,
                    chieucao = data.chieucao,
                    vongbung = data.vongbung,
                    huyetap = data.huyetap
                };

            }
            catch(Exception e)
            {
                // This is logged under its own name, so failures here stay distinct from those of
                // the other two converters.
                MDB.ExceptionExtend.LogError(e, 314, "Convert2NguoiGiamHo");
            }
            
            // Null means a null source or a failed read; callers should check it before use.
            return null;
        }

        /// <summary>
        /// Copies a stored insurance card into the model card, field for field; a record without a
        /// card (null) gives null.
        /// </summary>
        public static Spark.Models.PHR_BHYT Convert2PHRHSSKBHYT(this EHR.DataService.HSSK_BHYT data)
        {
            // No try surrounds this copy, so unlike the record converters a property read that
            // throws reaches the caller instead of being logged.
            if (data == null) return null;
            // Ten properties are copied, including both COS_MATHE fields; any other PHR_BHYT
            // property keeps its default.
            return new Spark.Models.PHR_BHYT()
            {
                BHYT_ID = data.BHYT_ID,
                HSSK_Id = data.HSSK_Id,
                MA_THE = data.MA_THE,
                GT_THE_TU = data.GT_THE_TU,
                GT_THE_DEN = data.GT_THE_DEN,
                MA_DKBD = data.MA_DKBD,
                CreateDate = data.CreateDate,
                CreateBy = data.CreateBy,
                COS_MATHE = data.COS_MATHE,
                COS_MATHE_DANGKY = data.COS_MATHE_DANGKY
            };
        }
    }

}
