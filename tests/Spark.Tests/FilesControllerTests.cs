/*
 * Writes a four-byte file into Files/reports under the data folder (the DataFolder setting, or
 * App_Data when it is unset) and posts to the download route. The answer must be an attachment
 * carrying the file's name and exactly its bytes, including one above 127.
 */
using System;
using System.Configuration;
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
            var name = "spark-files-" + Guid.NewGuid().ToString("N") + ".txt";
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "App_Data", "Files", "reports");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), new byte[] { 1, 2, 3, 250 });

            var response = Api.Send(HttpMethod.Post, "Files/Download/reports/" + name);

            Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal(name, response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, response.Content.ReadAsByteArrayAsync().Result);
        }
    }
}
