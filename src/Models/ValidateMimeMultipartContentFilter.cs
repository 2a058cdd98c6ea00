/*
 * Web API action filter that rejects any request whose body is not MIME multipart. It returns 415
 * Unsupported Media Type before the action runs, so upload actions can read multipart content
 * without checking it themselves.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Spark.Models
{
    public class ValidateMimeMultipartContentFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!actionContext.Request.Content.IsMimeMultipartContent())
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
        }

        /// <summary>
        /// Nothing is done after the action runs.
        /// </summary>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
        }
    }

}
