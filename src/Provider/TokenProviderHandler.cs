using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Spark.Provider
{
    /// <summary>
    /// Joins the ASP.NET Core TokenProviderMiddleware to Web API, on the route of its path: the
    /// request is copied into a DefaultHttpContext, the middleware answers it, and its answer is
    /// copied back. What it passes on is not found.
    /// </summary>
    public class TokenProviderHandler : HttpMessageHandler
    {
        public static readonly TokenProviderOptions Options = new TokenProviderOptions
        {
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Settings.TokenSigningKey)), SecurityAlgorithms.HmacSha256)
        };

        private readonly TokenProviderMiddleware middleware = new TokenProviderMiddleware(context =>
        {
            context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            return Task.CompletedTask;
        }, Microsoft.Extensions.Options.Options.Create(Options));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var context = new DefaultHttpContext();
            context.Request.Method = request.Method.Method;
            context.Request.Path = request.RequestUri.AbsolutePath;
            context.Request.ContentType = request.Content?.Headers.ContentType?.ToString();
            context.Request.Body = request.Content == null ? Stream.Null : await request.Content.ReadAsStreamAsync();
            var body = new MemoryStream();
            context.Response.Body = body;
            await middleware.Invoke(context);
            var response = new HttpResponseMessage((HttpStatusCode)context.Response.StatusCode);
            // An empty answer goes without content: under Mono's host an empty content answers 200.
            if (body.Length > 0)
            {
                response.Content = new ByteArrayContent(body.ToArray());
                if (context.Response.ContentType != null)
                    response.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Response.ContentType);
            }
            return response;
        }
    }
}
