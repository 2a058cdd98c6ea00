using Cda2Fhir.Core.Extension;
using EHR.DataService;
using MDB;
using Newtonsoft.Json;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Spark.Controllers
{
	public partial class KhaoSatController : ApiController
	{
        async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMPhuongXa_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaTinhThanh, string MaQuanHuyen)
        {
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var ex = new Exception("MaTinhThanh đang rỗng");
                this.LogError(ex);
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
            }
            EHRController ehrCtrl = new EHRController();
            var logId = Guid.NewGuid().ToString();
            try
            {
                var connectionString = ehrCtrl.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(ex);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
                }
                
                var key = "PHUONG_XA_" + MaTinhThanh + "_" + MaQuanHuyen + "_" + MaTinhThanhSoYTe;
                this.Log("Start LoadDanhMuc of PHUONG_XA: '" + logId + "'");
                List<PHUONG_XA> lsPX = new List<PHUONG_XA>();
                // The cache key carries province, district and department, so each filter
                // combination is cached separately; an empty district yields a key ending "__"
                // plus the department code, distinct from any district-specific key.
                lsPX = ehrCtrl.LoadCache<PHUONG_XA>(key, MaTinhThanhSoYTe) as List<PHUONG_XA>;
                // A cached empty list counts as a miss, so a combination that legitimately has no
                // wards reloads the full list on every call.
                if (lsPX == null || lsPX.Count == 0)
                {
                    // Fetches the department's whole ward list unfiltered; province and district
                    // filtering happens below, in memory.
                    var rs = LoadDMPhuongXa_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                    if (rs.IsSuccessStatusCode == true)
                    {
                        // Blocks on the response body with .Result inside an async method; this
                        // method contains no await, so it runs synchronously throughout.
                        var result = rs.Content.ReadAsStringAsync().Result;
                        var ls = JsonConvert.DeserializeObject<List<PHUONG_XA>>(result);
                        if (ls != null && ls.Count > 0)
                        {
                            // Province filter always applies; the district filter applies only
                            // when MaQuanHuyen is non-empty.
                            lsPX = ls.Where(p => p.MA_TINH == MaTinhThanh).ToList();
                            if (MaQuanHuyen.IsNotNullAndNotEmpty())
                            {
                                // When a district is requested but the province matches nothing,
                                // the response is OK with DBNull and nothing is cached, so the
                                // next call retries the load.
                                if (lsPX == null || lsPX.Count == 0)
                                {
                                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                                }
                                else
                                {
                                    var frsLsPX = lsPX.Where(p => p.MA_HUYEN == MaQuanHuyen).ToList();
                                    // The district-filtered list is cached even when it is empty,
                                    // but the empty-list check above treats it as a miss on later
                                    // reads.
                                    ehrCtrl.AddCache(frsLsPX, key, MaTinhThanhSoYTe);
                                    return Request.CreateResponse(HttpStatusCode.OK, frsLsPX);
                                }
                            }
                            else
                            {
                                ehrCtrl.AddCache(lsPX, key, MaTinhThanhSoYTe);
                                return Request.CreateResponse(HttpStatusCode.OK, lsPX);
                            }
                        }
                        else
                        {
                            // An empty or null deserialized list is reported as BadRequest, unlike
                            // the OK-with-DBNull returned for an unmatched province.
                            return Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value);
                        }
                    }
                }
                // Reached on a cache hit, or when the reload returned a non-success status; in the
                // latter case lsPX is the null or empty value from the cache lookup and goes out
                // as OK.
                return Request.CreateResponse(HttpStatusCode.OK, lsPX);

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var exceptionAll = new Exception(ex.ToString() + "\nKhông load đươc danh mục phường xã của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exceptionAll);
            }
            finally
            {
                var user = "";
                // The finally block records a tracking entry on every exit after the province
                // check, including early BadRequest returns and caught exceptions.
                if (token.IsNotNullAndNotEmpty() && (EHRController.TokenList != null && EHRController.TokenList.Count > 0))
                {
                    try
                    {
                        // Lookup failures are swallowed so that auditing never replaces the
                        // response already chosen.
                        var userData = EHRController.TokenList.Where(s => s.TokenCode == token).FirstOrDefault();
                        if (userData != null)
                        {
                            user = JsonConvert.SerializeObject(userData);
                        }
                        userData = null;
                    }
                    catch
                    {

                    }
                }
                // When no token entry matches, the raw token is stored as the user. Table and
                // NoiDung name QUAN_HUYEN even though this method loads PHUONG_XA.
                var rsTracking = new Tracking()
                {
                    User = user.IsNullOrEmpty() ? "token: " + token : user,
                    Table = "QUAN_HUYEN",
                    NoiDung = "LoadDanhMuc: QUAN_HUYEN",
                    GhiChu = "Of Host: " + EHRController.EHRHost + ";database:" + EHRController.EHRDatabase + ";user:" + EHRController.EHRUserID + ";ApplicationCode=" + ApplicationCode,
                    Computer = ehrCtrl.getHost(),
                    Ngay = DateTime.Now
                };
                // Not awaited; the response does not wait for the tracking save to finish.
                ehrCtrl.SaveTrackingAsync(rsTracking);
                user = null;
                rsTracking = null;

            }
        }

        async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMDanToc_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            EHRController ehrCtrl = new EHRController();
            try
            {
                var connectionString = ehrCtrl.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(ex);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
                }
                else
                {
                    using (EHREntities ehr = new EHREntities(connectionString))
                    {
                        // A null result, either from LoadDanhMuc or from the cast when the result
                        // is not a List<DAN_TOC>, is answered as OK with DBNull rather than as an
                        // error.
                        var ls = ehrCtrl.LoadDanhMuc<DAN_TOC>(ehr, token, ApplicationCode, MaTinhThanhSoYTe) as List<DAN_TOC>;
                        if (ls == null)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                        }
                        else
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, ls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The full exception text, stack included, is wrapped with the department code and
                // returned in the BadRequest body.
                var exceptionAll = new Exception(ex.ToString() + "\nKhông load đươc danh mục dân tộc của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exceptionAll);
            }
        }

        async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMCSKCB_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            EHRController ehrCtrl = new EHRController();
            try
            {
                var connectionString = ehrCtrl.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(ex);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
                }
                else
                {
                    using (EHREntities ehr = new EHREntities(connectionString))
                    {
                        // Same pattern as the ethnic-group list: a null or non-List<CSKCB> result
                        // becomes OK with DBNull, and the context is disposed before the response
                        // body is serialized.
                        var ls = ehrCtrl.LoadDanhMuc<CSKCB>(ehr, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                        if (ls == null)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                        }
                        else
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, ls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var exceptionAll = new Exception(ex.ToString() + "\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exceptionAll);
            }
        }
    }
}
