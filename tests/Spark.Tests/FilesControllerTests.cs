using System;
using System.IO;
using System.Net.Http;
using Xunit;

namespace Spark.Tests
{
    public class FilesControllerTests
    {
        [Fact]
        public void Download_AnswersTheFileAsAnAttachmentWithItsName()
        {
            var path = Path.Combine(Path.GetTempPath(), "spark-files-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 250 });

            var response = Api.Send(HttpMethod.Post, "Files/Download/" + path);

            Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal(Path.GetFileName(path), response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, response.Content.ReadAsByteArrayAsync().Result);
        }
    }
}
