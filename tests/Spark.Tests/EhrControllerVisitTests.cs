/*
 * Tests the visit routes of api/EHR: visits, costs, lab results and operations of a visit, read
 * from the province's EHR98 database and from FHIR resources stored in Mongo. Person writes an
 * HSSK_CN and a visit, made by EhrData.Visit, into EHR98. When located, it also writes a PHR
 * locator pointing at the province. Store writes a serialised FHIR resource straight into the
 * "resources" collection. A visit id is either the clinic code, "^^^^" and the LK code, or the LK
 * code alone with the clinic given separately. Some tests join several ids with commas or call
 * routes in parallel.
 */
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
        /// <summary>
        /// App is used for the EHR routes. His is the application whose token the async cost, lab
        /// and operation routes answer; an App token is refused on the async costs.
        /// </summary>
        private const string App = "EHR-TESTS", His = "HISBHYT2022";

        /// <summary>A person of the province 98 with a visit to its clinic; located: with a PHR locator to the province.</summary>
        private static Guid Person(string code, bool located = false, Action<HSSK_CN> more = null)
        {
            // Called before touching EHR98, as the other tests using the province databases do.
            EhrData.Ready();
            var id = Guid.NewGuid();
            // The year, month and day set here are what the routes answer joined as birthDate.
            var person = new HSSK_CN { HSSK_Id = id, HO_TEN = "LÊ VĂN " + code, NAM_SINH = 1975, THANG_SINH = 1, NGAY_SINH = 2, GIOI_TINH = 1, COS_MATHE_DANGKY = code, ngaycapnhat = DateTime.Now };
            // more runs before the row is added, so its changes, such as null birth parts, are
            // stored.
            more?.Invoke(person);
            using (var ehr = EhrData.Open("EHR98"))
            {
                ehr.HSSK_CN.Add(person);
                ehr.SaveChanges();
                // The visit is written after SaveChanges, with "BN" + code as the patient id and
                // "LK" + code as the visit's LK code.
                EhrData.Visit(ehr, id, "BN" + code, "LK" + code);
            }
            if (located)
                using (var phr = EhrData.Open("PHR"))
                {
                    // Only located persons get this locator, and the routes that take a MaDangKy
                    // reach the province through it.
                    phr.locators.Add(new locator { hssk_id = id.ToString(), cos_mathe_dangky = code, matinhthanh = EhrData.Province });
                    phr.SaveChanges();
                }
            return id;
        }

        private static void Store(Resource resource)
        {
            // The resource goes through the FHIR JSON serializer and is parsed into BSON, so the
            // document holds the FHIR JSON fields.
            var document = BsonDocument.Parse(new FhirJsonSerializer().SerializeToString(resource));
            // The type name and the state "current" are added beside the resource fields before
            // the direct insert.
            document.Add("@typename", resource.TypeName).Add("@state", "current");
            MongoDatabaseFactory.GetMongoDatabase(Settings.MongoUrl).GetCollection("resources").Insert(document);
        }

        [Fact]
        public void TheVisits_ComeBackByTheRegistrationCode_ThroughTheLocatorsProvince()
        {
            var code = EhrData.Code();
            // The person is located, so the lookup by MaDangKy can reach EHR98 through the
            // locator.
            Person(code, located: true);
            var token = Tokens.List(App);

            var visits = Api.Get("api/EHR/GetDotVaoVienByMaDangKy?token=" + token + "&ApplicationCode=" + App + "&MaDangKy=" + code);
            Assert.Equal("BN" + code, (string)visits["HanhChinh"]["id"]["value"]);
            Assert.Equal("1975-01-02", (string)visits["HanhChinh"]["birthDate"]["value"]);
            var visit = visits["ThongTinVaoVien"].Single();
            // The visit id has the combined form, and the condition text comes from the visit data
            // EhrData.Visit writes.
            Assert.Equal(EhrData.Clinic + "^^^^LK" + code, (string)visit["Encounter"]["id"]["value"]);
            Assert.Equal("Tăng huyết áp", (string)visit["Condition"]["code"]["text"]["value"]);
            // Without a token the registration code answers nothing.
            Assert.Equal(HttpStatusCode.NotFound, Api.Send(HttpMethod.Get, "api/EHR/GetDotVaoVienByMaDangKy?MaDangKy=" + code).StatusCode);
            // An unlisted token gives 500 here, while a query with no token gives 404.
            Assert.Equal(HttpStatusCode.InternalServerError, Api.Send(HttpMethod.Get, "api/EHR/GetDotVaoVienByMaDangKy?token=unlisted&ApplicationCode=" + App + "&MaDangKy=" + code).StatusCode);
        }

        [Fact]
        public void AStoredEncounterOfThePatient_JoinsItsVisits_WithItsLocation()
        {
            var code = EhrData.Code();
            Person(code, located: true);
            Store(new Location { Id = "L" + code, Name = "Khoa Nhi" });
            // The encounter's identifiers are the clinic and "BN" + code, which tie it to the
            // patient. Its Location points to the stored Location by reference.
            Store(new Encounter
            {
                Id = "E" + code, Identifier = { new Identifier { Value = EhrData.Clinic }, new Identifier { Value = "BN" + code } }, Status = Encounter.EncounterStatus.Finished,
                Location = { new Encounter.LocationComponent { Location = new ResourceReference("Location/L" + code) } }
            });

            var visits = Api.Get("api/EHR/GetDotVaoVienByMaDangKy?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaDangKy=" + code)["ThongTinVaoVien"];
            // Among the visits, the one with id "E" + code is the stored encounter, answered with
            // the name of its referenced Location.
            Assert.Equal("Khoa Nhi", (string)visits.Single(v => (string)v["Encounter"]["id"]["value"] == "E" + code)["Location"]["name"]["value"]);
        }

        [Fact]
        public void TheVisitsByAdministrativeDetails_CarryTheRecordsIdentifiersAndContacts_AndTakeMissingDetails()
        {
            string code = EhrData.Code(), other = EhrData.Code();
            Person(code, more: p => { p.CMND = code; p.DIEN_THOAI_DD = "0909" + code; });
            // The second person lacks month, day and sex, which the route has to do without.
            Person(other, more: p => { p.CMND = other; p.THANG_SINH = null; p.NGAY_SINH = null; p.GIOI_TINH = null; });
            using (var ehr = EhrData.Open("EHR98"))
            {
                // The SQL is parameterised by the other person's LK code and empties three fields
                // of that visit only.
                ehr.Database.ExecuteSqlCommand("update HS_khambenh set ket_qua_dtri = null, tinh_trang_rv = null, can_nang = null where ma_lk = {0}", "LK" + other);
                // The service type is emptied through hs_id, since HS_khambenh_dt is reached from
                // HS_khambenh by that key.
                ehr.Database.ExecuteSqlCommand("update HS_khambenh_dt set ma_loai_kcb = null where hs_id in (select hs_id from HS_khambenh where ma_lk = {0})", "LK" + other);
            }
            var query = "api/EHR/GetDotVaoVienByBoHanhChanh?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTinhThanhSoYTe=" + EhrData.Province;
            JToken Visits(string card) => JToken.Parse(EhrData.Post(query, new { SoCMND = card }).Content.ReadAsStringAsync().Result)["Data"];

            var patient = Visits(code)["HanhChinh"];
            Assert.Equal("1975-01-02", (string)patient["birthDate"]["value"]);
            // CMND is answered as one of the identifiers, and the mobile number as the only
            // telecom.
            Assert.Contains(patient["identifier"], i => (string)i["value"]["value"] == code);
            Assert.Equal("0909" + code, (string)patient["telecom"].Single()["value"]["value"]);
            var visits = Visits(other);
            // With month and day null, only the year is answered as birthDate.
            Assert.Equal("1975", (string)visits["HanhChinh"]["birthDate"]["value"]);
            // With ma_loai_kcb emptied, the service type text is still "Outpatients".
            Assert.Equal("Outpatients", (string)visits["ThongTinVaoVien"].Single()["Encounter"]["serviceType"]["text"]["value"]);
        }

        [Fact]
        public void TheCostsLabResultsAndOperationsOfAVisit_ComeBackInEachForm()
        {
            var code = EhrData.Code();
            Person(code);
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            // The His form sends the clinic as MaCSKCB and the LK code alone, with a His token.
            var his = "?token=" + Tokens.List(His) + "&ApplicationCode=" + His + "&MaCSKCB=" + EhrData.Clinic + "&IDDotKhamChuaBenh=LK" + code;
            // The App routes take the clinic and the LK code joined with "^^^^".
            var byVisit = "&IDDotKhamChuaBenh=" + EhrData.Clinic + "^^^^LK" + code;

            var costs = Api.Get("api/EHR/GetChiPhiByIDDotKhamChuaBenh" + query + byVisit);
            Assert.Equal("AMLO", (string)costs["MedicationStatements"].Single()["Medication"]["code"]["coding"][0]["code"]["value"]);
            Assert.Contains(costs["ServiceRequests"], s => (string)s["code"]["text"]["value"] == "Siêu âm bụng");
            Assert.Equal("5.2 mmol/L", (string)costs["Observations"].Single()["value"]["value"]);
            Assert.Equal("Glucose", (string)Api.Get("api/EHR/GetKQCLSByIDDotKhamChuaBenh" + query + byVisit).Single()["TenChiSo"]);
            var operation = Api.Get("api/EHR/GetPTTTByIDDotKhamChuaBenh" + query + byVisit).Single();
            Assert.Equal("Cắt ruột thừa", (string)operation["TenDichVu"]);
            Assert.Equal("03/03/2024", (string)operation["Ngay"]);

            // The His async costs answer under Data with two ServiceRequests, the same count as
            // the sync costs.
            Assert.Equal(2, Api.Get("api/EHR/GetChiPhiByIDDotKhamChuaBenhAsync" + his)["Data"]["ServiceRequests"].Count());
            Assert.Equal("Glucose", (string)Api.Get("api/EHR/GetKQCLSByIDDotKhamChuaBenhAsync" + his)["Data"].Single()["TenChiSo"]);
            Assert.Equal("PTTT", (string)Api.Get("api/EHR/GetPTTTByIDDotKhamChuaBenhAsync" + his)["Data"].Single()["LoaiCanLamSang"]);
            // The Theo routes take the clinic as Ma_CSKCB and the plain LK code, with the App
            // token.
            var theo = query + "&Ma_CSKCB=" + EhrData.Clinic + "&IDDotKhamChuaBenh=LK" + code;
            Assert.True((bool)Api.Get("api/EHR/GetChiPhiTheoDotKhamChuaBenh" + theo)["Success"]);
            Assert.Equal("Glucose", (string)Api.Get("api/EHR/GetKQCLSTheoDotKhamChuaBenh" + theo)["Data"].Single()["TenChiSo"]);
            Assert.Equal("Cắt ruột thừa", (string)Api.Get("api/EHR/GetPTTTTheoDotKhamChuaBenh" + theo)["Data"].Single()["TenDichVu"]);
        }

        [Fact]
        public void SeveralVisitsAskedTogether_AllComeBack()
        {
            string code = EhrData.Code(), other = EhrData.Code();
            Person(code);
            Person(other);
            // Only the first id has the clinic prefix, yet both visits are answered, two rows from
            // each route.
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&IDDotKhamChuaBenh=" + EhrData.Clinic + "^^^^LK" + code + ",LK" + other;

            Assert.Equal(2, Api.Get("api/EHR/GetKQCLSByIDDotKhamChuaBenh" + query).Count());
            Assert.Equal(2, Api.Get("api/EHR/GetPTTTByIDDotKhamChuaBenh" + query).Count());
        }

        [Fact]
        public void VisitsAskedAtTheSameTime_EachComeBackWhole()
        {
            var codes = Enumerable.Range(0, 2).Select(_ => EhrData.Code()).ToList();
            codes.ForEach(code => Person(code, located: true));
            var token = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App;
            // Four calls per person, each turned into a bool, so all eight can be run on any
            // thread and checked afterwards.
            var calls = codes.SelectMany(code => new Func<bool>[]
            {
                () => (string)Api.Get("api/EHR/GetDotVaoVienByMaDangKy" + token + "&MaDangKy=" + code)["ThongTinVaoVien"].Single()["Encounter"]["id"]["value"] == EhrData.Clinic + "^^^^LK" + code,
                () => Api.Get("api/EHR/GetChiPhiByIDDotKhamChuaBenh" + token + "&IDDotKhamChuaBenh=" + EhrData.Clinic + "^^^^LK" + code)["ServiceRequests"].Count() == 2,
                () => (string)Api.Get("api/EHR/GetKQCLSByIDDotKhamChuaBenh" + token + "&IDDotKhamChuaBenh=" + EhrData.Clinic + "^^^^LK" + code).Single()["TenChiSo"] == "Glucose",
                () => (string)Api.Get("api/EHR/GetPTTTByIDDotKhamChuaBenh" + token + "&IDDotKhamChuaBenh=" + EhrData.Clinic + "^^^^LK" + code).Single()["TenDichVu"] == "Cắt ruột thừa",
            }).ToList();

            // Each visit's four answers, three times over, all at once, with a token not yet known.
            var answers = Enumerable.Repeat(calls, 3).SelectMany(c => c).AsParallel().WithDegreeOfParallelism(8).Select(call => call()).ToList();
            // 24 calls run with up to 8 at once, and every single one must see its own visit's
            // full answer.
            Assert.All(answers, Assert.True);
        }

        [Fact]
        public void TheStoredMedicationStatementsOfVisitsAskedTogether_ComeBackWithTheirMedication()
        {
            var visits = new[] { EhrData.Code(), EhrData.Code() };
            foreach (var visit in visits)
            {
                // Each MedicationStatement has the visit code as its identifier and points to its
                // own Medication by reference.
                Store(new Medication { Id = "M" + visit, Code = new CodeableConcept { Text = "Paracetamol " + visit } });
                Store(new MedicationStatement
                {
                    Id = "S" + visit, Identifier = { new Identifier { Value = visit } }, Status = MedicationStatement.MedicationStatementStatusCodes.Completed,
                    Medication = new ResourceReference("Medication/M" + visit)
                });
            }

            // Plain codes without a clinic prefix, joined by a comma, select both statements.
            var costs = Api.Get("api/EHR/GetChiPhiByIDDotKhamChuaBenh?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&IDDotKhamChuaBenh=" + string.Join(",", visits));
            // Each statement is answered with its referenced Medication. The texts are sorted
            // because the order is not checked.
            Assert.Equal(visits.Select(v => "Paracetamol " + v).OrderBy(t => t), costs["MedicationStatements"].Select(m => (string)m["Medication"]["code"]["text"]["value"]).OrderBy(t => t));
        }

        [Fact]
        public void TheAsyncCosts_AnswerOtherApplicationsThatTheApiIsNotTheirs()
        {
            var code = EhrData.Code();
            Person(code);
            // A token of App, not His, on the async costs is answered with 400 and Success false.
            var response = Api.Send(HttpMethod.Get, "api/EHR/GetChiPhiByIDDotKhamChuaBenhAsync?token=" + Tokens.List(App) + "&ApplicationCode=" + App
                + "&MaCSKCB=" + EhrData.Clinic + "&IDDotKhamChuaBenh=LK" + code);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.False((bool)JToken.Parse(response.Content.ReadAsStringAsync().Result)["Success"]);
        }

        [Fact]
        public void TheCostsByCard_ComeFromTheFhirStore()
        {
            var card = EhrData.Code();
            Store(new Patient { Id = card, Identifier = { new Identifier { Value = card } } });
            Store(new Observation { Id = Guid.NewGuid().ToString("N"), Identifier = { new Identifier { Value = card } }, Status = ObservationStatus.Final, Code = new CodeableConcept { Text = "Glucose" } });
            // This observation belongs to another card, so Single shows that only the card's own
            // observation is answered.
            Store(new Observation { Id = Guid.NewGuid().ToString("N"), Identifier = { new Identifier { Value = EhrData.Code() } }, Status = ObservationStatus.Final, Code = new CodeableConcept { Text = "Ure" } });
            Store(new Condition { Id = Guid.NewGuid().ToString("N"), Identifier = { new Identifier { Value = card } }, Code = new CodeableConcept { Text = "Tăng huyết áp" }, Subject = new ResourceReference("Patient/" + card) });
            var query = "?token=" + Tokens.List(App) + "&ApplicationCode=" + App + "&MaTheKhamChuaBenh=";

            var data = Api.Get("api/EHR/GetChiPhiByMaTheKhamChuaBenh" + query + card);
            Assert.Equal(card, (string)data["Patient"]["id"]["value"]);
            Assert.Equal("Glucose", (string)data["Observations"].Single()["code"]["text"]["value"]);
            Assert.Equal("Tăng huyết áp", (string)data["Conditions"].Single()["code"]["text"]["value"]);
            // A card with no stored Patient gives a JSON null.
            Assert.Equal(JTokenType.Null, Api.Get("api/EHR/GetChiPhiByMaTheKhamChuaBenh" + query + EhrData.Code()).Type);
        }

        [Fact]
        public void CapNhatMaTheQuocGia_ChangesTheCardCodesOfTheRecordAndItsInsurance_FoundByNameAndCard()
        {
            Guid id = Guid.NewGuid();
            // The national card is "QG", a fresh code, then "0000".
            string code = EhrData.Code(), card = "QG" + EhrData.Code() + "0000";
            using (var ehr = EhrData.Open("EHR"))
            {
                // The record has no card code yet. It is found by name, birth date and sex
                // together with the insurance card.
                ehr.HSSK_CN.Add(new HSSK_CN { HSSK_Id = id, HO_TEN = "Phạm Văn Đức " + code, NAM_SINH = 1970, THANG_SINH = 6, NGAY_SINH = 15, GIOI_TINH = 1 });
                ehr.HSSK_BHYT.Add(new HSSK_BHYT { BHYT_ID = Guid.NewGuid(), HSSK_Id = id, MA_THE = "DN" + code });
                ehr.SaveChanges();
            }

            // The name is sent in lower case while the stored one is mixed case, and the record is
            // still found.
            var response = EhrData.Post("api/EHR/CapNhatMaTheQuocGia?token=" + Tokens.List(App) + "&ApplicationCode=" + App, new
            {
                HoVaTen = "phạm văn đức " + code, NgaySinh = new DateTime(1970, 6, 15), GioiTinh = 1, SoTheBHYT = "DN" + code, MaTheOrMaDangKy = card
            });
            Assert.Equal("true", response.Content.ReadAsStringAsync().Result);
            using (var ehr = EhrData.Open("EHR"))
            {
                // After the update, both the record and its insurance row carry the new card as
                // COS_MATHE.
                Assert.Equal(card, ehr.HSSK_CN.Single(x => x.HSSK_Id == id).COS_MATHE);
                Assert.Equal(card, ehr.HSSK_BHYT.Single(x => x.HSSK_Id == id).COS_MATHE);
            }
        }
    }
}
