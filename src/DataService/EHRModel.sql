-- The schema of the EHR, PHR and HPHR databases (SQL Server). The SQL Server stand-in applies it to
-- each database file it creates.

CREATE TABLE [dbo].[TINH] (
    [MA_TINH] nvarchar(10) NOT NULL PRIMARY KEY,
    [TEN_TINH] nvarchar(255) NULL,
    [servername] nvarchar(255) NULL,
    [databasename] nvarchar(255) NULL,
    [username] nvarchar(255) NULL,
    [password] nvarchar(255) NULL,
    [phrservername] nvarchar(255) NULL,
    [phrdatabasename] nvarchar(255) NULL,
    [phrusername] nvarchar(255) NULL,
    [phrpassword] nvarchar(255) NULL,
    [hphrservername] nvarchar(255) NULL,
    [hphrdatabasename] nvarchar(255) NULL,
    [hphrusername] nvarchar(255) NULL,
    [hphrpassword] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[QUAN_HUYEN] (
    [MA_QUAN] nvarchar(10) NOT NULL PRIMARY KEY,
    [TEN_QUAN] nvarchar(255) NULL,
    [MA_TINH] nvarchar(10) NULL
)
GO

CREATE TABLE [dbo].[PHUONG_XA] (
    [MA_XA] nvarchar(10) NOT NULL PRIMARY KEY,
    [TEN_XA] nvarchar(255) NULL,
    [MA_QUAN] nvarchar(10) NULL,
    [MA_HUYEN] nvarchar(10) NULL,
    [MA_TINH] nvarchar(10) NULL
)
GO

CREATE TABLE [dbo].[QUOC_GIA] (
    [MA_QGIA] int NOT NULL PRIMARY KEY,
    [TEN_QGIA] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[DAN_TOC] (
    [MA_DAN_TOC] int NOT NULL PRIMARY KEY,
    [TEN_DAN_TOC] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GIOI_TINH] (
    [MA_GIOI_TINH] int NOT NULL PRIMARY KEY,
    [TEN_GIOI_TINH] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[TON_GIAO] (
    [MA_TON_GIAO] int NOT NULL PRIMARY KEY,
    [TEN_TON_GIAO] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[KHUYET_TAT] (
    [MA_KHUYET_TAT] int NOT NULL PRIMARY KEY,
    [TEN_KHUYET_TAT] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[CSKCB] (
    [MA_CSKCB] nvarchar(20) NOT NULL PRIMARY KEY,
    [TEN_CSKCB] nvarchar(255) NULL,
    [MA_TINH] nvarchar(10) NULL,
    [MA_QH] nvarchar(10) NULL,
    [MA_PX] nvarchar(10) NULL,
    [MaTinhThanh_CSKCB] nvarchar(20) NULL
)
GO

CREATE TABLE [dbo].[KHOA] (
    [MA_KHOA] nvarchar(20) NOT NULL PRIMARY KEY,
    [DIEN_GIAI] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[DiaDiemCachLy] (
    [Code] int NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[DMDichVu] (
    [MA_DICH_VU] nvarchar(50) NOT NULL PRIMARY KEY,
    [ten_dichvu] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[XETNGHIEM_KETQUA] (
    [MA_KETQUA] nvarchar(50) NOT NULL PRIMARY KEY,
    [CHISO_NAM] nvarchar(255) NULL,
    [DVT] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[users] (
    [UserID] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [Password] nvarchar(255) NULL,
    [FullName] nvarchar(255) NULL,
    [BranchCode] nvarchar(20) NULL,
    [HSSK_Id] uniqueidentifier NULL,
    [RoleType] smallint NULL,
    [madiadiemcachly] int NOT NULL
)
GO

CREATE TABLE [dbo].[PHR_ACOUNT] (
    [UserName] nvarchar(100) NOT NULL PRIMARY KEY,
    [MA_CSKCB_CAP_CHA] nvarchar(20) NULL,
    [TYPE_ACCOUNT] int NULL
)
GO

CREATE TABLE [dbo].[locator] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [hssk_id] nvarchar(50) NULL,
    [hoten] nvarchar(255) NULL,
    [ngaysinh] datetime NULL,
    [gioitinh] int NULL,
    [cos_mathe] nvarchar(50) NULL,
    [cos_mathe_dangky] nvarchar(50) NULL,
    [mahssk_cn] nvarchar(50) NULL,
    [socmnd] nvarchar(50) NULL,
    [sodienthoai] nvarchar(50) NULL,
    [sobhyt] nvarchar(50) NULL,
    [matinhthanh] nvarchar(10) NULL,
    [matinhthanhhokhau] nvarchar(10) NULL
)
GO

CREATE TABLE [dbo].[HinhAnh] (
    [ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [MasterPatientId] nvarchar(50) NULL,
    [URL] nvarchar(255) NULL,
    [InsuranceNumber] nvarchar(50) NULL,
    [PatientId] nvarchar(50) NULL,
    [PatientAddress] nvarchar(255) NULL,
    [PatientName] nvarchar(255) NULL,
    [PatientSex] nvarchar(10) NULL,
    [PatientPhone] nvarchar(50) NULL,
    [PatientDateOfBirth] datetime NULL,
    [ImageDateTime] datetime NULL
)
GO

CREATE TABLE [dbo].[HSSK_CN] (
    [HSSK_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [MA_HSSKCN] nvarchar(50) NULL,
    [STT] int NULL,
    [MA_HOGD] nvarchar(50) NULL,
    [HO_TEN] nvarchar(255) NULL,
    [TEN] nvarchar(255) NULL,
    [NGAY_SINH] int NULL,
    [THANG_SINH] int NULL,
    [NAM_SINH] int NOT NULL,
    [NDKKS_MA_TINH] nvarchar(10) NULL,
    [GIOI_TINH] int NULL,
    [DIA_CHI] nvarchar(255) NULL,
    [DIA_CHI_DKTT] nvarchar(255) NULL,
    [MA_TINH] nvarchar(10) NULL,
    [MA_HUYEN] nvarchar(10) NULL,
    [MA_XA] nvarchar(10) NULL,
    [NOI_O_MA_TINH] nvarchar(10) NULL,
    [NOI_O_MA_HUYEN] nvarchar(10) NULL,
    [NOI_O_MA_XA] nvarchar(10) NULL,
    [DAN_TOC] int NULL,
    [TON_GIAO] int NULL,
    [MA_QGIA] int NULL,
    [MA_KHUVUC] nvarchar(10) NULL,
    [CMND] nvarchar(50) NULL,
    [NGAY_CAP] datetime NULL,
    [NOI_CAP] nvarchar(255) NULL,
    [NHOM_MAU] nvarchar(10) NULL,
    [HE_RH] nvarchar(3) NULL,
    [DIEN_THOAI] nvarchar(50) NULL,
    [DIEN_THOAI_DD] nvarchar(50) NULL,
    [EMAIL] nvarchar(255) NULL,
    [HO_TEN_NCSC] nvarchar(255) NULL,
    [HO_TEN_BO] nvarchar(255) NULL,
    [HO_TEN_ME] nvarchar(255) NULL,
    [MOI_QH_CH] nvarchar(255) NULL,
    [MOI_QH_NCSC] nvarchar(255) NULL,
    [DIEN_THOAI_NCSC] nvarchar(50) NULL,
    [DIEN_THOAI_DD_NCSC] nvarchar(50) NULL,
    [CMND_NCSC] nvarchar(50) NULL,
    [CreateDate] datetime NULL,
    [CreateBy] nvarchar(50) NULL,
    [NGUON_NHAP] int NULL,
    [NGHE_NGHIEP] nvarchar(255) NULL,
    [InActive] bit NULL,
    [bidanh] nvarchar(255) NULL,
    [tenthuonggoi] nvarchar(255) NULL,
    [biethieu] nvarchar(255) NULL,
    [noisinh] nvarchar(255) NULL,
    [nguyenquan] nvarchar(255) NULL,
    [tdvh] nvarchar(255) NULL,
    [tdcm_id] int NULL,
    [tiengdantoc_id] int NULL,
    [ngoaingu_id] int NULL,
    [noilamviec] nvarchar(255) NULL,
    [honnhan_id] int NULL,
    [khuyettat_id] int NULL,
    [ngaydangky] datetime NULL,
    [cutru_id] int NULL,
    [ngaykhhgd] datetime NULL,
    [bienphaptranhthai_id] int NULL,
    [COS_MATHE] nvarchar(50) NULL,
    [COS_MATHE_DANGKY] nvarchar(50) NULL,
    [ThongTinLoi] nvarchar(max) NULL,
    [sopassport] nvarchar(50) NULL,
    [ngaycapnhat] datetime NULL,
    [matinh_den] nvarchar(10) NULL,
    [mahuyen_den] nvarchar(10) NULL,
    [maxa_den] nvarchar(10) NULL,
    [diachi_den] nvarchar(255) NULL,
    [mahogiadinh_den] nvarchar(50) NULL,
    [trangthai] int NULL,
    [dienthoai_bo] nvarchar(50) NULL,
    [dienthoai_dd_bo] nvarchar(50) NULL,
    [dienthoai_me] nvarchar(50) NULL,
    [dienthoai_dd_me] nvarchar(50) NULL,
    [cannang] decimal(18, 2) NULL,
    [chieucao] decimal(18, 2) NULL,
    [vongbung] decimal(18, 2) NULL,
    [huyetap] nvarchar(20) NULL,
    [UserID_thuthap] uniqueidentifier NULL,
    [MA_DOT_CC] nvarchar(50) NULL
)
GO

CREATE TABLE [dbo].[HSSK_BHYT] (
    [BHYT_ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [HSSK_Id] uniqueidentifier NOT NULL,
    [MA_THE] nvarchar(15) NULL,
    [GT_THE_TU] datetime NULL,
    [GT_THE_DEN] datetime NULL,
    [MA_DKBD] nvarchar(20) NULL,
    [CreateDate] datetime NULL,
    [CreateBy] uniqueidentifier NULL,
    [COS_MATHE] nvarchar(50) NULL,
    [COS_MATHE_DANGKY] nvarchar(50) NULL
)
GO

CREATE TABLE [dbo].[HSSK_TT_LUC_SINH] (
    [HSSK_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HSSK_YTSK] (
    [HSSK_Id] uniqueidentifier NOT NULL,
    [YTSK_Id] int NOT NULL,
    [DA_BO] bit NOT NULL,
    [MO_TA] nvarchar(max) NULL,
    [TAN_SUAT] nvarchar(255) NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL,
    PRIMARY KEY ([HSSK_Id], [YTSK_Id])
)
GO

CREATE TABLE [dbo].[HSSK_KTAT] (
    [HSSK_Id] uniqueidentifier NOT NULL,
    [KTAT_Id] int NOT NULL,
    [MOTA] nvarchar(max) NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL,
    PRIMARY KEY ([HSSK_Id], [KTAT_Id])
)
GO

CREATE TABLE [dbo].[HSSK_PTHUAT] (
    [PTHUAT_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [HSSK_Id] uniqueidentifier NOT NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HSSK_SKSS] (
    [HSSK_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Id_HSSK] uniqueidentifier NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HSSK_VANDE_KHAC] (
    [VANDE_KHAC_Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [HSSK_Id] uniqueidentifier NOT NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HSSK_DIUNG] (
    [HSSK_Id] uniqueidentifier NOT NULL,
    [DIUNG_Id] int NOT NULL,
    [MOTA] nvarchar(max) NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL,
    PRIMARY KEY ([HSSK_Id], [DIUNG_Id])
)
GO

CREATE TABLE [dbo].[HSSK_DIUNG_GD] (
    [HSSK_Id] uniqueidentifier NOT NULL,
    [DIUNG_Id] int NOT NULL,
    [MOTA] nvarchar(max) NULL,
    [NGUOI_MAC] nvarchar(255) NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL,
    PRIMARY KEY ([HSSK_Id], [DIUNG_Id])
)
GO

CREATE TABLE [dbo].[HSSK_BENHTAT] (
    [HSSK_Id] uniqueidentifier NOT NULL,
    [LBENH_CN_Id] int NOT NULL,
    [MAC_BENH] bit NOT NULL,
    [MOTA] nvarchar(max) NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL,
    PRIMARY KEY ([HSSK_Id], [LBENH_CN_Id])
)
GO

CREATE TABLE [dbo].[HSSK_BENHTAT_GD] (
    [BENHTAT_GD_Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [HSSK_Id] uniqueidentifier NOT NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HSSK_TCHUNG_UVAN] (
    [HSSK_TCHUNG_UVAN_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [HSSK_Id] uniqueidentifier NOT NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL,
    [nguoinhap] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HSSK_TIEM_CHUNG] (
    [HSSK_TCHUNG_Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [HSSK_Id] uniqueidentifier NOT NULL,
    [nguonnhaplieu] int NULL,
    [ngaynhap] datetime NULL,
    [maynhap] nvarchar(255) NULL
)
GO

-- Tables that the visit, cost and lab queries read and no entity maps.

CREATE TABLE [dbo].[HS_khambenh] (
    [hs_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [hssk_id] uniqueidentifier NOT NULL,
    [ma_bn] nvarchar(50) NULL,
    [ma_lk] nvarchar(50) NULL,
    [ma_cskcb] nvarchar(20) NULL,
    [ngay_batdau] datetime NULL,
    [ngay_ketthuc] datetime NULL,
    [ket_qua_dtri] int NULL,
    [tinh_trang_rv] int NULL,
    [can_nang] decimal(18, 2) NULL
)
GO

CREATE TABLE [dbo].[HS_khambenh_dt] (
    [hs_dt_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [hs_id] uniqueidentifier NOT NULL,
    [ma_khoa] nvarchar(20) NULL,
    [ten_khoa] nvarchar(255) NULL,
    [ma_benh] nvarchar(50) NULL,
    [ten_benh] nvarchar(255) NULL,
    [ma_benh_khac] nvarchar(255) NULL,
    [ma_loai_kcb] int NULL
)
GO

CREATE TABLE [dbo].[ket_qua_dtri] (
    [ket_qua_dtri] int NOT NULL PRIMARY KEY,
    [dien_giai] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[tinh_trang_rv] (
    [tinh_trang_rv] int NOT NULL PRIMARY KEY,
    [dien_giai] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[HS_chidinh_thuoc] (
    [chidinh_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [hs_dt_id] uniqueidentifier NOT NULL,
    [ngay_yl] datetime NULL
)
GO

CREATE TABLE [dbo].[HS_don_thuoc] (
    [don_thuoc_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [chidinh_id] uniqueidentifier NOT NULL,
    [ma_hoat_chat] nvarchar(50) NULL,
    [ten_thuoc] nvarchar(255) NULL,
    [so_dang_ky] nvarchar(50) NULL,
    [ham_luong] nvarchar(255) NULL,
    [duong_dung] nvarchar(255) NULL,
    [lieu_dung] nvarchar(255) NULL,
    [don_vi_tinh] nvarchar(50) NULL,
    [so_luong] decimal(18, 2) NULL
)
GO

CREATE TABLE [dbo].[HS_dichvu] (
    [hsdv_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [hs_id] uniqueidentifier NOT NULL,
    [ma_dich_vu] nvarchar(50) NULL,
    [ten_dich_vu] nvarchar(255) NULL,
    [ma_nhom] nvarchar(20) NULL,
    [ma_vat_tu] nvarchar(50) NULL,
    [ten_vat_tu] nvarchar(255) NULL,
    [so_luong] decimal(18, 2) NULL,
    [don_vi_tinh] nvarchar(50) NULL,
    [ma_benh] nvarchar(50) NULL,
    [ma_khoa] nvarchar(20) NULL,
    [ma_bacsi] nvarchar(50) NULL,
    [ma_giuong] nvarchar(50) NULL,
    [ngay_yl] datetime NULL,
    [ngay_kq] datetime NULL
)
GO

CREATE TABLE [dbo].[HS_can_lamsang] (
    [hs_can_lamsang_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [hs_dt_id] uniqueidentifier NOT NULL,
    [ngay_kq] datetime NULL,
    [ket_luan] nvarchar(max) NULL,
    [mo_ta] nvarchar(max) NULL,
    [ma_bac_si] nvarchar(50) NULL,
    [ten_bac_si] nvarchar(255) NULL,
    [ma_xetnghiem] nvarchar(50) NULL,
    [ten_xetnghiem] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[KQ_can_lam_sang] (
    [kq_can_lamsang_id] uniqueidentifier NOT NULL PRIMARY KEY,
    [hs_can_lamsang_id] uniqueidentifier NOT NULL,
    [ma_ketqua] nvarchar(50) NULL,
    [ten_ketqua] nvarchar(255) NULL,
    [gia_tri] nvarchar(255) NULL,
    [chi_so_an_toan] nvarchar(255) NULL,
    [don_vi_tinh] nvarchar(50) NULL
)
GO

-- The DHTH record parts (PHR.DataAccess.ADO): one row per part, its blocks' fields as BLOCK_FIELD,
-- with who sent it (ApplicationCode, nguoinhap: the token), by which API and when.
CREATE TABLE [dbo].[DHTH_HSSK_LINK_HSSK_CN] (
    [ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [HOSOSUCKHOEID] nvarchar(50) NOT NULL,
    [SOCCCD] nvarchar(50) NULL,
    [HOTENKH] nvarchar(255) NULL,
    [GIOITINH] nvarchar(50) NULL,
    [NGAYSINH] nvarchar(50) NULL,
    [DIACHITHUONGTRUK_SONHA] nvarchar(255) NULL,
    [DIACHITHUONGTRUK_TENTINH] nvarchar(255) NULL,
    [DIACHITHUONGTRUK_TENHUYEN] nvarchar(255) NULL,
    [DIACHITHUONGTRUK_TENXA] nvarchar(255) NULL,
    [DIACHILIENHE_SONHATHANHPHO] nvarchar(255) NULL,
    [DIACHILIENHE_DIACHITHANHPHO] nvarchar(255) NULL,
    [DIACHILIENHE_SONHA] nvarchar(255) NULL,
    [DIACHILIENHE_TENTINH] nvarchar(255) NULL,
    [DIACHILIENHE_TENHUYEN] nvarchar(255) NULL,
    [DIACHILIENHE_TENXA] nvarchar(255) NULL,
    [ApplicationCode] nvarchar(50) NULL,
    [nguoinhap] nvarchar(max) NULL,
    [api] nvarchar(255) NULL,
    [ngaynhap] datetime NULL
)
GO

CREATE TABLE [dbo].[DHTH_HSSK_CN] (
    [ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [HOSOSUCKHOEID] nvarchar(50) NOT NULL,
    [SOCMND] nvarchar(50) NULL,
    [MASOHOSO] nvarchar(50) NULL,
    [CUTRUKHAIBAO_TUYENCUTRU] nvarchar(255) NULL,
    [CUTRUKHAIBAO_NGAYTHAMGIADINHCU] nvarchar(50) NULL,
    [CUTRUKHAIBAO_MACODIEM] nvarchar(50) NULL,
    [CUTRUKHAIBAO_NGAYTHAMGIACODIEM] nvarchar(50) NULL,
    [HONNHANKHAMSUCKHOE_NGAYVAODOAN] nvarchar(50) NULL,
    [HONNHANKHAMSUCKHOE_NGAYRADOAN] nvarchar(50) NULL,
    [HONNHANKHAMSUCKHOE_HONNHANKHAMSUCKHOE_CHO_CTSKSINH] nvarchar(255) NULL,
    [HONNHANKHAMSUCKHOE_HONNHANKHAMSUCKHOE_SAU_CTSKSINH] nvarchar(255) NULL,
    [HONNHANKHAMSUCKHOE_HONNHANKHAMSUCKHOE_CHO_SDHHGD] nvarchar(255) NULL,
    [HONNHANKHAMSUCKHOE_NGAYKHAMSUCKHOEHONNHAN] nvarchar(50) NULL,
    [TIEMPHONGDUPHONG_NGUYENHOPTIEMPHONGDUPHONG] nvarchar(255) NULL,
    [TIEMPHONGDUPHONG_NGAYTIEM] nvarchar(50) NULL,
    [TIEMPHONGDUPHONG_HINHANHTIEMPHONGDUPHONG] nvarchar(max) NULL,
    [NGUYCUDUY_TINHTRANGSUCKHOELANMANGTHAI] nvarchar(255) NULL,
    [NGUYCUDUY_TINHHINHAMSANCUOI] nvarchar(255) NULL,
    [NGUYCUDUY_HEPHA_HEPB_HEPC] nvarchar(255) NULL,
    [NGUYCUDUY_NOIDUNGHEPHA_HEPB_HEPC] nvarchar(max) NULL,
    [ApplicationCode] nvarchar(50) NULL,
    [nguoinhap] nvarchar(max) NULL,
    [api] nvarchar(255) NULL,
    [ngaynhap] datetime NULL
)
GO

CREATE TABLE [dbo].[DHTH_HSSK_CN_BODY] (
    [ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [HOSOSUCKHOEID] nvarchar(50) NOT NULL,
    [MANHANVIEN] nvarchar(50) NULL,
    [NGAYLAPHOSO] nvarchar(50) NULL,
    [GHICHU] nvarchar(max) NULL,
    [TINHTRANGHOSO] nvarchar(255) NULL,
    [THOIGIANMOHOS] nvarchar(50) NULL,
    [THOIGIANKETTHUCHOSO] nvarchar(50) NULL,
    [SOPHIEUXACNHANCOQUANBHXH] nvarchar(50) NULL,
    [ApplicationCode] nvarchar(50) NULL,
    [nguoinhap] nvarchar(max) NULL,
    [api] nvarchar(255) NULL,
    [ngaynhap] datetime NULL
)
GO

CREATE TABLE [dbo].[DHTH_HSSK_TAM_THOI_BE_MOI_SINH] (
    [ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [HOSOSUCKHOEID] nvarchar(50) NOT NULL,
    [THONGTINBEMOISINHID] nvarchar(50) NULL,
    [IDGUARDIAN_BEMOISINH] nvarchar(50) NULL,
    [MAGIAYRATBU] nvarchar(50) NULL,
    [MAHOSOMOISINH] nvarchar(50) NULL,
    [MADIEMTIEMCHUNG] nvarchar(50) NULL,
    [SOTHETIEMCHUNGNHI] nvarchar(50) NULL,
    [NGAYNHAPVIEN] nvarchar(50) NULL,
    [NGAYRAVIEN] nvarchar(50) NULL,
    [DIACHILAY] nvarchar(255) NULL,
    [NHOMMAU] nvarchar(50) NULL,
    [CHIEUCAO] nvarchar(50) NULL,
    [CANNANG] nvarchar(50) NULL,
    [VONGDAUBETOTNHAT] nvarchar(50) NULL,
    [ApplicationCode] nvarchar(50) NULL,
    [nguoinhap] nvarchar(max) NULL,
    [api] nvarchar(255) NULL,
    [ngaynhap] datetime NULL
)
GO

CREATE TABLE [dbo].[DHTH_HSSK_TT_LUC_SINH] (
    [ID] uniqueidentifier NOT NULL PRIMARY KEY,
    [HOSOSUCKHOEID] nvarchar(50) NOT NULL,
    [MAHOSO] nvarchar(50) NULL,
    [MATHETIEM] nvarchar(50) NULL,
    [TINHHINHLUCSINH] nvarchar(255) NULL,
    [DIEMLUCSINHPHUTRACH] nvarchar(255) NULL,
    [KETQUAAPGAR5P] nvarchar(50) NULL,
    [KETQUAAPGAR10P] nvarchar(50) NULL,
    [NGUYENHOPBIENPHAPTHO] nvarchar(255) NULL,
    [NGAYTIEMMUIHEPB] nvarchar(50) NULL,
    [GHICHU] nvarchar(max) NULL,
    [ID_CANBO_DUYET] nvarchar(50) NULL,
    [THOIGIANDUYET] nvarchar(50) NULL,
    [ID_CANBO_XAC_NHAN] nvarchar(50) NULL,
    [THOIGIAN_XAC_NHAN] nvarchar(50) NULL,
    [ApplicationCode] nvarchar(50) NULL,
    [nguoinhap] nvarchar(max) NULL,
    [api] nvarchar(255) NULL,
    [ngaynhap] datetime NULL
)
GO
