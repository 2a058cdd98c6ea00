/*
 * Runs test requests through the application's Web API routes without a network: one static
 * HttpClient, made once, hands them to an HttpServer built from WebApiConfig. Send blocks on each
 * response, and Get parses the response body as JSON.
 */
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace Spark.Tests
{
    /// <summary>The application's own Web API configuration on an in-memory HttpServer.</summary>
    public static class Api
    {
        private static readonly HttpClient client = Create();

        private static HttpClient Create()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new System.Uri("http://localhost/") };
        }

        public static HttpResponseMessage Send(HttpMethod method, string url, HttpContent content = null) =>
            client.SendAsync(new HttpRequestMessage(method, url) { Content = content }).Result;

        public static JToken Get(string url) => JToken.Parse(Send(HttpMethod.Get, url).Content.ReadAsStringAsync().Result);
    }
}
