/*
 * Saves patient-supplied health record sections and returns what was stored. Each action passes
 * its token, application code, request body and optional province code to a synchronous save
 * helper, always with NguonEHR.Patient as the source. It then shapes the reply: the first saved
 * item for single-record saves, or every saved item mapped back to its PHR type for list saves. An
 * empty or unexpected result gives BadRequest with an empty body, and any exception is logged and
 * also answered with BadRequest. The awaits only wrap responses that are already built, so nothing
 * here runs asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;
using EHR.DataService;
using Inventec.Token.Core;
using MDB;
using MongoDB.Bson;
using MongoDB.Driver.Builders;
using Newtonsoft.Json;
using Spark.MetaStore;
using Spark.Models;
using Hl7.Fhir.Utility;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        public async Task<HttpResponseMessage> SaveHSSK_CNAsync(string token, string ApplicationCode, [FromBody] PHR_HSSK_CN data, string MaTinhThanhSoYTe = null)
        {
            try
            {
                // The source argument is fixed to NguonEHR.Patient whatever the caller sends; the
                // province code is passed through unchanged and may be null.
                var lstResult = SaveHSSK_CN(token, ApplicationCode, data, NguonEHR.Patient, MaTinhThanhSoYTe);
                if (lstResult != null && lstResult.Count > 0)
                {
                    // The untyped result is narrowed to List<HSSK_CN>, and only its first entry is
                    // used, so any further saved entries are left out of the reply.
                    var obj = (lstResult as List<HSSK_CN>).FirstOrDefault();
                    if (obj != null)
                    {
                        // The stored HSSK_CN is converted back to PHR_HSSK_CN, so the reply has
                        // the same shape as the request body.
                        var phr = obj.Convert2PHRHSSKCN();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, phr));
                    }
                }
                // Reached when the save returns null, an empty list, or a list whose first entry
                // is null; the body is DBNull.Value rather than an error message.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                ExceptionExtend.LogError(this, ex, 5078, "SaveHSSK_CNAsync");
                // Failures are reported as BadRequest carrying the exception's message, not as a
                // server error, so callers cannot tell a failed save from an empty one by status
                // code alone.
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));

            }
        }
        public async Task<HttpResponseMessage> SaveHSSK_TT_LUC_SINHAsync(string token, string ApplicationCode, [FromBody] HSSK_TT_LUC_SINH data, string MaTinhThanhSoYTe = null)
        {
            try
            {
                // Same flow as SaveHSSK_CNAsync, except that the body is already the stored type
                // HSSK_TT_LUC_SINH.
                var lstResult = SaveHSSK_TT_LUC_SINH(token, ApplicationCode, data, NguonEHR.Patient, MaTinhThanhSoYTe);
                if (lstResult != null && lstResult.Count > 0)
                {
                    var obj = (lstResult as List<HSSK_TT_LUC_SINH>).FirstOrDefault();
                    if (obj != null)
                    {
                        // No conversion is needed here, so the first stored entity is returned
                        // exactly as the save produced it.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, obj));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                ExceptionExtend.LogError(this, ex, 5110, "SaveHSSK_TT_LUC_SINHAsync");
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));

            }
        }
        /// <summary>
        /// Lưu hồ sơ SK - YTSK cua dan sứ
        /// Health risk factors arrive as a list and every saved entry is returned, not just the
        /// first.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/EHR/SaveHSSK_YTSKAsync")]
        [ResponseType(typeof(List<PHR_HSSK_YTSK>))]
        public async Task<HttpResponseMessage> SaveHSSK_YTSKAsync(string token, string ApplicationCode, [FromBody] List<PHR_HSSK_YTSK> data, string MaTinhThanhSoYTe = null)
        {
            try
            {
                // The whole list is handed to the helper in one call rather than item by item.
                var lstResult = SaveHSSK_YTSK(token, ApplicationCode, data, NguonEHR.Patient, MaTinhThanhSoYTe);
                if (lstResult != null && lstResult.Count > 0)
                {
                    // If the result is not a List<HSSK_YTSK>, the as cast yields null and the
                    // method falls through to BadRequest instead of throwing.
                    var lstResultTemp = lstResult as List<HSSK_YTSK>;
                    if (lstResultTemp != null)
                    {
                        // Only these eight fields are copied back, and one output item is produced
                        // per saved entry in the same order; for example, two saved entries give a
                        // two-element reply.
                        var lstReturn = lstResultTemp.Select(x => new PHR_HSSK_YTSK
                        {
                            DA_BO = x.DA_BO,
                            HSSK_Id = x.HSSK_Id,
                            MO_TA = x.MO_TA,
                            TAN_SUAT = x.TAN_SUAT,
                            YTSK_Id = x.YTSK_Id,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap
                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstReturn));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                ExceptionExtend.LogError(this, ex, 5153, "SaveHSSK_YTSKAsync");
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));

            }
        }
        /// <summary>
        /// lưu hồ sơ khai thác các thiếu
        /// Disability records follow the same list pattern as risk factors, with their own field
        /// mapping.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/EHR/SaveHSSK_KTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_KTATAsync(string token, string ApplicationCode, [FromBody] List<PHR_HSSK_KTAT> data, string MaTinhThanhSoYTe = null)
        {
            try
            {
                var lstResult = SaveHSSK_KTAT(token, ApplicationCode, data, NguonEHR.Patient, MaTinhThanhSoYTe);
                if (lstResult != null && lstResult.Count > 0)
                {
                    // As with risk factors, a result of any other list type leaves this null and
                    // ends in BadRequest.
                    var lstResultTemp = lstResult as List<HSSK_KTAT>;
                    if (lstResultTemp != null)
                    {
                        // Six fields are mapped back, and the order of saved entries is kept in
                        // the reply.
                        var lstReturn = lstResultTemp.Select(x => new PHR_HSSK_KTAT
                        {
                            HSSK_Id = x.HSSK_Id,
                            KTAT_Id = x.KTAT_Id,
                            MOTA = x.MOTA,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap
                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstReturn));
                    }
                }
                // An empty or null result from the save lands here, so a request with an empty
                // list also gets BadRequest.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                ExceptionExtend.LogError(this, ex, 5194, "SaveHSSK_KTATAsync");
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));

            }
        }
    }
}
