/*
 * An interface of settable properties that an implementing class must expose, with no behaviour of
 * its own. It has a Guid key and text codes, nullable numbers and dates, and a few audit fields.
 * Three members carry validation attributes. Both JSON handling through Newtonsoft and
 * DataAnnotations validation read those attributes.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace Spark.Models
{
    public interface IPHR_HSSK_CN
    {
        /// <summary>
        /// The key is a non-nullable Guid, so an unset value reads as Guid.Empty rather than null.
        /// </summary>
        Guid HSSK_Id { get; set; }
        string MA_HSSKCN { get; set; }
        int? STT { get; set; }
        string MA_HOGD { get; set; }
        /// <summary>
        /// Newtonsoft's JsonRequired makes deserialization fail when the property is missing or
        /// null in the JSON. [Required] flags it for DataAnnotations validation.
        /// </summary>
        [JsonRequired]
        [Required]
        string HO_TEN { get; set; }
        string TEN { get; set; }
        /// <summary>
        /// Day and month are nullable. A record can therefore hold only a year of birth, in
        /// NAM_SINH.
        /// </summary>
        int? NGAY_SINH { get; set; }
        int? THANG_SINH { get; set; }
        /// <summary>
        /// NAM_SINH is a plain int, so it can never hold null. JsonRequired still rejects JSON
        /// where the property is absent.
        /// </summary>
        [JsonRequired]
        [Required]
        int NAM_SINH { get; set; }
        string NDKKS_MA_TINH { get; set; }
        /// <summary>
        /// This property is typed int? but marked required, so a null in incoming JSON fails
        /// deserialization. It can be null only when code assigns it.
        /// </summary>
        [JsonRequired]
        [Required]
        int? GIOI_TINH { get; set; }
        string DIA_CHI { get; set; }
        string DIA_CHI_DKTT { get; set; }
        string MA_TINH { get; set; }
        string MA_HUYEN { get; set; }
        string MA_XA { get; set; }
        string NOI_O_MA_TINH { get; set; }
        string NOI_O_MA_HUYEN { get; set; }
        string NOI_O_MA_XA { get; set; }
        int? DAN_TOC { get; set; }
        int? TON_GIAO { get; set; }
        int? MA_QGIA { get; set; }
        string MA_KHUVUC { get; set; }
        string CMND { get; set; }
        DateTime? NGAY_CAP { get; set; }
        string NOI_CAP { get; set; }
        string NHOM_MAU { get; set; }
        string HE_RH { get; set; }
        string DIEN_THOAI { get; set; }
        string DIEN_THOAI_DD { get; set; }
        string EMAIL { get; set; }
        string HO_TEN_NCSC { get; set; }
        string HO_TEN_BO { get; set; }
        string HO_TEN_ME { get; set; }
        string MOI_QH_CH { get; set; }
        string MOI_QH_NCSC { get; set; }
        string DIEN_THOAI_NCSC { get; set; }
        string DIEN_THOAI_DD_NCSC { get; set; }
        string CMND_NCSC { get; set; }
        /// <summary>
        /// CreateDate and CreateBy are both optional and are not checked against each other.
        /// </summary>
        DateTime? CreateDate { get; set; }
        string CreateBy { get; set; }
        int? NGUON_NHAP { get; set; }
        string NGHE_NGHIEP { get; set; }
        /// <summary>
        /// This nullable bool has three states: true, false and unset.
        /// </summary>
        bool? InActive { get; set; }
        string bidanh { get; set; }
        string tenthuonggoi { get; set; }
        string biethieu { get; set; }
        string noisinh { get; set; }
        string nguyenquan { get; set; }
        string tdvh { get; set; }
        int? tdcm_id { get; set; }
        int? tiengdantoc_id { get; set; }
        int? ngoaingu_id { get; set; }
        string noilamviec { get; set; }
        int? honnhan_id { get; set; }
        int? khuyettat_id { get; set; }
        DateTime? ngaydangky { get; set; }
        int? cutru_id { get; set; }
        DateTime? ngaykhhgd { get; set; }
        int? bienphaptranhthai_id { get; set; }
        string COS_MATHE { get; set; }
        string COS_MATHE_DANGKY { get; set; }
        string NguonDuLieu { get; set; }
        string SoTheBHYT { get; set; }
        string ThongTinLoi { get; set; }
        string SoPassport { get; set; }
        DateTime? ngaycapnhat { get; set; }
        string matinh_den { get; set; }
        string mahuyen_den { get; set; }
        string maxa_den { get; set; }
        string diachi_den { get; set; }
        string mahogiadinh_den { get; set; }
        int? trangthai { get; set; }
        string dienthoai_bo { get; set; }
        string dienthoai_dd_bo { get; set; }
        string dienthoai_me { get; set; }
        string dienthoai_dd_me { get; set; }
        /// <summary>
        /// These decimals are nullable, so zero and an unset value stay distinct.
        /// </summary>
        decimal? cannang { get; set; }
        decimal? chieucao { get; set; }
        decimal? vongbung { get; set; }
        string huyetap { get; set; }

    }
}
