/*
 * Exposes HTTP endpoints that read and write personal health record data, each delegating to an
 * EHRController it creates for that request. The two GET record lookups check the token first.
 * They then either query through EHRController or open an EHREntities context for the province's
 * connection string, and afterwards save a Tracking entry built from the static
 * EHRController.TokenList. The POST save endpoints forward token, ApplicationCode, body and
 * province code to the matching EHRController save method and turn its returned list into true or
 * false. The country endpoint loads a catalog through LoadDanhMuc with a per-province context.
 */
using EHR.DataService;
using static EHR.DataService.HSSKProvider;
using Inventec.Core;
using Inventec.Token.Core;
using MDB;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Cda2Fhir.Core.Extension;
using System.Diagnostics;
using Spark.Models;
using System.Web.Http.Results;
namespace Spark.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public partial class KhaoSatController : ApiController
    {
        
        /// <summary>
        /// Returns the HoSo831 records for a registration code in one province. The token check
        /// runs first, and only requests that pass it reach the try/finally, so only they produce a
        /// Tracking entry. Both success and failure inside the try still save tracking, because the
        /// finally runs after the response object has been created.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/GetHoSo831ByMaDangKy")]
        [ResponseType(typeof(List<HoSo831>))]
        public HttpResponseMessage GetHoSo831ByMaDangKy_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromUri]string MaDangKy)
        {

            // Each request builds its own EHRController instance, which serves for the token
            // check, the lookup and the tracking save in this method.
            EHRController controller = new EHRController();
            // An invalid token returns 400 at once with no Tracking record, because the tracking
            // code lives only in the else branch.
            if (!controller.TokenIsValid(token, ApplicationCode))
            {
                Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                // Logged before returning, so rejected tokens still leave an entry in the error
                // log even though no Tracking record is written.
                this.LogError(ex);
                // The response body here is the Exception object itself, not just its message as
                // in the catch block below.
                return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
            }
            else
            {
                try
                {
                    // The province code selects where the lookup runs, and whatever list comes
                    // back, empty included, is sent unchanged with status 200.
                    List<HoSo831> _listData = controller.GetDSHoSo831ByMaDangKy(MaDangKy, MaTinhThanhSoYTe);
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, _listData);
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    // Unlike the token failure, only ex.Message is sent here, which
                    // CreateErrorResponse wraps in an HttpError body.
                    return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
                }
                finally
                {
                    // The caller identity for tracking starts empty and is replaced by the
                    // serialized TokenData for this token when the shared list holds one.
                    string user = "";
                    // TokenList is static on EHRController and so is shared by all requests; the
                    // null and count guards skip the lookup when it holds nothing.
                    if (EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        // Any exception while reading the shared list is swallowed, so the lookup
                        // cannot replace the response already chosen in the try or catch.
                        try
                        {
                            // FirstOrDefault yields null when no entry matches the token, which
                            // leaves user empty and selects the "token: ..." fallback below.
                            TokenData tokenData = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (tokenData != null)
                            {
                                user = JsonConvert.SerializeObject(tokenData);
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        // Example: with no matching TokenData and token "abc", User becomes
                        // "token: abc". NoiDung records the registration code, GhiChu the
                        // application code, and Ngay the local server time from DateTime.Now.
                        Tracking tk = new Tracking
                        {
                            User = user.IsNullOrEmpty() ? "token: " + token : user,
                            Computer = controller.getHost(),
                            NoiDung = "GetHoSo831ByMaDangKy from " + MaDangKy,
                            GhiChu = "ApplicationCode: " + ApplicationCode,
                            Ngay = DateTime.Now
                        };
                        // Building and saving the record sit inside their own empty catch, so a
                        // tracking failure is dropped silently and the caller still gets the
                        // lookup result.
                        controller.SaveTrackingAsync(tk);
                    }
                    catch
                    {
                    } 
                }
            }
        }
        /// <summary>
        /// Returns at most one HoSo831 record, looked up by HSSKCN_ID and wrapped in a list. The
        /// whole else branch is timed with a Stopwatch and logged with start and end messages. It
        /// also saves the same kind of Tracking record as the registration-code lookup.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/GetHoSo831ByHSSKCN_ID")]
        [ResponseType(typeof(List<HoSo831>))]
        public HttpResponseMessage GetHoSo831ByHSSKCN_ID([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromUri]string HSSKCN_ID)
        {

            EHRController controller = new EHRController();
            if (!controller.TokenIsValid(token, ApplicationCode))
            {
                Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                this.LogError(ex);
                return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
            }
            else
            {
                // Started before the try, so the time logged in finally covers the connection
                // lookup, the query and the tracking for every outcome after the token check.
                Stopwatch clockTime = new Stopwatch();
                clockTime.Start();
                try
                {
                    // An empty or missing connection string is treated as an unconfigured
                    // province, and that path returns 400 with a DBNull body rather than an
                    // exception.
                    string connectionString = controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                    if (connectionString.IsNotNullAndNotEmpty())
                    {
                        // The start message is logged only once a connection string exists, while
                        // the end message in finally is logged on every path, including a missing
                        // configuration.
                        this.Log("Start GetHoSo831ByHSSKCN_ID: '" + HSSKCN_ID + "'");

                        // The context is disposed when control leaves the using block, including
                        // through the returns inside it, so both provider calls must finish within
                        // it.
                        using (EHREntities context = new EHREntities(connectionString))
                        {

                            HSSKProvider provider = new HSSKProvider();
                            // new Guid throws for a null or malformed id; the catch below turns
                            // that into a 400 with the exception message.
                            HSSK_CN _data = provider.GetHSSK_CNById(context, new Guid(HSSKCN_ID));

                            // A missing HSSK_CN and a null result from GetHoSo831 both fall
                            // through to the same 200 response with a DBNull body.
                            if (_data != null)
                            {
                                List<HoSo831> _listData = new List<HoSo831>();
                                // GetHoSo831 builds its result from the loaded HSSK_CN using the
                                // same context, which is why it is called before the using block
                                // ends.
                                HSSKProvider.HoSo831 hoSo831 = provider.GetHoSo831(context, _data, null, false, false);
                                if (hoSo831 != null)
                                {
                                    // The single result goes into a list so the response has the
                                    // list shape declared in ResponseType, the same shape the
                                    // registration-code lookup returns.
                                    _listData.Add(hoSo831);
                                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, _listData);
                                }
                            }

                            // The status stays 200 even when nothing was found, so callers must
                            // check the body rather than the status code.
                            return Request.CreateResponse(System.Net.HttpStatusCode.OK, DBNull.Value);

                        }

                    }
                    else
                    {
                        return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value);
                    }


                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    // Exceptions from the configuration lookup, Guid parsing, data access or
                    // mapping all end here as 400 with the message text.
                    return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
                }
                finally
                {
                    // Same tracking sequence as the registration-code endpoint, except that
                    // NoiDung names the HSSKCN_ID.
                    string user = "";
                    if (EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            TokenData tokenData = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (tokenData != null)
                            {
                                user = JsonConvert.SerializeObject(tokenData);
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        Tracking tk = new Tracking
                        {
                            User = user.IsNullOrEmpty() ? "token: " + token : user,
                            Computer = controller.getHost(),
                            NoiDung = "GetHoSo831ByHSSKCN_ID from " + HSSKCN_ID,
                            GhiChu = "ApplicationCode: " + ApplicationCode,
                            Ngay = DateTime.Now
                        };
                        controller.SaveTrackingAsync(tk);
                    }
                    catch
                    {
                    }
                    // Stopped after tracking, so the logged total also includes the time spent
                    // building and submitting the Tracking record, e.g. "Total 42 ms".
                    clockTime.Stop();
                    this.Log("End GetHoSo831ByHSSKCN_ID: '" + HSSKCN_ID + "'. Total " + clockTime.ElapsedMilliseconds + " ms");
                }
            }
        }
        /// <summary>
        /// Saves one PHR_HSSK_CN body through EHRController.SaveHSSK_CN. It is the only save
        /// endpoint here that passes NguonEHR.MedicalRecords_TelehealthCenter; every other one
        /// passes NguonEHR.None.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_CN")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_CN_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]PHR_HSSK_CN data)
        {
            // This wrapper does no token check and writes no tracking record; token and
            // ApplicationCode are only passed on to the save method.
            try
            {
                // Created inside the try, so a failure while constructing the controller is also
                // turned into a 400.
                EHRController controller = new EHRController();

                // The returned IList is used only for its count; its items are neither inspected
                // nor returned to the caller.
                IList _Result = controller.SaveHSSK_CN(token, ApplicationCode, data, NguonEHR.MedicalRecords_TelehealthCenter
                      , MaTinhThanhSoYTe);


                // A null or empty result gives 400 with body false, while a thrown exception gives
                // 400 with the error message, so callers can tell the two apart by the body.
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Saves a single HSSK_TT_LUC_SINH body with the same contract as the other save endpoints:
        /// 200 true on a non-empty result, 400 false on null or empty, 400 with the message on
        /// exception.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_TT_LUC_SINH")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_TT_LUC_SINH_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]HSSK_TT_LUC_SINH data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_TT_LUC_SINH(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Takes a list of PHR_HSSK_YTSK items and passes it whole to one save call, so the single
        /// true or false answers for the batch, not for each item.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_YTSK")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_YTSK_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<PHR_HSSK_YTSK> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_YTSK(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// List-based like the PHR_HSSK_YTSK endpoint: PHR_HSSK_KTAT items go to SaveHSSK_KTAT with
        /// NguonEHR.None and the same mapping from result to status.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_KTAT")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_KTAT_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<PHR_HSSK_KTAT> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_KTAT(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Forwards a list of HSSK_PTHUAT items. An empty list is passed on as well, and whether
        /// the save returns a non-empty result decides between 200 true and 400 false.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_PTHUAT")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_PTHUAT_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<HSSK_PTHUAT> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_PTHUAT(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Single-object endpoint for HSSK_SKSS, unlike the list-based endpoints around it; the
        /// mapping from result to status is unchanged.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_SKSS")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_SKSS_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]HSSK_SKSS data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_SKSS(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// A missing request body binds as null and reaches SaveHSSK_VANDE_KHAC unchanged; anything
        /// that method throws becomes a 400 with the message.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_VANDE_KHAC")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_VANDE_KHAC_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<HSSK_VANDE_KHAC> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_VANDE_KHAC(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Forwards PHR_HSSK_DIUNG items to SaveHSSK_DIUNG with NguonEHR.None; success depends only
        /// on the returned list being non-null and non-empty.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_DIUNG")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_DIUNG_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<PHR_HSSK_DIUNG> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_DIUNG(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Same pattern for PHR_HSSK_DIUNG_GD items, which go to SaveHSSK_DIUNG_GD as a single
        /// batch.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_DIUNG_GD")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_DIUNG_GD_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_DIUNG_GD(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Forwards PHR_HSSK_BENHTAT items to SaveHSSK_BENHTAT with the same true or false result
        /// mapping.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BENHTAT")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_BENHTAT_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<PHR_HSSK_BENHTAT> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_BENHTAT(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// The route is SaveHSSK_BENHTATGD, without the underscore used in the method and type
        /// names, so clients must call that exact path.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BENHTATGD")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_BENHTAT_GD_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<HSSK_BENHTAT_GD> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_BENHTAT_GD(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Forwards HSSK_TCHUNG_UVAN items to SaveHSSK_TCHUNG_UVAN with NguonEHR.None and the
        /// shared result mapping.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_TCHUNG_UVAN")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_TCHUNG_UVAN_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<HSSK_TCHUNG_UVAN> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_TCHUNG_UVAN(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Saves a list of PHR_BHYT entries through SaveHSSK_BHYT; as in the other save endpoints,
        /// token handling is left to the called method.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BHYT")]
        [ResponseType(typeof(bool))]
        public HttpResponseMessage SaveHSSK_BHYT_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe
            , [FromBody]List<PHR_BHYT> data)
        {
            try
            {
                EHRController controller = new EHRController();
                IList _Result = controller.SaveHSSK_BHYT(token, ApplicationCode, data, NguonEHR.None
                      , MaTinhThanhSoYTe);
                if (_Result != null && _Result.Count > 0)
                {
                    return Request.CreateResponse(System.Net.HttpStatusCode.OK, true);
                }
                else
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, false);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Returns the QUOC_GIA catalog for a province. Unlike the record lookups, this method does
        /// no token check before opening the context; token and ApplicationCode are only handed to
        /// LoadDanhMuc.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuocGia")]
        [ResponseType(typeof(List<QUOC_GIA>))]
        public HttpResponseMessage LoadDMQuocGia_KS([FromUri]string token
            , [FromUri]string ApplicationCode
            , [FromUri]string MaTinhThanhSoYTe)
        {
            EHRController controller = new EHRController();
            try
            {
                string connectionString = controller.GetConnectionStringEHR(MaTinhThanhSoYTe);

                // Example: an unknown MaTinhThanhSoYTe yields an empty connection string and a 400
                // whose body is an exception naming that code, before any context is created.
                if (connectionString.IsNullOrEmpty())
                {
                    Exception ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                using (EHREntities context = new EHREntities(connectionString))
                {
                    // The "as" cast gives null if LoadDanhMuc returns something other than a
                    // List<QUOC_GIA>, and that case is handled the same way as an empty catalog.
                    var list = controller.LoadDanhMuc<QUOC_GIA>(context, token, ApplicationCode, MaTinhThanhSoYTe) as List<QUOC_GIA>;
                    if (list == null || list.Count == 0)
                    {
                        // An empty catalog still returns 200, with a DBNull body instead of an
                        // empty list.
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, DBNull.Value);
                    }
                    else
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, list);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The new exception carries the original message plus a line naming the province,
                // so the client sees both the cause and which catalog failed; the original
                // exception is logged first with its full detail.
                Exception ex1 = new Exception(ex.Message + "\nKhông load đươc danh mục quốc gia của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex1);
            }
        }
    }
}
