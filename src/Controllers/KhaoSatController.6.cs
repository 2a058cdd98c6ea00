using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;
using Spark.Service;
using EHR.DataService;
using Newtonsoft.Json;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Model;
using Hl7.Fhir.ElementModel;
using Newtonsoft.Json.Linq;
using Hl7.Fhir.Serialization;
using Spark.Engine.Core;
using Spark.Models;

namespace Spark.Controllers
{
    /// <summary>
    /// The attribute allows any origin, header and method, so every action below can be called from
    /// browser pages on other hosts.
    /// </summary>
    [EnableCors("*", "*", "*")]
    public class KhaoSatController : ApiController
    {

        #region //Khao sat

        /// <summary>
        /// Returns the province list. The service takes the province-office code before the
        /// application code; the save actions below take them in the opposite order.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMTinhThanhAsync")]
        [ResponseType(typeof(List<TINH>))]
        public async Task<HttpResponseMessage> LoadDMTinhThanh_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            // Every action in this controller turns any exception into a 400, including failures
            // in the service or the data store. Clients cannot tell bad input from a server fault
            // by status code alone.
            try
            {
                // The call result is held as dynamic, so the await and the assignment to the typed
                // list are bound at run time. If the service returns a task of another type, the
                // conversion throws a runtime binder exception, which the catch turns into a 400.
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMTinhThanh_KSAsync(token, MaTinhThanhSoYTe, ApplicationCode);
                List<TINH> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                // With an exception argument, Web API builds the error body from the exception,
                // and how much detail it includes depends on the configured error detail policy.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Shares its route with the next action. Web API picks between them by which query
        /// parameters are present: without MaTinhThanh this one runs.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuanHuyenAsync")]
        [ResponseType(typeof(List<QUAN_HUYEN>))]
        public async Task<HttpResponseMessage> LoadDMQuanHuyen_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                // An empty province code is passed here, so the filter applied is whatever the
                // service does for an empty code.
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMQuanHuyen_KSAsync(token, "", MaTinhThanhSoYTe, ApplicationCode);
                List<QUAN_HUYEN> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }
        /// <summary>
        /// Runs instead of the action above when the query also carries MaTinhThanh, because Web
        /// API prefers the action whose parameters are all matched.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMQuanHuyenAsync")]
        [ResponseType(typeof(List<QUAN_HUYEN>))]
        public async Task<HttpResponseMessage> LoadDMQuanHuyen_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaTinhThanh)
        {
            try
            {
                // Argument order is token, province code, province-office code, then application
                // code, which differs from the other lookups.
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMQuanHuyen_KSAsync(token, MaTinhThanh, MaTinhThanhSoYTe, ApplicationCode);
                List<QUAN_HUYEN> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }


        /// <summary>
        /// Shares its route with the next action. This one runs when neither MaTinhThanh nor
        /// MaQuanHuyen is supplied.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMPhuongXaAsync")]
        [ResponseType(typeof(List<PHUONG_XA>))]
        public async Task<HttpResponseMessage> LoadDMPhuongXa_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                // Both the province and district codes are passed as empty strings.
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMPhuongXa_KSAsync(token, "", "", MaTinhThanhSoYTe, ApplicationCode);
                List<PHUONG_XA> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }
        /// <summary>
        /// Chosen only when both MaTinhThanh and MaQuanHuyen are in the query. Supplying just one
        /// of them leaves this action unmatched, so the three-parameter action above runs and the
        /// extra value is ignored.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMPhuongXaAsync")]
        [ResponseType(typeof(List<PHUONG_XA>))]
        public async Task<HttpResponseMessage> LoadDMPhuongXa_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaTinhThanh, [FromUri] string MaQuanHuyen)
        {
            try
            {
                // The district code follows the province code, ahead of the province-office code
                // and the application code.
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMPhuongXa_KSAsync(token, MaTinhThanh, MaQuanHuyen, MaTinhThanhSoYTe, ApplicationCode);
                List<PHUONG_XA> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }
        [HttpGet]
        [Route("api/KhaoSat/LoadDMDanTocAsync")]
        [ResponseType(typeof(List<DAN_TOC>))]
        public async Task<HttpResponseMessage> LoadDMDanToc_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMDanToc_KSAsync(token, MaTinhThanhSoYTe, ApplicationCode);
                List<DAN_TOC>l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        [HttpGet]
        [Route("api/KhaoSat/LoadDMCSKCBAsync")]
        [ResponseType(typeof(List<CSKCB>))]
        public async Task<HttpResponseMessage> LoadDMCSKCB_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.LoadDMCSKCB_KSAsync(token, MaTinhThanhSoYTe, ApplicationCode);
                List<CSKCB> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }


        /// <summary>
        /// Saves the personal record header and returns the stored object. The body is bound from
        /// JSON, so a missing or malformed body reaches the service as null.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_CNAsync")]
        [ResponseType(typeof(PHR_HSSK_CN))]
        public async Task<HttpResponseMessage> SaveHSSK_CN_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] PHR_HSSK_CN data)
        {
            try
            {
                // Save calls take the application code before the province-office code, unlike the
                // lookup calls.
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_CN_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                PHR_HSSK_CN l = await i;
                // The guid is blanked on the returned object, so the response never carries the
                // stored guid value. If the service returns null, this line throws and the client
                // gets a 400 even though the save may already have happened.
                l.guid = "";
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Unlike the header save, this returns the saved object without blanking any field.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_TT_LUC_SINHAsync")]
        [ResponseType(typeof(HSSK_TT_LUC_SINH))]
        public async Task<HttpResponseMessage> SaveHSSK_TT_LUC_SINH_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] HSSK_TT_LUC_SINH data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_TT_LUC_SINH_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                HSSK_TT_LUC_SINH l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// List saves send the whole list in one call and return the list the service gives back.
        /// An empty list is passed through unchanged, and its handling is left to the service.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_YTSKAsync")]
        [ResponseType(typeof(List<PHR_HSSK_YTSK>))]
        public async Task<HttpResponseMessage> SaveHSSK_YTSK_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_YTSK> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_YTSK_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<PHR_HSSK_YTSK> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Same pattern as the list save above: a list in the body and the list returned by the
        /// service.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_KTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_KTAT_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_KTAT> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_KTAT_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<PHR_HSSK_KTAT> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }


        /// <summary>
        /// Same list save pattern, for the other-problems section.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_VANDE_KHACAsync")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public async Task<HttpResponseMessage> SaveHSSK_VANDE_KHAC_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_VANDE_KHAC> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_VANDE_KHAC_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<HSSK_VANDE_KHAC> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Same list save pattern, for the surgery section.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_PTHUATAsync")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_PTHUAT_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_PTHUAT> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_PTHUAT_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<HSSK_PTHUAT> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Takes a single object rather than a list, and returns it as the service gives it back.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_SKSSAsync")]
        [ResponseType(typeof(HSSK_SKSS))]
        public async Task<HttpResponseMessage> SaveHSSK_SKSS_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] HSSK_SKSS data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_SKSS_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                HSSK_SKSS l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// List save for the personal allergy section. Its family counterpart has its own route.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_DIUNGAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_DIUNG> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_DIUNG_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<PHR_HSSK_DIUNG> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// List save for family allergy entries.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_DIUNG_GDAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_GD_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_DIUNG_GD_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<PHR_HSSK_DIUNG_GD> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }
        /// <summary>
        /// List save for personal illnesses. The insurance card action further down shares this
        /// method name, and C# tells the two apart by the element type of the body list.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BENHTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_BENHTAT> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_BENHTAT_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<PHR_HSSK_BENHTAT> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }
        /// <summary>
        /// List save for family illness entries.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BENHTAT_GDAsync")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_GD_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_BENHTAT_GD> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_BENHTAT_GD_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<HSSK_BENHTAT_GD> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// List save for the vaccination section.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_TCHUNG_UVANAsync")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public async Task<HttpResponseMessage> SaveHSSK_TCHUNG_UVAN_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_TCHUNG_UVAN> data)
        {
            try
            {
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_TCHUNG_UVAN_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<HSSK_TCHUNG_UVAN> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Although named like the illness save, this action is routed to the insurance card path
        /// and calls the insurance card service method.
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveHSSK_BHYTAsync")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_KSAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_BHYT> data)
        {
            try
            {
                // The call passes the body list, the application code and the province-office code
                // in the same order as the other save actions.
                dynamic i = ServiceX_KhaoSat.Instance.SaveHSSK_BHYT_KSAsync(token, data, ApplicationCode, MaTinhThanhSoYTe);
                List<PHR_BHYT> l = await i;
                return Request.CreateResponse(HttpStatusCode.OK, l);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex);
            }
        }

        #endregion
    }
}
