using DevExpress.Xpo;
using System;

namespace Spark.Models
{
    /// <summary>
    /// Bảng thông tin lịch sử sự kiện/ hồ sơ sức khỏe cá nhân
    /// </summary>
    [NonPersistent]
    public class EncounterEHR : XPLiteObject
    {
        /// <summary>
        /// NonPersistent keeps XPO from mapping this class to a table. The Session constructor is
        /// needed only when an instance is created inside an XPO session.
        /// </summary>
        public EncounterEHR(Session session) : base(session) { }
        /// <summary>
        /// Lets model binders and serializers create instances without passing a Session.
        /// </summary>
        public EncounterEHR() { }
        /// <summary>
        /// XPO Key attribute. Nothing in this class assigns hssk_id, so a new instance holds
        /// Guid.Empty until it is set.
        /// </summary>
        [Key]
        public Guid hssk_id { get; set; }
        /// <summary>
        /// ind0101: mã bệnh nhân
        /// </summary>
        public string ma_bn { get; set; }
        /// <summary>
        /// ind0102: họ tên bệnh nhân
        /// </summary>
        public string ho_ten { get; set; }
        /// <summary>
        /// id định danh hồ sơ
        /// </summary>
        public string ma_hsskcn { get; set; }
        /// <summary>
        /// ind0103: ngày sinh của bệnh nhân
        /// </summary>
        public int ngay_sinh { get; set; }
        /// <summary>
        /// ind0104: tháng sinh của bệnh nhân
        /// </summary>
        public int thang_sinh { get; set; }
        /// <summary>
        /// ind0105: năm sinh của bệnh nhân (yyyy).
        /// </summary>
        public int nam_sinh { get; set; }
        /// <summary>
        /// ind0106: giới tính của bệnh nhân (0: Nam; 1: Nữ).
        /// </summary>
        public int gioi_tinh { get; set; }
        /// <summary>
        /// ind0107: số địa chỉ nhà thường trú của bệnh nhân.
        /// </summary>
        public string dia_chi { get; set; }
        /// <summary>
        /// ind0108: mã số xác định lần khám bệnh.
        /// </summary>
        public string ma_lk { get; set; }
        /// <summary>
        /// ind0109: mã CSKCB
        /// </summary>
        public string ma_cskcb { get; set; }
        /// <summary>
        /// ind0110: thời gian bắt đầu khám bệnh/ nhập viện.
        /// </summary>
        public DateTime? ngay_batdau { get; set; }
        /// <summary>
        /// ind0111: thời gian kết thúc khám bệnh/ nhập viện
        /// </summary>
        public DateTime? ngay_ketthuc { get; set; }
        /// <summary>
        /// ind0112: mã xác định kết quả điều trị (01, 02, 03, 04, 05, 06)
        /// </summary>
        public int id_ket_qua_dtri { get; set; }
        
        /// <summary>
        /// ind0113: kết quả điều trị tại thời điểm ngày ngày kết thúc.
        /// </summary>
        public string ket_qua_dtri { get; set; }
        /// <summary>
        /// ind0114: mã xác định tình trạng ra viện (1, 2, 3, 4, 5, 6, 7, 8)
        /// </summary>
        public int id_tinh_trang_rv { get; set; }
        /// <summary>
        /// ind0115: tình trạng ra viện
        /// </summary>
        public string tinh_trang_rv { get; set; }
        /// <summary>
        /// ind0116: cân nặng đến tại thời điểm ngày kết thúc (đơn vị: Kg).
        /// </summary>
        public decimal can_nang { get; set; }
        /// <summary>
        /// ind0117  
        /// </summary>
        public string ma_khoa { get; set; }
        /// <summary>
        /// ind0118  
        /// </summary>
        public string ten_khoa { get; set; }
        /// <summary>
        /// ind0119  
        /// </summary>
        public string ma_benh { get; set; }
        /// <summary>
        /// ind0120  
        /// </summary>
        public string ten_benh { get; set; }
        /// <summary>
        /// ind0121 
        /// </summary>
        public string ma_benh_khac { get; set; }
        /// <summary>
        /// ind0122 
        /// </summary>
        public int ma_loai_kcb { get; set; }
        /// <summary>
        /// ind0123
        /// </summary>
        public string ten_cskcb { get; set; }
        
        /// <summary>
        /// ind0124
        /// </summary>
        public string dien_thoai { get; set; }
        /// <summary>
        /// ind0125
        /// </summary>
        public string dien_thoai_dd { get; set; }
        /// <summary>
        /// ind0126
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// ind0127
        /// </summary>
        public string cmnd { get; set; }
        /// <summary>
        /// ind0128
        /// </summary>
        public DateTime? ngaycapnhat { get; set; }
    }


    /// <summary>
    /// Bảng thông tin bệnh nhân.
    /// </summary>
    [NonPersistent]
    public class BHYTEHR : XPLiteObject
    {
        /// <summary>
        /// Unlike EncounterEHR, this class has only the Session constructor. Anything that needs a
        /// parameterless constructor cannot create it.
        /// </summary>
        public BHYTEHR(Session session) : base(session) { }
        [Key]
        public Guid bhyt_id { get; set; }

        public string ma_cskcb { get; set; }

        public string ma_bn { get; set; }
    }
}
