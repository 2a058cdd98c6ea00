/*
 * Serves Web API GET requests for province and district catalogues, plus one personal health
 * record detail, each returned as an HttpResponseMessage. The province and health record methods
 * call a synchronous sibling that already builds a response, then read its JSON body and
 * deserialize it into typed objects before wrapping them again. The district endpoint instead
 * looks up an EHR connection string for the health department code and queries through
 * EHRController directly. Handled failures become 400 responses carrying DBNull.Value or an
 * Exception.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using MDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        #region Lay thong tin tu CDAR2
        /// <summary>
        /// Returns 200 only when the inner response succeeded and its body deserializes to a
        /// non-null list. A body of "[]" still gives 200 with an empty list, while a body of "null"
        /// falls through to 400.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMTinhThanhAsync")]
        [ResponseType(typeof(List<TINH>))]
        public async Task<HttpResponseMessage> LoadDMTinhThanh_KSAsync
            (string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            try
            {
                HttpResponseMessage httpResponse = LoadDMTinhThanh_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                if (httpResponse.IsSuccessStatusCode)
                {
                    // .Result waits synchronously for the body. Every await in this file is on an
                    // already completed Task.FromResult.
                    string jsonData = httpResponse.Content.ReadAsStringAsync().Result;
                    List<TINH> lstData = JsonConvert.DeserializeObject<List<TINH>>(jsonData);
                    if (lstData != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstData));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                // Logging runs before the response is built, so the full exception is recorded
                // even though the caller only sees its message.
                MDB.ExceptionExtend.LogError(this, ex, 2279, "LoadDMTinhThanh_KSAsync");
                // The new Exception keeps only the original message text and appends the
                // department code, not the inner exception.
                Exception error = new Exception(ex.Message + "\nKhông load đươc danh mục tỉnh thành của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }

        /// <summary>
        /// Shares its route with the overload that also takes MaTinhThanh. Web API picks between them by which query
        /// parameters are present: without MaTinhThanh this one runs.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuanHuyenAsync")]
        [ResponseType(typeof(List<QUAN_HUYEN>))]
        public async Task<HttpResponseMessage> LoadDMQuanHuyen_KSAsync
            (string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            try
            {
                EHRController controller = new EHRController();
                string connectionString = controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                // A null or empty string means no EHR database is set up for this code, so it is
                // reported as 400 before any context is opened.
                if (connectionString.IsNullOrEmpty())
                {
                    Exception notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    MDB.ExceptionExtend.LogError(this, notConfigured, 2303, "LoadDMQuanHuyen_KSAsync");
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured));
                }
                // The context is disposed when this block ends, so LoadDanhMuc must finish using
                // it before returning.
                using (EHREntities db = new EHREntities(connectionString))
                {
                    // The "as" cast yields null when LoadDanhMuc returns anything other than a
                    // List<QUAN_HUYEN>, and that case takes the 400 branch below.
                    List<QUAN_HUYEN> lstData = controller.LoadDanhMuc<QUAN_HUYEN>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<QUAN_HUYEN>;
                    if (lstData == null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                    }
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstData));
                }
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex, 2324, "LoadDMQuanHuyen_KSAsync");
                Exception error = new Exception(ex.Message + "\nKhông load đươc danh mục quận huyện của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, error));
            }
        }
        #endregion

        #region HỒ SƠ SỨC KHỎE CÁ NHÂN

        /// <summary>
        /// Has no route attribute and no try/catch, so exceptions from GetHSSK_CN or
        /// deserialization reach the caller. A failed inner response and a null record both produce
        /// 400 with DBNull.Value.
        /// </summary>
        public async Task<HttpResponseMessage> LoadHSSKCN_Detail
                                        (string token, string ApplicationCode, string MaTinhThanhSoYTe, string HSSKCN_ID)
        {
            HttpResponseMessage httpResponse = GetHSSK_CN(token, ApplicationCode, MaTinhThanhSoYTe, HSSKCN_ID);
            if (httpResponse.IsSuccessStatusCode)
            {
                string jsonData = httpResponse.Content.ReadAsStringAsync().Result;
                Models.PHR_HSSK_CN record = JsonConvert.DeserializeObject<Models.PHR_HSSK_CN>(jsonData);
                if (record != null)
                {
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, record));
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
        }
        #endregion
    }
}
