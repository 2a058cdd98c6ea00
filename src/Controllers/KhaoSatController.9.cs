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

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        #region Lay thong tin tu CDAR2
        public async Task<HttpResponseMessage> LoadDMQuocGia_KSAsync
            (string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            try
            {
                HttpResponseMessage httpRequest = LoadDMQuocGia_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                if (httpRequest.IsSuccessStatusCode)
                {
                    // Blocking on .Result keeps the inner call synchronous; the surrounding method
                    // awaits only already completed tasks.
                    string jsonData = httpRequest.Content.ReadAsStringAsync().Result;
                    List<QUOC_GIA> lstData = JsonConvert.DeserializeObject<List<QUOC_GIA>>(jsonData);
                    // A JSON body of "null" deserializes to null, so a successful inner reply with
                    // no list still ends as a bad request.
                    if (lstData != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstData));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex, 2246, "LoadDMQuocGia_KSAsync");
                // The reply carries the full exception text plus the department code so the caller
                // can tell which department's list failed.
                Exception exxx = new Exception(ex + "\nKhông load đươc danh mục quốc gia của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exxx));
            }
        }

        public async Task<HttpResponseMessage> LoadDMTinhThanh_KSAsync
            (string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            try
            {
                HttpResponseMessage httpRequest = LoadDMTinhThanh_KS(token, ApplicationCode, MaTinhThanhSoYTe);
                if (httpRequest.IsSuccessStatusCode)
                {
                    string jsonData = httpRequest.Content.ReadAsStringAsync().Result;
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
                MDB.ExceptionExtend.LogError(this, ex, 2279, "LoadDMTinhThanh_KSAsync");
                Exception exxx = new Exception(ex + "\nKhông load đươc danh mục tỉnh thành của Sở y tế '" + MaTinhThanhSoYTe + "'");
                // This branch returns directly instead of through Task.FromResult; the outcome is
                // the same bad-request reply.
                return Request.CreateResponse(HttpStatusCode.BadRequest, exxx);
            }
        }

        public async Task<HttpResponseMessage> LoadDMQuanHuyen_KSAsync
            (string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            try
            {
                EHRController controller = new EHRController();
                string connectionString = controller.GetConnectionStringEHR(MaTinhThanhSoYTe);
                // An empty or missing connection string means the department has no EHR
                // configured; the error is logged and returned without touching the database.
                if (connectionString.IsNullOrEmpty())
                {
                    Exception exx = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    MDB.ExceptionExtend.LogError(this, exx, 2303, "LoadDMQuanHuyen_KSAsync");
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
                }
                // The context is built per call from the department's own connection string, so
                // each health department reads its own EHR database; the using block disposes it
                // once the list is built.
                using (EHREntities db = new EHREntities(connectionString))
                {
                    // The "as" cast yields null when LoadDanhMuc returns anything other than a
                    // List<QUAN_HUYEN>, and that case is reported as a bad request just like no
                    // data.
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
                Exception exxx = new Exception(ex + "\nKhông load đươc danh mục quận huyện của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exxx));
            }
        }
        #endregion

        #region HỒ SƠ SỨC KHỎE CÁ NHÂN

        /// <summary>
        /// Unlike the other endpoints here, this one has no try/catch, so a failure in GetHSSK_CN
        /// or in deserializing propagates to Web API instead of being logged and turned into a bad
        /// request.
        /// </summary>
        public async Task<HttpResponseMessage> LoadHSSKCN_Detail
                                        (string token, string ApplicationCode, string MaTinhThanhSoYTe, string HSSKCN_ID)
        {
            HttpResponseMessage httpResponse = GetHSSK_CN(token, ApplicationCode, MaTinhThanhSoYTe, HSSKCN_ID);
            if (httpResponse.IsSuccessStatusCode)
            {
                string jsonData = httpResponse.Content.ReadAsStringAsync().Result;
                Models.PHR_HSSK_CN lstData = JsonConvert.DeserializeObject<Models.PHR_HSSK_CN>(jsonData);
                if (lstData != null)
                {
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, lstData));
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
        }
        #endregion
    }
}
