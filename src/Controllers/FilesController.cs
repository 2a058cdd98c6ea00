using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Results;

namespace Spark.Controllers
{
    [RoutePrefix("Files")]
    [Infrastructure.RouteDataValuesOnly]
    public class FilesController : ApiController
    {
        public IHttpActionResult Download(string PathFile)
        {
            if (File.Exists(PathFile))
            {
                FileInfo fileInfo = new FileInfo(PathFile);

                byte[] fileBytes = File.ReadAllBytes(PathFile);
                var respone = new MemoryStream(fileBytes);

                return new FileResult(respone, base.Request, fileInfo.Name);
            }
            return null;
        }
    }
}
