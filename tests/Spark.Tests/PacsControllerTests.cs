/*
 * Calls the api/PACS endpoints with the PACS token and checks what they store and answer. Insert
 * writes an image row to the PHR database. GetDSCacLanChup reads the results in the Mongo Received
 * collection that match a patient id. SendRequestToIQWL hands a request to the WorklistListener
 * created in this process, which keeps it as a JSON file in its folder. Answers are read as an
 * envelope of Success, Data and Error.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using MedilinkHL7Server;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Worklist;
using Xunit;

namespace Spark.Tests
{
    public class PacsControllerTests
    {
        private const string App = "PACS";
        /// <summary>
        /// The token is fetched once for the class and reused by every request.
        /// </summary>
        private static readonly string token = Tokens.List(App);

        // The worklist listener stand-in in this process, at the address and port of the settings.
        private static readonly WorklistListener listener = new WorklistListener(Settings.SERVERPACSIQWL_IPListener, Settings.SERVERPACSIQWL_PortListener,
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "App_Data", "Worklist"));

        /// <summary>
        /// Every call sends a JSON body, including GET requests, which send an empty object. Extra
        /// parameters come in through query, which must start with an ampersand.
        /// </summary>
        private static JToken Send(HttpMethod method, string action, object body, string query = "") => JToken.Parse(Api.Send(method,
            $"api/PACS/{action}?token={token}&ApplicationCode={App}{query}",
            new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")).Content.ReadAsStringAsync().Result);

        [Fact]
        public void Insert_StoresTheImageInThePhrDatabase()
        {
            var patient = EhrData.Code();

            var answer = Send(HttpMethod.Post, "Insert", new { MasterPatientId = patient, URL = "http://pacs/wado?study=1", PatientName = "NGUYỄN VĂN A" });

            Assert.True((bool)answer["Success"]);
            // Data is a list, and its first entry carries the new image's ID.
            var id = (Guid)answer["Data"][0]["ID"];
            using (var db = EhrData.Open("PHR"))
            {
                var image = db.HinhAnhs.Single(h => h.ID == id);
                Assert.Equal(patient, image.MasterPatientId);
                Assert.Equal("http://pacs/wado?study=1", image.URL);
            }
        }

        [Fact]
        public void Insert_WithoutMasterPatientId_AnswersTheError()
        {
            // With no MasterPatientId the request is still answered, with Success false and the
            // message in Error.
            var answer = Send(HttpMethod.Post, "Insert", new { URL = "http://pacs/wado?study=2" });

            Assert.False((bool)answer["Success"]);
            Assert.Equal("Thông tin MPI đang bị null", (string)answer["Error"]["Message"]);
        }

        [Fact]
        public void GetDSCacLanChup_AnswersTheImagesOfTheResultsThatMatchTheId()
        {
            string patient = EhrData.Code(), master = EhrData.Code();
            var received = EhrData.Mongo(new MongoUrl(Settings.MongoUrl).DatabaseName).GetCollection<Received>("Received");
            // Three rows name the patient: by MaMS, by SoTheKCB, and by SoTheBHYT stored in lower
            // case. The row with another PatientID, and the one whose card and phone only contain
            // the code, must not match.
            received.Insert(new Received { MaMS = patient, Wadolink = "wado-1", PatientName = "TRẦN THỊ B", NgaySinh = "02/03/1990", NgayTraKetQua = new DateTime(2024, 6, 1, 9, 0, 0, DateTimeKind.Utc) });
            received.Insert(new Received { SoTheKCB = patient, Wadolink = "wado-2" });
            received.Insert(new Received { MaMS = master, SoTheBHYT = patient.ToLower(), Wadolink = "wado-3" });
            received.Insert(new Received { PatientID = EhrData.Code(), Wadolink = "wado-other" });
            received.Insert(new Received { SoTheKCB = "KCB" + patient + "01", SoDiDong = "09" + patient, Wadolink = "wado-other-card" });

            // The id is sent lower-cased, the same form the third row's SoTheBHYT is stored in.
            var answer = Send(HttpMethod.Get, "GetDSCacLanChup", new { }, "&MasterPatientID=" + patient.ToLower());

            Assert.True((bool)answer["Success"]);
            Assert.Equal(new[] { "wado-1", "wado-2", "wado-3" }, answer["Data"].Select(h => (string)h["URL"]).OrderBy(u => u));
            var first = answer["Data"].Single(h => (string)h["URL"] == "wado-1");
            // MasterPatientId is taken from MaMS when it is set, so for wado-3 it is the master
            // code and not the searched id.
            Assert.Equal(patient, (string)first["MasterPatientId"]);
            // NgaySinh is stored as day/month/year text and comes back parsed as
            // PatientDateOfBirth, while NgayTraKetQua comes back as ImageDateTime.
            Assert.Equal(new DateTime(1990, 3, 2), (DateTime)first["PatientDateOfBirth"]);
            Assert.Equal(new DateTime(2024, 6, 1, 9, 0, 0, DateTimeKind.Utc), (DateTime)first["ImageDateTime"]);
            Assert.Equal(master, (string)answer["Data"].Single(h => (string)h["URL"] == "wado-3")["MasterPatientId"]);
        }

        [Fact]
        public void GetDSCacLanChup_WithoutResults_AnswersNotFound()
        {
            var answer = Send(HttpMethod.Get, "GetDSCacLanChup", new { }, "&MasterPatientID=" + EhrData.Code());

            // Finding nothing still counts as Success, with null Data and the not-found message in
            // Error.
            Assert.True((bool)answer["Success"]);
            Assert.Equal(JTokenType.Null, answer["Data"].Type);
            Assert.Equal("Không tìm thấy dữ liệu", (string)answer["Error"]["Message"]);
        }

        [Fact]
        public void SendRequestToIQWL_HandsTheRequestToTheListener()
        {
            var patient = EhrData.Code();

            var answer = Send(HttpMethod.Post, "SendRequestToIQWL", new { MaMS = patient, PatientName = "LÊ VĂN C", Modality = "CT" });

            Assert.True((bool)answer["Success"]);
            // Data holds the name of the file the listener wrote, without the .json extension.
            var kept = JObject.Parse(File.ReadAllText(Path.Combine(listener.Folder, (string)answer["Data"] + ".json")));
            Assert.Equal(patient, (string)kept["MaMS"]);
            Assert.Equal("CT", (string)kept["Modality"]);
        }

        [Fact]
        public void SendGetWadolink_AnswersAnEmptyOutput()
        {
            var answer = Send(HttpMethod.Post, "SendGetWadolink", new { MaMS = EhrData.Code() });

            // SendGetWadolink answers Success false with both Data and Error null.
            Assert.False((bool)answer["Success"]);
            Assert.Equal(JTokenType.Null, answer["Data"].Type);
            Assert.Equal(JTokenType.Null, answer["Error"].Type);
        }
    }
}
