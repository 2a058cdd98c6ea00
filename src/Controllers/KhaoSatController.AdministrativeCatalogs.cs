/*
 * Serves GET endpoints that return reference catalogs for one health department, picked by
 * MaTinhThanhSoYTe: provinces, districts, wards, quarantine locations, genders and ethnic groups.
 * Each single-level endpoint builds a fresh EHRController, resolves a connection string, opens
 * EHREntities and asks the generic LoadDanhMuc for the whole list. A null or empty list comes back
 * as 200 with a DBNull body, and a failure comes back as 400 with an Exception body. The district
 * and ward overloads that take MaTinhThanh do more: they check the token, look in a cache keyed by
 * the codes, and on a miss call the unfiltered overload in-process. They then deserialize its
 * JSON, filter it, cache the result and write a Tracking record in their finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using Inventec.Token.Core;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;

using MDB;
using Spark.Models;
using Spark.Service;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        #region Danh mục khảo sát
        /// <summary>
        /// Returns the full province catalog for the department; it uses the same resolve, load and
        /// wrap pattern as the other unfiltered endpoints below.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMTinhThanh")]
        [ResponseType(typeof(List<TINH>))]
        public HttpResponseMessage LoadDMTinhThanh_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe)
        {
            // The connection-string lookup sits before the try, so an exception thrown here does
            // not become the 400 response built in the catch below.
            var ehrController = new EHRController();
            var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                Exception e = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            try
            {
                using (EHREntities db = new EHREntities(connectionString))
                {
                    // The result is cast with "as", so any result that is not a List<TINH> becomes
                    // null and is handled like an empty catalog.
                    List<TINH> listResult = ehrController.LoadDanhMuc<TINH>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<TINH>;
                    if (listResult == null || listResult.Count == 0)
                    {
                        // An empty catalog is sent as a DBNull body rather than an empty array, so
                        // callers must treat that body as "no data".
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, listResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The new exception carries only the original message plus context; the full
                // original exception is kept only in the log entry written just above.
                Exception e = new Exception(ex.Message + "\nKhông load đươc danh mục tỉnh thành của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
        }

        /// <summary>
        /// Returns every district of the department without filtering. The filtered overload below
        /// calls it in-process and parses its JSON body, so a change to its response shape breaks
        /// that overload.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuanHuyen")]
        [ResponseType(typeof(List<QUAN_HUYEN>))]
        public HttpResponseMessage LoadDMQuanHuyen_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe)
        {
            // Unlike the province endpoint, the connection lookup is inside the try, so errors
            // thrown there are also caught and returned as 400.
            try
            {
                var ehrController = new EHRController();
                var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception e2 = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(e2);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, e2);
                }
                using (EHREntities db = new EHREntities(connectionString))
                {
                    List<QUAN_HUYEN> listResult = ehrController.LoadDanhMuc<QUAN_HUYEN>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<QUAN_HUYEN>;
                    if (listResult == null || listResult.Count == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, listResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message
                    + "\nKhông load đươc danh mục quận huyện của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
        }

        /// <summary>
        /// Returns the districts of one province. It shares its route with the three-parameter
        /// overload, and the extra MaTinhThanh query parameter is what tells the two apart.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuanHuyen")]
        [ResponseType(typeof(List<QUAN_HUYEN>))]
        public HttpResponseMessage LoadDMQuanHuyen_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaTinhThanh)
        {
            var ehrController = new EHRController();
            // The session id serves only to tag the start log line of this call.
            var sessionId = Guid.NewGuid().ToString();
            // This check runs before the try, so a request rejected here never reaches the finally
            // block and writes no Tracking record.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var excep = new Exception("MaTinhThanh is null");
                this.LogError(excep);
                return Request.CreateResponse(HttpStatusCode.BadRequest, excep);
            }

            try
            {
                var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception e2 = new Exception("Chưa cấu hình EHR cho sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(e2);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, e2);
                }

                // The token is checked explicitly only in this filtered path; the unfiltered
                // overload hands the token on to LoadDanhMuc instead.
                if (!ehrController.TokenIsValid(token, ApplicationCode))
                {
                    var exp1 = new Exception("token không hợp lệ");
                    this.LogError(exp1);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, exp1);
                }

                // The cache key combines both codes. For example, MaTinhThanh "01" with
                // MaTinhThanhSoYTe "79" gives "QUAN_HUYEN_01_79".
                string key = "QUAN_HUYEN_" + MaTinhThanh + "_" + MaTinhThanhSoYTe;

                MDB.ExceptionExtend.Log(this, "Start LoadDanhMuc of QUAN_HUYEN: '" + sessionId + "'");

                List<QUAN_HUYEN> listResult = new List<QUAN_HUYEN>();
                // The empty list created on the line above is replaced at once. A cache entry that
                // is not a List<QUAN_HUYEN> becomes null through "as" and counts as a miss.
                listResult = ehrController.LoadCache<QUAN_HUYEN>(key, MaTinhThanhSoYTe) as List<QUAN_HUYEN>;
                // An empty cached list also counts as a miss, so a province with no districts
                // triggers the full reload on every request.
                if (listResult == null || listResult.Count == 0)
                {
                    // With three arguments, overload resolution picks the unfiltered method, which
                    // returns a complete HttpResponseMessage and not a list; the list is therefore
                    // read back from its content.
                    var rsm = LoadDMQuanHuyen_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                    if (rsm.IsSuccessStatusCode)
                    {
                        // .Result blocks the request thread until the body string has been read.
                        var cnt = rsm.Content.ReadAsStringAsync().Result;
                        // If the inner call answered with its DBNull body, this does not produce a
                        // list with items, and control falls through to the DBNull response at the
                        // end of this branch.
                        var dt = JsonConvert.DeserializeObject<List<QUAN_HUYEN>>(cnt);
                        if (dt != null && dt.Count > 0)
                        {
                            // The province filter is an exact, case-sensitive string comparison on
                            // MA_TINH, so codes that differ only in padding or case do not match.
                            listResult = dt.Where(w => w.MA_TINH == MaTinhThanh).ToList();
                            // The filtered list is cached even when it is empty, but as noted
                            // above an empty entry is never served from the cache.
                            ehrController.AddCache<List<EHR.DataService.QUAN_HUYEN>>(listResult, key, MaTinhThanhSoYTe);
                            return Request.CreateResponse(HttpStatusCode.OK, listResult);
                        }
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    // On a non-success status, the inner 400 response, exception body included, is
                    // passed back to the caller unchanged.
                    return rsm;
                }

                return Request.CreateResponse(HttpStatusCode.OK, listResult);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message
                    + "\nKhông load đươc danh mục quận huyện của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            finally
            {
                // This block runs after every return inside the try, including the error response
                // from the catch, so each call that passed the MaTinhThanh check is tracked.
                string sToken = "";
                // When the token appears in the static TokenList, the serialized token object is
                // recorded as the user instead of the raw token string.
                if (token.IsNotNullAndNotEmpty() && EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                {
                    try
                    {
                        // Any exception from the lookup or the serialization is swallowed below,
                        // so a tracking record is still written with the raw token.
                        var aToken = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (aToken != null)
                        {
                            sToken = Newtonsoft.Json.JsonConvert.SerializeObject(aToken);
                        }
                    }
                    catch (Exception)
                    {
                    }

                }

                Tracking track = new Tracking();
                // When no token object was found, User is the raw token with a prefix; for
                // example, token "abc" gives "token: abc".
                track.User = sToken.IsNullOrEmpty() ? "token: " + token : sToken;
                track.Table = "QUAN_HUYEN";
                track.NoiDung = "LoadDanhMuc: QUAN_HUYEN";
                // The note is built from static EHRController fields and ApplicationCode, not from
                // the per-department connection string used above.
                track.GhiChu = "Of Host: " + EHRController.EHRHost + ";database:" + EHRController.EHRDatabase + ";user:" + EHRController.EHRUserID + ";ApplicationCode=" + ApplicationCode;
                track.Computer = ehrController.getHost();
                track.Ngay = DateTime.Now;
                // The save is neither awaited nor checked here, so the response does not depend on
                // whether tracking succeeds.
                ehrController.SaveTrackingAsync(track);
            }
        }
        #endregion Danh mục khảo sát

        #region PHUONG_XA
        /// <summary>
        /// Returns every ward of the department without filtering; the filtered overload below
        /// calls it and parses its JSON body.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMPhuongXa")]
        [ResponseType(typeof(List<PHUONG_XA>))]
        public HttpResponseMessage LoadDMPhuongXa_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe)
        {
            try
            {
                var ehrController = new EHRController();
                var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception e2 = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(e2);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, e2);
                }
                using (EHREntities db = new EHREntities(connectionString))
                {
                    List<PHUONG_XA> listResult = ehrController.LoadDanhMuc<PHUONG_XA>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<PHUONG_XA>;
                    if (listResult == null || listResult.Count == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, listResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message
                    + "\nKhông load đươc danh mục phường xã của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
        }

        /// <summary>
        /// Returns the wards of one province, optionally narrowed to one district when MaQuanHuyen
        /// is given; it shares its route with the three-parameter overload.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMPhuongXa")]
        [ResponseType(typeof(List<PHUONG_XA>))]
        public HttpResponseMessage LoadDMPhuongXa_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaTinhThanh
            , [FromUri]string MaQuanHuyen)
        {
            // As in the district overload, the session id only tags the start log line, and the
            // empty-province rejection below happens before the try, so no tracking is written for
            // it.
            var sessionId = Guid.NewGuid().ToString();
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var excep = new Exception("MaTinhThanh đang rỗng");
                this.LogError(excep);
                return Request.CreateResponse(HttpStatusCode.BadRequest, excep);
            }

            var ehrController = new EHRController();
            try
            {
                var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception e2 = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(e2);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, e2);
                }

                if (!ehrController.TokenIsValid(token, ApplicationCode))
                {
                    var exp1 = new Exception("token không hợp lệ");
                    this.LogError(exp1);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, exp1);
                }

                // MaQuanHuyen is part of the key even when it is empty. For example, "01", no
                // district and "79" give "PHUONG_XA_01__79", so province-wide and district-level
                // results are cached separately.
                string key = "PHUONG_XA_" + MaTinhThanh + "_" + MaQuanHuyen + "_" + MaTinhThanhSoYTe;

                MDB.ExceptionExtend.Log(this, "Start LoadDanhMuc of PHUONG_XA: '" + sessionId + "'");

                List<EHR.DataService.PHUONG_XA> listResult = new List<EHR.DataService.PHUONG_XA>();
                listResult = ehrController.LoadCache<EHR.DataService.PHUONG_XA>(key, MaTinhThanhSoYTe) as List<EHR.DataService.PHUONG_XA>;
                // A null or empty cache entry counts as a miss and triggers the full ward load
                // through the unfiltered overload.
                if (listResult == null || listResult.Count == 0)
                {
                    // Three arguments select the unfiltered overload, whose HttpResponseMessage
                    // body is read and parsed on the next lines.
                    var rsm = LoadDMPhuongXa_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                    if (rsm.IsSuccessStatusCode)
                    {
                        var cnt = rsm.Content.ReadAsStringAsync().Result;
                        var dt = JsonConvert.DeserializeObject<List<PHUONG_XA>>(cnt);
                        if (dt != null && dt.Count > 0)
                        {
                            // Wards are first narrowed by province with an exact MA_TINH
                            // comparison.
                            listResult = dt.Where(w => w.MA_TINH == MaTinhThanh).ToList();

                            // The district filter applies only when MaQuanHuyen is non-empty;
                            // otherwise the province-wide list is cached and returned below.
                            if (MaQuanHuyen.IsNotNullAndNotEmpty())
                            {
                                // If no ward matches the province, the response is a DBNull body
                                // and nothing is cached.
                                if (listResult == null || listResult.Count == 0)
                                {
                                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                                }
                                var listResult2 = listResult.Where(x => x.MA_QUAN == MaQuanHuyen).ToList();
                                // Only the district-filtered list is cached under this key, which
                                // matches the key's MaQuanHuyen part.
                                ehrController.AddCache<List<EHR.DataService.PHUONG_XA>>(listResult2, key, MaTinhThanhSoYTe);
                                return Request.CreateResponse(HttpStatusCode.OK, listResult2);
                            }

                            ehrController.AddCache<List<EHR.DataService.PHUONG_XA>>(listResult, key, MaTinhThanhSoYTe);
                            return Request.CreateResponse(HttpStatusCode.OK, listResult);
                        }
                        // When the full ward list is empty or unparsable, this overload answers
                        // 400 with the parsed value as the body, whereas the district overload
                        // answers 200 with DBNull in the same case.
                        return Request.CreateResponse(HttpStatusCode.BadRequest, dt);
                    }
                    return rsm;
                }

                return Request.CreateResponse(HttpStatusCode.OK, listResult);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message
                    + "\nKhông load đươc danh mục phường xã của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            finally
            {
                // The finally block follows the same tracking steps as the district overload, with
                // the table recorded as PHUONG_XA.
                string sToken = "";
                if (token.IsNotNullAndNotEmpty() && EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                {
                    try
                    {
                        var aToken = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (aToken != null)
                        {
                            sToken = Newtonsoft.Json.JsonConvert.SerializeObject(aToken);
                        }
                    }
                    catch (Exception)
                    {
                    }

                }

                Tracking track = new Tracking();
                track.User = sToken.IsNullOrEmpty() ? "token: " + token : sToken;
                track.Table = "PHUONG_XA";
                track.NoiDung = "LoadDanhMuc: PHUONG_XA";
                track.GhiChu = "Of Host: " + EHRController.EHRHost + ";database:" + EHRController.EHRDatabase + ";user:" + EHRController.EHRUserID + ";ApplicationCode=" + ApplicationCode;
                track.Computer = ehrController.getHost();
                track.Ngay = DateTime.Now;
                ehrController.SaveTrackingAsync(track);
            }
        }
        #endregion

        #region DIA_DIEM_CACH_LY
        /// <summary>
        /// Returns the quarantine-location catalog, following the same resolve, load and wrap steps
        /// as the province endpoint.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMDiaDiemCachLy")]
        [ResponseType(typeof(List<DiaDiemCachLy>))]
        public HttpResponseMessage LoadDMDiaDiemCachLy_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe)
        {
            var ehrController = new EHRController();
            // This endpoint resolves the PHR connection string, not the EHR one, yet opens an
            // EHREntities context on it. As with provinces, the lookup runs outside the try, so
            // its exceptions are not turned into a 400 response.
            var connectionString = ehrController.GetConnectionStringPHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                Exception e = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            try
            {
                using (EHREntities db = new EHREntities(connectionString))
                {
                    // The "as" cast means any result that is not a List<DiaDiemCachLy> is reported
                    // as an empty catalog.
                    List<DiaDiemCachLy> listResult = ehrController.LoadDanhMuc<DiaDiemCachLy>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<DiaDiemCachLy>;
                    if (listResult == null || listResult.Count == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, listResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message + "\nKhông load đươc danh mục tỉnh thành của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
        }
        #endregion DIA_DIEM_CACH_LY

        #region GIOI_TINH
        /// <summary>
        /// Returns the gender catalog through LoadDanhMuc on the EHR connection; an empty list
        /// gives 200 with DBNull and an error gives 400.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMGioiTinh")]
        [ResponseType(typeof(List<GIOI_TINH>))]
        public HttpResponseMessage LoadDMGioiTinh_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe)
        {
            try
            {
                var ehrController = new EHRController();
                // The connection lookup is inside the try here, so its exceptions are logged and
                // returned as 400 with context added.
                var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception e2 = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(e2);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, e2);
                }
                using (EHREntities db = new EHREntities(connectionString))
                {
                    List<GIOI_TINH> listResult = ehrController.LoadDanhMuc<GIOI_TINH>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<GIOI_TINH>;
                    if (listResult == null || listResult.Count == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, listResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message
                    + "\nKhông load đươc danh mục giới tính của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
        }
        #endregion GIOI_TINH

        #region DAN_TOC
        /// <summary>
        /// Returns the ethnic-group catalog, built the same way as the gender endpoint from the
        /// department's EHR database.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMDanToc")]
        [ResponseType(typeof(List<DAN_TOC>))]
        public HttpResponseMessage LoadDMDanToc_KS([FromUri]string token,
            [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe)
        {
            try
            {
                var ehrController = new EHRController();
                var connectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception e2 = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(e2);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, e2);
                }
                using (EHREntities db = new EHREntities(connectionString))
                {
                    // As in the other endpoints, a result that is not a List<DAN_TOC> is treated
                    // as empty because of the "as" cast.
                    List<DAN_TOC> listResult = ehrController.LoadDanhMuc<DAN_TOC>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<DAN_TOC>;
                    if (listResult == null || listResult.Count == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }

                    return Request.CreateResponse(HttpStatusCode.OK, listResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                Exception e = new Exception(ex.Message
                    + "\nKhông load đươc danh mục dân tộc của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
        }
        #endregion DAN_TOC
    }
}
