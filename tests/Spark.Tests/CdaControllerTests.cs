/*
 * Tests the CDA endpoints through Api. Each test posts documents built by Document to
 * api/CDA/Insert, then reads them back through Get, GetListCDA or SearchCDA, or straight from the
 * MongoDB collection. Each patient and hospital id is a fresh GUID, so one test's documents don't
 * match another's in the same database. Documents of other patients or hospitals are inserted
 * alongside, so each query must filter to pass.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    public class CdaControllerTests
    {
        /// <summary>
        /// id.extension holds the patient, and the custodian organization lists one id per
        /// hospital. For example, Document("p", "BV0", "h") gives two ids, with extensions BV0 and
        /// h. The Vietnamese text and the mixed int, double and string array must survive the round
        /// trip that DeepEquals checks.
        /// </summary>
        private static JObject Document(string patient, params string[] hospitals) => new JObject
        {
            ["id"] = new JObject { ["root"] = Guid.NewGuid().ToString(), ["extension"] = patient },
            ["title"] = new JObject { ["value"] = "Tóm tắt bệnh án", ["codes"] = new JArray(1, 2.5, "x") },
            ["custodian"] = new JObject
            {
                ["assignedCustodian"] = new JObject
                {
                    ["representedCustodianOrganization"] = new JObject
                    {
                        ["id"] = new JArray(hospitals.Select(h => new JObject { ["root"] = "2.16.840", ["extension"] = h })),
                        ["name"] = "Bệnh viện"
                    }
                }
            }
        };

        private static JToken Insert(JObject document) => JToken.Parse(Api.Send(HttpMethod.Post, "api/CDA/Insert",
            new StringContent(document.ToString(), Encoding.UTF8, "application/json")).Content.ReadAsStringAsync().Result);

        private static string NewId() => Guid.NewGuid().ToString("N");

        [Fact]
        public void Insert_StoresTheDocument()
        {
            var patient = NewId();

            Assert.True((bool)Insert(Document(patient, "BV1")));

            // Reads the stored document directly: the test looks up the posted id object under
            // _id. Single fails if no document, or more than one, holds the patient's id.
            var url = new MongoUrl(Settings.MongoUrl);
            var stored = new MongoClient(url).GetServer().GetDatabase(url.DatabaseName)
                .GetCollection("POCD_HD000040ClinicalDocument").FindAll().Single(d => d["_id"]["extension"] == patient);
            Assert.Equal("Tóm tắt bệnh án", stored["title"]["value"]);
        }

        [Fact]
        public void Get_AnswersThePostedDocumentOfThePatient()
        {
            var patient = NewId();
            var document = Document(patient, "BV1");
            Insert(document);
            Insert(Document(NewId(), "BV1"));

            // DeepEquals passes only if the answer equals the posted JObject exactly, id included
            // and nothing added. The other patient's document under the same hospital must not be
            // the one returned.
            Assert.True(JToken.DeepEquals(document, Api.Get("api/CDA/Get?IDBenhNhan=" + patient)));
        }

        [Fact]
        public void GetListCDA_AnswersEveryDocumentOfThePatient()
        {
            var patient = NewId();
            Insert(Document(patient, "BV1"));
            Insert(Document(patient, "BV2"));
            Insert(Document(NewId(), "BV1"));

            var list = Api.Get("api/CDA/GetListCDA?IDBenhNhan=" + patient);

            // Both documents of the patient count, although their hospitals differ, while the
            // third, of another patient under BV1, does not.
            Assert.Equal(2, list.Count());
            Assert.All(list, d => Assert.Equal(patient, (string)d["id"]["extension"]));
        }

        [Fact]
        public void SearchCDA_AnswersTheDocumentsOfTheHospital_SkippingThoseWithoutCustodian()
        {
            var hospital = NewId();
            var withCustodian = NewId();
            Insert(Document(withCustodian, "BV0", hospital));
            Insert(Document(NewId(), "BV0"));
            // This document has no custodian, so the search must skip it without failing. The
            // BV0-only document is left out because none of its custodian ids holds the hospital.
            Insert(new JObject { ["id"] = new JObject { ["extension"] = NewId() } });

            var list = Api.Get("api/CDA/SearchCDA?IDBenhVien=" + hospital);

            Assert.Equal(withCustodian, (string)list.Single()["id"]["extension"]);
        }

        [Theory]
        [InlineData("api/CDA/Get?IDBenhNhan=")]
        [InlineData("api/CDA/GetListCDA?IDBenhNhan=")]
        [InlineData("api/CDA/SearchCDA?IDBenhVien=")]
        public void EmptyParameter_AnswersNull(string url)
        {
            // Ensures a document with empty patient and hospital ids exists, so the null answer
            // comes from the empty parameter rather than from having nothing to match.
            Insert(Document("", ""));

            Assert.Equal(JTokenType.Null, Api.Get(url).Type);
        }
    }
}
