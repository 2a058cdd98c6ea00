/*
 * Sends an in-memory stream back as a downloadable file: the constructor keeps the stream, request
 * and name, and ExecuteAsync builds a 200 response from them.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Spark.Controllers
{
    /// <summary>Answers the bytes of a stream as an attachment with the given file name.</summary>
    public class FileResult : IHttpActionResult
    {
        private readonly MemoryStream stream;
        private readonly HttpRequestMessage request;
        private readonly string fileName;

        public FileResult(MemoryStream stream, HttpRequestMessage request, string fileName)
        {
            this.stream = stream;
            this.request = request;
            this.fileName = fileName;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = request.CreateResponse(HttpStatusCode.OK);
            // StreamContent reads from the stream's current position, so a stream left at its end
            // after writing sends an empty body.
            response.Content = new StreamContent(stream);
            // Picked from the name's extension; an unknown extension gives
            // application/octet-stream.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(System.Web.MimeMapping.GetMimeMapping(fileName));
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };
            return Task.FromResult(response);
        }
    }
}
