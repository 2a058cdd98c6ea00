using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using EHR.DataService;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using Spark.Store.Mongo;
using Xunit;

namespace Spark.Tests
{
    public class EhrControllerVisitTests
    {
        private const string App = "EHR-TESTS", His = "HISBHYT2022";

        private static Guid Person(string code)
        {
            EhrData.Ready();
            var id = Guid.NewGuid();
            using (var ehr = EhrData.Open("EHR98"))
            {
                ehr.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, HO_TEN = "LÊ VĂN " + code, NAM_SINH = 1975, THANG_SINH = 1, NGAY_SINH = 2, GIOI_TINH = 1, COS_MATHE_DANGKY = code, ngaycapnhat = DateTime.Now });
                ehr.SaveChanges();
                EhrData.Visit(ehr, id, "BN" + code, "LK" + code);
            }
            return id;
        }

        [Fact]
        public void TheVisits_ComeBackByTheRegistrationCode_ThroughTheLocatorsProvince()
        {
            var code = EhrData.Code();
            var id = Person(code);
            using (var phr = EhrData.Open("PHR"))
            {
                phr.locators.Add(new locator { hssk_id = id.ToString(), cos_mathe_dangky = code, matinhthanh = EhrData.Province });
                phr.SaveChanges();
            }
            var token = Tokens.List(App);

            foreach (var query in new[] { "?MaDangKy=" + code, "?token=" + token + "&ApplicationCode=" + App + "&MaDangKy=" + code })
            {
                var visits = Api.Get("api/EHR/GetDotVaoVienByMaDangKy" + query);
                Assert.Equal(EhrData.Clinic + "^^^^LK" + code, (string)visits["ThongTinVaoVien"].Single()["Encounter"]["id"]["value"]);
                Assert.Equal("Tăng huyết áp", (string)visits["ThongTinVaoVien"].Single()["Condition"]["code"]["text"]["value"]);
            }
            Assert.Equal(HttpStatusCode.InternalServerError, Api.Send(HttpMethod.Get, "api/EHR/GetDotVaoVienByMaDangKy?token=unlisted&ApplicationCode=" + App + "&MaDangKy=" + code).StatusCode);
        }

        [Fact]
        public void TheCostsLabResultsAndOperationsOfAVisit_ComeBackInEachForm()
        {
            var code = EhrData.Code();
            Person(code);
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            var his = "?token=" + Tokens.List(His) + "&ApplicationCode=" + His + "&MaCSKCB=" + EhrData.Clinic + "&IDDotKhamChuaBenh=LK" + code;
            var byVisit = "&IDDotKhamChuaBenh=" + EhrData.Clinic + "^^^^LK" + code;

            var costs = Api.Get("api/EHR/GetChiPhiByIDDotKhamChuaBenh" + query + byVisit);
            Assert.Equal("AMLO", (string)costs["MedicationStatements"].Single()["Medication"]["code"]["coding"][0]["code"]["value"]);
            Assert.Contains(costs["ServiceRequests"], s => (string)s["code"]["text"]["value"] == "Siêu âm bụng");
            Assert.Equal("5.2 mmol/L", (string)costs["Observations"].Single()["value"]["value"]);
            Assert.Equal("Glucose", (string)Api.Get("api/EHR/GetKQCLSByIDDotKhamChuaBenh" + query + byVisit).Single()["TenChiSo"]);
            var operation = Api.Get("api/EHR/GetPTTTByIDDotKhamChuaBenh" + query + byVisit).Single();
            Assert.Equal("Cắt ruột thừa", (string)operation["TenDichVu"]);
            Assert.Equal("03/03/2024", (string)operation["Ngay"]);

            Assert.Equal(2, Api.Get("api/EHR/GetChiPhiByIDDotKhamChuaBenhAsync" + his)["Data"]["ServiceRequests"].Count());
            Assert.Equal("Glucose", (string)Api.Get("api/EHR/GetKQCLSByIDDotKhamChuaBenhAsync" + his)["Data"].Single()["TenChiSo"]);
            Assert.Equal("PTTT", (string)Api.Get("api/EHR/GetPTTTByIDDotKhamChuaBenhAsync" + his)["Data"].Single()["LoaiCanLamSang"]);
            var theo = query + "&Ma_CSKCB=" + EhrData.Clinic + "&IDDotKhamChuaBenh=LK" + code;
            Assert.True((bool)Api.Get("api/EHR/GetChiPhiTheoDotKhamChuaBenh" + theo)["Success"]);
            Assert.Equal("Glucose", (string)Api.Get("api/EHR/GetKQCLSTheoDotKhamChuaBenh" + theo)["Data"].Single()["TenChiSo"]);
            Assert.Equal("Cắt ruột thừa", (string)Api.Get("api/EHR/GetPTTTTheoDotKhamChuaBenh" + theo)["Data"].Single()["TenDichVu"]);
        }

        [Fact]
        public void TheAsyncCosts_AnswerOtherApplicationsThatTheApiIsNotTheirs()
        {
            var code = EhrData.Code();
            Person(code);
            var response = Api.Send(HttpMethod.Get, "api/EHR/GetChiPhiByIDDotKhamChuaBenhAsync?token=" + Tokens.List(App) + "&ApplicationCode=" + App
                + "&MaCSKCB=" + EhrData.Clinic + "&IDDotKhamChuaBenh=LK" + code);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.False((bool)JToken.Parse(response.Content.ReadAsStringAsync().Result)["Success"]);
        }

        [Fact]
        public void TheCostsByCard_ComeFromTheFhirStore()
        {
            var card = EhrData.Code();
            var resources = MongoDatabaseFactory.GetMongoDatabase(Settings.MongoUrl).GetCollection("resources");
            void Store(Resource resource)
            {
                var document = BsonDocument.Parse(new FhirJsonSerializer().SerializeToString(resource));
                document.Add("@typename", resource.TypeName).Add("@state", "current");
                resources.Insert(document);
            }
            Store(new Patient { Id = card, Identifier = { new Identifier { Value = card } } });
            Store(new Observation { Id = Guid.NewGuid().ToString("N"), Identifier = { new Identifier { Value = card } }, Status = ObservationStatus.Final, Code = new CodeableConcept { Text = "Glucose" } });
            Store(new Observation { Id = Guid.NewGuid().ToString("N"), Identifier = { new Identifier { Value = EhrData.Code() } }, Status = ObservationStatus.Final, Code = new CodeableConcept { Text = "Ure" } });
            Store(new Condition { Id = Guid.NewGuid().ToString("N"), Identifier = { new Identifier { Value = card } }, Code = new CodeableConcept { Text = "Tăng huyết áp" }, Subject = new ResourceReference("Patient/" + card) });
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTheKhamChuaBenh=";

            var data = Api.Get("api/EHR/GetChiPhiByMaTheKhamChuaBenh" + query + card);
            Assert.Equal(card, (string)data["Patient"]["id"]["value"]);
            Assert.Equal("Glucose", (string)data["Observations"].Single()["code"]["text"]["value"]);
            Assert.Equal("Tăng huyết áp", (string)data["Conditions"].Single()["code"]["text"]["value"]);
            Assert.Equal(JTokenType.Null, Api.Get("api/EHR/GetChiPhiByMaTheKhamChuaBenh" + query + EhrData.Code()).Type);
        }

        [Fact]
        public void CapNhatMaTheQuocGia_ChangesTheCardCodesOfTheRecordAndItsInsurance_FoundByNameAndCard()
        {
            Guid id = Guid.NewGuid();
            string code = EhrData.Code(), card = "QG" + EhrData.Code() + "0000";
            using (var ehr = EhrData.Open("EHR"))
            {
                ehr.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, HO_TEN = "Phạm Văn Đức " + code, NAM_SINH = 1970, THANG_SINH = 6, NGAY_SINH = 15, GIOI_TINH = 1 });
                ehr.HSSK_BHYT.Add(new HSSK_BHYT { BHYT_ID = Guid.NewGuid(), HSSK_Id = id, MA_THE = "DN" + code });
                ehr.SaveChanges();
            }

            var response = EhrData.Post("api/EHR/CapNhatMaTheQuocGia?token=" + Tokens.List(App) + "&ApplicationCode=" + App, new
            {
                HoVaTen = "phạm văn đức " + code, NgaySinh = new DateTime(1970, 6, 15), GioiTinh = 1, SoTheBHYT = "DN" + code, MaTheOrMaDangKy = card
            });
            Assert.Equal("true", response.Content.ReadAsStringAsync().Result);
            using (var ehr = EhrData.Open("EHR"))
            {
                Assert.Equal(card, ehr.HSSK_CN.Single(x => x.HSSK_Id == id).COS_MATHE);
                Assert.Equal(card, ehr.HSSK_BHYT.Single(x => x.HSSK_Id == id).COS_MATHE);
            }
        }
    }
}
