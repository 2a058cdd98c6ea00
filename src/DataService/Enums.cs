using System;
using System.ComponentModel;
using System.Linq;

namespace EHR.DataService
{
    /// <summary>A database: server, name and login.</summary>
    public struct DBEHR
    {
        public string Host { get; set; }
        public string Database { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Where a record comes from; saved as its number in HSSK_CN.NGUON_NHAP.</summary>
    public enum NguonEHR
    {
        EHR = 0,
        PHR,
        HPHR,
        BHYT,
        PHR_CONFIG,
        EHIS,
        NORVOVAN_HIS,
        Patient,
        BACKEND,
        Web,
        BenhVienGuiPHR,
        MedicalRecords_TelehealthCenter,
        None,
        KSK,
        MDB,
    }

    /// <summary>A section of a health record; its Description() is the section's table.</summary>
    public enum LoaiHoSo
    {
        [Description("HSSK_CN")] BMDK,
        [Description("HSSK_TT_LUC_SINH")] THAI_SAN,
        [Description("HSSK_YTSK")] YTData,
        [Description("HSSK_KTAT")] KET_QUA_KHAM_TUAN_CAP_TINH_VDT,
        [Description("HSSK_PTHUAT")] PHAU_THUAT_THU_THUAT,
        [Description("HSSK_SKSS")] SUC_KHOE_SINH_SAN,
        [Description("HSSK_VANDE_KHAC")] HSSK_VANDE_KHAC,
        [Description("HSSK_DIUNG")] DIUNG,
        [Description("HSSK_BENHTAT")] PHIEU_KHAM_BENH,
        [Description("HSSK_DIUNG_GD")] DIUNG_GD,
        [Description("HSSK_BENHTAT_GD")] BENHTAT_GD,
        [Description("HSSK_TCHUNG_UVAN")] BK_TIEMCHUNG,
        [Description("HSSK_TIEM_CHUNG")] VX_BOSUNG,
        [Description("HSSK_BHYT")] BHYT,
        /// <summary>A LoaiVacXin of -1 saves a default vaccination, any other a further one.</summary>
        [Description("HSSK_TIEM_CHUNG")] VX_MAC_DINH = -1,
    }

    public static class EnumExtensions
    {
        /// <summary>The [Description] of an enum value, or its name when it has none.</summary>
        public static string Description(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }
    }
}
