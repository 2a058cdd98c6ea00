/*
 * Two GET endpoints follow one flow and differ only in the catalog type and the error text. Each
 * looks up an EHR connection string for MaTinhThanhSoYTe, opens an EHREntities context on it, and
 * passes the context, token and ApplicationCode to EHRController.LoadDanhMuc for DAN_TOC or CSKCB.
 * A missing connection string or any thrown exception is logged and returned as 400 with an
 * Exception object in the body; otherwise the reply is 200. Neither method awaits anything, so
 * each runs synchronously and returns an already-completed task.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using MDB;
using Newtonsoft.Json;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace Spark.Controllers
{
	public partial class KhaoSatController : ApiController
	{
        [HttpGet]
        [Route("api/KhaoSat/LoadDMDanTocAsync")]
        [ResponseType(typeof(List<DAN_TOC>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMDanToc_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            EHRController ehrCtrl = new EHRController();
            try
            {
                var connectionString = ehrCtrl.GetConnectionStringEHR(MaTinhThanhSoYTe);
                // A code with no connection string is rejected before any context is opened; a
                // throw from the lookup itself falls to the catch instead.
                if (connectionString.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(ex);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
                }
                else
                {
                    // The context is disposed when this block exits, after the response has been
                    // built from the list already loaded.
                    using (EHREntities ehr = new EHREntities(connectionString))
                    {
                        // The as cast gives null both when LoadDanhMuc returns null and when it
                        // returns anything other than a List<DAN_TOC>.
                        var ls = ehrCtrl.LoadDanhMuc<DAN_TOC>(ehr, token, ApplicationCode, MaTinhThanhSoYTe) as List<DAN_TOC>;
                        if (ls == null)
                        {
                            // A null list still counts as success, with DBNull.Value as the body
                            // instead of a list, so callers must handle both shapes.
                            return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                        }
                        else
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, ls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The exception's message is wrapped with the department code and returned in the
                // BadRequest body.
                var exceptionAll = new Exception(ex.Message + "\nKhông load đươc danh mục dân tộc của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exceptionAll);
            }
        }

        [HttpGet]
        [Route("api/KhaoSat/LoadDMCSKCBAsync")]
        [ResponseType(typeof(List<CSKCB>))]
        public async System.Threading.Tasks.Task<HttpResponseMessage> LoadDMCSKCB_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            EHRController ehrCtrl = new EHRController();
            try
            {
                var connectionString = ehrCtrl.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(ex);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
                }
                else
                {
                    using (EHREntities ehr = new EHREntities(connectionString))
                    {
                        // Any result that is not a List<CSKCB> becomes null here and yields 200
                        // with DBNull.Value.
                        var ls = ehrCtrl.LoadDanhMuc<CSKCB>(ehr, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                        if (ls == null)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                        }
                        else
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, ls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged, but only its message survives in the wrapped
                // Exception sent back as 400.
                this.LogError(ex);
                var exceptionAll = new Exception(ex.Message + "\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exceptionAll);
            }
        }
    }
}
