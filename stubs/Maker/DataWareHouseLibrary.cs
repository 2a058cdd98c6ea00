// Stand-in for the maker's library DataWareHouse.Library (not served by any registry): the
// warehouse's treatment document ThongTinDieuTri_New (collection p_thongtindieutri_new) with the
// members the warehouse reports read. Dates are yyyyMMddHHmmss numbers; the warehouse's other
// fields are left unread.
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace DataWareHouse.Library.Models.DongBo
{
    [BsonIgnoreExtraElements]
    public class ThongTinDieuTri_New
    {
        public string MaCSKCB { get; set; }
        public string TenCSKCB { get; set; }
        public string GioiTinh { get; set; }
        public string LoaiBenhAn { get; set; }
        public long? NgayVaoVien { get; set; }
        public List<DieuTriKhoa> DieuTriKhoa { get; set; }
    }

    /// <summary>A department's part of the treatment.</summary>
    [BsonIgnoreExtraElements]
    public class DieuTriKhoa
    {
        public string DoiTuongVaoVien { get; set; }
        public List<DieuTriPhongKham> DieuTriPhongKham { get; set; }
    }

    /// <summary>A clinic visit within a department.</summary>
    [BsonIgnoreExtraElements]
    public class DieuTriPhongKham
    {
        public long? ThoiGianTiepDon { get; set; }
    }
}
