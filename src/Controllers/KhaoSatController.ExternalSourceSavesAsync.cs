/*
 * Exposes four POST endpoints that take lists of health-record rows from outside sources and save
 * them through EHRController save methods. Every call passes the caller's token, ApplicationCode
 * and MaTinhThanhSoYTe, with NguonEHR.MDB as the source. Each action builds its own EHRController,
 * calls one save method, and requires a non-empty result of the expected EHR.DataService list
 * type. It then answers 200 with the rows, or 400 with DBNull.Value otherwise. Two actions map the
 * saved rows into PHR_ types, and the other two return the EHR.DataService objects unchanged.
 * Exceptions are logged with a numeric code and name, and the message is sent back with status
 * 400.
 */
using EHR.DataService;
using MDB;
using Spark.Models;
using System;
using System.Collections;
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
        #region Dữ liệu nhập từ EHR, ứng dụng, phần mềm bên ngoài

        /// <summary>
        /// Both Route attributes reach this one action. Under Web API's default binding, the three
        /// strings come from the query string and the list comes from the request body.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BENHTATAsync")]
        [Route("api/khaosat/SaveHSSK_BENHTAT_KS")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]

        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<PHR_HSSK_BENHTAT> data)
        {

            try
            {
                // A new EHRController is created for each request and used only as an object for
                // its save method, so no state carries over between calls.
                EHRController Controller = new EHRController();

                // The result is typed as IList, so its element type is only known after the
                // pattern check below.
                IList res = Controller.SaveHSSK_BENHTAT(token, ApplicationCode, data, EHR.DataService.NguonEHR.MDB, MaTinhThanhSoYTe);

                // A null or empty result, for example when zero rows were posted, gives 400 with
                // DBNull.Value rather than 200 with an empty list.
                if (res != null && res.Count > 0)
                {
                    // A non-empty result whose element type is not HSSK_BENHTAT also ends in 400,
                    // even though the save has already run.
                    if (res is List<EHR.DataService.HSSK_BENHTAT> list)
                    {
                        // Only these seven fields are copied into each PHR_HSSK_BENHTAT, and any
                        // other property of the saved row stays at its default. For example, 3
                        // saved rows give 3 response objects in the same order.
                        var result = list.Select(x => new PHR_HSSK_BENHTAT
                        {
                            HSSK_Id = x.HSSK_Id,
                            LBENH_CN_Id = x.LBENH_CN_Id,
                            MAC_BENH = x.MAC_BENH,
                            MOTA = x.MOTA,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap
                        }).ToList<PHR_HSSK_BENHTAT>();
                        // Task.FromResult wraps a response that is already built, so the await
                        // finishes at once and the action runs synchronously.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                    else
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                    }
                }
                else
                {
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {

                // The number and method name tag the log entry, and each action passes its own
                // number here.
                this.LogError(ex, 3030, "SaveHSSK_BENHTAT_KSAsync");

                // The caught exception's message becomes the 400 body.
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// 13/05/2021 - Mổi quan hệ gia đình
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <param name="MaTinhThanhSoYTe"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BENHTAT_GDAsync")]
        [Route("api/khaosat/SaveHSSK_BENHTAT_GD_KS")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_GD_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<EHR.DataService.HSSK_BENHTAT_GD> data)
        {
            try
            {
                EHRController Controller = new EHRController();

                // The posted list is already of the EHR.DataService type, so it is passed on
                // without conversion.
                IList res = Controller.SaveHSSK_BENHTAT_GD(token, ApplicationCode, data, EHR.DataService.NguonEHR.MDB, MaTinhThanhSoYTe);

                if (res != null && res.Count > 0)
                {
                    // The save result must be the same type that was posted, or the request gets
                    // 400.
                    if (res is List<EHR.DataService.HSSK_BENHTAT_GD> list)
                    {
                        // The saved objects go back as they are, with no projection, so every
                        // public property they expose is serialized.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
                    }
                    else
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                    }
                }
                else
                {
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {

                this.LogError(ex, 3064, "SaveHSSK_BENHTAT_GD_KSAsync");

                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// 11/05/2021 - Đột biến gen
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <param name="MaTinhThanhSoYTe"></param>
        /// <param name="data"></param>
        /// <returns></returns>

        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_TCHUNG_UVANAsync")]
        [Route("api/khaosat/SaveHSSK_TCHUNG_UVAN_KS")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public async Task<HttpResponseMessage> SaveHSSK_TCHUNG_UVAN_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<EHR.DataService.HSSK_TCHUNG_UVAN> data)
        {
            try
            {
                EHRController Controller = new EHRController();

                // Same flow as the family-history action: no mapping is done on input or output.
                IList res = Controller.SaveHSSK_TCHUNG_UVAN(token, ApplicationCode, data, EHR.DataService.NguonEHR.MDB, MaTinhThanhSoYTe);

                if (res != null && res.Count > 0)
                {
                    if (res is List<EHR.DataService.HSSK_TCHUNG_UVAN> list)
                    {
                        // A successful save returns the EHR.DataService objects directly, with
                        // status 200.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, list));
                    }
                    else
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                    }
                }
                else
                {
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {

                this.LogError(ex, 3098, "SaveHSSK_TCHUNG_UVAN_KSAsync");

                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// /////////////// Bảo Hiem Y te 
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <param name="MaTinhThanhSoYTe"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BHYTAsync")]
        [Route("api/khaosat/SaveHSSK_BHYT_KS")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public async Task<HttpResponseMessage> SaveHSSK_BHYTAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<PHR_BHYT> data)
        {
            try
            {
                EHRController Controller = new EHRController();

                // The PHR_BHYT list is passed straight to SaveHSSK_BHYT, but the result is checked
                // below as a list of EHR.DataService.HSSK_BHYT.
                IList res = Controller.SaveHSSK_BHYT(token, ApplicationCode, data, EHR.DataService.NguonEHR.MDB, MaTinhThanhSoYTe);

                if (res != null && res.Count > 0)
                {
                    if (res is List<EHR.DataService.HSSK_BHYT> list)
                    {


                        // Ten fields are copied back into PHR_BHYT, and the order of the saved
                        // rows is kept.
                        var result = list.Select(s => new PHR_BHYT
                        {
                            BHYT_ID = s.BHYT_ID,
                            HSSK_Id = s.HSSK_Id,
                            MA_THE = s.MA_THE,
                            GT_THE_TU = s.GT_THE_TU,
                            GT_THE_DEN = s.GT_THE_DEN,
                            MA_DKBD = s.MA_DKBD,
                            CreateDate = s.CreateDate,
                            CreateBy = s.CreateBy,
                            COS_MATHE = s.COS_MATHE,
                            COS_MATHE_DANGKY = s.COS_MATHE_DANGKY

                        }
                        ).ToList<PHR_BHYT>();

                        // This is reached only when the save returned at least one HSSK_BHYT row.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                    else
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                    }
                }
                else
                {
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {

                this.LogError(ex, 3145, "SaveHSSK_BENHTAT_KSAsync");

                // The exception message comes back as the error body with 400, the same status
                // used for empty or mistyped results.
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        #endregion

    }


}
