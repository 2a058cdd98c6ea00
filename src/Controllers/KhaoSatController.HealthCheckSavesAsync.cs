/*
 * Five POST endpoints take survey health-record data and hand it to a newly created
 * EHRController's matching save method, always passing NguonEHR.KSK as the source. Each one checks
 * the returned collection: if it is non-null, non-empty and of the expected list type, it answers
 * 200 with the saved data, and otherwise it answers 400 with a DBNull body. The save calls run
 * synchronously, and Task.FromResult only wraps the finished response for the async signature.
 * Every exception is logged through LogError and becomes a 400 with a generic message. The DIUNG
 * endpoints also map stored rows back to the Spark.Models types they received.
 */
using EHR.DataService;
using MDB;
using Microsoft.AspNetCore.Http;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using Spark.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {

        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_VANDE_KHACAsync")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public async Task<HttpResponseMessage> SaveHSSK_VANDE_KHAC_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<EHR.DataService.HSSK_VANDE_KHAC> data)
        {
            // Nothing is shared between requests, because each call builds its own EHRController.
            try
            {
                EHRController ehrController = new EHRController();
                // MaTinhThanhSoYTe goes last here, after data and the source, even though it comes
                // before data in this endpoint's own parameter list.
                var res = ehrController.SaveHSSK_VANDE_KHAC(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    // If res is some other collection type, as yields null rather than throwing,
                    // so the request falls through to the 400 below.
                    var list = res as List<EHR.DataService.HSSK_VANDE_KHAC>;
                    if (list != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
                    }
                }
                // This is reached for a null result, an empty result or one that is not of the
                // expected list type, so the client cannot tell these cases apart.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                // Any failure in the save or the mapping lands here and is reported as a 400
                // rather than a 500, with no exception details in the body.
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }


        /// <summary>
        /// This follows the same pass-through pattern as the VANDE_KHAC endpoint, for HSSK_PTHUAT
        /// lists.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_PTHUATAsync")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_PTHUAT_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<EHR.DataService.HSSK_PTHUAT> data)
        {
            try
            {
                EHRController ehrController = new EHRController();
                var res = ehrController.SaveHSSK_PTHUAT(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    var list = res as List<EHR.DataService.HSSK_PTHUAT>;
                    if (list != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }

        /// <summary>
        /// This endpoint takes a single HSSK_SKSS, yet the save still returns a collection, and
        /// only its first element is sent back.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_SKSSAsync")]
        [ResponseType(typeof(HSSK_SKSS))]
        public async Task<HttpResponseMessage> SaveHSSK_SKSS_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, EHR.DataService.HSSK_SKSS data)
        {
            try
            {

                EHRController ehrController = new EHRController();
                var res = ehrController.SaveHSSK_SKSS(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    // If res is not a List of HSSK_SKSS, as gives null and FirstOrDefault throws,
                    // so that case goes to the catch and its generic 400 instead of the DBNull
                    // 400.
                    var record = (res as List<EHR.DataService.HSSK_SKSS>).FirstOrDefault();
                    if (record != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, record));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }


        /// <summary>
        /// The endpoint accepts and returns Spark.Models.PHR_HSSK_DIUNG, while the save reports
        /// EHR.DataService.HSSK_DIUNG rows that are converted back.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_DIUNGAsync")]
        [ResponseType(typeof(List<Spark.Models.PHR_HSSK_DIUNG>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<Spark.Models.PHR_HSSK_DIUNG> data)
        {
            try
            {
                EHRController ehrController = new EHRController();
                var res = ehrController.SaveHSSK_DIUNG(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    var list = res as List<EHR.DataService.HSSK_DIUNG>;
                    if (list != null)
                    {
                        // Only these six fields are copied, so any other PHR_HSSK_DIUNG members
                        // keep their defaults; for example, three saved rows give three models in
                        // the same order.
                        var result = list.Select(x => new Spark.Models.PHR_HSSK_DIUNG
                        {
                        DIUNG_Id = x.DIUNG_Id,
                        HSSK_Id = x.HSSK_Id,
                        MOTA = x.MOTA,
                        nguoinhap = x.nguoinhap,
                        maynhap = x.maynhap,
                        ngaynhap = x.ngaynhap
                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }

        /// <summary>
        /// This works like the DIUNG endpoint but for the GD variant, whose extra NGUOI_MAC field
        /// is carried through the mapping.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_DIUNG_GDAsync")]
        [ResponseType(typeof(List<Spark.Models.PHR_HSSK_DIUNG_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_GD_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<Spark.Models.PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                EHRController ehrController = new EHRController();
                var res = ehrController.SaveHSSK_DIUNG_GD(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (res != null && res.Count > 0)
                {
                    var list = res as List<EHR.DataService.HSSK_DIUNG_GD>;
                    if (list != null)
                    {
                        // Seven fields are copied from each stored row, so a response of two rows
                        // has two PHR_HSSK_DIUNG_GD entries.
                        var result = list.Select(x => new Spark.Models.PHR_HSSK_DIUNG_GD
                        {
                            DIUNG_Id= x.DIUNG_Id,
                            HSSK_Id = x.HSSK_Id,
                            MOTA = x.MOTA,
                            NGUOI_MAC = x.NGUOI_MAC,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap

                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                }
                // As in the other endpoints, a null, empty or mismatched result ends here with a
                // 400.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }
        
    }
}
