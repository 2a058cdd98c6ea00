/*
 * Declares the data shapes the application reads, writes and validates: a personal health record
 * (PHR_HSSK_CN) that can nest a NguoiGiamHo with the same field set, item records for YTSK, KTAT,
 * DIUNG, DIUNG_GD and BENHTAT that each point at a record through HSSK_Id, an insurance card row,
 * user and account records, lab result rows and a connection settings form. Newtonsoft's
 * JsonRequired marks members that must be present when JSON is read into an object, while the
 * DataAnnotations attributes only take effect when a validator runs over an instance. Several
 * members take defaults when an object is constructed: the current local time, the machine name,
 * the user id from Common.Winforms.PublicVariables and the source tag "PHR". Newtonsoft builds the
 * object first and then assigns what the JSON holds, so a default stays only where the JSON lacks
 * that key. No methods are declared.
 */
namespace Spark.Models
{
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Has the same fields as PHR_HSSK_CN except the three nested members, so it can sit inside
    /// PHR_HSSK_CN.NguoiGiamHo without recursing. Reading JSON into it throws
    /// JsonSerializationException when any of HSSK_Id, HO_TEN, NAM_SINH or GIOI_TINH is missing or
    /// null.
    /// </summary>
    [JsonObject]
    public class NguoiGiamHo : IPHR_HSSK_CN
    {
        /// <summary>
        /// JsonRequired makes the key mandatory in JSON. An instance built in code keeps Guid.Empty
        /// until it is assigned.
        /// </summary>
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        public string MA_HSSKCN { get; set; }
        public int? STT { get; set; }
        public string MA_HOGD { get; set; }
        /// <summary>
        /// Required rejects null, empty and whitespace-only strings, but only when DataAnnotations
        /// validation is run. JsonRequired rejects a missing key or a JSON null during
        /// deserialization.
        /// </summary>
        [JsonRequired]
        [Required]
        public string HO_TEN { get; set; }
        public string TEN { get; set; }
        public int? NGAY_SINH { get; set; }
        public int? THANG_SINH { get; set; }
        /// <summary>
        /// Required can never fail on a non-nullable int, because 0 still counts as a value.
        /// Whether the key is present is checked only by JsonRequired.
        /// </summary>
        [JsonRequired]
        [Required]
        public int NAM_SINH { get; set; }
        public string NDKKS_MA_TINH { get; set; }
        /// <summary>
        /// Nullable, but both attributes demand a value. A JSON null throws during deserialization,
        /// and a null left in code fails DataAnnotations validation.
        /// </summary>
        [Required]
        [JsonRequired]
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
        public string CreateBy { get; set; }
        public int? NGUON_NHAP { get; set; }
        public string NGHE_NGHIEP { get; set; }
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
        public string SoTheBHYT { get; set; }
        public string ThongTinLoi { get; set; }
        public string SoPassport { get; set; }
        public DateTime? ngaycapnhat { get; set; }
        public string matinh_den { get; set; }
        public string mahuyen_den { get; set; }
        public string maxa_den { get; set; }
        public string diachi_den { get; set; }
        public string mahogiadinh_den { get; set; }
        public int? trangthai { get; set; }
        public string huyetap { get; set; }
        /// <summary>
        /// Starts at 0 rather than null, so a new instance reports 0 unless it is set. An explicit
        /// JSON null still overwrites this with null.
        /// </summary>
        public decimal? cannang { get; set; } = 0;
        public decimal? chieucao { get; set; } = 0;
        public decimal? vongbung { get; set; } = 0;
        public string dienthoai_bo { get; set; }
        public string dienthoai_dd_bo { get; set; }
        public string dienthoai_me { get; set; }
        public string dienthoai_dd_me { get; set; }
        /// <summary>
        /// Taken from the local clock when the instance is constructed. For an object read from
        /// JSON without this key, it holds the time of deserialization.
        /// </summary>
        public DateTime? CreateDate { get; set; } = DateTime.Now;
        /// <summary>
        /// Tags the source as "PHR" unless a caller or the JSON supplies another value.
        /// </summary>
        public string NguonDuLieu { get; set; } = "PHR";
    }
    /// <summary>
    /// Carries no JsonObject attribute, but Newtonsoft's default opt-out handling of a plain class
    /// treats it the same way. It adds three nested members on top of the fields it shares with
    /// NguoiGiamHo.
    /// </summary>
    public class PHR_HSSK_CN : IPHR_HSSK_CN
    {
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        public string MA_HSSKCN { get; set; }
        public int? STT { get; set; }
        public string MA_HOGD { get; set; }
        [JsonRequired]
        [Required]
        public string HO_TEN { get; set; }
        public string TEN { get; set; }
        public int? NGAY_SINH { get; set; }
        public int? THANG_SINH { get; set; }
        [JsonRequired]
        [Required]
        public int NAM_SINH { get; set; }
        public string NDKKS_MA_TINH { get; set; }
        [Required]
        [JsonRequired]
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
        public string CreateBy { get; set; }
        public int? NGUON_NHAP { get; set; }
        public string NGHE_NGHIEP { get; set; }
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
        public string SoTheBHYT { get; set; }
        /// <summary>
        /// Optional as a whole, since the property itself is not JsonRequired. When the JSON does
        /// include an object here, that object must carry HSSK_Id, HO_TEN, NAM_SINH and GIOI_TINH
        /// or deserialization throws.
        /// </summary>
        public NguoiGiamHo NguoiGiamHo { get; set; }
        public string ThongTinLoi { get; set; }
        public string SoPassport { get; set; }
        public DateTime? ngaycapnhat { get; set; }
        public string matinh_den { get; set; }
        public string mahuyen_den { get; set; }
        public string maxa_den { get; set; }
        public string diachi_den { get; set; }
        public string mahogiadinh_den { get; set; }
        public int? trangthai { get; set; }
        public string huyetap { get; set; }
        /// <summary>
        /// Defaults to 0, just like the matching member of NguoiGiamHo.
        /// </summary>
        public decimal? cannang { get; set; } = 0;
        public decimal? chieucao { get; set; } = 0;
        public decimal? vongbung { get; set; } = 0;
        public string dienthoai_bo { get; set; }
        public string dienthoai_dd_bo { get; set; }
        public string dienthoai_me { get; set; }
        public string dienthoai_dd_me { get; set; }
        public DateTime? CreateDate { get; set; } = DateTime.Now;
        public string NguonDuLieu { get; set; } = "PHR";
        /// <summary>
        /// The two-part form KhaoSat's SearchHSSK_CN answers: the stored record and its first card.
        /// </summary>
        public EHR.DataService.HSSK_CN HSSK_CN { get; set; }
        /// <summary>
        /// Optional like NguoiGiamHo. A card object present in the JSON must have BHYT_ID, HSSK_Id
        /// and MA_THE.
        /// </summary>
        public PHR_BHYT THONG_TIN_THE_BHYT { get; set; }
    }
    /// <summary>
    /// One YTSK item for the record named by HSSK_Id. Both ids are JsonRequired, so JSON that lacks
    /// either one throws.
    /// </summary>
    [JsonObject]
    public class PHR_HSSK_YTSK
    {
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        /// <summary>
        /// JsonRequired checks only that the key is present, so a JSON value of 0 is accepted.
        /// </summary>
        [JsonRequired]
        public int YTSK_Id { get; set; }
        public string MO_TA { get; set; }
        public string TAN_SUAT { get; set; }
        /// <summary>
        /// Non-nullable, so it reads false when the JSON omits it. A JSON null throws.
        /// </summary>
        public bool DA_BO { get; set; }
        /// <summary>
        /// Set from Common.Winforms.PublicVariables.UserId when the object is constructed, so it
        /// reflects whichever user is current at that moment, including during deserialization.
        /// </summary>
        public string nguoinhap { get; set; } = Common.Winforms.PublicVariables.UserId.ToString();
        /// <summary>
        /// Taken from Environment.MachineName when the object is constructed.
        /// </summary>
        public string maynhap { get; set; } = System.Environment.MachineName;
        /// <summary>
        /// Only this item type fills ngaynhap at construction. The KTAT, DIUNG, DIUNG_GD and
        /// BENHTAT types leave it null.
        /// </summary>
        public DateTime? ngaynhap { get; set; } = DateTime.Now;
    }
    /// <summary>
    /// One KTAT item per HSSK_Id and KTAT_Id pair, with the same construction-time defaults for
    /// nguoinhap and maynhap.
    /// </summary>
    [JsonObject]
    public class PHR_HSSK_KTAT
    {
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        [JsonRequired]
        public int KTAT_Id { get; set; }
        public string MOTA { get; set; }
        /// <summary>
        /// No default, so it stays null unless the caller or the JSON sets it. The setter is
        /// public, so Newtonsoft assigns a value read from JSON.
        /// </summary>
        public DateTime? ngaynhap { get; set; }
        public string nguoinhap { get; set; } = Common.Winforms.PublicVariables.UserId.ToString();
        public string maynhap { get; set; } =Environment.MachineName;
    }
    /// <summary>
    /// One DIUNG item per HSSK_Id and DIUNG_Id pair.
    /// </summary>
    [JsonObject]
    public class PHR_HSSK_DIUNG
    {
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        [JsonRequired]
        public int DIUNG_Id { get; set; }
        public string MOTA { get; set; }
        /// <summary>
        /// The setter is internal, so code outside this assembly cannot set the value. Newtonsoft's
        /// default settings also skip non-public setters, so a JSON value is not applied and the
        /// property stays null. It is still written out when serializing, because the getter is
        /// public.
        /// </summary>
        public DateTime? ngaynhap { get; internal set; }
        public string nguoinhap { get; set; } = Common.Winforms.PublicVariables.UserId.ToString();
        public string maynhap { get; set; } = System.Environment.MachineName;
    }
    /// <summary>
    /// Has the same shape as PHR_HSSK_DIUNG plus NGUOI_MAC, and uses the same internal setter on
    /// ngaynhap.
    /// </summary>
    [JsonObject]
    public class PHR_HSSK_DIUNG_GD
    {
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        [JsonRequired]
        public int DIUNG_Id { get; set; }
        public string MOTA { get; set; }
        public string NGUOI_MAC { get; set; }
        public DateTime? ngaynhap { get; internal set; }
        /// <summary>
        /// Falls back to an empty string when ThuVienExtensions.IsNullOrEmpty returns true for the
        /// current UserId. Otherwise it uses UserId.ToString().
        /// </summary>
        public string nguoinhap { get; set; } = PMS.Access.ThuVienExtensions.IsNullOrEmpty(Common.Winforms.PublicVariables.UserId) ? "" : Common.Winforms.PublicVariables.UserId.ToString();
        public string maynhap { get; set; } = System.Environment.MachineName;
    }
    /// <summary>
    /// One BENHTAT item linking HSSK_Id to LBENH_CN_Id. Its ngaynhap also has an internal setter.
    /// </summary>
    [JsonObject]
    public class PHR_HSSK_BENHTAT
    {
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        public string MOTA { get; set; }
        /// <summary>
        /// JsonRequired checks presence only; the value itself is not range-checked here.
        /// </summary>
        [JsonRequired]
        public int LBENH_CN_Id { get; set; }
        /// <summary>
        /// Reads false when the JSON omits it.
        /// </summary>
        public bool MAC_BENH { get; set; }
        public DateTime? ngaynhap { get; internal set; }
        public string nguoinhap { get; set; } = Common.Winforms.PublicVariables.UserId.ToString();
        public string maynhap { get; set; } = System.Environment.MachineName;
    }
    /// <summary>
    /// A card row tied to a record by HSSK_Id. BHYT_ID, HSSK_Id and MA_THE must all appear in JSON.
    /// </summary>
    [JsonObject]
    public class PHR_BHYT
    {
        [JsonRequired]
        public Guid BHYT_ID { get; set; }
        [JsonRequired]
        public Guid HSSK_Id { get; set; }
        [JsonRequired]
        public string MA_THE { get; set; }
        public DateTime? GT_THE_TU { get; set; }
        public DateTime? GT_THE_DEN { get; set; }
        public string MA_DKBD { get; set; }
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// A Guid here, whereas CreateBy on the record classes is a string. Copying between the two
        /// needs a conversion.
        /// </summary>
        public Guid? CreateBy { get; set; }
        public string COS_MATHE { get; set; }
        public string COS_MATHE_DANGKY { get; set; }
    }

    /// <summary>
    /// Has no JsonRequired members, so any missing key simply keeps the type's default value.
    /// </summary>
    [JsonObject]
    public class ThongTinThe
    {
        public string HoVaTen { get; set; }
        /// <summary>
        /// Non-nullable, so an absent key leaves DateTime.MinValue and a JSON null throws during
        /// deserialization.
        /// </summary>
        public DateTime NgaySinh { get; set; }
        /// <summary>
        /// Reads 0 when absent. A JSON null throws.
        /// </summary>
        public int GioiTinh { get; set; }
        public string SoCMND { get; set; }
        public string SoTheBHYT { get; set; }
        public string MaTheOrMaDangKy { get; set; }
        public string SoDienThoai { get; set; }
    }

    /// <summary>
    /// UserID is marked as the key through the DataAnnotations Key attribute. Any JSON read into
    /// this type or into PHRAcount must include UserID, UserName, FullName and Password.
    /// </summary>
    [JsonObject]
    public class PHRUser
    {
        [System.ComponentModel.DataAnnotations.Key]
        [JsonRequired]
        public Guid UserID { get; set; }
        [JsonRequired]
        public string UserName { get; set; }
        [JsonRequired]
        public string FullName { get; set; }
        [JsonRequired]
        public string Password { get; set; }
        public string BranchCode { get; set; }
        /// <summary>
        /// Optional link to a health record. A null value means the user is tied to no record.
        /// </summary>
        public Guid? HSSK_Id { get; set; }
        public short? RoleType { get; set; }
        public int? MaDiaDiemCachLy { get; set; }
    }
    /// <summary>
    /// Inherits every member of PHRUser, including the JsonRequired ones, and adds CSKCB and
    /// DiaDiemCachLy details.
    /// </summary>
    [JsonObject]
    public class PHRAcount : PHRUser
    {
        public string TenCSKCB { get; set; }
        public string DiaChiCSKCB { get; set; }
        public string MaTinhThanhCSKCB { get; set; }
        public string MaQuanHuyenCSKCB { get; set; }
        public string MaPhuongXaCSKCB { get; set; }
        public int? MaLoaiCSKCB { get; set; }
        public string SoDienThoaiCSKCB { get; set; }
        public string EMailCSKCB { get; set; }
        public string MaDonVIQL { get; set; }
        public string TenDiaDiemCachLy { get; set; }
    }
    /// <summary>
    /// A flat row for one lab result. Every member is a string, so no value is parsed or checked
    /// while reading JSON.
    /// </summary>
    [JsonObject]
    public class KetQuaCLS
    {
        public string MaCSKCB { get; set; }
        public string IDDotKhamChuaBenh { get; set; }
        public string LoaiCanLamSang { get; set; }
        public string TenDichVu { get; set; }
        /// <summary>
        /// Held as text, so its format is whatever the producer sent. Any date handling has to
        /// parse it.
        /// </summary>
        public string Ngay { get; set; }
        public string KetLuan { get; set; }
        public string MoTa { get; set; }
        public string MaChiSo { get; set; }
        public string TenChiSo { get; set; }
        public string DonVi { get; set; }
        public string KetQua { get; set; }
        public string GiaTriBinhThuong { get; set; }
    }
    
    /// <summary>
    /// NonPersistent tells DevExpress XPO not to map this XPLiteObject subclass to a table. The
    /// members are plain auto-properties, so assigning them does not go through XPO's
    /// SetPropertyValue change notifications.
    /// </summary>
    [DevExpress.Xpo.NonPersistent]
    public class KQ_CLS_CSKCB: DevExpress.Xpo.XPLiteObject
    {
        /// <summary>
        /// This is the DataAnnotations Key attribute, not XPO's own KeyAttribute.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid kq_can_lamsang_id { get; set; }
        public Guid hs_can_lamsang_id { get; set; }
        public string ma_ketqua { get; set; }
        public string ten_ketqua { get; set; }
        public string gia_tri { get; set; }
        public string chi_so_an_toan { get; set; }
        public string don_vi_tinh { get; set; }
        public DateTime ngay_kq { get; set; }
        public string ket_luan { get; set; }
        public string mo_ta { get; set; }
        public string ma_bac_si { get; set; }
        public string ten_bac_si { get; set; }
        public string ma_xetnghiem { get; set; }
        public string ten_xetnghiem { get; set; }
        public string ma_cskcb { get; set; }
        public string ma_lk { get; set; }
    }

    /// <summary>
    /// Settings form validated with DataAnnotations. In each error message, {0} is replaced by the
    /// member's DisplayName. Every string member has both Required, which rejects null, empty and
    /// whitespace, and MinLength(1), which rejects a zero-length string.
    /// </summary>
    public class ConfigModel
    {
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Host EHR Server")]
        public string EHRHost { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("User EHR")]
        public string EHRUserID { get; set; }
        /// <summary>
        /// DataType.Password is only a display hint for editors. It does not validate, mask or
        /// change the stored value.
        /// </summary>
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Password EHR")]
        [DataType(DataType.Password)]
        public string EHRPassword { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Database EHR")]
        public string EHRDatabase { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Địa chỉ webservice ACS")]
        public string THEDiaChiACS { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Địa chỉ webservice COS")]
        public string THEDiaChiCOS { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Tên đăng nhập")]
        public string THEUserName { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Mật khẩu")]
        [DataType(DataType.Password)]
        public string THEPassword { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Host PHR server")]
        public string PHRHost { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("User PHR server")]
        public string PHRUserID { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Password")]
        [DataType(DataType.Password)]
        public string PHRPassword { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Database PHR server")]
        public string PHRDatabase { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Host PHR tracking server")]
        public string HPHRHost { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("User PHR tracking server")]
        public string HPHRUserID { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Password")]
        [DataType(DataType.Password)]
        public string HPHRPassword { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Database PHR tracking server")]
        public string HPHRDatabase { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Host DataWarehouse Server")]
        public string DWHHost { get; set; }
        /// <summary>
        /// RegularExpressionAttribute turns the int into a string and requires the pattern to match
        /// the whole of it. For example, 5432 and 54321 pass, while 80, 123456 and -1234 fail.
        /// Required adds nothing on a non-nullable int.
        /// </summary>
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [RegularExpression("[0-9]{4,5}", ErrorMessage = "Port không hợp lệ")]
        [DisplayName("Port DataWarehouse Server")]
        public int DWHPort { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("User DataWarehouse")]
        public string DWHUser { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Password DataWarehouse")]
        [DataType(DataType.Password)]
        public string DWHPassword { get; set; }
        [MinLength(1, ErrorMessage = "Vui lòng nhập thông tin {0}.")]
        [Required(ErrorMessage = "{0}: thông tin bắt buộc.Vui lòng nhập đầy đủ.")]
        [DisplayName("Database DataWarehouse")]
        public string DWHDatabase { get; set; }
    }
}
