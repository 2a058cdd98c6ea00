// Stand-in for the maker's library Cda2Fhir.Core.Models (not served by any registry): the parts of
// a personal health record and of a birth record in the DHTH form that api/EHR/SaveHSSK_CNAsync and
// SaveHSSK_TT_LUC_SINHAsync take, and the answer Response.response_INFO. Every field is text.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cda2Fhir.Core.Models
{
    public class Response
    {
        /// <summary>The ids a save wrote.</summary>
        public class response_INFO
        {
            public List<string> INFO { get; set; }
        }
    }
}

namespace Cda2Fhir.Core.Models.EHRDataPHR
{
    /// <summary>A personal health record: the link to the person, the person and the record's body.</summary>
    public class PHR_HSSK_CN
    {
        public HSSK_LINK_HSSK_CN HSSK_LINK_HSSK_CN { get; set; }
        public HSSK_CN HSSK_CN { get; set; }
        public HSSK_CN_BODY HSSK_CN_BODY { get; set; }
    }

    /// <summary>
    /// The person: identity and addresses. A new one has both address blocks to fill; one read
    /// from a request has only the blocks it sent.
    /// </summary>
    public class HSSK_LINK_HSSK_CN
    {
        public HSSK_LINK_HSSK_CN()
        {
            DIACHITHUONGTRUK = new DIACHITHUONGTRUK();
            DIACHILIENHE = new DIACHILIENHE();
        }

        [OnDeserializing]
        private void Read(StreamingContext context) => DIACHITHUONGTRUK = DIACHILIENHE = null;

        public string SOCCCD { get; set; }
        public string HOTENKH { get; set; }
        public string GIOITINH { get; set; }
        public string NGAYSINH { get; set; }
        public DIACHITHUONGTRUK DIACHITHUONGTRUK { get; set; }
        public DIACHILIENHE DIACHILIENHE { get; set; }
    }

    /// <summary>The permanent address.</summary>
    public class DIACHITHUONGTRUK
    {
        public string SONHA { get; set; }
        public string TENTINH { get; set; }
        public string TENHUYEN { get; set; }
        public string TENXA { get; set; }
    }

    /// <summary>The contact address.</summary>
    public class DIACHILIENHE : DIACHITHUONGTRUK
    {
        public string SONHATHANHPHO { get; set; }
        public string DIACHITHANHPHO { get; set; }
    }

    /// <summary>
    /// The health record's person data. A new one has its four blocks to fill; one read from a
    /// request has only the blocks it sent.
    /// </summary>
    public class HSSK_CN
    {
        public HSSK_CN()
        {
            CUTRUKHAIBAO = new CUTRUKHAIBAO();
            HONNHANKHAMSUCKHOE = new HONNHANKHAMSUCKHOE();
            TIEMPHONGDUPHONG = new TIEMPHONGDUPHONG();
            NGUYCUDUY = new NGUYCUDUY();
        }

        [OnDeserializing]
        private void Read(StreamingContext context)
        {
            CUTRUKHAIBAO = null;
            HONNHANKHAMSUCKHOE = null;
            TIEMPHONGDUPHONG = null;
            NGUYCUDUY = null;
        }

        public string HOSOSUCKHOEID { get; set; }
        public string SOCMND { get; set; }
        public string MASOHOSO { get; set; }
        public CUTRUKHAIBAO CUTRUKHAIBAO { get; set; }
        public HONNHANKHAMSUCKHOE HONNHANKHAMSUCKHOE { get; set; }
        public TIEMPHONGDUPHONG TIEMPHONGDUPHONG { get; set; }
        public NGUYCUDUY NGUYCUDUY { get; set; }
    }

    public class CUTRUKHAIBAO
    {
        public string TUYENCUTRU { get; set; }
        public string NGAYTHAMGIADINHCU { get; set; }
        public string MACODIEM { get; set; }
        public string NGAYTHAMGIACODIEM { get; set; }
    }

    public class HONNHANKHAMSUCKHOE
    {
        public string NGAYVAODOAN { get; set; }
        public string NGAYRADOAN { get; set; }
        public string HONNHANKHAMSUCKHOE_CHO_CTSKSINH { get; set; }
        public string HONNHANKHAMSUCKHOE_SAU_CTSKSINH { get; set; }
        public string HONNHANKHAMSUCKHOE_CHO_SDHHGD { get; set; }
        public string NGAYKHAMSUCKHOEHONNHAN { get; set; }
    }

    public class TIEMPHONGDUPHONG
    {
        public string NGUYENHOPTIEMPHONGDUPHONG { get; set; }
        public string NGAYTIEM { get; set; }
        public string HINHANHTIEMPHONGDUPHONG { get; set; }
    }

    public class NGUYCUDUY
    {
        public string TINHTRANGSUCKHOELANMANGTHAI { get; set; }
        public string TINHHINHAMSANCUOI { get; set; }
        public string HEPHA_HEPB_HEPC { get; set; }
        public string NOIDUNGHEPHA_HEPB_HEPC { get; set; }
    }

    /// <summary>The record's body: who opened it, when, and its state.</summary>
    public class HSSK_CN_BODY
    {
        public string HOSOSUCKHOEID { get; set; }
        public string MANHANVIEN { get; set; }
        public string NGAYLAPHOSO { get; set; }
        public string GHICHU { get; set; }
        public string TINHTRANGHOSO { get; set; }
        public string THOIGIANMOHOS { get; set; }
        public string THOIGIANKETTHUCHOSO { get; set; }
        public string SOPHIEUXACNHANCOQUANBHXH { get; set; }
    }
}

namespace Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH
{
    /// <summary>A birth record: the newborn and the birth, each optional.</summary>
    public class PHR_HSSK_TT_LUC_SINH
    {
        public HSSK_TAM_THOI_BE_MOI_SINH HSSK_TAM_THOI_BE_MOI_SINH { get; set; }
        public HSSK_TT_LUC_SINH HSSK_TT_LUC_SINH { get; set; }
    }

    /// <summary>The newborn.</summary>
    public class HSSK_TAM_THOI_BE_MOI_SINH
    {
        public string HOSOSUCKHOEID { get; set; }
        public string THONGTINBEMOISINHID { get; set; }
        public string IDGUARDIAN_BEMOISINH { get; set; }
        public string MAGIAYRATBU { get; set; }
        public string MAHOSOMOISINH { get; set; }
        public string MADIEMTIEMCHUNG { get; set; }
        public string SOTHETIEMCHUNGNHI { get; set; }
        public string NGAYNHAPVIEN { get; set; }
        public string NGAYRAVIEN { get; set; }
        public string DIACHILAY { get; set; }
        public string NHOMMAU { get; set; }
        public string CHIEUCAO { get; set; }
        public string CANNANG { get; set; }
        public string VONGDAUBETOTNHAT { get; set; }
    }

    /// <summary>The birth.</summary>
    public class HSSK_TT_LUC_SINH
    {
        public string HOSOSUCKHOEID { get; set; }
        public string MAHOSO { get; set; }
        public string MATHETIEM { get; set; }
        public string TINHHINHLUCSINH { get; set; }
        public string DIEMLUCSINHPHUTRACH { get; set; }
        public string KETQUAAPGAR5P { get; set; }
        public string KETQUAAPGAR10P { get; set; }
        public string NGUYENHOPBIENPHAPTHO { get; set; }
        public string NGAYTIEMMUIHEPB { get; set; }
        public string GHICHU { get; set; }
        public string ID_CANBO_DUYET { get; set; }
        public string THOIGIANDUYET { get; set; }
        public string ID_CANBO_XAC_NHAN { get; set; }
        public string THOIGIAN_XAC_NHAN { get; set; }
    }
}
