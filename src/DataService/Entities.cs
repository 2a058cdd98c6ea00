/*
 * Plain property classes for the rows EHREntities maps: provinces and the other catalogues, users
 * and accounts, record locators, PACS images, and the personal record HSSK_CN with its sections.
 * They hold no logic. EHREntities exposes each one as a DbSet, and DbSetExtensions.GetTableName
 * finds a type's table by its class name, so renaming a class without its EHRModel entity makes
 * that lookup throw. A nullable property may stay empty; any other holds its C# default (0, false
 * or Guid.Empty) until set.
 */
using System;

namespace EHR.DataService
{
    /// <summary>A province, with the servers of its EHR, PHR and HPHR databases (passwords encrypted).</summary>
    public partial class TINH
    {
        /// <summary>
        /// A string code: QUAN_HUYEN, PHUONG_XA, CSKCB and HSSK_CN each carry a string MA_TINH
        /// under the same name, and strings compare as text, so 01 and 1 are different codes.
        /// </summary>
        public string MA_TINH { get; set; }
        public string TEN_TINH { get; set; }
        /// <summary>
        /// The four unprefixed fields describe the EHR database; the phr and hphr groups below
        /// repeat the same four (server, database, user and password) for PHR and HPHR.
        /// </summary>
        public string servername { get; set; }
        public string databasename { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string phrservername { get; set; }
        public string phrdatabasename { get; set; }
        public string phrusername { get; set; }
        public string phrpassword { get; set; }
        public string hphrservername { get; set; }
        public string hphrdatabasename { get; set; }
        public string hphrusername { get; set; }
        public string hphrpassword { get; set; }
    }

    /// <summary>A district of a province.</summary>
    public partial class QUAN_HUYEN
    {
        public string MA_QUAN { get; set; }
        public string TEN_QUAN { get; set; }
        public string MA_TINH { get; set; }
    }

    /// <summary>A ward; its district code stands under both MA_QUAN and MA_HUYEN.</summary>
    public partial class PHUONG_XA
    {
        public string MA_XA { get; set; }
        public string TEN_XA { get; set; }
        public string MA_QUAN { get; set; }
        public string MA_HUYEN { get; set; }
        public string MA_TINH { get; set; }
    }

    /// <summary>A country.</summary>
    public partial class QUOC_GIA
    {
        /// <summary>
        /// An int code, as in the four catalogues after it and DiaDiemCachLy, whereas provinces,
        /// districts, wards, facilities and departments use string codes; HSSK_CN keeps MA_QGIA,
        /// DAN_TOC and TON_GIAO as int?, so a record may leave them empty.
        /// </summary>
        public int MA_QGIA { get; set; }
        public string TEN_QGIA { get; set; }
    }

    /// <summary>An ethnic group.</summary>
    public partial class DAN_TOC
    {
        public int MA_DAN_TOC { get; set; }
        public string TEN_DAN_TOC { get; set; }
    }

    /// <summary>A sex: 1 male, 2 female, 3 unknown.</summary>
    public partial class GIOI_TINH
    {
        /// <summary>
        /// HSSK_CN.GIOI_TINH and locator.gioitinh are int? of the same type, whereas
        /// HinhAnh.PatientSex is a string, so moving a value between them needs a conversion.
        /// </summary>
        public int MA_GIOI_TINH { get; set; }
        public string TEN_GIOI_TINH { get; set; }
    }

    /// <summary>A religion.</summary>
    public partial class TON_GIAO
    {
        public int MA_TON_GIAO { get; set; }
        public string TEN_TON_GIAO { get; set; }
    }

    /// <summary>A kind of disability.</summary>
    public partial class KHUYET_TAT
    {
        public int MA_KHUYET_TAT { get; set; }
        public string TEN_KHUYET_TAT { get; set; }
    }

    /// <summary>A health facility.</summary>
    public partial class CSKCB
    {
        public string MA_CSKCB { get; set; }
        public string TEN_CSKCB { get; set; }
        /// <summary>
        /// Two province fields, MA_TINH and MaTinhThanh_CSKCB, both strings; nothing here keeps
        /// them equal.
        /// </summary>
        public string MA_TINH { get; set; }
        public string MA_QH { get; set; }
        public string MA_PX { get; set; }
        public string MaTinhThanh_CSKCB { get; set; }
    }

    /// <summary>A hospital department.</summary>
    public partial class KHOA
    {
        public string MA_KHOA { get; set; }
        public string DIEN_GIAI { get; set; }
    }

    /// <summary>A quarantine place.</summary>
    public partial class DiaDiemCachLy
    {
        /// <summary>
        /// An int code, the same type as User.madiadiemcachly.
        /// </summary>
        public int Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A medical service of the catalogue.</summary>
    public partial class DMDichVu
    {
        public string MA_DICH_VU { get; set; }
        public string ten_dichvu { get; set; }
    }

    /// <summary>A lab result kind with its normal range and unit.</summary>
    public partial class XETNGHIEM_KETQUA
    {
        public string MA_KETQUA { get; set; }
        /// <summary>
        /// CHISO_NAM and DVT are strings, so a range held here is text and needs parsing before any
        /// numeric comparison.
        /// </summary>
        public string CHISO_NAM { get; set; }
        public string DVT { get; set; }
    }

    /// <summary>A user of the PHR database.</summary>
    public partial class User
    {
        public Guid UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string BranchCode { get; set; }
        /// <summary>
        /// Nullable, so a user may point at no record; when set, it is a Guid like HSSK_CN.HSSK_Id.
        /// </summary>
        public Guid? HSSK_Id { get; set; }
        public short? RoleType { get; set; }
        /// <summary>
        /// Not nullable, unlike HSSK_Id and RoleType, so a new User holds 0 here until set.
        /// </summary>
        public int madiadiemcachly { get; set; }
    }

    /// <summary>An account of the PHR database.</summary>
    public partial class PHR_ACOUNT
    {
        /// <summary>
        /// PHR_ACOUNT has no Guid like User.UserID; UserName is the only field it shares with User.
        /// </summary>
        public string UserName { get; set; }
        public string MA_CSKCB_CAP_CHA { get; set; }
        public int? TYPE_ACCOUNT { get; set; }
    }

    /// <summary>Where (which province database) a health record is kept.</summary>
    public partial class locator
    {
        public int id { get; set; }
        /// <summary>
        /// hssk_id is a string, while HSSK_CN.HSSK_Id is a Guid; Guid.ToString() gives lowercase
        /// hex with hyphens, so a stored uppercase or braced form would not match it as text.
        /// </summary>
        public string hssk_id { get; set; }
        public string hoten { get; set; }
        /// <summary>
        /// A whole DateTime?, whereas HSSK_CN splits the birth date into NGAY_SINH, THANG_SINH and
        /// NAM_SINH.
        /// </summary>
        public DateTime? ngaysinh { get; set; }
        public int? gioitinh { get; set; }
        public string cos_mathe { get; set; }
        public string cos_mathe_dangky { get; set; }
        public string mahssk_cn { get; set; }
        public string socmnd { get; set; }
        public string sodienthoai { get; set; }
        public string sobhyt { get; set; }
        /// <summary>
        /// Two province codes, matinhthanh and matinhthanhhokhau, both strings and each may be
        /// null.
        /// </summary>
        public string matinhthanh { get; set; }
        public string matinhthanhhokhau { get; set; }
    }

    /// <summary>A PACS image of a patient.</summary>
    public partial class HinhAnh
    {
        public Guid ID { get; set; }
        public string MasterPatientId { get; set; }
        public string URL { get; set; }
        public string InsuranceNumber { get; set; }
        public string PatientId { get; set; }
        public string PatientAddress { get; set; }
        public string PatientName { get; set; }
        public string PatientSex { get; set; }
        public string PatientPhone { get; set; }
        /// <summary>
        /// PatientDateOfBirth and ImageDateTime are DateTime?, so an image may carry neither.
        /// </summary>
        public DateTime? PatientDateOfBirth { get; set; }
        public DateTime? ImageDateTime { get; set; }
    }

    /// <summary>A personal health record (the administrative part).</summary>
    public partial class HSSK_CN
    {
        /// <summary>
        /// Not nullable, so a new HSSK_CN holds Guid.Empty until one is assigned; every section
        /// class below and HSSK_BHYT carry a HSSK_Id of this type.
        /// </summary>
        public Guid HSSK_Id { get; set; }
        public string MA_HSSKCN { get; set; }
        public int? STT { get; set; }
        public string MA_HOGD { get; set; }
        public string HO_TEN { get; set; }
        public string TEN { get; set; }
        /// <summary>
        /// The birth date is split: NGAY_SINH and THANG_SINH are int? while NAM_SINH is int, so a
        /// person known only by the year 1980 has NAM_SINH 1980 and both others null; a missing
        /// year reads as 0.
        /// </summary>
        public int? NGAY_SINH { get; set; }
        public int? THANG_SINH { get; set; }
        public int NAM_SINH { get; set; }
        public string NDKKS_MA_TINH { get; set; }
        public int? GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public string DIA_CHI_DKTT { get; set; }
        public string MA_TINH { get; set; }
        public string MA_HUYEN { get; set; }
        public string MA_XA { get; set; }
        public string NOI_O_MA_TINH { get; set; }
        public string NOI_O_MA_HUYEN { get; set; }
        public string NOI_O_MA_XA { get; set; }
        public int? DAN_TOC { get; set; }
        public int? TON_GIAO { get; set; }
        public int? MA_QGIA { get; set; }
        public string MA_KHUVUC { get; set; }
        public string CMND { get; set; }
        public DateTime? NGAY_CAP { get; set; }
        public string NOI_CAP { get; set; }
        public string NHOM_MAU { get; set; }
        public string HE_RH { get; set; }
        public string DIEN_THOAI { get; set; }
        public string DIEN_THOAI_DD { get; set; }
        public string EMAIL { get; set; }
        public string HO_TEN_NCSC { get; set; }
        public string HO_TEN_BO { get; set; }
        public string HO_TEN_ME { get; set; }
        public string MOI_QH_CH { get; set; }
        public string MOI_QH_NCSC { get; set; }
        public string DIEN_THOAI_NCSC { get; set; }
        public string DIEN_THOAI_DD_NCSC { get; set; }
        public string CMND_NCSC { get; set; }
        /// <summary>
        /// CreateBy is a string here but a Guid? in HSSK_BHYT, so the two cannot be copied across
        /// without conversion.
        /// </summary>
        public DateTime? CreateDate { get; set; }
        public string CreateBy { get; set; }
        /// <summary>
        /// Holds a NguonEHR as its number, counting from EHR = 0: Patient is 7, Web is 9 and MDB is
        /// 14.
        /// </summary>
        public int? NGUON_NHAP { get; set; }
        public string NGHE_NGHIEP { get; set; }
        /// <summary>
        /// bool? has three states: for null, InActive == true is false while InActive != false is
        /// true, so the two tests disagree.
        /// </summary>
        public bool? InActive { get; set; }
        public string bidanh { get; set; }
        public string tenthuonggoi { get; set; }
        public string biethieu { get; set; }
        public string noisinh { get; set; }
        public string nguyenquan { get; set; }
        public string tdvh { get; set; }
        public int? tdcm_id { get; set; }
        public int? tiengdantoc_id { get; set; }
        public int? ngoaingu_id { get; set; }
        public string noilamviec { get; set; }
        public int? honnhan_id { get; set; }
        public int? khuyettat_id { get; set; }
        public DateTime? ngaydangky { get; set; }
        public int? cutru_id { get; set; }
        public DateTime? ngaykhhgd { get; set; }
        public int? bienphaptranhthai_id { get; set; }
        public string COS_MATHE { get; set; }
        public string COS_MATHE_DANGKY { get; set; }
        public string ThongTinLoi { get; set; }
        public string sopassport { get; set; }
        public DateTime? ngaycapnhat { get; set; }
        public string matinh_den { get; set; }
        public string mahuyen_den { get; set; }
        public string maxa_den { get; set; }
        public string diachi_den { get; set; }
        public string mahogiadinh_den { get; set; }
        public int? trangthai { get; set; }
        public string dienthoai_bo { get; set; }
        public string dienthoai_dd_bo { get; set; }
        public string dienthoai_me { get; set; }
        public string dienthoai_dd_me { get; set; }
        /// <summary>
        /// cannang, chieucao and vongbung are decimal?, while huyetap after them is a string.
        /// </summary>
        public decimal? cannang { get; set; }
        public decimal? chieucao { get; set; }
        public decimal? vongbung { get; set; }
        public string huyetap { get; set; }
        /// <summary>
        /// A Guid? of the same type as User.UserID.
        /// </summary>
        public Guid? UserID_thuthap { get; set; }
        public string MA_DOT_CC { get; set; }
        /// <summary>The guardian saved with this record; not a column.</summary>
        public HSSK_CN NguoiGiamHo { get; set; }
    }

    /// <summary>A health insurance card of a record.</summary>
    public partial class HSSK_BHYT
    {
        /// <summary>
        /// The card's own Guid, separate from the record's HSSK_Id below.
        /// </summary>
        public Guid BHYT_ID { get; set; }
        public Guid HSSK_Id { get; set; }
        public string MA_THE { get; set; }
        /// <summary>
        /// GT_THE_TU and GT_THE_DEN are both DateTime?, so either can be missing.
        /// </summary>
        public DateTime? GT_THE_TU { get; set; }
        public DateTime? GT_THE_DEN { get; set; }
        public string MA_DKBD { get; set; }
        public DateTime? CreateDate { get; set; }
        public Guid? CreateBy { get; set; }
        public string COS_MATHE { get; set; }
        public string COS_MATHE_DANGKY { get; set; }
    }

    /// <summary>The birth section of a record.</summary>
    public partial class HSSK_TT_LUC_SINH
    {
        public Guid HSSK_Id { get; set; }
        /// <summary>
        /// nguonnhaplieu, ngaynhap, maynhap and nguoinhap recur in the section classes below.
        /// InsertAsync sets columns named nguoinhap and ngaynhap in the DHTH tables: nguoinhap as
        /// the token's first four characters plus *** (abcdefgh gives abcd***, while abcd or abc
        /// gives ***), and ngaynhap as DateTime.Now.
        /// </summary>
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A risk factor of a record.</summary>
    public partial class HSSK_YTSK
    {
        public Guid HSSK_Id { get; set; }
        /// <summary>
        /// DA_BO is a plain bool, so an unset value is false rather than missing.
        /// </summary>
        public int YTSK_Id { get; set; }
        public bool DA_BO { get; set; }
        public string MO_TA { get; set; }
        public string TAN_SUAT { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A disability of a record.</summary>
    public partial class HSSK_KTAT
    {
        public Guid HSSK_Id { get; set; }
        /// <summary>
        /// KTAT_Id is an int code, as YTSK_Id is above.
        /// </summary>
        public int KTAT_Id { get; set; }
        public string MOTA { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A surgery of a record.</summary>
    public partial class HSSK_PTHUAT
    {
        /// <summary>
        /// A Guid of its own besides HSSK_Id, as HSSK_TCHUNG_UVAN and HSSK_TIEM_CHUNG also have.
        /// </summary>
        public Guid PTHUAT_Id { get; set; }
        public Guid HSSK_Id { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>The reproductive health section of a record.</summary>
    public partial class HSSK_SKSS
    {
        public Guid HSSK_Id { get; set; }
        /// <summary>
        /// Id_HSSK is a second, nullable Guid next to HSSK_Id; they are separate properties, and
        /// setting one leaves the other as it was.
        /// </summary>
        public Guid? Id_HSSK { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>Another health problem of a record.</summary>
    public partial class HSSK_VANDE_KHAC
    {
        /// <summary>
        /// An int id, as BENHTAT_GD_Id is, while PTHUAT_Id, HSSK_TCHUNG_UVAN_Id and HSSK_TCHUNG_Id
        /// are Guids.
        /// </summary>
        public int VANDE_KHAC_Id { get; set; }
        public Guid HSSK_Id { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>An allergy of a record.</summary>
    public partial class HSSK_DIUNG
    {
        public Guid HSSK_Id { get; set; }
        public int DIUNG_Id { get; set; }
        public string MOTA { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>An allergy in the family of a record.</summary>
    public partial class HSSK_DIUNG_GD
    {
        public Guid HSSK_Id { get; set; }
        public int DIUNG_Id { get; set; }
        public string MOTA { get; set; }
        /// <summary>
        /// Only the family allergy adds this string to the fields HSSK_DIUNG has.
        /// </summary>
        public string NGUOI_MAC { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A disease of a record.</summary>
    public partial class HSSK_BENHTAT
    {
        public Guid HSSK_Id { get; set; }
        public int LBENH_CN_Id { get; set; }
        /// <summary>
        /// MAC_BENH is a plain bool, so an unset value reads as false.
        /// </summary>
        public bool MAC_BENH { get; set; }
        public string MOTA { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A disease in the family of a record.</summary>
    public partial class HSSK_BENHTAT_GD
    {
        /// <summary>
        /// BENHTAT_GD_Id is an int, where HSSK_BENHTAT has LBENH_CN_Id and a MAC_BENH flag that
        /// this class lacks.
        /// </summary>
        public int BENHTAT_GD_Id { get; set; }
        public Guid HSSK_Id { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A tetanus vaccination of a record.</summary>
    public partial class HSSK_TCHUNG_UVAN
    {
        public Guid HSSK_TCHUNG_UVAN_Id { get; set; }
        public Guid HSSK_Id { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        public string maynhap { get; set; }
        public string nguoinhap { get; set; }
    }

    /// <summary>A vaccination of a record.</summary>
    public partial class HSSK_TIEM_CHUNG
    {
        /// <summary>
        /// Named HSSK_TCHUNG_Id although the class is HSSK_TIEM_CHUNG; LoaiHoSo sends both
        /// VX_BOSUNG and VX_MAC_DINH (-1) to this section through the Description HSSK_TIEM_CHUNG.
        /// </summary>
        public Guid HSSK_TCHUNG_Id { get; set; }
        public Guid HSSK_Id { get; set; }
        public int? nguonnhaplieu { get; set; }
        public DateTime? ngaynhap { get; set; }
        /// <summary>
        /// The last field: this class has nguonnhaplieu, ngaynhap and maynhap but, unlike the other
        /// section classes, no nguoinhap.
        /// </summary>
        public string maynhap { get; set; }
    }
}
