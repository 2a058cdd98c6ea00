/*
 * Validates personal health record data sent to the EHR controller and stores it, choosing the
 * storage table from the payload's runtime type. SaveHSSK first checks the payload and the token.
 * For a known single record or list it then fills missing ids and audit fields, queues a
 * background StartSyncLocator call over the same list, and passes that list to
 * HSSKProvider.SaveHSSK. It returns whatever list that call leaves behind. A finally block records
 * a Tracking entry and a timing log line for every attempt that passes the connection check,
 * whether it saved, threw or matched no type. The nested HostingEnvironment class hides the
 * System.Web.Hosting one inside this controller, so every queueing call here goes through its
 * fallback.
 */
using EHR.DataService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Cors;
using Cda2Fhir.Core.Extension;
using Spark.Models;
using Spark.MetaStore;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Queues the saves' background copies. Mono's hosts leave System.Web.Hosting's
        /// HostingEnvironment without the host its QueueBackgroundWorkItem needs (it throws
        /// InvalidOperationException), as does running outside a host; the copy then runs on the
        /// thread pool.
        /// </summary>
        private static class HostingEnvironment
        {
            /// <summary>
            /// Inside EHRController the simple name HostingEnvironment resolves to this nested
            /// class before the imported System.Web.Hosting type, so the unqualified calls in
            /// SaveHSSK land here rather than on the framework method.
            /// </summary>
            public static void QueueBackgroundWorkItem(Action<System.Threading.CancellationToken> workItem)
            {
                try
                {
                    // The fully qualified name reaches the real ASP.NET queue, whose token is
                    // signalled when the application domain shuts down.
                    System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(workItem);
                }
                catch (InvalidOperationException)
                {
                    // In the fallback the work item receives CancellationToken.None, so it is
                    // never told to stop. The calling request does not wait for it.
                    System.Threading.Tasks.Task.Run(() => workItem(System.Threading.CancellationToken.None));
                }
            }
        }

        #region private methods
        /// <summary>
        /// Dispatches on the runtime type of value; T itself is only used for the log text and the
        /// Tracking table name. LoaiVacXin matters only for HSSK_TIEM_CHUNG. Without it, or for any
        /// type not listed below, no branch returns, the finally block still runs, and the method
        /// ends with null. MaTinhThanhSoYTe is read only by the HSSK_CN branch.
        /// </summary>
        private IList SaveHSSK<T>(T value, string token, string ApplicationCode, EHREntities content, string MaTinhThanhSoYTe, LoaiHoSo? LoaiVacXin = null)
		{
            // These two checks sit outside the try, so their exceptions skip MDB logging, the
            // stopwatch and the Tracking entry.
            if (value == null)
            {
                throw new Exception("data is null");
            }
			if (!TokenIsValid(token, ApplicationCode))
            {
                throw new Exception("token không hợp lệ");
            }
			// The id only ties the Start and Stop log lines of one call together.
			string messageId = Guid.NewGuid().ToString();
			Stopwatch watch = new Stopwatch();
            watch.Start();
            try
            {
                if (content != null)
                {
					// Logged only once a connection exists. A null content goes straight to the
					// throw in the else branch.
					MDB.ExceptionExtend.Log(this, "Start SaveHSSK: '" + messageId + "' of " + typeof(T).ToString());
					// Example: an empty getHost() gives ";ApplicationCode:X", and Trim(';') turns
					// it into "ApplicationCode:X". This string is appended to each record's
					// maynhap and stored as the Tracking computer.
					string tracking = $"{getHost()};ApplicationCode:{ApplicationCode}".Trim(';');
                    HSSKProvider provider = new HSSKProvider();
					string logValue = null;
                    try
                    {
						// Serialized before any check, so a record that fails validation is still
						// logged as it was received. Branches overwrite it after filling ids.
						logValue = Newtonsoft.Json.JsonConvert.SerializeObject(value);
						// Personal record branch. Each field check throws a plain Exception with a
						// message for the caller, before anything is queued or saved.
						if (value is HSSK_CN)
						{
							HSSK_CN data = value as HSSK_CN;
							if (data.HO_TEN.IsNullOrEmpty()) throw new Exception("Họ tên bệnh nhân không được trống");
							// Only zero and future years are rejected here. A negative year
							// passes, but later makes the DateTime constructor in the locator
							// throw.
							if (data.NAM_SINH == 0) throw new Exception("Năm sinh bệnh nhân không hợp lệ");
							if (data.NAM_SINH > DateTime.Now.Year) throw new Exception("Năm sinh bệnh nhân không được lớn hơn năm hiện tại: " + DateTime.Now.Year);
							if (!data.GIOI_TINH.HasValue) throw new Exception("Vui lòng nhập giới tính bệnh nhân");
							// Accepted gender codes are exactly 1, 2 and 3.
							if (data.GIOI_TINH.Value != 1 && data.GIOI_TINH.Value != 2 && data.GIOI_TINH.Value != 3) throw new Exception("Giới tính bệnh nhân không hợp lệ. Chỉ chọn 1 trong 3 giá trị: 1(nam),2(nữ),3(N/A)");
							if (data.NOI_O_MA_XA.IsNullOrEmpty()) throw new Exception("Phường / Xã nơi ở của bệnh nhân không được trống");
							if (data.NOI_O_MA_HUYEN.IsNullOrEmpty()) throw new Exception("Quận / Huyện nơi ở của bệnh nhân không được trống");
							if (data.NOI_O_MA_TINH.IsNullOrEmpty()) throw new Exception("Tỉnh / Thành nơi ở của bệnh nhân không được trống");
							if (data.HE_RH.IsNotNullAndNotEmpty())
							{
								// HE_RH is optional, but when present it may hold at most 3
								// characters.
								if (data.HE_RH.Length > 3) throw new Exception("Chiều dài hệ EHR hiện tại tối đa 3 kí tự");
							}

							// A missing record id is generated here, so the locator, the provider
							// and the caller all see the same id.
							if (data.HSSK_Id.IsNullOrEmpty()) data.HSSK_Id = Guid.NewGuid();
							// Example: HSSK_Id 0f8fad5b-d9cb-469f-a165-70867728950e becomes
							// MA_HSSKCN "0F8FAD5BD9CB469FA16570867728950E", 32 upper-case hex
							// characters.
							if (data.MA_HSSKCN.IsNullOrEmpty()) data.MA_HSSKCN = data.HSSK_Id.ToString().ToUpper().Replace("-", "");

							string tableName = LoaiHoSo.BMDK.Description();
							IList hoso = new System.Collections.Generic.List<HSSK_CN> { data };

							// Re-serialized so the Tracking entry shows the generated ids.
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);

							// Only this branch builds a locator. Every other branch queues
							// StartSyncLocator with null.
							locator parameter = new locator
							{
								hssk_id = data.HSSK_Id.ToString(),
								hoten = data.HO_TEN,
								ngaysinh = new DateTime(data.NAM_SINH, data.THANG_SINH ?? 1, data.NGAY_SINH ?? 1),
								gioitinh = data.GIOI_TINH ?? 3,
								cos_mathe = data.COS_MATHE,
								cos_mathe_dangky = data.COS_MATHE_DANGKY,
								mahssk_cn = data.MA_HSSKCN,
								socmnd = data.CMND,
								sodienthoai = data.DIEN_THOAI_DD.IsNullOrEmpty() ? data.DIEN_THOAI : data.DIEN_THOAI_DD,
								matinhthanh = MaTinhThanhSoYTe.IsNullOrEmpty() ? "25" : MaTinhThanhSoYTe,
								matinhthanhhokhau = data.MA_TINH
							};

							// The lambda captures the variable hoso itself, not its current value.
							// If provider.SaveHSSK replaces it through ref before the work item
							// runs, the work item reads the replacement.
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, parameter, cancellationToken));

							// The save happens after queueing, so the background sync and the save
							// run independently of each other.
							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_TT_LUC_SINH)
						{
							HSSK_TT_LUC_SINH data = value as HSSK_TT_LUC_SINH;
							// Child records must name an existing HSSK_Id. Unlike the HSSK_CN
							// branch, no id is generated for them.
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_TT_LUC_SINH");
							// These three audit stamps recur in every child-record branch except
							// BHYT. The source flag is set to 1, the entry time to now, and
							// tracking is appended to maynhap. A null maynhap becomes just the
							// tracking text.
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							string tableName = LoaiHoSo.THAI_SAN.Description();
							IList hoso = new System.Collections.Generic.List<HSSK_TT_LUC_SINH> { data };

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);

							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_YTSK)
						{
							HSSK_YTSK data = value as HSSK_YTSK;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_YTSK");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							string tableName = LoaiHoSo.YTData.Description();
							IList hoso = new System.Collections.Generic.List<HSSK_YTSK> { data };

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);

							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_YTSK>)
						{
							// List branch. Every element is checked before any element is stamped,
							// so one missing HSSK_Id rejects the whole list unchanged.
							string tableName = LoaiHoSo.YTData.Description();
							List<HSSK_YTSK> datas = value as List<HSSK_YTSK>;
							foreach (HSSK_YTSK data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_YTSK");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});

							IList hoso = datas;

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);

							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							// Only the first element's HSSK_Id is passed as the key; the others
							// are not compared with it. An empty list passes the checks but throws
							// ArgumentOutOfRangeException here, after the work item has been
							// queued.
							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_KTAT)
						{
							// Same pattern as the single YTSK branch, but using the
							// KET_QUA_KHAM_TUAN_CAP_TINH_VDT table.
							string tableName = LoaiHoSo.KET_QUA_KHAM_TUAN_CAP_TINH_VDT.Description();
							HSSK_KTAT data = value as HSSK_KTAT;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_KTAT");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							IList hoso = new System.Collections.Generic.List<HSSK_KTAT> { data };
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);

							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_KTAT>)
						{
							// Same list handling as the YTSK list: check all, stamp all, key the
							// save on the first element.
							string tableName = LoaiHoSo.KET_QUA_KHAM_TUAN_CAP_TINH_VDT.Description();
							List<HSSK_KTAT> datas = value as List<HSSK_KTAT>;
							foreach (HSSK_KTAT data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_KTAT");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});

							IList hoso = datas;
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_PTHUAT)
						{
							// Single surgery record. Unlike the list branch, a missing PTHUAT_Id
							// is not filled in here.
							string tableName = LoaiHoSo.PHAU_THUAT_THU_THUAT.Description();
							HSSK_PTHUAT data = value as HSSK_PTHUAT;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_PTHUAT");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							IList hoso = new System.Collections.Generic.List<HSSK_PTHUAT> { data };
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);


							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_PTHUAT>)
						{
							string tableName = LoaiHoSo.PHAU_THUAT_THU_THUAT.Description();
							List<HSSK_PTHUAT> datas = value as List<HSSK_PTHUAT>;
							foreach (HSSK_PTHUAT data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_PTHUAT");
								// Ids are assigned inside the check loop. If a later element lacks
								// HSSK_Id, the earlier elements keep their new PTHUAT_Id even
								// though nothing is saved.
								if (data.PTHUAT_Id.IsNullOrEmpty()) data.PTHUAT_Id = Guid.NewGuid();
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							IList hoso = datas;
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_SKSS)
						{
							// Reproductive-health record, handled with the standard single-record
							// pattern.
							HSSK_SKSS data = value as HSSK_SKSS;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_SKSS");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							string tableName = LoaiHoSo.SUC_KHOE_SINH_SAN.Description();
							IList hoso = new System.Collections.Generic.List<HSSK_SKSS> { data };

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);


							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_VANDE_KHAC)
						{
							// Single record for the HSSK_VANDE_KHAC table.
							HSSK_VANDE_KHAC data = value as HSSK_VANDE_KHAC;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_VANDE_KHAC");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							string tableName = LoaiHoSo.HSSK_VANDE_KHAC.Description();
							IList hoso = new System.Collections.Generic.List<HSSK_VANDE_KHAC> { data };

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);

							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_VANDE_KHAC>)
						{
							// List form of the HSSK_VANDE_KHAC branch; the save is keyed on the
							// first element.
							string tableName = LoaiHoSo.HSSK_VANDE_KHAC.Description();
							List<HSSK_VANDE_KHAC> datas = value as List<HSSK_VANDE_KHAC>;
							foreach (HSSK_VANDE_KHAC data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_VANDE_KHAC");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});

							IList hoso = datas;
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_DIUNG)
						{
							// Allergy record saved to the DIUNG table.
							HSSK_DIUNG data = value as HSSK_DIUNG;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_DIUNG");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							string tableName = LoaiHoSo.DIUNG.Description();

							IList hoso = new System.Collections.Generic.List<HSSK_DIUNG> { data };
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_DIUNG>)
						{
							// List form of the allergy branch.
							string tableName = LoaiHoSo.DIUNG.Description();
							List<HSSK_DIUNG> datas = value as List<HSSK_DIUNG>;
							foreach (HSSK_DIUNG data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_DIUNG");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});

							IList hoso = datas;
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_BENHTAT)
						{
							// Single HSSK_BENHTAT record, stored in the PHIEU_KHAM_BENH table.
							string tableName = LoaiHoSo.PHIEU_KHAM_BENH.Description();
							HSSK_BENHTAT data = value as HSSK_BENHTAT;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_BENHTAT");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							IList hoso = new System.Collections.Generic.List<HSSK_BENHTAT> { data };
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_BENHTAT>)
						{
							// List form of the HSSK_BENHTAT branch.
							string tableName = LoaiHoSo.PHIEU_KHAM_BENH.Description();
							List<HSSK_BENHTAT> datas = value as List<HSSK_BENHTAT>;
							foreach (HSSK_BENHTAT data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_BENHTAT");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							IList hoso = datas;
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_DIUNG_GD)
						{
							// Record saved to the DIUNG_GD table.
							HSSK_DIUNG_GD data = value as HSSK_DIUNG_GD;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_DIUNG_GD");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							string tableName = LoaiHoSo.DIUNG_GD.Description();

							IList hoso = new System.Collections.Generic.List<HSSK_DIUNG_GD> { data };

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_DIUNG_GD>)
						{
							// List form of the DIUNG_GD branch.
							string tableName = LoaiHoSo.DIUNG_GD.Description();
							List<HSSK_DIUNG_GD> datas = value as List<HSSK_DIUNG_GD>;
							foreach (HSSK_DIUNG_GD data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_DIUNG_GD");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});
							IList hoso = datas;
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_BENHTAT_GD)
						{
							// Record saved to the BENHTAT_GD table.
							string tableName = LoaiHoSo.BENHTAT_GD.Description();
							HSSK_BENHTAT_GD data = value as HSSK_BENHTAT_GD;
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_BENHTAT_GD");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;

							IList hoso = new System.Collections.Generic.List<HSSK_BENHTAT_GD> { data };
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_BENHTAT_GD>)
						{
							// List form of the BENHTAT_GD branch.
							string tableName = LoaiHoSo.BENHTAT_GD.Description();
							List<HSSK_BENHTAT_GD> datas = value as List<HSSK_BENHTAT_GD>;
							foreach (HSSK_BENHTAT_GD data in datas)
							{
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_BENHTAT_GD");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});
							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							IList hoso = datas;
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_TCHUNG_UVAN)
						{
							HSSK_TCHUNG_UVAN data = value as HSSK_TCHUNG_UVAN;
							// The row id is filled before the HSSK_Id check. A rejected record
							// therefore leaves this method with a new HSSK_TCHUNG_UVAN_Id set.
							if (data.HSSK_TCHUNG_UVAN_Id.IsNullOrEmpty()) data.HSSK_TCHUNG_UVAN_Id = Guid.NewGuid();
							if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_TCHUNG_UVAN");
							data.nguonnhaplieu = 1;
							data.ngaynhap = DateTime.Now;
							data.maynhap += tracking;


							string tableName = LoaiHoSo.BK_TIEMCHUNG.Description();
							IList hoso = new System.Collections.Generic.List<HSSK_TCHUNG_UVAN> { data };

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is List<HSSK_TCHUNG_UVAN>)
						{							
							// As in the single branch, ids are generated and HSSK_Id is checked
							// per element in one loop. Elements before a failing one keep their
							// generated ids.
							List<HSSK_TCHUNG_UVAN> datas = value as List<HSSK_TCHUNG_UVAN>;
							foreach (HSSK_TCHUNG_UVAN data in datas)
							{
								if (data.HSSK_TCHUNG_UVAN_Id.IsNullOrEmpty()) data.HSSK_TCHUNG_UVAN_Id = Guid.NewGuid();
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_TCHUNG_UVAN");
							}
							datas.ForEach(s =>
							{
								s.nguonnhaplieu = 1;
								s.ngaynhap = DateTime.Now;
								s.maynhap += tracking;
							});

							string tableName = LoaiHoSo.BK_TIEMCHUNG.Description();

							logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
							IList hoso = datas;
							HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

							provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
							return hoso;
						}
						else if (value is HSSK_TIEM_CHUNG && LoaiVacXin != null)
						{
							if(LoaiVacXin != null)
							{
								// Vaccination record, reached only when LoaiVacXin was supplied.
								HSSK_TIEM_CHUNG data = value as HSSK_TIEM_CHUNG;
								if (data.HSSK_TCHUNG_Id.IsNullOrEmpty()) data.HSSK_TCHUNG_Id = Guid.NewGuid();
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong HSSK_TIEM_CHUNG");
								data.nguonnhaplieu = 1;
								data.ngaynhap = DateTime.Now;
								data.maynhap += tracking;


								// A vaccine type of VX_MAC_DINH selects its table. Every other
								// value selects VX_BOSUNG.
								string tableName = LoaiVacXin.Value == LoaiHoSo.VX_MAC_DINH ? LoaiHoSo.VX_MAC_DINH.Description() : LoaiHoSo.VX_BOSUNG.Description();
								IList hoso = new System.Collections.Generic.List<HSSK_TIEM_CHUNG> { data };

								logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
								HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

								provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);

								return hoso;
							}
						}
						else
							if (value is HSSK_BHYT)
							{
								// Insurance branch. It sets CreateDate instead of the three audit
								// stamps, so tracking is not appended to the record.
								HSSK_BHYT data = value as HSSK_BHYT;
								if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong BHYT");
								if (data.MA_THE.IsNotNullAndNotEmpty())
								{
									// A card number is optional, but when present it may hold at
									// most 15 characters.
									if (data.MA_THE.Length > 15) throw new Exception("Chiều dài số thẻ BHYT hiện tại chỉ tối đa được 15 kí tự");
								}
								if (data.BHYT_ID.IsNullOrEmpty()) data.BHYT_ID = Guid.NewGuid();
								data.CreateDate = DateTime.Now;


								string tableName = LoaiHoSo.BHYT.Description();
								IList hoso = new System.Collections.Generic.List<HSSK_BHYT> { data };


								logValue = Newtonsoft.Json.JsonConvert.SerializeObject(data);
								HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

								provider.SaveHSSK(content, data.HSSK_Id, tableName, ref hoso);
								return hoso;
							}
							else if (value is List<HSSK_BHYT>)
							{
								List<HSSK_BHYT> datas = value as List<HSSK_BHYT>;
								foreach (HSSK_BHYT data in datas)
								{
									// Validation and stamping share one loop. Elements before a
									// failing one already have a BHYT_ID and a CreateDate.
									if (data.BHYT_ID.IsNullOrEmpty()) data.BHYT_ID = Guid.NewGuid();
									if (data.HSSK_Id.IsNullOrEmpty()) throw new Exception("Thiếu HSSK_ID trong BHYT");
									if (data.MA_THE.IsNotNullAndNotEmpty())
									{
										if (data.MA_THE.Length > 15) throw new Exception("Chiều dài số thẻ BHYT hiện tại chỉ tối đa được 15 kí tự");
									}
									data.CreateDate = DateTime.Now;
								}
							
								IList hoso = datas;
								logValue = Newtonsoft.Json.JsonConvert.SerializeObject(datas);
								// The table name is read after logValue is set. The order of these
								// three lines does not affect the result.
								string tableName = LoaiHoSo.BHYT.Description();

								HostingEnvironment.QueueBackgroundWorkItem(cancellationToken => StartSyncLocator(hoso, null, cancellationToken));

								provider.SaveHSSK(content, datas[0].HSSK_Id, tableName, ref hoso);
								return hoso;
							}
                    }
                    catch (Exception ex)
                    {
                        // Rethrows to the outer catch blocks. The finally block below runs first.
                        throw ex;
                    }
					finally
					{					
						// Runs after a return, a throw or an unmatched type alike. The Tracking
						// user falls back to a masked token when no matching token record is
						// found.
						string username = "";
						if (TokenList != null && TokenList.Count > 0)
						{
							try
							{
								// The whole matching token record, serialized to JSON, becomes the
								// user field. Any lookup or serialization error is swallowed and
								// leaves the user empty.
								var tokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
								if (tokenData != null)
									username = Newtonsoft.Json.JsonConvert.SerializeObject(tokenData);
							}
							catch
							{
							}
						}
						try
						{
							// Example: token "abcd1234" is recorded as "abcd***". A null, empty or
							// short token (four characters or fewer) is recorded as "***".
							string maskedToken = token.IsNullOrEmpty() || token.Length <= 4 ? "***" : token.Substring(0, 4) + "***";
							Tracking item = new Tracking();
							item.User = username.IsNullOrEmpty() ? "token: " + maskedToken : username;
							item.Table = typeof(T).ToString();
							// logValue holds the last serialization reached. It is null if the
							// first SerializeObject call threw.
							item.NoiDung = "Cập nhật thông tin: " + logValue;
							// Records which database server and catalog the save was aimed at,
							// read from the context's connection.
							item.GhiChu = $"Of Host: {content.Database.Connection.DataSource};Database:{content.Database.Connection.Database}";
							item.Computer = tracking;
							item.Ngay = DateTime.Now;
							// Errors while building or handing off the entry are swallowed below,
							// so the caller sees only the outcome of the save itself.
							SaveTrackingAsync(item);
						}
						catch
						{

						}
						watch.Stop();
						// The elapsed time covers validation, queueing, the save and the Tracking
						// step, but not the token check.
						MDB.ExceptionExtend.Log(this, "Stop SaveHSSK: '" + messageId + "'. Total " + watch.ElapsedMilliseconds + " ms");
					}            
                }
                else
                {
                    // A missing context is reported through the outer catch, which logs it before
                    // rethrowing.
                    throw new Exception("Chưa mở cầu nối đến hệ thống");
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Entity validation failures go through their own LogError extension instead of
                // the general MDB log.
                ex.LogError();
                throw ex;
            }
            catch (Exception ex)
            {
				MDB.ExceptionExtend.LogError(this, ex);
				throw (ex);
            }
            // Reached only when no branch matched and nothing threw.
            return null;
        }
        #endregion
    }
}
