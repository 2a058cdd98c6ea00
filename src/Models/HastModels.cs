using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Web;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;

namespace Spark.Models
{
    /// <summary>
    /// Pairs a Medication with a MedicationStatement. Nothing but this object links the two.
    /// </summary>
    public class ThongTinThuoc
    {
        public Medication Medication { get; set; }
        public Hl7.Fhir.Model.MedicationStatement MedicationStatements { get; set; }
    }
    /// <summary>
    /// Pairs a ServiceRequest with a Coverage. Either may be null.
    /// </summary>
    public class ThongTinDichVu
    {
        public ServiceRequest ServiceRequest { get; set; }
        public Coverage Coverage { get; set; }
    }
    /// <summary>
    /// Despite its name, MedicationStatements holds ThongTinThuoc pairs, not FHIR statements. None
    /// of the lists has an initializer, so each is null until assigned.
    /// </summary>
    public class ChiPhiBenhNhan
    {
        public List<ServiceRequest> ServiceRequests { get; set; }
        public List<Observation> Observations { get; set; }
        public List<ThongTinThuoc> MedicationStatements { get; set; }
    }
    /// <summary>
    /// Groups four FHIR resources. This class does not check that their references point at each
    /// other.
    /// </summary>
    public class ThongTinVaoVien
    {
        public Location Location { get; set; }
        public Condition Condition { get; set; }
        public Organization Organization { get; set; }
        public Encounter Encounter { get; set; }
    }
    /// <summary>
    /// One Patient with a list of ThongTinVaoVien groups. The list is null until assigned.
    /// </summary>
    public class CacLanVaoVien
    {
        public Hl7.Fhir.Model.Patient HanhChinh { get; set; }
        public List<ThongTinVaoVien> ThongTinVaoVien { get; set; }
    }
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
    /// <summary>
    /// Only Patient carries a validation rule. Every list stays null when it is absent from the
    /// request body.
    /// </summary>
    public class EHRData
    {
        /// <summary>
        /// Required fails only when Patient is null. An empty Patient object passes.
        /// </summary>
        [Required]
        public Patient Patient { get; set; }
        public List<Encounter> Encounters { get; set; }
        public List<InsurancePlan> Insurances { get; set; }
        public List<Condition> Conditions { get; set; }
        public List<Observation> Observations { get; set; }
        public List<Specimen> Specimens { get; set; }
        public List<ServiceRequest> ServiceRequests { get; set; }
        public List<MedicationRequest> MedicationRequests { get; set; }
        public List<MedicationStatement> MedicationStatements { get; set; }
        public List<Claim> Claims { get; set; }
    }
    /// <summary>
    /// Đơn thuốc
    /// </summary>
    [NonPersistent]
    public class HS_DON_THUOCEHR : XPLiteObject
    {
        /// <summary>
        /// Fully qualified because this file also imports DevExpress.Xpo, which has its own
        /// KeyAttribute, so a bare Key would be ambiguous. This differs from the XPO Key used on
        /// EncounterEHR. There is only the implicit parameterless constructor, so instances are
        /// created without a Session.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid DON_THUOC_ID { get; set; }
        /// <summary>
        /// ind0502: mã hoạt chất
        /// </summary>
        public string MA_HOAT_CHAT { get; set; }
        /// <summary>
        /// ind0503: tên thuốc
        /// </summary>
        public string TEN_THUOC { get; set; }
        /// <summary>
        /// ind0504: số đăng ký
        /// </summary>
        public string SO_DANG_KY { get; set; }
        /// <summary>
        /// ind0505: hàm lượng
        /// </summary>
        public string HAM_LUONG { get; set; }
        /// <summary>
        /// ind0506: đường dùng
        /// </summary>
        public string DUONG_DUNG { get; set; }
        /// <summary>
        /// ind0507: liều dùng
        /// </summary>
        public string LIEU_DUNG { get; set; }
        /// <summary>
        /// ind0508: số lượng
        /// </summary>
        public decimal SO_LUONG { get; set; }
        /// <summary>
        /// ind0509: đơn vị tính
        /// </summary>
        public string DON_VI_TINH { get; set; }
        /// <summary>
        /// ind0510: ngày chỉ định
        /// </summary>
        public DateTime NGAY_YL { get; set; }
    }

    /// <summary>
    /// Chi tiết dịch vụ kỹ thuật
    /// </summary>
    [NonPersistent]
    public class HS_DICHVUEHR : XPLiteObject
    {
        /// <summary>
        /// Same qualified Key and implicit parameterless constructor as HS_DON_THUOCEHR.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid HSDV_Id { get; set; }
        /// <summary>
        /// ind0303: mã dịch vụ khám bệnh, chữa bệnh
        /// </summary>
        public string MA_DICH_VU { get; set; }
        /// <summary>
        /// ind0304: tên dịch vụ khám bệnh, chữa bệnh
        /// </summary>
        public string TEN_DICH_VU { get; set; }
        /// <summary>
        /// ind0305: mã nhóm của dịch vụ. Bảng phụ lục: P21
        /// </summary>
        public string MA_NHOM { get; set; }
        /// <summary>
        /// ind0306: mã vật tư thay thế xét nghiệm, cdha, thủ thuật, phẫuthuật
        /// </summary>
        public string MA_VAT_TU { get; set; }
        /// <summary>
        /// ind0307: tên vật tư thay thế xét nghiệm, cdha, thủ thuật, phẫu thuật
        /// </summary>
        public string TEN_VAT_TU { get; set; }
        /// <summary>
        /// ind0308: số lượng
        /// </summary>
        public decimal SO_LUONG { get; set; }
        /// <summary>
        /// ind0309: đơn vị tính
        /// </summary>
        public string DON_VI_TINH { get; set; }
        /// <summary>
        /// ind0310: mâ bệnh
        /// </summary>
        public string MA_BENH { get; set; }
        /// <summary>
        /// ind0311: mã khoa
        /// </summary>
        public string MA_KHOA { get; set; }
        /// <summary>
        /// ind0312: mã bác sĩ
        /// </summary>
        public string MA_BACSI { get; set; }
        /// <summary>
        /// ind0313: Số giường của người bệnh. Chỉ áp dụng với dịch vụ khám chữa bệnh
        /// </summary>
        public string MA_GIUONG { get; set; }
        /// <summary>
        /// ind0314: Thời điểm yêu cầu
        /// </summary>
        public DateTime NGAY_YL { get; set; }
        /// <summary>
        /// ind0315: Thời điểm có kết quả
        /// </summary>
        public DateTime? NGAY_KQ { get; set; }
        /// <summary>
        /// tên khoa
        /// </summary>
        public string TEN_KHOA { get; set; }
        
    }

    /// <summary>
    /// Chi tiết kết quả cận lâm sàng
    /// </summary>
    [NonPersistent]
    public class KQ_CLS : XPLiteObject
    {
        /// <summary>
        /// Same qualified Key as the other record classes. A new instance holds Guid.Empty here and
        /// in hs_can_lamsang_id until both are assigned.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public Guid kq_can_lamsang_id { get; set; }

        public Guid hs_can_lamsang_id { get; set; }
        /// <summary>
        /// ind0401: ma ket qua
        /// </summary>
        public string ma_ketqua { get; set; }
        /// <summary>
        /// ind0402: Tên kết quả
        /// </summary>
        public string ten_ketqua { get; set; }

        /// <summary>
        /// ind0403: Giá trị
        /// </summary>
        public string gia_tri { get; set; }


        /// <summary>
        /// ind0404: Chỉ số bình thường hoặc giá trị an toàn
        /// </summary>
        public string chi_so_an_toan { get; set; }

        /// <summary>
        /// ind0405: Đơn vị giá trị kết quả
        /// </summary>
        public string don_vi_tinh { get; set; }

        /// <summary>
        /// ind0406: Ngày kết quả
        /// </summary>
        public DateTime ngay_kq { get; set; }

        /// <summary>
        /// ind0407: Kết luận
        /// </summary>
        public string ket_luan { get; set; }

        /// <summary>
        /// ind0408: Mô tả
        /// </summary>
        public string mo_ta { get; set; }

        /// <summary>
        /// ind0409: Mã bác sĩ
        /// </summary>
        public string ma_bac_si { get; set; }

        /// <summary>
        /// ind041: tên bác sĩ
        /// </summary>
        public string ten_bac_si { get; set; }
        /// <summary>
        /// mã xét nghiệm liên quan
        /// </summary>
        public string ma_xetnghiem { get; set; }
        /// <summary>
        /// tên xét nghiệm liên quan
        /// </summary>
        public string ten_xetnghiem { get; set; }

    }
    
    /// <summary>
    /// GioiTinh is a string here, while EncounterEHR stores gioi_tinh as an int. Values must be
    /// converted when moving between the two.
    /// </summary>
    public class HoatDongKhamBenh
    {
        public string MaCSKCB { get; set; }
        public string TenCSKCB { get; set; }
        public string DoiTuong { get; set; }
        public string GioiTinh { get; set; }
        public decimal SoLuong { get; set; }

    }
}
