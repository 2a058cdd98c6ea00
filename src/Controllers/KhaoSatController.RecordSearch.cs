/*
 * Serves the api/KhaoSat endpoints for looking up personal health records (HSSK_CN), their BHYT
 * card data, HoSo831 lists, PHR accounts and the country list. Most actions follow one pattern:
 * check the token through a new EHRController, turn MaTinhThanhSoYTe into a connection string,
 * open an EHREntities context on it, query, and wrap the outcome in an HttpResponseMessage. The
 * two search actions query the EHR database first and fall back to the PHR database when that
 * gives nothing. They left-join at most one BHYT row onto each record, then log timings and save a
 * Tracking entry under one GUID per request.
 */
using EHR.DataService;
using Inventec.Core;
using MDB;
using Newtonsoft.Json;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Cda2Fhir.Core.Extension;
using Spark.MetaStore;
using System.Diagnostics;
using MongoDB.Driver;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        /// <summary>
        /// Searches HSSK_CN records matching the posted criteria and returns them paired with BHYT
        /// card data, or DBNull.Value with status 200 when nothing is found. When the EHR query
        /// finds rows, the method returns them at once from inside the EHR block and the PHR query
        /// never runs. The PHR database is queried only when the EHR connection string is missing,
        /// the EHR query returned no rows, or the EHR block threw.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SearchHSSK_CN")]
        [ResponseType(typeof(List<Spark.Models.PHR_HSSK_CN>))]
        public HttpResponseMessage SearchHSSK_CN([FromUri] string token, [FromUri] string ApplicationCode,
            [FromUri] string MaTinhThanhSoYTe, [FromBody] EHR.DataService.HSSK_CNSearch data)
        {
            // One GUID per request ties together the start log, the stop log and the Tracking row
            // written in the finally block.
            string key = Guid.NewGuid().ToString();
            // An empty body is rejected before token validation, so an empty request is answered
            // 400 even when its token is also invalid.
            if (data == null || data.IsNullOrEmpty())
            {
                var ex = new Exception("data đang rỗng");
                this.LogError(ex);
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
            }
            // The EHRController instance is kept for the whole request because the finally block
            // still needs it for getHost and SaveTrackingAsync.
            var Controller = new EHRController();
            var tokenResult = Controller.TokenIsValid(token, ApplicationCode);
            if (!tokenResult)
            {
                var exToken = new Exception("token không hợp lệ");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exToken);
            }

            // The stopwatch starts only after validation, and the try/finally opens after it, so
            // rejected requests are neither timed nor tracked.
            var timer = new Stopwatch();
            this.Log("Start SearchHSSK_CN : '" + key);
            timer.Start();

            // This try has only a finally. Exceptions thrown outside the inner try blocks, such as
            // from GetConnectionStringEHR, still run the tracking and timing code and then leave
            // the method.
            try
            {
                // The list stays empty on the EHR path, because that path returns directly. It is
                // filled only by the PHR fallback, and its count decides whether the fallback runs
                // and what is returned at the end.
                List<PHR_HSSK_CN> result = new List<PHR_HSSK_CN>();
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNotNullAndNotEmpty())
                {
                    // The context is disposed when the block is left, including by the early
                    // return below, so rpResult is made into a list before that return.
                    using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                    {
                        // Any failure in the EHR query or the BHYT join is only logged and
                        // swallowed. Control then reaches the PHR fallback with result still
                        // empty.
                        try
                        {
                            var khaoSatProvider = new EHR.DataService.HSSKProvider();
                            var khaoSatResult = khaoSatProvider.GetHSSK_CN(db, data);
                            if (khaoSatResult != null && khaoSatResult.Count > 0)
                            {
                                List<EHR.DataService.HSSK_BHYT> listBHYT = new List<HSSK_BHYT>();
                                // Builds a quoted, comma-separated id list for the IN clause. Two
                                // records with ids A and B give 'A','B', and the query becomes
                                // select * from hssk_bhyt where hssk_id in('A','B').
                                var ids = string.Join(",", khaoSatResult.Select(o => "'" + o.HSSK_Id + "'").ToArray());
                                var query = "select * from hssk_bhyt where hssk_id in(" + ids + ")";
                                this.Log("Start get thông tin BHYT: " + ids);
                                var timerBHYT = new Stopwatch();
                                timerBHYT.Start();
                                // A raw SQL query mapped to HSSK_BHYT, run once for all found
                                // records instead of once per record.
                                var bhytHSSKs = db.Database.SqlQuery<EHR.DataService.HSSK_BHYT>(query).ToList();
                                if (bhytHSSKs != null && bhytHSSKs.Count > 0)
                                {
                                    try
                                    {
                                        // Keeps only the first BHYT row per HSSK_Id. If id A has
                                        // three card rows, one stays, so the join below yields
                                        // exactly one output item per found record. If grouping
                                        // fails, listBHYT stays empty and records go out without
                                        // card data.
                                        listBHYT = bhytHSSKs.GroupBy(g => g.HSSK_Id).Select(o => o.First()).ToList();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.LogError(ex);
                                    }
                                }
                                timerBHYT.Stop();

                                this.Log("End get thông tin BHYT: " + ids + ". Total " + timerBHYT.ElapsedMilliseconds + " ms");

                                // A left outer join. GroupJoin collects each record's matching
                                // BHYT rows, and DefaultIfEmpty adds a null for records without
                                // one, so every record from khaoSatResult appears once. The
                                // matched row, or null, is handed to Convert2PHRHSSKBHYT.
                                var rpResult = khaoSatResult.GroupJoin(listBHYT, cn => cn.HSSK_Id, j => j.HSSK_Id, (cn, j) => new { cn = cn, j = j })
                                    .SelectMany(
                                            x => x.j.DefaultIfEmpty(),
                                            (cn, bhyt) =>
                                                new Spark.Models.PHR_HSSK_CN
                                                {
                                                    HSSK_CN = cn.cn,
                                                    THONG_TIN_THE_BHYT = Spark.MetaStore.LibraryExtend.Convert2PHRHSSKBHYT(bhyt),
                                                });
                                // Returns from inside the using and the try. The finally block
                                // further down still runs, so the request is tracked and timed.
                                return Request.CreateResponse(HttpStatusCode.OK, rpResult.ToList());
                            }
                        }
                        catch (Exception ex)
                        {
                            this.LogError(ex);
                        }
                    }
                }
                else
                {
                    // A province with no EHR connection string is logged but not rejected.
                    // Execution continues to the PHR fallback.
                    var notConfigured = new Exception($"Chưa cấu hình hệ thống EHR cho Sở y tế: '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                }

                // On the sync path result is still empty here unless the EHR branch threw after
                // filling it, which it never does. So reaching this point with EHR rows is not
                // possible, and the PHR query always runs when control gets here.
                if (result == null || result.Count == 0)
                {
                    // The PHR connection string reuses the EHR variable name but points at the PHR
                    // database. The same EHREntities model and the same HSSKProvider query are
                    // used against it.
                    acquiredConnectionStringEHR = Controller.GetConnectionStringPHR(MaTinhThanhSoYTe);
                    if (acquiredConnectionStringEHR.IsNotNullAndNotEmpty())
                    {
                        using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                        {
                            try
                            {
                                var khaoSatProvider = new EHR.DataService.HSSKProvider();
                                var khaoSatResult = khaoSatProvider.GetHSSK_CN(db, data);
                                // Same steps as the EHR branch: gather ids, fetch BHYT rows in one
                                // query, keep one row per id, then left-join.
                                if (khaoSatResult != null && khaoSatResult.Count > 0)
                                {
                                    List<EHR.DataService.HSSK_BHYT> listBHYT = new List<HSSK_BHYT>();
                                    var ids = string.Join(",", khaoSatResult.Select(o => "'" + o.HSSK_Id + "'").ToArray());
                                    var query = "select * from hssk_bhyt where hssk_id in(" + ids + ")";
                                    this.Log("Start get thông tin BHYT: " + ids);
                                    var timerBHYT = new Stopwatch();
                                    timerBHYT.Start();
                                    var bhytHSSKs = db.Database.SqlQuery<EHR.DataService.HSSK_BHYT>(query).ToList();
                                    if (bhytHSSKs != null && bhytHSSKs.Count > 0)
                                    {
                                        try
                                        {
                                            listBHYT = bhytHSSKs.GroupBy(g => g.HSSK_Id).Select(o => o.First()).ToList();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.LogError(ex);
                                        }
                                    }

                                    timerBHYT.Stop();
                                    this.Log("End get thông tin BHYT: " + ids + ". Total " + timerBHYT.ElapsedMilliseconds + " ms");
                                    var rpResult = khaoSatResult.GroupJoin(listBHYT, cn => cn.HSSK_Id, j => j.HSSK_Id, (cn, j) => new { cn = cn, j = j })
                                        .SelectMany(
                                                x => x.j.DefaultIfEmpty(),
                                                (cn, bhyt) =>
                                                    new Spark.Models.PHR_HSSK_CN
                                                    {
                                                        HSSK_CN = cn.cn,
                                                        THONG_TIN_THE_BHYT = Spark.MetaStore.LibraryExtend.Convert2PHRHSSKBHYT(bhyt),
                                                    });
                                    // Unlike the EHR branch, PHR results are appended to result
                                    // and returned by the common exit below rather than from
                                    // inside the block.
                                    result.AddRange(rpResult);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in the PHR query is logged only. The method then
                                // answers 200 with DBNull.Value, the same as when nothing was
                                // found.
                                this.LogError(ex);
                            }
                        }
                    }
                    else
                    {
                        var notConfigured = new Exception($"Chưa cấu hình hệ thống EHR cho Sở y tế: '{MaTinhThanhSoYTe}'");
                        this.LogError(notConfigured);
                    }
                }
                if (result != null && result.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
                // An empty search answers status 200 with DBNull.Value as content rather than an
                // empty list.
                return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            finally
            {
                // Tracking must never change the response. Every failure in building or saving the
                // Tracking entry is swallowed.
                try
                {
                    var jsonUserInfo = "";
                    // Looks up the caller's entry in the static EHRController.TokenList by token
                    // code so that the user details, not only the token, are stored with the
                    // tracking record.
                    if (token.IsNotNullAndNotEmpty() && EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            // A lookup failure is ignored, and jsonUserInfo stays empty in that
                            // case.
                            var userInfo = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (userInfo != null)
                            {
                                jsonUserInfo = JsonConvert.SerializeObject(userInfo);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // When no user entry was found, User falls back to the text token: followed by
                    // the raw token. GhiChu records the static EHR host and database plus the
                    // calling application code.
                    var tracking = new Tracking()
                    {
                        User = jsonUserInfo.IsNullOrEmpty() ? "token: " + token : jsonUserInfo,
                        Computer = Controller.getHost(),
                        GhiChu = "host:" + EHRController.EHRHost + ";" + "db:" + EHRController.EHRDatabase + ";ApplicationCode:" + ApplicationCode,
                        NoiDung = "GetHSSK_CN of " + MaTinhThanhSoYTe,
                        Ngay = DateTime.Now,
                        Key = key,
                    };
                    // The call's result is not awaited or checked here, so the response does not
                    // wait on the tracking save.
                    Controller.SaveTrackingAsync(tracking);
                }
                catch
                {

                }
                // Total time runs from after validation to here, covering the EHR attempt, the PHR
                // fallback and the tracking step.
                timer.Stop();
                this.Log("===========Stop SearchHSSK_CN:'" + key + "'. Total " + timer.ElapsedMilliseconds + " ms");
            }
        }
        
        /// <summary>
        /// Fetches one HSSK_CN record by id from the EHR database and returns it converted by
        /// Convert2PHRHSSKCN. If no row matches, it returns status 200 with a null body. An invalid
        /// token or an unconfigured province yields 400, and any exception is logged and answered
        /// with 400 carrying the exception message.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/GetHSSK_CN")]
        [ResponseType(typeof(PHR_HSSK_CN))]
        public HttpResponseMessage GetHSSK_CN([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string HSSKCN_ID)
        {
            try
            {
                var Controller = new EHRController();
                if (!Controller.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                // Only the EHR database is searched here. There is no PHR fallback as there is in
                // the search actions.
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                {
                    // Compares upper-cased forms of both sides, so the id matches regardless of
                    // letter case. For example abc-1 matches ABC-1. FirstOrDefault takes the first
                    // match.
                    var khaoSatResult = db.HSSK_CN.FirstOrDefault(w => w.HSSK_Id.ToString().ToUpper() == HSSKCN_ID.ToUpper());
                    if (khaoSatResult != null)
                    {

                        return Request.CreateResponse(HttpStatusCode.OK, Spark.MetaStore.LibraryExtend.Convert2PHRHSSKCN(khaoSatResult));
                    }
                    // khaoSatResult is null on this path, so the client receives status 200 with
                    // an empty body rather than 404.
                    return Request.CreateResponse(HttpStatusCode.OK, khaoSatResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Resolves the record by HSSKCN_ID, then returns the HoSo831 list for that record's
        /// MA_DOT_CC, passing 1 as the third argument to GetListHoSo831Async. A missing record
        /// gives 200 with null. A null or empty list is returned as it stands with 200.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/GetHoSo831ByHSSKCN_IDAsync")]
        [ResponseType(typeof(List<HSSKProvider.HoSo831>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> GetHoSo831ByHSSKCN_IDAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string HSSKCN_ID)
        {
            // The stopwatch is declared outside the try so the finally block can stop it and log
            // the elapsed time on every exit path, including errors.
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                this.GetType().Log("Init ==> GetHoSo831ByHSSKCN_IDAsync");

                var Controller = new EHRController();
                if (!Controller.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                HSSKProvider provider = new HSSKProvider();

                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                {
                    // The record is loaded only to read its MA_DOT_CC, which keys the follow-up
                    // list query on the same context.
                    var record = await provider.GetHSSK_CNByIDAsync(HSSKCN_ID, db);
                    if (record == null)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, record);

                    }

                    List<HSSKProvider.HoSo831> listHsHSSK_CN = await provider.GetListHoSo831Async(record.MA_DOT_CC, db, 1);
                    // Both branches return the same list with 200. The check only decides whether
                    // the Get DataEF log line is written.
                    if (listHsHSSK_CN == null || !listHsHSSK_CN.Any())
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, listHsHSSK_CN);
                    }
                    this.GetType().Log("Get DataEF ==> GetHoSo831ByHSSKCN_IDAsync");
                    return Request.CreateResponse(HttpStatusCode.OK, listHsHSSK_CN);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
            finally
            {
                // Logging in the finally block is wrapped so a logging failure cannot replace the
                // response or the exception already produced.
                try
                {
                    stopWatch.Stop();
                    this.GetType().Log("Finish ==> GetHoSo831ByHSSKCN_IDAsync Took " + stopWatch.ElapsedMilliseconds + " ms");

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Like the HSSKCN_ID variant, but it finds records by registration code and passes 3 as
        /// the third argument to GetListHoSo831Async. When no record matches it returns an empty
        /// list rather than null.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/GetHoSo831ByMaDangKyAsync")]
        [ResponseType(typeof(List<HSSKProvider.HoSo831>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> GetHoSo831ByMaDangKy_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKy)
        {
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                this.GetType().Log("Init ==> GetHoSo831ByMaDangKyAsync");

                var Controller = new EHRController();
                if (!Controller.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                HSSKProvider provider = new HSSKProvider();

                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                {
                    // The single code is wrapped in a one-element list because the provider takes
                    // a list of codes. Results come back as dynamic objects.
                    List<dynamic> records = await provider.GetHSSK_CNByMaDangKyAsync(new List<string> { MaDangKy }, db);
                    if (records == null || records.Count == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, new List<HSSKProvider.HoSo831>());
                    }

                    // Only the first matching record's MA_DOT_CC is used. It is read through
                    // dynamic binding, so a record without that member fails at run time and ends
                    // in the catch as a 400.
                    List<HSSKProvider.HoSo831> listHsHSSK_CN = await provider.GetListHoSo831Async(records[0].MA_DOT_CC, db, 3);
                    if (listHsHSSK_CN == null || !listHsHSSK_CN.Any())
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, listHsHSSK_CN);
                    }
                    this.GetType().Log("Get DataEF ==> GetHoSo831ByMaDangKyAsync");
                    return Request.CreateResponse(HttpStatusCode.OK, listHsHSSK_CN);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
            finally
            {
                try
                {
                    stopWatch.Stop();
                    this.GetType().Log("Finish ==> GetHoSo831ByMaDangKyAsync Took " + stopWatch.ElapsedMilliseconds + " ms");

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Returns the PHR_ACOUNT rows whose MA_CSKCB_CAP_CHA equals MaCSKCB, read from the PHR
        /// database rather than EHR. Token or configuration failures give 400, and query errors
        /// give 400 with the exception message.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMUserByMaCSKCBAsync")]
        [ResponseType(typeof(List<PHRAcount>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMUserByMaCSKCBAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaCSKCB)
        {
            try
            {
                var Controller = new EHRController();
                if (!Controller.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                var acquiredConnectionStringPHR = Controller.GetConnectionStringPHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringPHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình PHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringPHR))
                {
                    // db.PHR_ACOUNT is a DbSet, so SqlQuery on it maps rows straight to the entity
                    // type.
                    var phrAccounts = db.PHR_ACOUNT;
                    // The doubled braces leave a literal {0} in the interpolated string. Only the
                    // table name is interpolated, so the text becomes select * from <table> where
                    // MA_CSKCB_CAP_CHA={0}, and SqlQuery binds the code as a parameter in place of
                    // {0}.
                    var sql = $"select * from {phrAccounts.GetTableName()} where MA_CSKCB_CAP_CHA={{0}}";
                    // A null code is sent as an empty string, so the parameter always has a value
                    // and a missing code simply matches no row or only rows whose code is empty.
                    return Request.CreateResponse(HttpStatusCode.OK, await phrAccounts.SqlQuery(sql, MaCSKCB ?? string.Empty).ToListAsync());
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the PHR accounts with the given user name whose TYPE_ACCOUNT is 2, using the
        /// same parameterised query pattern as the lookup by MaCSKCB.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMUserByUserNameAsync")]
        [ResponseType(typeof(List<PHRAcount>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMUserByUserNameAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string UserName)
        {
            try
            {
                var Controller = new EHRController();
                if (!Controller.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                var acquiredConnectionStringPHR = Controller.GetConnectionStringPHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringPHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình PHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringPHR))
                {
                    var phrAccounts = db.PHR_ACOUNT;
                    // The TYPE_ACCOUNT value is fixed in the SQL text, and only UserName is bound
                    // as the {0} parameter.
                    var sql = $"select * from {phrAccounts.GetTableName()} where UserName={{0}} and TYPE_ACCOUNT=2";
                    // A null user name is sent as an empty string, as with MaCSKCB above. The
                    // result is a list, which may be empty or hold several accounts.
                    return Request.CreateResponse(HttpStatusCode.OK, await phrAccounts.SqlQuery(sql, UserName ?? string.Empty).ToListAsync());
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Async counterpart of SearchHSSK_CN with the same validation, EHR-then-PHR search, BHYT
        /// join, tracking and timing. Here the EHR results are stored in result instead of being
        /// returned from inside the block, so both database paths leave through the common exit. No
        /// await occurs in the body, so it runs synchronously and returns a completed task.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SearchHSSK_CNAsync")]
        [ResponseType(typeof(List<Spark.Models.PHR_HSSK_CN>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> SearchHSSK_CNAsync([FromUri] string token, [FromUri] string ApplicationCode,
            [FromUri] string MaTinhThanhSoYTe, [FromBody] EHR.DataService.HSSK_CNSearch data)
        {
            // Same per-request GUID as the sync version, shared by the logs and the Tracking row.
            string key = Guid.NewGuid().ToString();
            if (data == null || data.IsNullOrEmpty())
            {
                var ex = new Exception("data đang rỗng");
                this.LogError(ex);
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
            }
            var Controller = new EHRController();
            var tokenResult = Controller.TokenIsValid(token, ApplicationCode);
            if (!tokenResult)
            {
                var exToken = new Exception("token không hợp lệ");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exToken);
            }

            // The start and stop log lines use the SearchHSSK_CN name, so both search actions
            // appear alike in the log and are told apart only by the GUID.
            var timer = new Stopwatch();
            this.Log("Start SearchHSSK_CN : '" + key);
            timer.Start();

            try
            {
                List<PHR_HSSK_CN> result = new List<PHR_HSSK_CN>();
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNotNullAndNotEmpty())
                {
                    using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                    {
                        try
                        {
                            var khaoSatProvider = new EHR.DataService.HSSKProvider();
                            var khaoSatResult = khaoSatProvider.GetHSSK_CN(db, data);
                            if (khaoSatResult != null && khaoSatResult.Count > 0)
                            {
                                List<EHR.DataService.HSSK_BHYT> listBHYT = new List<HSSK_BHYT>();
                                // Builds the same quoted id list as in the sync search, for
                                // example 'A','B' for two records.
                                var ids = string.Join(",", khaoSatResult.Select(o => "'" + o.HSSK_Id + "'").ToArray());
                                var query = "select * from hssk_bhyt where hssk_id in(" + ids + ")";
                                this.Log("Start get thông tin BHYT: " + ids);
                                var timerBHYT = new Stopwatch();
                                timerBHYT.Start();
                                var bhytHSSKs = db.Database.SqlQuery<EHR.DataService.HSSK_BHYT>(query).ToList();
                                if (bhytHSSKs != null && bhytHSSKs.Count > 0)
                                {
                                    try
                                    {
                                        // Keeps the first BHYT row per HSSK_Id so the left join
                                        // below yields one item per record.
                                        listBHYT = bhytHSSKs.GroupBy(g => g.HSSK_Id).Select(o => o.First()).ToList();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.LogError(ex);
                                    }
                                }
                                timerBHYT.Stop();

                                this.Log("End get thông tin BHYT: " + ids + ". Total " + timerBHYT.ElapsedMilliseconds + " ms");


                                var rpResult = khaoSatResult.GroupJoin(listBHYT, cn => cn.HSSK_Id, j => j.HSSK_Id, (cn, j) => new { cn = cn, j = j })
                                    .SelectMany(
                                            x => x.j.DefaultIfEmpty(),
                                            (cn, bhyt) =>
                                                new Spark.Models.PHR_HSSK_CN
                                                {
                                                    HSSK_CN = cn.cn,
                                                    THONG_TIN_THE_BHYT = Spark.MetaStore.LibraryExtend.Convert2PHRHSSKBHYT(bhyt),
                                                });
                                // The list is made before the using block ends because rpResult is
                                // a deferred query over data from this context. The non-empty
                                // result then stops the PHR fallback below from running.
                                result = rpResult.ToList();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in the EHR attempt is logged. result stays empty unless it
                            // was already assigned, which makes the PHR fallback run.
                            this.LogError(ex);
                        }
                    }
                }
                else
                {
                    var notConfigured = new Exception($"Chưa cấu hình hệ thống EHR cho Sở y tế: '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                }

                // The fallback runs only when the EHR attempt produced nothing: no connection
                // string, no rows, or an exception before result was assigned.
                if (result == null || result.Count == 0)
                {
                    // Switches to the PHR connection string but keeps the same entity model and
                    // provider query.
                    acquiredConnectionStringEHR = Controller.GetConnectionStringPHR(MaTinhThanhSoYTe);
                    if (acquiredConnectionStringEHR.IsNotNullAndNotEmpty())
                    {
                        using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                        {
                            try
                            {
                                var khaoSatProvider = new EHR.DataService.HSSKProvider();
                                var khaoSatResult = khaoSatProvider.GetHSSK_CN(db, data);
                                if (khaoSatResult != null && khaoSatResult.Count > 0)
                                {
                                    List<EHR.DataService.HSSK_BHYT> listBHYT = new List<HSSK_BHYT>();
                                    var ids = string.Join(",", khaoSatResult.Select(o => "'" + o.HSSK_Id + "'").ToArray());
                                    var query = "select * from hssk_bhyt where hssk_id in(" + ids + ")";
                                    this.Log("Start get thông tin BHYT: " + ids);
                                    var timerBHYT = new Stopwatch();
                                    timerBHYT.Start();
                                    var bhytHSSKs = db.Database.SqlQuery<EHR.DataService.HSSK_BHYT>(query).ToList();
                                    if (bhytHSSKs != null && bhytHSSKs.Count > 0)
                                    {
                                        try
                                        {
                                            listBHYT = bhytHSSKs.GroupBy(g => g.HSSK_Id).Select(o => o.First()).ToList();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.LogError(ex);
                                        }
                                    }

                                    timerBHYT.Stop();
                                    this.Log("End get thông tin BHYT: " + ids + ". Total " + timerBHYT.ElapsedMilliseconds + " ms");
                                    var rpResult = khaoSatResult.GroupJoin(listBHYT, cn => cn.HSSK_Id, j => j.HSSK_Id, (cn, j) => new { cn = cn, j = j })
                                        .SelectMany(
                                                x => x.j.DefaultIfEmpty(),
                                                (cn, bhyt) =>
                                                    new Spark.Models.PHR_HSSK_CN
                                                    {
                                                        HSSK_CN = cn.cn,
                                                        THONG_TIN_THE_BHYT = Spark.MetaStore.LibraryExtend.Convert2PHRHSSKBHYT(bhyt),
                                                    });
                                    // result is the empty list created at the start at this point,
                                    // so after this line it holds only the PHR records.
                                    result.AddRange(rpResult);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.LogError(ex);
                            }
                        }
                    }
                    else
                    {
                        var notConfigured = new Exception($"Chưa cấu hình hệ thống EHR cho Sở y tế: '{MaTinhThanhSoYTe}'");
                        this.LogError(notConfigured);
                    }
                }
                if (result != null && result.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
                // Nothing found in either database gives status 200 with DBNull.Value, the same as
                // the sync search.
                return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            finally
            {
                // Same tracking as the sync search. Token lookup, serialisation and save failures
                // are all swallowed so the response is unaffected.
                try
                {
                    var jsonUserInfo = "";
                    if (token.IsNotNullAndNotEmpty() && EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            var userInfo = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (userInfo != null)
                            {
                                jsonUserInfo = JsonConvert.SerializeObject(userInfo);
                            }
                        }
                        catch
                        {
                        }
                    }
                    var tracking = new Tracking()
                    {
                        User = jsonUserInfo.IsNullOrEmpty() ? "token: " + token : jsonUserInfo,
                        Computer = Controller.getHost(),
                        GhiChu = "host:" + EHRController.EHRHost + ";" + "db:" + EHRController.EHRDatabase + ";ApplicationCode:" + ApplicationCode,
                        NoiDung = "GetHSSK_CN of " + MaTinhThanhSoYTe,
                        Ngay = DateTime.Now,
                        Key = key,
                    };
                    // The tracking save is called without await, so the request does not wait on
                    // it.
                    Controller.SaveTrackingAsync(tracking);
                }
                catch
                {

                }
                timer.Stop();
                this.Log("===========Stop SearchHSSK_CN:'" + key + "'. Total " + timer.ElapsedMilliseconds + " ms");
            }
        }

        /// <summary>
        /// Same lookup as GetHSSK_CN: case-insensitive id match in the EHR database, converted with
        /// Convert2PHRHSSKCN, with 200 and a null body when nothing matches. No await occurs in the
        /// body, so the query runs synchronously inside the returned task.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/GetHSSK_CNAsync")]
        [ResponseType(typeof(PHR_HSSK_CN))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> GetHSSK_CNAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string HSSKCN_ID)
        {
            try
            {
                var Controller = new EHRController();
                if (!Controller.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                {
                    // Upper-cases both the stored id and the requested one, so ids differing only
                    // in case match.
                    var khaoSatResult = db.HSSK_CN.FirstOrDefault(w => w.HSSK_Id.ToString().ToUpper() == HSSKCN_ID.ToUpper());
                    if (khaoSatResult != null)
                    {

                        return Request.CreateResponse(HttpStatusCode.OK, Spark.MetaStore.LibraryExtend.Convert2PHRHSSKCN(khaoSatResult));
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, khaoSatResult);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Returns every QUOC_GIA row from the province's EHR database. The connection string is
        /// the only precondition checked here before the whole table is loaded.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuocGiaAsync")]
        [ResponseType(typeof(List<EHR.DataService.QUOC_GIA>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMQuocGia_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                var Controller = new EHRController();
                var acquiredConnectionStringEHR = Controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (acquiredConnectionStringEHR.IsNullOrEmpty())
                {
                    var notConfigured = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }
                using (var db = new EHR.DataService.EHREntities(acquiredConnectionStringEHR))
                {
                    // ToListAsync runs the query before the context is disposed at the end of the
                    // using block.
                    return Request.CreateResponse(HttpStatusCode.OK, await db.QUOC_GIA.ToListAsync());
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as the database being unreachable, is logged and answered with
                // 400 carrying only the exception message.
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
    }
}
