using System;
using System.Configuration;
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
        /// <summary>
        /// Answers a file of the folder Files under DataFolder; PathFile is its path in that folder.
        /// A path that leads out of the folder is not found.
        /// </summary>
        public IHttpActionResult Download(string PathFile)
        {
            // The trailing separator keeps the prefix test below from accepting sibling folders
            // whose names only start with "Files", such as "Files2".
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "App_Data", "Files")) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so "../x" ends outside folder and fails the
            // ordinal, case-sensitive prefix test. A null PathFile becomes the folder itself,
            // which File.Exists rejects.
            PathFile = Path.GetFullPath(Path.Combine(folder, PathFile ?? ""));
            if (PathFile.StartsWith(folder, StringComparison.Ordinal) && File.Exists(PathFile))
            {
                FileInfo fileInfo = new FileInfo(PathFile);

                byte[] fileBytes = File.ReadAllBytes(PathFile);
                var stream = new MemoryStream(fileBytes);

                return new FileResult(stream, base.Request, fileInfo.Name);
            }
            return NotFound();
        }
    }
}
