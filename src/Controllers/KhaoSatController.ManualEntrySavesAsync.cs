/*
 * Five POST endpoints take health-record data entered by hand for a survey and hand it to a fresh
 * EHRController's matching save method. Each call passes the caller's token, application code and
 * province code, with the source marked as manual entry. If the save returns a non-empty list of
 * the expected type, the endpoint answers 200 with the first record or the whole list; three of
 * them convert the records to PHR_* shapes first. Every other outcome gives 400, either with a
 * DBNull body or, after logging, with the exception message. No state is kept between calls.
 */
using EHR.DataService;
using MDB;
using Spark.Service;
using Spark.MetaStore;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_CNAsync")]
        [ResponseType(typeof(PHR_HSSK_CN))]
        public async Task<HttpResponseMessage> SaveHSSK_CN_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, [FromBody] PHR_HSSK_CN data)
        {
            try
            {
                EHRController _ehrController = new EHRController();
                // Casting the enum keeps ThuCong's underlying number, so NguonTiepNhan.ThuCong and
                // its NguonEHR counterpart must share that value for the record to be tagged as
                // manual entry.
                var res = _ehrController.SaveHSSK_CN(token, ApplicationCode, data, (NguonEHR)NguonTiepNhan.ThuCong, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    // Only the first saved record is returned, even if the service returned
                    // several for this one profile.
                    var saved = (res as List<HSSK_CN>).FirstOrDefault();
                    if (saved != null)
                    {
                        // The guardian is converted separately and only when the saved record has
                        // one, so an absent guardian is never passed to Convert2NguoiGiamHo.
                        var hssk_ks = LibraryExtend.Convert2PHRHSSKCN(saved);
                        if (saved.NguoiGiamHo != null)
                            hssk_ks.NguoiGiamHo = LibraryExtend.Convert2NguoiGiamHo(saved.NguoiGiamHo);
                        // The save above runs synchronously, so awaiting Task.FromResult finishes
                        // at once and the whole method runs on the request thread.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, hssk_ks));
                    }
                }
                // Reached when the service returns null or an empty list, or when its first record
                // is null: 400 with an empty (DBNull) body and no message.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Any exception, including one from the records service, is logged and its message
                // returned to the caller as the response body with status 400, never 500.
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_TT_LUC_SINHAsync")]
        [ResponseType(typeof(HSSK_TT_LUC_SINH))]
        public async Task<HttpResponseMessage> SaveHSSK_TT_LUC_SINH_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, [FromBody] HSSK_TT_LUC_SINH data)
        {
            try
            {
                EHRController _ehrController = new EHRController();
                var res = _ehrController.SaveHSSK_TT_LUC_SINH(token, ApplicationCode, data, (NguonEHR)NguonTiepNhan.ThuCong, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    // The service's own entity is sent back unconverted, which matches the
                    // declared response type.
                    var hssk_ks = (res as List<HSSK_TT_LUC_SINH>).FirstOrDefault();
                    if (hssk_ks != null)
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, hssk_ks));
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_YTSKAsync")]
        [ResponseType(typeof(List<PHR_HSSK_YTSK>))]
        public async Task<HttpResponseMessage> SaveHSSK_YTSK_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_YTSK> data)
        {
            try
            {
                EHRController _ehrController = new EHRController();
                var res = _ehrController.SaveHSSK_YTSK(token, ApplicationCode, data, (NguonEHR)NguonTiepNhan.ThuCong, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    // If the service returns a list of some other type, the as-cast gives null and
                    // the request falls through to the 400 response below.
                    var lst = res as List<HSSK_YTSK>;
                    if (lst != null)
                    {
                        // Only these eight fields are copied into the response shape, so no other
                        // property of HSSK_YTSK reaches the caller. The order is kept: if two rows
                        // are saved, two PHR rows come back in the same order.
                        var lstResult = lst.Select(x => new PHR_HSSK_YTSK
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
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstResult));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_KTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_KTAT_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_KTAT> data)
        {
            try
            {
                EHRController _ehrController = new EHRController();
                var res = _ehrController.SaveHSSK_KTAT(token, ApplicationCode, data, (NguonEHR)NguonTiepNhan.ThuCong, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    // As with risk factors, a result that is not a List<HSSK_KTAT> falls through
                    // to 400 rather than throwing.
                    var lst = res as List<HSSK_KTAT>;
                    if (lst != null)
                    {
                        // Six fields are copied for each saved row; the output has one entry per
                        // row, in the same order.
                        var lstResult = lst.Select(x => new PHR_HSSK_KTAT
                        {
                            HSSK_Id = x.HSSK_Id,
                            KTAT_Id = x.KTAT_Id,
                            MOTA = x.MOTA,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap
                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstResult));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// Unlike the other four endpoints, this one has no Route or ResponseType attribute, so its
        /// URL comes from whatever convention routing the application configures.
        /// </summary>
        [HttpPost]
        public async Task<HttpResponseMessage> SaveHSSK_ENV_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, [FromBody] List<HSSK_VANDE_KHAC> data)
        {
            try
            {
                EHRController _ehrController = new EHRController();
                var res = _ehrController.SaveHSSK_VANDE_KHAC(token, ApplicationCode, data, (NguonEHR)NguonTiepNhan.ThuCong, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    var lst = res as List<HSSK_VANDE_KHAC>;
                    if (lst != null)
                    {
                        // The service's HSSK_VANDE_KHAC entities are returned as they are, with no
                        // mapping to a PHR shape.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lst));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                // The failure handling matches the other endpoints: the exception is logged, then
                // its message is returned with status 400.
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }
    }
}
