/*
 * Serves a health department's district and ward lookup lists over Web API GET routes, creating a
 * fresh EHRController for each request to look up the connection string, check tokens, cache lists
 * and record tracking. The filtered actions check the province code, the department's connection
 * string and the token, then read a cache keyed by the filter codes. On a miss they call the
 * unfiltered loader directly, parse its JSON body back into the full list, filter it, cache it and
 * return it. The unfiltered ward action opens the department database and returns LoadDanhMuc's
 * list as it is. Both filtered actions write a tracking record in their finally blocks.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using Hl7.Fhir.ElementModel;
using Hl7.Fhir.Utility;
using Hl7.Fhir.Validation;
using Inventec.Token.Core;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        /// <summary>
        /// Runs instead of the three-parameter action when the query also carries MaTinhThanh, because Web
        /// API prefers the action whose parameters are all matched.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuanHuyenAsync")]
        [Route("api/LoadDMQuanHuyen_KS")]
        [ResponseType(typeof(List<QUAN_HUYEN>))]
        public async Task<HttpResponseMessage> LoadDMQuanHuyen_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaTinhThanh)
        {
            // sessionId only tags the start log entry so that separate requests can be told apart;
            // here it is logged after every check has passed, so rejected calls leave no start
            // entry.
            string sessionId = Guid.NewGuid().ToString();
            // This check sits before the try, so a missing province code returns 400 without the
            // finally block's tracking record; an empty string is rejected the same as null.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var MaTinhThanhNULL = new Exception("MaTinhThanh is null");
                MDB.ExceptionExtend.LogError(this, MaTinhThanhNULL, "LoadDMQuanHuyen_KSAsync");
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, MaTinhThanhNULL));
            }
            // Declared outside the try so that the finally block can reuse it for getHost and
            // SaveTrackingAsync.
            EHRController ehrController = new EHRController();
            try
            {
                // An empty connection string means no EHR is configured for the department code,
                // and the call answers 400 before the token is even checked.
                string connection = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connection.IsNullOrEmpty())
                {
                    var CauHinhSoYteNull = new Exception("Chưa cấu hình EHR cho sở y tế '" + MaTinhThanhSoYTe + "'");
                    MDB.ExceptionExtend.LogError(this, CauHinhSoYteNull, "LoadDMQuanHuyen_KSAsync");
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, CauHinhSoYteNull));
                }
                // An invalid token gets 400 rather than 401, and the finally block still records
                // the attempt.
                if (!ehrController.TokenIsValid(token, ApplicationCode))
                {
                    var tokenNotValid = new Exception("token không hợp lệ");
                    MDB.ExceptionExtend.LogError(this, tokenNotValid, "LoadDMQuanHuyen_KSAsync");
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, tokenNotValid));
                }

                // Key example: province P1 with department D1 gives QUAN_HUYEN_P1_D1, so each
                // province and department pair is cached separately.
                string nameCache = "QUAN_HUYEN_" + MaTinhThanh + "_" + MaTinhThanhSoYTe;
                MDB.ExceptionExtend.Log(this, "Start LoadDanhMuc of QUAN_HUYEN: '" + sessionId + "'", "LoadDMQuanHuyen_KSAsync");
                List<EHR.DataService.QUAN_HUYEN> listQUAN_HUYEN = new List<EHR.DataService.QUAN_HUYEN>();
                // The as cast yields null when the cached object is not a List of QUAN_HUYEN,
                // which then counts as a miss.
                listQUAN_HUYEN = ehrController.LoadCache<EHR.DataService.QUAN_HUYEN>(nameCache, MaTinhThanhSoYTe) as List<EHR.DataService.QUAN_HUYEN>;
                // A missing entry and an empty list both count as a miss, so a province whose
                // filtered list came out empty is loaded again on every call.
                if (listQUAN_HUYEN == null || listQUAN_HUYEN.Count == 0)
                {
                    // The unfiltered district loader is called directly and returns an
                    // HttpResponseMessage rather than a list, so its body has to be read back and
                    // parsed.
                    var rs = LoadDMQuanHuyen_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                    if (rs.IsSuccessStatusCode)
                    {
                        // .Result blocks this thread until the body string has been read.
                        var data = rs.Content.ReadAsStringAsync().Result;

                        // Parsing the inner action's JSON restores the full list for the whole
                        // department before it is filtered.
                        var rsList = JsonConvert.DeserializeObject<List<EHR.DataService.QUAN_HUYEN>>(data);
                        if (rsList != null && rsList.Count > 0)
                        {
                            // Only exact, case-sensitive matches on MA_TINH are kept, and the
                            // filtered list is cached even when it is empty.
                            listQUAN_HUYEN = rsList.Where(o => o.MA_TINH == MaTinhThanh).ToList();
                            ehrController.AddCache<List<EHR.DataService.QUAN_HUYEN>>(listQUAN_HUYEN, nameCache, MaTinhThanhSoYTe);
                            return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, listQUAN_HUYEN));
                        }
                        else
                        {
                            // A null or empty department list is answered with 400 and DBNull as
                            // the body.
                            return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value));
                        }
                    }
                    else
                    {
                        // When the inner load fails, its failure is answered as it is.
                        return await Task.FromResult(rs);
                    }
                }
                // Reached only on a cache hit that holds at least one item.
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, listQUAN_HUYEN));
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex, "LoadDMQuanHuyen_KSAsync");
                // The client gets a new exception that carries the original message plus a line
                // naming the department code; the original exception, with its stack, goes only to
                // the log.
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục quận huyện của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, error));
            }
            finally
            {
                // Runs after every return inside the try, including the 400s for missing
                // configuration and bad tokens, so each of those is tracked too.
                string loginname = "";
                // TokenList is static and shared by all requests; the lookup is skipped when the
                // token is empty or the list is null or empty.
                if (token.IsNotNullAndNotEmpty() && EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                {
                    // Any error while searching or serializing is swallowed, so a tracking record
                    // is still written, with the raw token as the user.
                    try
                    {
                        var tokenInfo = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        // The user field gets the whole token entry serialized as JSON, not only a
                        // login name.
                        if (tokenInfo != null) loginname = JsonConvert.SerializeObject(tokenInfo);
                        tokenInfo = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                Tracking track = new Tracking();
                // Example: a token that is not in TokenList gives User as "token: " followed by
                // the token text.
                track.User = loginname.IsNullOrEmpty() ? "token: " + token : loginname;
                track.Table = "QUAN_HUYEN";
                track.NoiDung = "LoadDanhMuc: QUAN_HUYEN";
                // Records the static EHR host, database and user id together with the caller's
                // ApplicationCode.
                track.GhiChu = "Of Host: " + EHRController.EHRHost + ";database:" + EHRController.EHRDatabase + ";user:" + EHRController.EHRUserID + ";ApplicationCode=" + ApplicationCode;
                track.Computer = ehrController.getHost();
                track.Ngay = DateTime.Now;
                // The returned task is not awaited, so the response does not wait for the tracking
                // save.
                ehrController.SaveTrackingAsync(track);
                loginname = null;
                track = null;
            }
        }

        /// <summary>
        /// This overload returns the department's full ward list, with no province or district
        /// filter, straight from LoadDanhMuc. The filtered overload calls it to fill its cache.
        /// Unlike that overload, it does not check the token here and records no tracking.
        /// Shares its route with the next action. This one runs when neither MaTinhThanh nor
        /// MaQuanHuyen is supplied.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMPhuongXaAsync")]
        [Route("api/LoadDMPhuongXa_KS")]
        [ResponseType(typeof(List<PHUONG_XA>))]
        public async Task<HttpResponseMessage> LoadDMPhuongXa_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            EHRController ehrController = new EHRController();
            try
            {
                // Without a configured connection the request ends with 400 before any database is
                // opened.
                string connection = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connection.IsNullOrEmpty())
                {
                    var CauHinhSoYteNull = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    MDB.ExceptionExtend.LogError(this, CauHinhSoYteNull, "LoadDMPhuongXa_KSAsync");
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, CauHinhSoYteNull));
                }
                // The context is disposed whichever return leaves the using block.
                using (EHR.DataService.EHREntities ehrEntities = new EHR.DataService.EHREntities(connection))
                {
                    // LoadDanhMuc receives the context, token and ApplicationCode; the as cast
                    // gives null when it returns anything other than a List of PHUONG_XA.
                    List<EHR.DataService.PHUONG_XA> listPHUONG_XA = ehrController.LoadDanhMuc<EHR.DataService.PHUONG_XA>(ehrEntities, token, ApplicationCode, MaTinhThanhSoYTe) as List<EHR.DataService.PHUONG_XA>;
                    if (listPHUONG_XA == null)
                    {
                        // A null list still answers 200, with DBNull as the body, whereas the
                        // filtered actions answer 400 when the load comes back empty.
                        return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, DBNull.Value));
                    }
                    else
                    {
                        return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, listPHUONG_XA));
                    }
                }
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex, "LoadDMPhuongXa_KSAsync");
                // As with districts, only the message and the department code reach the client;
                // the full exception is logged.
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục phường xã của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, error));
            }
        }

        /// <summary>
        /// This is the same pattern as the district endpoint, but it filters by both province and
        /// district. The start message is logged before validation, so rejected calls also get a
        /// log entry.
        /// Chosen only when both MaTinhThanh and MaQuanHuyen are in the query. Supplying just one
        /// of them leaves this action unmatched, so the three-parameter action above runs and the
        /// extra value is ignored.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMPhuongXaAsync")]
        [Route("api/LoadDMPhuongXa_KS")]
        [ResponseType(typeof(List<PHUONG_XA>))]
        public async Task<HttpResponseMessage> LoadDMPhuongXa_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaTinhThanh, string MaQuanHuyen)
        {
            string sessionId = Guid.NewGuid().ToString();
            MDB.ExceptionExtend.Log(this, "Start LoadDanhMuc of PHUONG_XA: '" + sessionId + "'", "LoadDMPhuongXa_KSAsync");
            // Only MaTinhThanh is checked; a null or empty MaQuanHuyen is not rejected and is
            // compared as it is in the filter below.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var MaTinhThanhNULL = new Exception("MaTinhThanh is null");
                MDB.ExceptionExtend.LogError(this, MaTinhThanhNULL, "LoadDMPhuongXa_KSAsync");
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, MaTinhThanhNULL));
            }

            EHRController ehrController = new EHRController();
            try
            {
                string connection = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connection.IsNullOrEmpty())
                {
                    var CauHinhSoYteNull = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    MDB.ExceptionExtend.LogError(this, CauHinhSoYteNull, "LoadDMPhuongXa_KSAsync");
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, CauHinhSoYteNull));
                }
                if (!ehrController.TokenIsValid(token, ApplicationCode))
                {
                    var tokenNotValid = new Exception("token không hợp lệ");
                    MDB.ExceptionExtend.LogError(this, tokenNotValid, "LoadDMPhuongXa_KSAsync");
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, tokenNotValid));
                }

                // Key example: province P1, district Q1 and department D1 give PHUONG_XA_P1_Q1_D1,
                // so each district has its own entry.
                string nameCache = "PHUONG_XA_" + MaTinhThanh + "_" + MaQuanHuyen + "_" + MaTinhThanhSoYTe;
                List<EHR.DataService.PHUONG_XA> listPHUONG_XA = new List<EHR.DataService.PHUONG_XA>();
                listPHUONG_XA = ehrController.LoadCache<EHR.DataService.PHUONG_XA>(nameCache, MaTinhThanhSoYTe) as List<EHR.DataService.PHUONG_XA>;
                // An empty cached list counts as a miss here too, so an empty filter result is
                // reloaded on every call.
                if (listPHUONG_XA == null || listPHUONG_XA.Count == 0)
                {
                    // Calls the unfiltered ward loader directly and gets an HttpResponseMessage;
                    // its JSON body is parsed back into the department's full ward list.
                    var rs = LoadDMPhuongXa_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                    if (rs.IsSuccessStatusCode)
                    {
                        var data = rs.Content.ReadAsStringAsync().Result;

                        var rsList = JsonConvert.DeserializeObject<List<EHR.DataService.PHUONG_XA>>(data);
                        if (rsList != null && rsList.Count > 0)
                        {
                            // Both codes must match exactly, so a ward with the right district
                            // code but a different province code is dropped.
                            listPHUONG_XA = rsList.Where(o => o.MA_TINH == MaTinhThanh && o.MA_QUAN == MaQuanHuyen).ToList();
                            ehrController.AddCache<List<EHR.DataService.PHUONG_XA>>(listPHUONG_XA, nameCache, MaTinhThanhSoYTe);
                            return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, listPHUONG_XA));
                        }
                        else
                        {
                            // 400 with DBNull when the department's ward list came back null or
                            // empty.
                            return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value));
                        }
                    }
                    else
                    {
                        // As with districts, a failed inner load is answered as it is.
                        return await Task.FromResult(rs);
                    }
                }
                // Reached only on a cache hit that holds at least one ward.
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, listPHUONG_XA));
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex, "LoadDMPhuongXa_KSAsync");
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục phường xã của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, error));
            }
            finally
            {
                // Mirrors the district tracking with PHUONG_XA as the table; it runs for the
                // configuration and token rejections but not for the missing-province one, which
                // returns before the try.
                string loginname = "";
                if (token.IsNotNullAndNotEmpty() && EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                {
                    try
                    {
                        var tokenInfo = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tokenInfo != null) loginname = JsonConvert.SerializeObject(tokenInfo);
                        tokenInfo = null;
                    }
                    catch (Exception)
                    {
                    }
                }

                Tracking track = new Tracking();
                track.User = loginname.IsNullOrEmpty() ? "token: " + token : loginname;
                track.Table = "PHUONG_XA";
                track.NoiDung = "LoadDanhMuc: PHUONG_XA";
                track.GhiChu = "Of Host: " + EHRController.EHRHost + ";database:" + EHRController.EHRDatabase + ";user:" + EHRController.EHRUserID + ";ApplicationCode=" + ApplicationCode;
                track.Computer = ehrController.getHost();
                track.Ngay = DateTime.Now;
                // As in the district endpoint, the save is not awaited.
                ehrController.SaveTrackingAsync(track);
                loginname = null;
                track = null;
            }
        }

    }
}
