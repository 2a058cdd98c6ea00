/*
 * Serves four Web API actions. Two GET actions read whole treatment documents for a day range from
 * the warehouse collection "p_thongtindieutri_new". One counts outpatient clinic entries by
 * reception time and the other counts inpatient documents by admission time. Both turn the range
 * into yyyyMMddHHmmss numbers, check the token, build one count row per document, group the rows
 * by facility, payer type and sex, and write an audit Tracking entry in a finally block. Two POST
 * actions copy a posted health record or birth record into data-service objects, answer 400 at the
 * first missing required field, then hand the objects to one _DataAction insert call.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using DataWareHouse.Library.Models.DongBo;
using EHR.DataService;
using Inventec.Token.Core;
using MongoDB.Bson;
using MongoDB.Driver.Builders;
using Newtonsoft.Json;
using PHR.DataAccess.ADO;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using Cda2Fhir.Core.Extension;
using Cda2Fhir.Core.Models;
using Cda2Fhir.Core.Models.EHRDataPHR;
using Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH;
using HSSK_CN = Cda2Fhir.Core.Models.EHRDataPHR.HSSK_CN;
using HSSK_TT_LUC_SINH = Cda2Fhir.Core.Models.PHRHSSK_TT_LUC_SINH.HSSK_TT_LUC_SINH;
using PHR_HSSK_CN = Cda2Fhir.Core.Models.EHRDataPHR.PHR_HSSK_CN;
using MDB;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Returns one row for each facility code and name, payer type and sex. Its SoLuong is the
        /// number of clinic entries received in the day range. For example, take a male patient's
        /// document with three clinic entries, two inside the range, in departments whose
        /// DoiTuongVaoVien are "bhyt" and empty. It gives a row that gets two added and ends as
        /// "Dịch vụ", because the last counted entry sets the payer type.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetHoatDongKhamBenh")]
        [System.Web.Http.Description.ResponseType(typeof(List<HoatDongKhamBenh>))]
        public HttpResponseMessage GetHoatDongKhamBenh(
            [FromUri] string token,
            [FromUri] string ApplicationCode,
            [FromUri] string MaTinhThanhSoYTe,
            [FromUri] string MaTinh,
            [FromUri] string MaCSKCB,
            [FromUri] string TuNgay,
            [FromUri] string DenNgay)
        {
            // Stays null when the query finds nothing. The action then answers 200 with a null
            // body instead of an empty list.
            List<HoatDongKhamBenh> dt = null;
            try
            {
                // A missing date falls back to today as a dd/MM/yyyy string, so a call without
                // dates covers today only, from 00:00:00 to 23:59:59.
                if (TuNgay.IsNullOrEmpty()) TuNgay = DateTime.Today.ToString("dd/MM/yyyy");
                if (DenNgay.IsNullOrEmpty()) DenNgay = DateTime.Today.ToString("dd/MM/yyyy");
                var tungay = "";
                var denngay = "";
                try
                {
                    // If ToDateTime throws on either string, the action answers 400 with the
                    // exception message. Only the calendar day is kept, because the yyyyMMdd
                    // format drops any time of day.
                    var timetungay = TuNgay.ToDateTime();
                    var timedenngay = DenNgay.ToDateTime();
                    tungay = timetungay.ToString("yyyyMMdd");
                    denngay = timedenngay.ToString("yyyyMMdd");
                }
                catch (Exception ex)
                {
                    this.LogError(ex + "\nNgày không hợp lệ");
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
                }

                // A yyyyMMdd string already has eight digits, so padding and cutting leave it as
                // it is. The start then gets 000000 and the end gets 235959, giving 14-digit
                // yyyyMMddHHmmss values that span the whole of both days.
                tungay = tungay.PadRight(8, '0');
                denngay = denngay.PadRight(8, '0');
                tungay = tungay.Substring(0, 8) + "000000";
                denngay = denngay.Substring(0, 8) + "235959";
                long timetungayld = 0;
                long timedenngayld = 0;
                try
                {
                    // A 14-digit number fits easily in Int64. The query compares these numbers
                    // directly with ThoiGianTiepDon, so the range is only a time range when that
                    // field holds the same yyyyMMddHHmmss layout.
                    if (!Int64.TryParse(tungay, out timetungayld))
                    {
                        var error = new Exception("TuNgay is invalid");
                        this.LogError(error);
                        return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex + "\nTuNgay is invalid");
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
                }

                try
                {
                    // Same parse for the end of the range. A failure answers 400 before the token
                    // is looked at.
                    if (!Int64.TryParse(denngay, out timedenngayld))
                    {
                        var error = new Exception("DenNgay is invalid");
                        this.LogError(error);
                        return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex + "\nDenNgay is invalid");
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
                }

                // Both values share one digit layout, so numeric order matches time order. A start
                // after the end answers 400, while equal days pass and cover one whole day.
                if (timetungayld > timedenngayld)
                {
                    var error = new Exception("TuNgay is invalid: TuNgay>DenNgay");
                    this.LogError(error);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                }

                // The token is checked only after the dates, so a request with bad dates answers
                // 400 for the dates whatever its token. A bad token answers 400 without a log
                // entry.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var error = new Exception("token không hợp lệ");
                    return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                }
                
                // A null database means the warehouse is not configured. That path answers 500.
                var databaseDWH = GetDatabaseDWH();
                if (databaseDWH != null)
                {
                    var ThongTinDieuTri_NewDWH = databaseDWH.GetCollection<ThongTinDieuTri_New>("p_thongtindieutri_new");
                    List<ThongTinDieuTri_New> lstThongtinDieutri = null;
                    // The guid ties this call's Start and Stop log lines together when calls
                    // overlap in the log.
                    string guid = Guid.NewGuid().ToString();
                    Stopwatch stopwatch = new Stopwatch();
                    this.Log("Start GetHoatDongKhamBenh: '" + guid + "'");
                    stopwatch.Start();
                    try
                    {
                        // The MongoDB LINQ provider runs the nested Any test in the database, so
                        // only documents with at least one clinic entry in the range come back.
                        // Each comes back whole, and all of them are held in memory at once.
                        lstThongtinDieutri =
                            ThongTinDieuTri_NewDWH
                            .AsQueryable()
                            .Where(w => w.DieuTriKhoa.Any(x => x.DieuTriPhongKham.Any(y => y.ThoiGianTiepDon >= timetungayld && y.ThoiGianTiepDon <= timedenngayld)))

                            .Select(e => e)
                            .ToList();
                        // An empty result leaves dt null.
                        if (lstThongtinDieutri != null && lstThongtinDieutri.Count > 0)
                        {
                            dt = new List<HoatDongKhamBenh>();
                            foreach (var item in lstThongtinDieutri)
                            {
                                // One row per matched document, holding its facility. Payer type,
                                // sex and count are filled in by the loops below.
                                HoatDongKhamBenh hdkb = new HoatDongKhamBenh();
                                hdkb.MaCSKCB = item.MaCSKCB;
                                hdkb.TenCSKCB = item.TenCSKCB;

                                var lstkhoa = item.DieuTriKhoa;
                                if (lstkhoa != null && lstkhoa.Count > 0)
                                {
                                    // Every department is walked. Each clinic entry whose
                                    // reception time is inside the range adds one; the others
                                    // are skipped.
                                    foreach (var makhoa in lstkhoa)
                                    {
                                        var lstphongkham = makhoa.DieuTriPhongKham;
                                        if (lstphongkham != null && lstphongkham.Count > 0)
                                        {
                                            foreach (var phongkham in lstphongkham)
                                            {
                                                // The database test is repeated here per entry
                                                // because a matched document can also hold entries
                                                // outside the range, and those must not be counted.
                                                if (!(phongkham.ThoiGianTiepDon >= timetungayld && phongkham.ThoiGianTiepDon <= timedenngayld)) continue;
                                                // Payer type is BHYT only for a case-insensitive
                                                // "BHYT". Any other value, empty or null gives "Dịch
                                                // vụ". It is set again on each counted entry, from
                                                // that entry's department.
                                                if (!makhoa.DoiTuongVaoVien.IsNullOrEmpty())
                                                {
                                                    if (makhoa.DoiTuongVaoVien.ToUpper() == "BHYT") hdkb.DoiTuong = "BHYT";
                                                    else hdkb.DoiTuong = "Dịch vụ";
                                                }
                                                else
                                                {
                                                    hdkb.DoiTuong = "Dịch vụ";
                                                }
                                                // Any sex other than a case-insensitive "NAM" is
                                                // counted as "Nữ". A null GioiTinh throws here, and
                                                // the catch below answers 500.
                                                if (item.GioiTinh.ToUpper() == "NAM") hdkb.GioiTinh = "Nam";
                                                else hdkb.GioiTinh = "Nữ";

                                                hdkb.SoLuong = hdkb.SoLuong + 1;
                                            }
                                        }
                                    }
                                }
                                dt.Add(hdkb);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // A query or mapping failure is logged and answered with 500, after the
                        // audit entry below.
                        this.LogError(ex);
                        return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                    }
                    finally
                    {
                        // The finally block runs both after success and after the 500 return in
                        // the catch above. Every call that reached the query therefore leaves an
                        // audit entry and a Stop log line. Any failure while writing the audit is
                        // swallowed, so it cannot change the response.
                        try
                        {
                            var token_text = "";
                            if (token.IsNotNullAndNotEmpty() && TokenList != null && TokenList.Count > 0)
                            {
                                try
                                {
                                    // If the token is found in TokenList, its whole entry is
                                    // stored as JSON in User. Otherwise User holds the raw token
                                    // text after "token: ".
                                    var mytoken = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                                    if (mytoken != null)
                                    {
                                        token_text = JsonConvert.SerializeObject(mytoken);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // GhiChu joins EHRHost, EHRDatabase and the caller's ApplicationCode
                            // into one string.
                            Tracking track = new Tracking()
                            {
                                User = token_text.IsNullOrEmpty()? "token: " + token : token_text,
                                NoiDung = "GetHoatDongKhamBenh",
                                GhiChu = "Of Host: " + EHRHost+";database:"+ EHRDatabase+";ApplicationCode:"+ApplicationCode,
                                Computer = getHost(),
                                Ngay = DateTime.Now,
                            };
                            SaveTrackingAsync(track);
                        }
                        catch
                        {
                        }

                        // The logged time covers the query, the mapping and the audit write.
                        stopwatch.Stop();
                        this.Log("Stop GetHoatDongKhamBenh: '" + guid + "'. Total " + stopwatch.ElapsedMilliseconds + " ms");
                    }
                }
                else
                {
                    var error = new Exception("Chưa cấu hình hệ thống Datawarehouse");
                    this.LogError(error);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, error);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
            // Rows that share facility code, facility name, payer type and sex collapse into one
            // row whose SoLuong is their sum. For example, rows (X, BHYT, Nam, 2), (X, BHYT, Nam,
            // 1) and (X, Dịch vụ, Nữ, 1) become (X, BHYT, Nam, 3) and (X, Dịch vụ, Nữ, 1), in the
            // order each key first appears.
            if (dt != null)
            {
                List<HoatDongKhamBenh> datagroup = dt.GroupBy(a => new { a.MaCSKCB, a.TenCSKCB, a.DoiTuong, a.GioiTinh })
                    .Select(gro => new HoatDongKhamBenh {
                        MaCSKCB = gro.Key.MaCSKCB,
                        TenCSKCB = gro.Key.TenCSKCB,
                        DoiTuong = gro.Key.DoiTuong,
                        GioiTinh = gro.Key.GioiTinh,
                        SoLuong = gro.Sum(s => s.SoLuong)
                    })
                    .ToList();
                // Only the grouped list leaves the method; the per-document rows are never sent.
                return Request.CreateResponse(HttpStatusCode.OK, datagroup);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, dt);
        }

        /// <summary>
        /// Returns inpatient documents in the day range, counted by facility code and name, payer
        /// type and sex. Dates, token, audit and grouping work as in GetHoatDongKhamBenh. The
        /// differences are the filter on LoaiBenhAn and NgayVaoVien and an addition of one per
        /// document. For example, two male inpatients at one facility whose first departments carry
        /// "BHYT" and "DV" end in two rows, BHYT/Nam and Dịch vụ/Nam, each adding one.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetDanhSachNhapVien")]
        [System.Web.Http.Description.ResponseType(typeof(List<HoatDongKhamBenh>))]
        public HttpResponseMessage GetDanhSachNhapVien(
            [FromUri] string token,
            [FromUri] string ApplicationCode,
            [FromUri] string MaTinhThanhSoYTe,
            [FromUri] string MaTinh,
            [FromUri] string MaCSKCB,
            [FromUri] string TuNgay,
            [FromUri] string DenNgay)
        {
            // Null when nothing matches, which answers 200 with a null body.
            List<HoatDongKhamBenh> dt = null;
            try
            {
                // Empty dates mean today. Each day is then widened below to run from 000000
                // through 235959.
                if (TuNgay.IsNullOrEmpty()) TuNgay = DateTime.Today.ToString("dd/MM/yyyy");
                if (DenNgay.IsNullOrEmpty()) DenNgay = DateTime.Today.ToString("dd/MM/yyyy");
                var tungay = "";
                var denngay = "";
                try
                {
                    var timetungay = TuNgay.ToDateTime();
                    var timedenngay = DenNgay.ToDateTime();
                    tungay = timetungay.ToString("yyyyMMdd");
                    denngay = timedenngay.ToString("yyyyMMdd");
                }
                catch (Exception ex)
                {
                    this.LogError(ex + "\nNgày không hợp lệ");
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
                }

                tungay = tungay.PadRight(8, '0');
                denngay = denngay.PadRight(8, '0');
                tungay = tungay.Substring(0, 8) + "000000";
                denngay = denngay.Substring(0, 8) + "235959";
                long timetungayld = 0;
                long timedenngayld = 0;
                try
                {
                    // The NgayVaoVien comparison in the query is only a time range when
                    // NgayVaoVien uses the same yyyyMMddHHmmss layout as these numbers.
                    if (!Int64.TryParse(tungay, out timetungayld))
                    {
                        var error = new Exception("TuNgay is invalid");
                        this.LogError(error);
                        return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex + "\nTuNgay is invalid");
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
                }

                try
                {
                    if (!Int64.TryParse(denngay, out timedenngayld))
                    {
                        var error = new Exception("DenNgay is invalid");
                        this.LogError(error);
                        return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex + "\nDenNgay is invalid");
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
                }

                // Equal days pass; a start after the end answers 400.
                if (timetungayld > timedenngayld)
                {
                    var error = new Exception("TuNgay is invalid: TuNgay>DenNgay");
                    this.LogError(error);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                }

                // As in the outpatient count, the token is checked after the dates, and a failure
                // answers 400 without a log entry.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var error = new Exception("token không hợp lệ");
                    return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                }

                // A null warehouse database answers 500 from the else branch.
                var databaseDWH = GetDatabaseDWH();
                if (databaseDWH != null)
                {
                    var ThongTinDieuTri_NewDWH = databaseDWH.GetCollection<ThongTinDieuTri_New>("p_thongtindieutri_new");
                    List < ThongTinDieuTri_New > lstThongtinDieutri = null;
                    string guid = Guid.NewGuid().ToString();
                    Stopwatch stopwatch = new Stopwatch();
                    this.Log("Start GetDanhSachNhapVien: '" + guid + "'");
                    stopwatch.Start();
                    try
                    {
                        // Only records whose LoaiBenhAn is "NỘI TRÚ" (case-insensitive) and whose
                        // admission time is inside the range are read. A failure of the query or
                        // of the mapping below is answered with 500.
                        lstThongtinDieutri =
                            ThongTinDieuTri_NewDWH
                            .AsQueryable()
                            .Where(w =>
                                    w.LoaiBenhAn.ToUpper() == "NỘI TRÚ"
                                    && w.NgayVaoVien >= timetungayld && w.NgayVaoVien <= timedenngayld
                            )
                            .Select(e => e)
                            .ToList();
                        // No match leaves dt null.
                        if (lstThongtinDieutri != null && lstThongtinDieutri.Count>0)
                        {
                            dt = new List<HoatDongKhamBenh>();
                            // Each admitted record counts once at most, unlike the outpatient
                            // count, which counts every clinic entry of the range.
                            foreach (var item in lstThongtinDieutri)
                            {
                                HoatDongKhamBenh hdkb = new HoatDongKhamBenh();
                                hdkb.MaCSKCB = item.MaCSKCB;
                                hdkb.TenCSKCB = item.TenCSKCB;

                                var lstkhoa = item.DieuTriKhoa;
                                if(lstkhoa!=null && lstkhoa.Count > 0)
                                {
                                    // The break stops after the first department, so the payer
                                    // type always comes from the first department in the list. A
                                    // document with a null or empty DieuTriKhoa is still added,
                                    // with SoLuong, DoiTuong and GioiTinh left as the new object
                                    // holds them, so it lands in a group of its own.
                                    foreach (var khoa in lstkhoa)
                                    {
                                        if (!khoa.DoiTuongVaoVien.IsNullOrEmpty())
                                        {
                                            if (khoa.DoiTuongVaoVien.ToUpper() == "BHYT") hdkb.DoiTuong = "BHYT";
                                            else hdkb.DoiTuong = "Dịch vụ";
                                        }
                                        else
                                        {
                                            hdkb.DoiTuong = "Dịch vụ";
                                        }
                                        // A null GioiTinh throws here and the catch answers 500.
                                        // Anything other than a case-insensitive "NAM" counts as
                                        // "Nữ".
                                        if (item.GioiTinh.ToUpper() == "NAM") hdkb.GioiTinh = "Nam";
                                        else hdkb.GioiTinh = "Nữ";

                                        hdkb.SoLuong = hdkb.SoLuong + 1;
                                        break;
                                    }
                                }
                                dt.Add(hdkb);
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogError(ex);
                        return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                    }
                    finally
                    {
                        // Runs after success and after the 500 return alike. Errors while writing
                        // the audit are swallowed so they cannot change the response.
                        try
                        {
                            var token_text = "";
                            if (token.IsNotNullAndNotEmpty() && TokenList != null && TokenList.Count > 0)
                            {
                                try
                                {
                                    // A found token entry is stored as JSON in User; otherwise
                                    // User holds "token: " plus the raw token.
                                    var mytoken = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                                    if (mytoken != null)
                                    {
                                        token_text = JsonConvert.SerializeObject(mytoken);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            Tracking track = new Tracking()
                            {
                                User = token_text.IsNullOrEmpty() ? "token: " + token : token_text,
                                NoiDung = "GetDanhSachNhapVien",
                                GhiChu = "Of Host: " + EHRHost + ";database:" + EHRDatabase + ";ApplicationCode:" + ApplicationCode,
                                Computer = getHost(),
                                Ngay = DateTime.Now,
                            };
                            SaveTrackingAsync(track);
                        }
                        catch
                        {
                        }

                        // The timing includes the audit write.
                        stopwatch.Stop();
                        this.Log("Stop GetDanhSachNhapVien: '" + guid + "'. Total " + stopwatch.ElapsedMilliseconds + " ms");
                    }
                }
                else
                {
                    var error = new Exception("Chưa cấu hình hệ thống Datawarehouse");
                    this.LogError(error);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, error);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
            if (dt != null)
            {
                // Same grouping as the outpatient count: rows with equal facility, payer type and
                // sex merge, and their counts add up.
                List<HoatDongKhamBenh> datagroup = dt.GroupBy(a => new { a.MaCSKCB, a.TenCSKCB, a.DoiTuong, a.GioiTinh })
                    .Select(gro => new HoatDongKhamBenh
                    {
                        MaCSKCB = gro.Key.MaCSKCB,
                        TenCSKCB = gro.Key.TenCSKCB,
                        DoiTuong = gro.Key.DoiTuong,
                        GioiTinh = gro.Key.GioiTinh,
                        SoLuong = gro.Sum(s => s.SoLuong)
                    })
                    .ToList();
                return Request.CreateResponse(HttpStatusCode.OK, datagroup);
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, dt);
        }

        /// <summary>
        /// Builds three objects from the posted PHR_HSSK_CN in three stages, each logging Start and
        /// Stop: a link object with identity and two addresses, a record object, and a record body.
        /// The first missing required field answers 400 before any insert. The three objects then
        /// go to one InsertHSSK_CNSAsync call. Its list of strings comes back in response_INFO.INFO
        /// with 200, and an empty or null list answers 500.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_CNAsync")]
        [System.Web.Http.Description.ResponseType(typeof(PHR_HSSK_CN))]
        public async Task<HttpResponseMessage> SaveHSSK_CNAsync(
           [FromUri] string token,
           [FromUri] string ApplicationCode,
           [FromUri] string MaTinhThanhSoYTe,
           [FromBody] PHR_HSSK_CN data
            )
        {
            try
            {
                // These three objects are filled stage by stage and passed together to the insert.
                // The address and residence writes below go into nested objects that are never
                // created here, so they rely on these constructors providing them. A null nested
                // object would throw and answer 500.
                HSSK_LINK_HSSK_CN LINK_HSSK_CN = new HSSK_LINK_HSSK_CN();
                HSSK_CN CN = new HSSK_CN();
                HSSK_CN_BODY CN_BODY = new HSSK_CN_BODY();

                // A bad token answers 400 without a log entry, before the body is read.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var error = new Exception("token không hợp lệ");
                    return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                }

                Stopwatch stopwatch0 = new Stopwatch();
                this.Log("Start PHR_HSSK_CN");
                stopwatch0.Start();
                #region PHR_HSSK_CN
                try
                {
                    // A null body makes this read throw, and the catch answers 500 rather than
                    // 400.
                    if (data.HSSK_LINK_HSSK_CN != null)
                    {                        
                        // SOCCCD is tested and copied exactly as sent, without the + "" step used
                        // for most other fields, so null and empty are both refused.
                        if (data.HSSK_LINK_HSSK_CN.SOCCCD.IsNullOrEmpty())
                        {
                            var error = new Exception("SOCCCD is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            LINK_HSSK_CN.SOCCCD = data.HSSK_LINK_HSSK_CN.SOCCCD;
                        }

                        // Appending "" turns null into an empty string and any other value into
                        // its text. The test therefore rejects null and empty alike, and the
                        // copied value is never null.
                        var HOTENKH = data.HSSK_LINK_HSSK_CN.HOTENKH + "";
                        if (HOTENKH.IsNullOrEmpty())
                        {
                            var error = new Exception("HOTENKH is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            LINK_HSSK_CN.HOTENKH = HOTENKH;
                        }

                        var GIOITINH = data.HSSK_LINK_HSSK_CN.GIOITINH + "";
                        if (GIOITINH.IsNullOrEmpty())
                        {
                            var error = new Exception("GIOITINH is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            LINK_HSSK_CN.GIOITINH = GIOITINH;
                        }

                        var NGAYSINH = data.HSSK_LINK_HSSK_CN.NGAYSINH + "";
                        if (NGAYSINH.IsNullOrEmpty())
                        {
                            var error = new Exception("NGAYSINH is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            LINK_HSSK_CN.NGAYSINH = NGAYSINH;
                        }

                        #region DIACHITHUONGTRUK
                        // The permanent address is required but its parts are not. A missing part
                        // is stored as an empty string.
                        if (data.HSSK_LINK_HSSK_CN.DIACHITHUONGTRUK != null)
                        {                            
                            var SONHA = data.HSSK_LINK_HSSK_CN.DIACHITHUONGTRUK.SONHA + "";
                            LINK_HSSK_CN.DIACHITHUONGTRUK.SONHA = SONHA;

                            var TENTINH = data.HSSK_LINK_HSSK_CN.DIACHITHUONGTRUK.TENTINH + "";
                            LINK_HSSK_CN.DIACHITHUONGTRUK.TENTINH = TENTINH;

                            var TENHUYEN = data.HSSK_LINK_HSSK_CN.DIACHITHUONGTRUK.TENHUYEN + "";
                            LINK_HSSK_CN.DIACHITHUONGTRUK.TENHUYEN = TENHUYEN;

                            var TENXA = data.HSSK_LINK_HSSK_CN.DIACHITHUONGTRUK.TENXA + "";
                            LINK_HSSK_CN.DIACHITHUONGTRUK.TENXA = TENXA;
                        }
                        else
                        {
                            var error = new Exception("DIACHITHUONGTRUK is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        #endregion

                        #region DIACHILIENHE
                        // The contact address is required too and adds two city fields. Each of
                        // its parts may be empty.
                        if (data.HSSK_LINK_HSSK_CN.DIACHILIENHE != null)
                        {                            
                            var SONHA = data.HSSK_LINK_HSSK_CN.DIACHILIENHE.SONHA + "";
                            LINK_HSSK_CN.DIACHILIENHE.SONHA = SONHA;

                            var TENTINH = data.HSSK_LINK_HSSK_CN.DIACHILIENHE.TENTINH + "";
                            LINK_HSSK_CN.DIACHILIENHE.TENTINH = TENTINH;

                            var TENHUYEN = data.HSSK_LINK_HSSK_CN.DIACHILIENHE.TENHUYEN + "";
                            LINK_HSSK_CN.DIACHILIENHE.TENHUYEN = TENHUYEN;

                            var TENXA = data.HSSK_LINK_HSSK_CN.DIACHILIENHE.TENXA + "";
                            LINK_HSSK_CN.DIACHILIENHE.TENXA = TENXA;

                            var SONHATHANHPHO = data.HSSK_LINK_HSSK_CN.DIACHILIENHE.SONHATHANHPHO + "";
                            LINK_HSSK_CN.DIACHILIENHE.SONHATHANHPHO = SONHATHANHPHO;

                            var DIACHITHANHPHO = data.HSSK_LINK_HSSK_CN.DIACHILIENHE.DIACHITHANHPHO + "";
                            LINK_HSSK_CN.DIACHILIENHE.DIACHITHANHPHO = DIACHITHANHPHO;
                        }
                        else
                        {
                            var error = new Exception("DIACHILIENHE is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        #endregion
                    }
                    else
                    {
                        var error = new Exception("LINK_HSSK_CN is required");
                        this.LogError(error);
                        return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                }
                #endregion PHR_HSSK_CN
                stopwatch0.Stop();
                this.Log("Stop PHR_HSSK_CN");

                Stopwatch stopwatch1 = new Stopwatch();
                this.Log("Start CN");
                stopwatch1.Start();
                #region CN
                try
                {
                    // In the record stage, HOSOSUCKHOEID, SOCMND, MASOHOSO, CUTRUKHAIBAO with its
                    // TUYENCUTRU, and HONNHANKHAMSUCKHOE are required. TIEMPHONGDUPHONG and
                    // NGUYCUDUY may be absent, and then CN keeps whatever its constructor put
                    // there.
                    if (data.HSSK_CN != null)
                    {
                        var HOSOSUCKHOEID = data.HSSK_CN.HOSOSUCKHOEID + "";
                        if (HOSOSUCKHOEID.IsNullOrEmpty())
                        {
                            var error = new Exception("HOSOSUCKHOEID is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            CN.HOSOSUCKHOEID = HOSOSUCKHOEID;
                        }

                        // SOCMND is tested as sent, so a null value and an empty value are both
                        // refused.
                        if (data.HSSK_CN.SOCMND.IsNullOrEmpty())
                        {
                            var error = new Exception("SOCMND is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            CN.SOCMND = data.HSSK_CN.SOCMND;
                        }

                        var MASOHOSO = data.HSSK_CN.MASOHOSO + "";
                        if (MASOHOSO.IsNullOrEmpty())
                        {
                            var error = new Exception("MASOHOSO is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            CN.MASOHOSO = MASOHOSO;
                        }

                        #region CUTRUKHAIBAO
                        // Residence details are required as a block; only TUYENCUTRU inside them
                        // must be non-empty.
                        if (data.HSSK_CN.CUTRUKHAIBAO != null)
                        {
                            var TUYENCUTRU = data.HSSK_CN.CUTRUKHAIBAO.TUYENCUTRU + "";
                            if (TUYENCUTRU.IsNullOrEmpty())
                            {
                                var error = new Exception("TUYENCUTRU is required");
                                this.LogError(error);
                                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                            }
                            else
                            {
                                CN.CUTRUKHAIBAO.TUYENCUTRU = TUYENCUTRU;
                            }

                            var NGAYTHAMGIADINHCU = data.HSSK_CN.CUTRUKHAIBAO.NGAYTHAMGIADINHCU + "";
                            CN.CUTRUKHAIBAO.NGAYTHAMGIADINHCU = NGAYTHAMGIADINHCU;

                            var MACODIEM = data.HSSK_CN.CUTRUKHAIBAO.MACODIEM + "";
                            CN.CUTRUKHAIBAO.MACODIEM = MACODIEM;

                            var NGAYTHAMGIACODIEM = data.HSSK_CN.CUTRUKHAIBAO.NGAYTHAMGIACODIEM + "";
                            CN.CUTRUKHAIBAO.NGAYTHAMGIACODIEM = NGAYTHAMGIACODIEM;
                        }
                        else
                        {
                            var error = new Exception("CUTRUKHAIBAO is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        #endregion

                        #region HONNHANKHAMSUCKHOE
                        // Required as a block, but each field inside may be empty and is then
                        // stored as an empty string.
                        if (data.HSSK_CN.HONNHANKHAMSUCKHOE != null)
                        {
                            var NGAYVAODOAN = data.HSSK_CN.HONNHANKHAMSUCKHOE.NGAYVAODOAN + "";
                            CN.HONNHANKHAMSUCKHOE.NGAYVAODOAN = NGAYVAODOAN;

                            var NGAYRADOAN = data.HSSK_CN.HONNHANKHAMSUCKHOE.NGAYRADOAN + "";
                            CN.HONNHANKHAMSUCKHOE.NGAYRADOAN = NGAYRADOAN;

                            var HONNHANKHAMSUCKHOE_CHO_CTSKSINH = data.HSSK_CN.HONNHANKHAMSUCKHOE.HONNHANKHAMSUCKHOE_CHO_CTSKSINH + "";
                            CN.HONNHANKHAMSUCKHOE.HONNHANKHAMSUCKHOE_CHO_CTSKSINH = HONNHANKHAMSUCKHOE_CHO_CTSKSINH;
                           
                            var HONNHANKHAMSUCKHOE_SAU_CTSKSINH = data.HSSK_CN.HONNHANKHAMSUCKHOE.HONNHANKHAMSUCKHOE_SAU_CTSKSINH + "";
                            CN.HONNHANKHAMSUCKHOE.HONNHANKHAMSUCKHOE_SAU_CTSKSINH = HONNHANKHAMSUCKHOE_SAU_CTSKSINH;

                            var HONNHANKHAMSUCKHOE_CHO_SDHHGD = data.HSSK_CN.HONNHANKHAMSUCKHOE.HONNHANKHAMSUCKHOE_CHO_SDHHGD + "";
                            CN.HONNHANKHAMSUCKHOE.HONNHANKHAMSUCKHOE_CHO_SDHHGD = HONNHANKHAMSUCKHOE_CHO_SDHHGD;

                            var NGAYKHAMSUCKHOEHONNHAN = data.HSSK_CN.HONNHANKHAMSUCKHOE.NGAYKHAMSUCKHOEHONNHAN+ "";
                            CN.HONNHANKHAMSUCKHOE.NGAYKHAMSUCKHOEHONNHAN = NGAYKHAMSUCKHOEHONNHAN;
                            
                        }
                        else
                        {
                            var error = new Exception("HONNHANKHAMSUCKHOE is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        #endregion

                        #region TIEMPHONGDUPHONG
                        // Optional block: when it is absent, no error is raised and nothing is
                        // copied.
                        if (data.HSSK_CN.TIEMPHONGDUPHONG != null)
                        {
                            var NGUYENHOPTIEMPHONGDUPHONG = data.HSSK_CN.TIEMPHONGDUPHONG.NGUYENHOPTIEMPHONGDUPHONG + "";
                            CN.TIEMPHONGDUPHONG.NGUYENHOPTIEMPHONGDUPHONG = NGUYENHOPTIEMPHONGDUPHONG;

                            var NGAYTIEM = data.HSSK_CN.TIEMPHONGDUPHONG.NGAYTIEM + "";
                            CN.TIEMPHONGDUPHONG.NGAYTIEM = NGAYTIEM;

                            var HINHANHTIEMPHONGDUPHONG = data.HSSK_CN.TIEMPHONGDUPHONG.HINHANHTIEMPHONGDUPHONG + "";
                            CN.TIEMPHONGDUPHONG.HINHANHTIEMPHONGDUPHONG = HINHANHTIEMPHONGDUPHONG;
                        }
                        #endregion

                        #region NGUYCUDUY
                        // Optional in the same way as the vaccination block.
                        if (data.HSSK_CN.NGUYCUDUY != null)
                        {
                            var TINHTRANGSUCKHOELANMANGTHAI = data.HSSK_CN.NGUYCUDUY.TINHTRANGSUCKHOELANMANGTHAI + "";
                            CN.NGUYCUDUY.TINHTRANGSUCKHOELANMANGTHAI = TINHTRANGSUCKHOELANMANGTHAI;

                            var TINHHINHAMSANCUOI = data.HSSK_CN.NGUYCUDUY.TINHHINHAMSANCUOI + "";
                            CN.NGUYCUDUY.TINHHINHAMSANCUOI = TINHHINHAMSANCUOI;

                            var HEPHA_HEPB_HEPC = data.HSSK_CN.NGUYCUDUY.HEPHA_HEPB_HEPC + "";
                            CN.NGUYCUDUY.HEPHA_HEPB_HEPC = HEPHA_HEPB_HEPC;

                            var NOIDUNGHEPHA_HEPB_HEPC = data.HSSK_CN.NGUYCUDUY.NOIDUNGHEPHA_HEPB_HEPC + "";
                            CN.NGUYCUDUY.NOIDUNGHEPHA_HEPB_HEPC = NOIDUNGHEPHA_HEPB_HEPC;
                        }
                        #endregion
                    }
                    else
                    {
                        var error = new Exception("HSSK_CN is required");
                        this.LogError(error);
                        return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                }
                #endregion CN
                stopwatch1.Stop();
                this.Log("Stop CN");

                Stopwatch stopwatch2 = new Stopwatch();
                this.Log("Start CN_BODY");
                stopwatch2.Start();
                #region CN_BODY
                try
                {
                    // The body stage is optional. With no HSSK_CN_BODY, the fresh CN_BODY is sent
                    // as constructed and no body field is checked.
                    if (data.HSSK_CN_BODY != null)
                    {
                        // The ID is read from HSSK_CN, which passed the same test above, so the
                        // body carries the record's HOSOSUCKHOEID.
                        var HOSOSUCKHOEID = data.HSSK_CN.HOSOSUCKHOEID + "";
                        if (HOSOSUCKHOEID.IsNullOrEmpty())
                        {
                            var error = new Exception("HOSOSUCKHOEID is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            CN_BODY.HOSOSUCKHOEID = HOSOSUCKHOEID;
                        }

                        var MANHANVIEN = data.HSSK_CN_BODY.MANHANVIEN + "";
                        CN_BODY.MANHANVIEN = MANHANVIEN;

                        // NGAYLAPHOSO is the one required body field and is copied without the +
                        // "" step.
                        if (data.HSSK_CN_BODY.NGAYLAPHOSO.IsNullOrEmpty())
                        {
                            var error = new Exception("NGAYLAPHOSO is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            CN_BODY.NGAYLAPHOSO = data.HSSK_CN_BODY.NGAYLAPHOSO;
                        }

                        var GHICHU = data.HSSK_CN_BODY.GHICHU + "";
                        CN_BODY.GHICHU = GHICHU;

                        var TINHTRANGHOSO = data.HSSK_CN_BODY.TINHTRANGHOSO + "";
                        CN_BODY.TINHTRANGHOSO = TINHTRANGHOSO;

                        var THOIGIANMOHOS = data.HSSK_CN_BODY.THOIGIANMOHOS + "";
                        CN_BODY.THOIGIANMOHOS = THOIGIANMOHOS;

                        var THOIGIANKETTHUCHOSO = data.HSSK_CN_BODY.THOIGIANKETTHUCHOSO + "";
                        CN_BODY.THOIGIANKETTHUCHOSO = THOIGIANKETTHUCHOSO;

                        var SOPHIEUXACNHANCOQUANBHXH = data.HSSK_CN_BODY.SOPHIEUXACNHANCOQUANBHXH + "";
                        CN_BODY.SOPHIEUXACNHANCOQUANBHXH = SOPHIEUXACNHANCOQUANBHXH;
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                }
                #endregion CN_BODY
                stopwatch2.Stop();
                this.Log("Stop CN_BODY");      
                
                Response.response_INFO response_INFO = new Response.response_INFO();
                // The insert receives the three objects together with ApplicationCode,
                // MaTinhThanhSoYTe, token and the route text. An exception from it reaches the
                // outer catch and answers 500.
                List<string> vs = await _DataAction.PHRDHTH_HSSK_CN.InsertHSSK_CNSAsync(LINK_HSSK_CN, CN, CN_BODY,ApplicationCode, MaTinhThanhSoYTe, token, "API/EHR/SaveHSSK_CNAsync");               
                // A null or empty list is taken as a failed insert and answers 500.
                if (vs==null || vs.Count == 0)
                {
                    var error = new Exception("SQL: Insert failed");
                    this.LogError(error);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, error);
                }
                else
                {
                    // On success the list is wrapped in response_INFO.INFO, whereas the birth
                    // record action returns the bare list.
                    response_INFO.INFO = vs;
                    return Request.CreateResponse(HttpStatusCode.OK, response_INFO);
                }

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }

           
        }

        /// <summary>
        /// Builds a temporary newborn record and a birth record from the posted
        /// PHR_HSSK_TT_LUC_SINH and passes both to one InsertHSSK_TT_LUC_SINHSAsync call, answering
        /// 200 with its list of strings. Either part may be absent, and then its object goes to the
        /// insert as constructed. When a part is present, a missing HOSOSUCKHOEID, or a missing
        /// NHOMMAU for the newborn, answers 400 before any insert.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_TT_LUC_SINHAsync")]
        [System.Web.Http.Description.ResponseType(typeof(EHR.DataService.HSSK_TT_LUC_SINH))]
        public async Task<HttpResponseMessage> SaveHSSK_TT_LUC_SINHAsync(
           [FromUri] string token,
           [FromUri] string ApplicationCode,
           [FromUri] string MaTinhThanhSoYTe,
           [FromBody] PHR_HSSK_TT_LUC_SINH data
            )
        {
            try
            {

                // A bad token answers 400 without a log entry, before anything is read from the
                // body.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var error = new Exception("token không hợp lệ");
                    return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                }

                // Filled only when the body holds a newborn block; otherwise it is sent to the
                // insert as constructed.
                EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH BE_MOI_SINH = new EHR.DataService.HSSK_TAM_THOI_BE_MOI_SINH();

                #region HSSK_TAM_THOI_BE_MOI_SINH
                try
                {
                    // A null body makes this read throw, and the catch answers 500.
                    if (data.HSSK_TAM_THOI_BE_MOI_SINH != null)
                    {
                        // The newborn's HOSOSUCKHOEID is read from the birth record, not from the
                        // newborn block. If the newborn block is sent without HSSK_TT_LUC_SINH,
                        // this read throws and the catch answers 500.
                        var HOSOSUCKHOEID = data.HSSK_TT_LUC_SINH.HOSOSUCKHOEID + "";
                        if (HOSOSUCKHOEID.IsNullOrEmpty())
                        {
                            var error = new Exception("HOSOSUCKHOEID is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            BE_MOI_SINH.HOSOSUCKHOEID = HOSOSUCKHOEID;
                        }

                        // All newborn fields except NHOMMAU are optional and are stored as empty
                        // strings when null.
                        var THONGTINBEMOISINHID = data.HSSK_TAM_THOI_BE_MOI_SINH.THONGTINBEMOISINHID + "";
                        BE_MOI_SINH.THONGTINBEMOISINHID = THONGTINBEMOISINHID;

                        var IDGUARDIAN_BEMOISINH = data.HSSK_TAM_THOI_BE_MOI_SINH.IDGUARDIAN_BEMOISINH + "";
                        BE_MOI_SINH.IDGUARDIAN_BEMOISINH = IDGUARDIAN_BEMOISINH;

                        var MAGIAYRATBU = data.HSSK_TAM_THOI_BE_MOI_SINH.MAGIAYRATBU + "";
                        BE_MOI_SINH.MAGIAYRATBU = MAGIAYRATBU;

                        var MAHOSOMOISINH = data.HSSK_TAM_THOI_BE_MOI_SINH.MAHOSOMOISINH + "";
                        BE_MOI_SINH.MAHOSOMOISINH = MAHOSOMOISINH;

                        var MADIEMTIEMCHUNG = data.HSSK_TAM_THOI_BE_MOI_SINH.MADIEMTIEMCHUNG + "";
                        BE_MOI_SINH.MADIEMTIEMCHUNG = MADIEMTIEMCHUNG;

                        var SOTHETIEMCHUNGNHI = data.HSSK_TAM_THOI_BE_MOI_SINH.SOTHETIEMCHUNGNHI + "";
                        BE_MOI_SINH.SOTHETIEMCHUNGNHI = SOTHETIEMCHUNGNHI;

                        var NGAYNHAPVIEN = data.HSSK_TAM_THOI_BE_MOI_SINH.NGAYNHAPVIEN + "";
                        BE_MOI_SINH.NGAYNHAPVIEN = NGAYNHAPVIEN;

                        var NGAYRAVIEN = data.HSSK_TAM_THOI_BE_MOI_SINH.NGAYRAVIEN + "";
                       
                        BE_MOI_SINH.NGAYRAVIEN = NGAYRAVIEN;

                        var DIACHILAY = data.HSSK_TAM_THOI_BE_MOI_SINH.DIACHILAY + "";
                        BE_MOI_SINH.DIACHILAY = DIACHILAY;

                        // NHOMMAU is tested as sent, so null and empty are both refused.
                        if (data.HSSK_TAM_THOI_BE_MOI_SINH.NHOMMAU.IsNullOrEmpty())
                        {
                            var error = new Exception("NHOMMAU is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            BE_MOI_SINH.NHOMMAU = data.HSSK_TAM_THOI_BE_MOI_SINH.NHOMMAU;
                        }

                        var CHIEUCAO = data.HSSK_TAM_THOI_BE_MOI_SINH.CHIEUCAO + "";
                        BE_MOI_SINH.CHIEUCAO = CHIEUCAO;

                        var CANNANG = data.HSSK_TAM_THOI_BE_MOI_SINH.CANNANG + "";
                        BE_MOI_SINH.CANNANG = CANNANG;

                        var VONGDAUBETOTNHAT = data.HSSK_TAM_THOI_BE_MOI_SINH.VONGDAUBETOTNHAT + "";
                        BE_MOI_SINH.VONGDAUBETOTNHAT = VONGDAUBETOTNHAT;

                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                }
                #endregion HSSK_TAM_THOI_BE_MOI_SINH

                // The type here is the Cda2Fhir birth model chosen by the using alias at the top.
                // The local variable shares its name, and member access below goes through the
                // variable.
                HSSK_TT_LUC_SINH HSSK_TT_LUC_SINH = new HSSK_TT_LUC_SINH();

                #region HSSK_TT_LUC_SINH
                try
                {
                    // Optional block. Every field except HOSOSUCKHOEID may be empty and is stored
                    // as an empty string when null.
                    if (data.HSSK_TT_LUC_SINH != null)
                    {
                        var HOSOSUCKHOEID = data.HSSK_TT_LUC_SINH.HOSOSUCKHOEID + "";
                        if (HOSOSUCKHOEID.IsNullOrEmpty())
                        {
                            var error = new Exception("HOSOSUCKHOEID is required");
                            this.LogError(error);
                            return Request.CreateResponse(HttpStatusCode.BadRequest, error);
                        }
                        else
                        {
                            HSSK_TT_LUC_SINH.HOSOSUCKHOEID = HOSOSUCKHOEID;
                        }

                        var MAHOSO = data.HSSK_TT_LUC_SINH.MAHOSO + "";
                        HSSK_TT_LUC_SINH.MAHOSO = MAHOSO;

                        var MATHETIEM = data.HSSK_TT_LUC_SINH.MATHETIEM + "";
                        HSSK_TT_LUC_SINH.MATHETIEM = MATHETIEM;

                        var TINHHINHLUCSINH = data.HSSK_TT_LUC_SINH.TINHHINHLUCSINH + "";
                        HSSK_TT_LUC_SINH.TINHHINHLUCSINH = TINHHINHLUCSINH;

                        var DIEMLUCSINHPHUTRACH = data.HSSK_TT_LUC_SINH.DIEMLUCSINHPHUTRACH + "";
                        HSSK_TT_LUC_SINH.DIEMLUCSINHPHUTRACH = DIEMLUCSINHPHUTRACH;

                        var KETQUAAPGAR5P = data.HSSK_TT_LUC_SINH.KETQUAAPGAR5P + "";
                        HSSK_TT_LUC_SINH.KETQUAAPGAR5P = KETQUAAPGAR5P;

                        var KETQUAAPGAR10P = data.HSSK_TT_LUC_SINH.KETQUAAPGAR10P + "";
                        HSSK_TT_LUC_SINH.KETQUAAPGAR10P = KETQUAAPGAR10P;

                        var NGUYENHOPBIENPHAPTHO = data.HSSK_TT_LUC_SINH.NGUYENHOPBIENPHAPTHO + "";
                        HSSK_TT_LUC_SINH.NGUYENHOPBIENPHAPTHO = NGUYENHOPBIENPHAPTHO;

                        var NGAYTIEMMUIHEPB = data.HSSK_TT_LUC_SINH.NGAYTIEMMUIHEPB + "";
                        HSSK_TT_LUC_SINH.NGAYTIEMMUIHEPB = NGAYTIEMMUIHEPB;

                        var GHICHU = data.HSSK_TT_LUC_SINH.GHICHU + "";
                        HSSK_TT_LUC_SINH.GHICHU = GHICHU;

                        var ID_CANBO_DUYET = data.HSSK_TT_LUC_SINH.ID_CANBO_DUYET + "";
                        HSSK_TT_LUC_SINH.ID_CANBO_DUYET = ID_CANBO_DUYET;
                        
                        var THOIGIANDUYET = data.HSSK_TT_LUC_SINH.THOIGIANDUYET + "";
                        HSSK_TT_LUC_SINH.THOIGIANDUYET = THOIGIANDUYET;

                        var ID_CANBO_XAC_NHAN = data.HSSK_TT_LUC_SINH.ID_CANBO_XAC_NHAN + "";
                        HSSK_TT_LUC_SINH.ID_CANBO_XAC_NHAN = ID_CANBO_XAC_NHAN;

                        var THOIGIAN_XAC_NHAN = data.HSSK_TT_LUC_SINH.THOIGIAN_XAC_NHAN + "";
                        HSSK_TT_LUC_SINH.THOIGIAN_XAC_NHAN = THOIGIAN_XAC_NHAN;
                    }

                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
                }
                #endregion HSSK_TT_LUC_SINH

                // Any exception from the insert answers 500 through the outer catch.
                List<string> vs = await _DataAction.PHRDHTH_HSSK_TT_LUC_SINH.InsertHSSK_TT_LUC_SINHSAsync(BE_MOI_SINH, HSSK_TT_LUC_SINH, ApplicationCode, MaTinhThanhSoYTe, token, "API/EHR/SaveHSSK_TT_LUC_SINHAsync");

                // A null or empty result counts as a failed insert and answers 500.
                if (vs == null || vs.Count == 0)
                {
                    var error = new Exception("SQL: Insert failed");
                    this.LogError(error);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, error);
                }

                // The list goes back bare with 200.
                return Request.CreateResponse(HttpStatusCode.OK, vs);

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }


        }

    }
}
