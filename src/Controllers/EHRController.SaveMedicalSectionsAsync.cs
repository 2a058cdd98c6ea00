/*
 * Exposes five POST endpoints that save parts of a health record (surgery, reproductive health,
 * other issues, allergies and family allergies). Each endpoint passes the request data to the
 * matching Save method with the NguonEHR.BACKEND source, then turns the returned list into an HTTP
 * reply. The reply is 200 with the saved items when that list is non-empty and has the expected
 * runtime type, and otherwise 400 with a DBNull body. Any exception is logged and answered with
 * 400 carrying its message. The two allergy endpoints copy the saved entities into the PHR_ reply
 * types field by field.
 */
using EHR.DataService;
using MDB;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    #region "EHR API V2"
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// luu hồ sơ thủ thuật
        /// Thêm mới bệnh án phẫu thuật
        /// </summary>
        [System.Web.Http.HttpPost]
        [Route("api/EHR/SaveHSSK_PTHUATAsync")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_PTHUATAsync(string token, string ApplicationCode,
            string MaTinhThanhSoYTe, List<HSSK_PTHUAT> data)
        {
            // The save call is not awaited, so it runs synchronously inside this try. A save that
            // throws is therefore caught below instead of surfacing through the returned task.
            try
            {
                // MaTinhThanhSoYTe moves to the last argument, after the source value, so this
                // order differs from the endpoint's own parameter order.
                var list = SaveHSSK_PTHUAT(token, ApplicationCode, data, NguonEHR.BACKEND, MaTinhThanhSoYTe);
                // Both a null result and an empty result fall through to the 400 reply, so a save
                // that stores nothing is reported as a bad request.
                if (list != null && list.Count > 0)
                {
                    // A runtime list of another element type gives null. The request then ends
                    // in the bad-request reply.
                    var result = list as List<HSSK_PTHUAT>;
                    if (result!=null)
                    {
                        return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                }
               
                    // This reply carries DBNull.Value as its body, while the catch branch sends an
                    // error response, so clients get two body shapes under the same 400 status.
                    return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.BadRequest, System.DBNull.Value));


            }
            catch (Exception ex)
            {
                // The exception is logged before the reply is built, so the full error is kept
                // even though the client sees only its message.
                this.LogError(ex);
                // The exception's message is the body, under the same 400 status as an empty
                // save.
                return await Task.FromResult(this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// luu hồ sơ sức khoẻ sinh sản
        /// Thêm mới bệnh án sản khoa
        /// </summary>
        [System.Web.Http.HttpPost]
        [Route("api/EHR/SaveHSSK_SKSSAsync")]
        [ResponseType(typeof(HSSK_SKSS))]
        public async Task<HttpResponseMessage> SaveHSSK_SKSSAsync(string token, string ApplicationCode,
            string MaTinhThanhSoYTe, HSSK_SKSS data)
        {
            try
            {
                // Unlike the other endpoints, this one takes a single HSSK_SKSS rather than a
                // list, yet the save still returns a list.
                var list = SaveHSSK_SKSS(token, ApplicationCode, data, NguonEHR.BACKEND, MaTinhThanhSoYTe);
                if (list != null && list.Count > 0)
                {
                    // Only the first saved record is returned, so the 200 reply holds one object
                    // rather than a list.
                    var first = (list as System.Collections.Generic.List<EHR.DataService.HSSK_SKSS>).FirstOrDefault();
                    if (first != null)
                    {
                        return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.OK, first));
                    }
                }

                // This 400 reply is reached when the save returns a null or empty list, or when
                // its first element is null.
                return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.BadRequest, System.DBNull.Value));

            }
            catch (Exception ex)
            {
                // This catch follows the same handling as the surgery endpoint: the error is
                // logged and answered with 400 and the exception message.
                this.LogError(ex);
                return await Task.FromResult(this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// Luu hồ sơ vân đề khác
        /// Thêm mới bệnh án khác
        /// </summary>
        [System.Web.Http.HttpPost]
        [Route("api/EHR/SaveHSSK_VANDE_KHACAsync")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public async Task<HttpResponseMessage> SaveHSSK_VANDE_KHACAsync(string token, string ApplicationCode,
            string MaTinhThanhSoYTe, List<HSSK_VANDE_KHAC> data)
        {
            try
            {
                // The list-based pattern of the surgery endpoint applies here, with
                // HSSK_VANDE_KHAC as both the request type and the reply type.
                var list = SaveHSSK_VANDE_KHAC(token, ApplicationCode, data, NguonEHR.BACKEND, MaTinhThanhSoYTe);
                if (list != null && list.Count > 0)
                {
                    // A list of any other runtime element type gives null here, and the request
                    // ends in the 400 reply.
                    var result = list as List<HSSK_VANDE_KHAC>;
                    if (result!=null)
                    {
                        return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                }
               
                    return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.BadRequest, System.DBNull.Value));


            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// Lưu hồ sơ sử dụng thuốc
        /// Thêm mới bệnh án dị ứng
        /// </summary>
        [System.Web.Http.HttpPost]
        [Route("api/EHR/SaveHSSK_DIUNGAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNGAsync(string token, string ApplicationCode,
            string MaTinhThanhSoYTe, List<PHR_HSSK_DIUNG> data)
        {
            try
            {
                // The request carries PHR_HSSK_DIUNG items, but the cast below expects the save to
                // return HSSK_DIUNG entities.
                var list = SaveHSSK_DIUNG(token, ApplicationCode, data, NguonEHR.BACKEND, MaTinhThanhSoYTe);
                if (list != null && list.Count > 0)
                {
                    var result = list as List<HSSK_DIUNG>;
                    if (result!=null)
                    {
                        // Six fields are copied into each reply item, and any other property of
                        // PHR_HSSK_DIUNG keeps its default value. For example, two saved entries
                        // produce a two-item reply whose DIUNG_Id, HSSK_Id, MOTA and entry fields
                        // match the stored rows.
                        return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.OK, result.Select(x=>new PHR_HSSK_DIUNG { 
                        DIUNG_Id = x.DIUNG_Id,
                        HSSK_Id = x.HSSK_Id,
                        MOTA =x.MOTA,
                        nguoinhap = x.nguoinhap,
                        maynhap = x.maynhap,
                        ngaynhap = x.ngaynhap,
                        }).ToList()));
                    }
                }
               
                    return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.BadRequest, System.DBNull.Value));


            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// Lưu hồ sơ sử dụng thuôs phối hợp thuốc
        /// Saves the family allergy entries. This follows the same reply rules as the personal
        /// allergy endpoint.
        /// </summary>
        [System.Web.Http.HttpPost]
        [Route("api/EHR/SaveHSSK_DIUNG_GDAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_GDAsync(string token, string ApplicationCode,
            string MaTinhThanhSoYTe, List<PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                // The family variant sends PHR_HSSK_DIUNG_GD items and expects HSSK_DIUNG_GD
                // entities back.
                var list = SaveHSSK_DIUNG_GD(token, ApplicationCode, data, NguonEHR.BACKEND, MaTinhThanhSoYTe);
                if (list != null && list.Count > 0)
                {
                    var result = list as List<HSSK_DIUNG_GD>;
                    if (result != null)
                    {
                        // This mapping is the personal allergy mapping plus NGUOI_MAC, so seven
                        // fields reach each reply item.
                        return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.OK, result.Select(x => new PHR_HSSK_DIUNG_GD
                        {
                            DIUNG_Id = x.DIUNG_Id,
                            HSSK_Id = x.HSSK_Id,
                            MOTA = x.MOTA,
                            NGUOI_MAC = x.NGUOI_MAC,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap,
                        }).ToList()));
                    }
                }

                // A null result, an empty result or a result of another runtime type ends here
                // with 400 and a DBNull body.
                return await Task.FromResult(this.Request.CreateResponse(HttpStatusCode.BadRequest, System.DBNull.Value));


            }
            catch (Exception ex)
            {
                // Errors from both the save and the mapping are logged here and answered with 400
                // and the exception message.
                this.LogError(ex);
                return await Task.FromResult(this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }
    }
    #endregion
}
