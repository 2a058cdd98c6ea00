/*
 * Returns, as an HTTP GET endpoint, the personal health records created under a given user name,
 * read from the EHR database configured for a province health department code. The request passes
 * token validation and a connection-string lookup through a new EHRController. It then queries
 * that database and converts each row to PHR_HSSK_CN. Every failure path answers 400 Bad Request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Security.Principal;
using System.Security.Claims;
using Newtonsoft.Json;
using System.Web;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using Spark.MetaStore;
using Cda2Fhir.Core.Extension;
using Spark.Models;
using MDB;
using System.Net.Http.Formatting;
using Inventec.Token.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.ServiceModel.Configuration;
using System.Web.Http.Cors;
using Newtonsoft.Json.Bson;
using Common.Winforms;
using Newtonsoft.Json.Serialization;
using MongoDB.Driver;
using EHR.DataService;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        [HttpGet]
        [Route("api/KhaoSat/GetListHSSK_CNByAccount")]
        [ResponseType(typeof(List<PHR_HSSK_CN>))]
        public HttpResponseMessage GetListHSSK_CNByAccount([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string UserName)
        {
            try
            {
                EHRController ehrCtrl = new EHRController();
                // The token is checked against the application code before any database lookup. A
                // failed check logs the error and returns 400 with the exception object as the
                // body.
                if (!ehrCtrl.TokenIsValid(token, ApplicationCode))
                {
                    Exception ex = new Exception(string.Format("token '{0}' không hợp lệ", token));
                    this.LogError(ex);
                    return Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, ex);
                }
                // check if has local EHR
                var EHRConn = ehrCtrl.GetConnectionStringEHR(MaTinhThanhSoYTe);

                // A province with no configured EHR connection string is rejected here, so no
                // context is opened with an empty connection.
                if (EHRConn.IsNullOrEmpty())
                {
                    Exception ex = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    ex.LogError(this, 3161, "GetListHSSK_CNByAccount");
                    return Request.CreateResponse(HttpStatusCode.BadRequest, ex);
                }

                // The context is built from the province-specific connection string and disposed
                // when the using block ends.
                using (EHREntities context = new EHREntities(EHRConn))
                {
                    // Both sides are upper-cased so the creator match ignores letter case, for
                    // example "admin" matches "ADMIN".
                    var records = context.HSSK_CN.Where(w => w.CreateBy.ToUpper() == UserName.ToUpper()).ToList();
                    if (records != null)
                    {
                        // When no row matches, this yields an empty list, which is still returned
                        // with 200.
                        List<PHR_HSSK_CN> lstResult = records.Select(o => o.Convert2PHRHSSKCN()).ToList();
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, lstResult);
                    }
                    else
                    {
                        return Request.CreateResponse(System.Net.HttpStatusCode.OK, records);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the try block, including one from a query or row
                // conversion, is logged here. Only its message goes back, with 400.
                ex.LogError(this, 3183, "GetListHSSK_CNByAccount");
                return Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message);
            }
        }
    }
}
