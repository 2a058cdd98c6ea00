// Stand-in for System.Web.Http.Cors.EnableCorsAttribute (Microsoft.AspNet.WebApi.Cors is not served
// by the registry): on a controller, it adds the CORS answer headers to the answers of its actions
// when the request's Origin is one of the allowed origins ("*" allows every origin).
using System;
using System.Linq;
using System.Web.Http.Filters;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : ActionFilterAttribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        public string Origins { get; }
        public string Headers { get; }
        public string Methods { get; }

        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            var response = context.Response;
            if (response == null || !context.Request.Headers.TryGetValues("Origin", out var values)) return;
            var origin = values.FirstOrDefault();
            var allowed = Origins.Split(',').Select(o => o.Trim().TrimEnd('/'));
            if (string.IsNullOrEmpty(origin) || !allowed.Any(o => o == "*" || string.Equals(o, origin.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))) return;
            response.Headers.Add("Access-Control-Allow-Origin", Origins.Trim() == "*" ? "*" : origin);
            response.Headers.Add("Access-Control-Allow-Headers", Headers);
            response.Headers.Add("Access-Control-Allow-Methods", Methods);
        }
    }
}
