/*
 * Builds one or more patients' visit history at one hospital: a FHIR Patient plus, for each visit
 * row, an Encounter with its department Location, facility Organization and discharge Condition.
 * Connection details come first from a per-hospital lookup and otherwise from configuration. The
 * hospital database is queried with raw SQL, with the patient and hospital codes embedded as
 * quoted literals. If the database yields no patient, the Patient is searched in the FHIR store by
 * identifier. Once a patient is known, stored Encounters matching the same identifiers are fetched
 * and each one's Location is read. Errors are logged, not passed to the caller, and the method
 * returns null when no patient is found.
 */
using Cda2Fhir.Core.Extension;
using DevExpress.Xpo.DB;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Utility;
using MDB;
using MedilinkHL7.SDK;
using Spark.Engine.Core;
using Spark.Engine.Extensions;
using Spark.Engine.Utility;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Web.Http;
using Session = DevExpress.Xpo.Session;

namespace Spark.Controllers
{
    /// <summary>
    /// Tạo Encouter, Patient, Observation 
    /// </summary>
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Lấy về dữ liệu của những lần vào viện của bệnh nhân
        /// </summary>
        /// <param name="MaBenhVien"></param>
        /// <param name="MaBenhNhan"></param>
        /// <returns></returns>
        [System.ComponentModel.Description("Lấy danh sách các vào viện của bệnh nhân theo mã bệnh viện và mã bệnh nhân")]
        private CacLanVaoVien GetDotVaoVienByMaBenhNhan(string MaBenhVien, string MaBenhNhan)
        {
            // Stays null unless the database rows or the store search produce a patient, so null
            // is what the caller sees for unknown codes and for errors raised before the result is
            // built.
            CacLanVaoVien cacLanVaoVien = null;
            // Every exception in the method lands in the outer catch, which logs it and returns
            // whatever has been built so far. This includes the two thrown below for empty codes,
            // so empty input is logged twice (once here, once in that catch) and yields null
            // rather than an exception.
            try
            {
                if (MaBenhNhan.IsNullOrEmpty())
                {
                    Exception ex = new Exception("Mã bệnh nhân đang rỗng");
                    this.LogError(ex);
                    throw ex;
                }
                if (MaBenhVien.IsNullOrEmpty())
                {
                    Exception ex = new Exception("Mã bệnh viện đang rỗng");
                    this.LogError(ex);
                    throw ex;
                }
                string host = null;
                string dbname = null;
                string username = null;
                string pass = null;
                //check trong views có hay không, có thì lấy trong đó
                var csKCB_ConnectionFromViews = GetDBFromMaCSKCB(MaBenhVien);
                if (csKCB_ConnectionFromViews != null && csKCB_ConnectionFromViews.HasValue)
                {
                    host = csKCB_ConnectionFromViews.Value.Host;
                    username = csKCB_ConnectionFromViews.Value.UserID;
                    pass = csKCB_ConnectionFromViews.Value.Password;
                    dbname = csKCB_ConnectionFromViews.Value.Database;
                }
                //nếu ko có lấy trong appsettings
                if (!(host.IsNotNullAndNotEmpty() && username.IsNotNullAndNotEmpty() && pass.IsNotNullAndNotEmpty()) || dbname.IsNullOrEmpty())
                {
                    // Fills the EHR connection fields that are read on the next lines.
                    LoadConfig();
                    host = EHRHost;
                    username = EHRUserID;
                    pass = EHRPassword;
                    dbname = EHRDatabase;
                }
                //kiểm tra dữ liệu có khác rỗng hay ko
                if (host.IsNotNullAndNotEmpty() && username.IsNotNullAndNotEmpty() && pass.IsNotNullAndNotEmpty() && dbname.IsNotNullAndNotEmpty())
                {
                    using (UnitOfWork unitOfWork = new UnitOfWork())
                    {
                        // The hospital's database is read through a session of this request alone,
                        // released when the database step ends.
                        Session session = new Session();
                        // Any exception in the database step is logged and swallowed, and the
                        // session is disconnected in the finally block. Execution then continues
                        // to the store search, keeping whatever was added to the result before the
                        // failure.
                        try
                        {
                            if (!session.IsConnected)
                            {
                                // Builds a SQL Server connection string from the resolved host,
                                // user, password and database name.
                                session.ConnectionString = MSSqlConnectionProvider.GetConnectionString(host, username, pass, dbname);
                                session.Connect();
                            }
                            if (session.IsConnected)
                            {
                                //bắt đầu tìm kiếm
                                #region chuẩn bị dữ liệu
                                if (!MaBenhNhan.Contains("','"))
                                {
                                    // Accepts either a plain comma list or an already quoted list.
                                    // For example "bn1,bn2" becomes "bn1','bn2"; input that
                                    // already contains "','" is left as it is.
                                    MaBenhNhan = MaBenhNhan.Replace(",", "','");
                                }
                                // From here on MaBenhNhan is uppercased and wrapped in single
                                // quotes, for example "'BN1','BN2'". The Patient and its
                                // identifiers below take the bare codes.
                                MaBenhNhan = MaBenhNhan.Trim(new[] { '\'' }).ToUpper();
                                if (!MaBenhNhan.StartsWith("'"))
                                {
                                    MaBenhNhan = "'" + MaBenhNhan + "'";
                                }
                                // Rebuilds the SQL list one code at a time, doubling any single
                                // quote inside a code. For example "'BN1','BN2'" is trimmed to
                                // "BN1','BN2", split into BN1 and BN2, and joined back as
                                // "'BN1','BN2'".
                                string maBenhNhanSql = string.Join(",", MaBenhNhan.Trim(new[] { '\'' }).Split(new[] { "','" }, StringSplitOptions.None).Select(x => "'" + x.Replace("'", "''") + "'"));
                                // Doubles single quotes in the hospital code, which is embedded
                                // below as a quoted literal.
                                string maBenhVienSql = MaBenhVien.Replace("'", "''");
                                #endregion
                                #region Lấy dữ liệu
                                // Joins each patient record to its visits and to each visit's
                                // detail rows, so a visit with several detail rows yields several
                                // rows. Result, discharge-state, department and facility
                                // descriptions are left-joined, so a missing lookup gives nulls
                                // rather than dropping the row. The department name falls back to
                                // the department table's description when the detail row has none.
                                string sql = $@"select c.hssk_id,c.ma_bn,b.ho_ten,b.ma_hsskcn,  b.ngay_sinh, b.thang_sinh, b.nam_sinh, b.gioi_tinh, b.dia_chi ,c.ma_lk, c.ma_cskcb, c.ngay_batdau, c.ngay_ketthuc, c.ket_qua_dtri as id_ket_qua_dtri, h.dien_giai as ket_qua_dtri, c.tinh_trang_rv as id_tinh_trang_rv, i.dien_giai as tinh_trang_rv, c.can_nang, d.ma_khoa, case when d.ten_khoa is null then k.dien_giai else d.ten_khoa end as ten_khoa, d.ma_benh, d.ten_benh, d.ma_benh_khac, d.ma_loai_kcb,l.ten_cskcb,b.dien_thoai, b.dien_thoai_dd, b.email, b.cmnd, b.ngaycapnhat  FROM HSSK_CN b 
inner join HS_khambenh c on  b.hssk_id = c.hssk_id 
inner join HS_khambenh_dt d on  c.hs_id = d.hs_id
left join ket_qua_dtri h on  c.ket_qua_dtri = h.ket_qua_dtri
left join tinh_trang_rv i on  c.tinh_trang_rv = i.tinh_trang_rv
left join khoa k on  d.ma_khoa=k.ma_khoa
left join cskcb l on c.ma_cskcb=l.ma_cskcb
where c.ma_bn in ({maBenhNhanSql}) and c.ma_cskcb='{maBenhVienSql}'";
                                #endregion
                                var classInfo = session.GetClassInfo<EncounterEHR>();
                                // Each result row becomes an EncounterEHR. The fields read below
                                // are the columns named in the select list.
                                var queryResult = session.GetObjectsFromQuery(classInfo, sql);
                                // No rows leaves the result null, so the store fallback below
                                // looks for the patient instead.
                                if (queryResult != null && queryResult.Count > 0)
                                {
                                    List<EncounterEHR> encounterEHRs = queryResult.Cast<EncounterEHR>().ToList();
                                    if (encounterEHRs != null && encounterEHRs.Count() > 0)
                                    {
                                        // Sorts visits newest first by start date. A null start
                                        // compares lower than any date, so visits without a start
                                        // date come last.
                                        var ordered = encounterEHRs.OrderByDescending(x => x.ngay_batdau);
                                        cacLanVaoVien = new CacLanVaoVien();
                                        // Demographics for the Patient are taken from the newest
                                        // visit's row only.
                                        var item = ordered.First();
                                        var _hoten = item.ho_ten;
                                        string lastname = ""; string firstname = ""; string cmt = "";
                                        // The three outputs fill the family name and the given
                                        // name. The given name joins the second and third outputs
                                        // with a space and is trimmed, so an empty third part
                                        // leaves only the first name.
                                        PMS.Access.ThuVien.SplitHoTenBN(_hoten, ref lastname, ref firstname, ref cmt);//chia họ tên ra, last name, firstname
                                        // Defaults to the bare year and is replaced with a full
                                        // date only by the check below.
                                        string ngaysinh = item.nam_sinh + "";
                                        // Uses a full date only when day and month are both
                                        // non-zero. Example: year 1980, month 5, day 7 gives
                                        // "1980-05-07"; with day 0 it gives "1980".
                                        if (item.ngay_sinh.ToString() != "" && item.thang_sinh.ToString() != "" && item.ngay_sinh.ToString() != "0" && item.thang_sinh.ToString() != "0")
                                        {
                                            ngaysinh = $"{item.nam_sinh}-{item.thang_sinh:00}-{item.ngay_sinh:00}";
                                        }
                                        // The Id is the newest row's patient code; each code asked
                                        // for is an identifier of its own.
                                        var ptFromBenhVien = new Hl7.Fhir.Model.Patient()
                                        {
                                            Id = item.ma_bn,
                                            Identifier = MaBenhNhan.Trim(new[] { '\'' }).Split(new[] { "','" }, StringSplitOptions.None).Select(x => new Identifier() { Value = x }).Append(new Identifier() { Value = MaBenhVien }).ToList(),
                                            Name = new List<HumanName>() { new HumanName() { Family = lastname, Given = new string[] { $"{firstname.Trim() + " " + cmt.Trim()}".Trim() } } },
                                            BirthDate = ngaysinh,
                                            Gender = (item.gioi_tinh.ToString() == "1" ? Hl7.Fhir.Model.AdministrativeGender.Male : Hl7.Fhir.Model.AdministrativeGender.Female)
                                        };
                                        // Health-record numbers and ID-card numbers are gathered
                                        // from every row, not only the newest, so codes that
                                        // differ between visits all end up on the Patient.
                                        var rowsWithIdentifiers = encounterEHRs.Where(x => x.ma_hsskcn.IsNotNullAndNotEmpty() || x.cmnd.IsNotNullAndNotEmpty());
                                        if (rowsWithIdentifiers != null && rowsWithIdentifiers.Count() > 0)
                                        {
                                            foreach (var item_ in rowsWithIdentifiers)
                                            {
                                                var _temp = item_.ma_hsskcn;
                                                if (_temp.IsNotNullAndNotEmpty())
                                                {
                                                    // Duplicates are detected by substring. A value
                                                    // contained in an existing identifier, for example
                                                    // "BN1" inside "XBN1", is not added again.
                                                    if (!ptFromBenhVien.Identifier.Any(x => x.Value.Contains(_temp)))
                                                    {
                                                        ptFromBenhVien.Identifier.Add(new Identifier() { Value = _temp });
                                                    }
                                                }
                                                _temp = item_.cmnd;
                                                if (_temp.IsNotNullAndNotEmpty())
                                                {
                                                    // The ID-card number is checked against all
                                                    // identifiers collected so far with the same
                                                    // substring rule, including health-record numbers
                                                    // added just above.
                                                    if (!ptFromBenhVien.Identifier.Any(x => x.Value.Contains(_temp)))
                                                    {
                                                        ptFromBenhVien.Identifier.Add(new Identifier() { Value = _temp });
                                                    }
                                                }
                                            }
                                        }
                                        // The address is taken from the newest row only; if it is
                                        // empty, Address stays unset.
                                        if (item.dia_chi.IsNotNullAndNotEmpty())
                                        {
                                            ptFromBenhVien.Address = new List<Address>() { new Address() { Text = item.dia_chi.ToString() } };
                                        }
                                        // Contacts are gathered from every row. Telecom is created
                                        // only when at least one row has a phone, mobile or email,
                                        // so it stays unset otherwise.
                                        var rowsWithContacts = encounterEHRs.Where(x => x.dien_thoai.IsNotNullAndNotEmpty() || x.dien_thoai_dd.IsNotNullAndNotEmpty() || x.email.IsNotNullAndNotEmpty());
                                        if (rowsWithContacts != null && rowsWithContacts.Count() > 0)
                                        {
                                            ptFromBenhVien.Telecom = new List<ContactPoint>();
                                            foreach (var item_ in rowsWithContacts)
                                            {
                                                var _temp = item_.dien_thoai;
                                                if (_temp.IsNotNullAndNotEmpty())
                                                {
                                                    // The substring check runs across all contact kinds.
                                                    // A home number already contained in an earlier
                                                    // mobile or email value is not added.
                                                    if (!ptFromBenhVien.Telecom.Any(x => x.Value.Contains(_temp)))
                                                    {
                                                        // Ranks give preference order: mobile 1, home phone
                                                        // 2, work email 3.
                                                        ptFromBenhVien.Telecom.Add(new ContactPoint() { Value = _temp, Use = ContactPoint.ContactPointUse.Home, System = ContactPoint.ContactPointSystem.Phone, Rank = 2 });
                                                    }
                                                }

                                                _temp = item_.dien_thoai_dd;
                                                if (_temp.IsNotNullAndNotEmpty())
                                                {
                                                    if (!ptFromBenhVien.Telecom.Any(x => x.Value.Contains(_temp)))
                                                    {
                                                        ptFromBenhVien.Telecom.Add(new ContactPoint() { Value = _temp, Use = ContactPoint.ContactPointUse.Mobile, System = ContactPoint.ContactPointSystem.Phone, Rank = 1 });
                                                    }
                                                }

                                                _temp = item_.email;
                                                if (_temp.IsNotNullAndNotEmpty())
                                                {
                                                    if (!ptFromBenhVien.Telecom.Any(x => x.Value.Contains(_temp)))
                                                    {
                                                        ptFromBenhVien.Telecom.Add(new ContactPoint() { Value = _temp, Use = ContactPoint.ContactPointUse.Work, System = ContactPoint.ContactPointSystem.Email, Rank = 3 });
                                                    }
                                                }
                                            }
                                        }
                                        // The Patient is attached before the visit loop because
                                        // each Condition below takes its subject reference from
                                        // it.
                                        cacLanVaoVien.HanhChinh = ptFromBenhVien;
                                        // Goes through visits newest first, so ThongTinVaoVien
                                        // keeps that order. There is one entry per query row, so a
                                        // visit with several detail rows gives several entries
                                        // with the same Encounter Id.
                                        foreach (var item_ in ordered)
                                        {
                                            // The Id joins the hospital code and the visit's link
                                            // code with four carets, for example "BV01^^^^LK123".
                                            var enc = new Hl7.Fhir.Model.Encounter()
                                            {
                                                Id = $"{MaBenhVien}^^^^{item_.ma_lk}",
                                                Status = Hl7.Fhir.Model.Encounter.EncounterStatus.Finished
                                            };
                                            // Every database visit is reported as finished, with a
                                            // single matching history entry.
                                            enc.StatusHistory = new List<Encounter.StatusHistoryComponent>() { new Encounter.StatusHistoryComponent() { Status = Hl7.Fhir.Model.Encounter.EncounterStatus.Finished } };
                                            // A visit-type code of "2" maps to Inpatients. Any
                                            // other value, including an empty one, maps to
                                            // Outpatients. The same text is used for Text, Code
                                            // and Display.
                                            enc.ServiceType = new CodeableConcept()
                                            {
                                                Text = item_.ma_loai_kcb.ToString() == "2" ? "Inpatients" : "Outpatients",
                                                Coding = new List<Coding>()
                                                {
                                                    new Coding()
                                                    {
                                                        Code=item_.ma_loai_kcb.ToString() == "2" ? "Inpatients" : "Outpatients",
                                                        Display = item_.ma_loai_kcb.ToString() == "2" ? "Inpatients" : "Outpatients"
                                                    }
                                                }
                                            };
                                            // The reference is built from the patient Id.
                                            enc.Subject = ptFromBenhVien?.GetResourceReference();
                                            // Identifiers are the row's patient code, the hospital
                                            // code and the Encounter Id, followed by any further
                                            // patient identifiers not already matched by
                                            // substring.
                                            enc.Identifier = new List<Identifier>() { new Identifier() { Value = item_.ma_bn }, new Identifier() { Value = MaBenhVien }, new Identifier() { Value = $@"{MaBenhVien}^^^^{item_.ma_lk}" } };
                                            // Copies each Patient identifier, including
                                            // health-record and ID-card numbers, unless an
                                            // existing Encounter identifier already contains it as
                                            // a substring. The requested patient codes and the
                                            // hospital code are usually caught by the first three
                                            // identifiers.
                                            foreach (var item2 in ptFromBenhVien.Identifier)
                                            {
                                                if (!enc.Identifier.Any(x => x.Value.Contains(item2.Value)))
                                                {
                                                    enc.Identifier.Add(new Identifier() { Value = item2.Value });
                                                }
                                            }
                                            // A Period is set only when a start date exists. An
                                            // end date without a start date is dropped.
                                            if (item_.ngay_batdau.HasValue)
                                            {
                                                DateTime _start = item_.ngay_batdau.Value;
                                                enc.Period = new Period()
                                                {
                                                    Start = new FhirDateTime(_start).Value
                                                };
                                                if (item_.ngay_ketthuc.HasValue)
                                                {
                                                    // The end date goes through FhirDateTime in the same
                                                    // way as the start date.
                                                    enc.Period.End = new FhirDateTime(item_.ngay_ketthuc.Value).Value;
                                                }
                                            }
                                            //location
                                            var location = new Hl7.Fhir.Model.Location()
                                            {
                                                Id = item_.ma_khoa,
                                                Name = item_.ten_khoa,
                                                Identifier = new List<Hl7.Fhir.Model.Identifier>()
                                                {
                                                    new Hl7.Fhir.Model.Identifier()
                                                    {
                                                        Value=item_.ma_khoa
                                                    }
                                                },
                                                Status = Hl7.Fhir.Model.Location.LocationStatus.Active,
                                                Mode = Hl7.Fhir.Model.Location.LocationMode.Kind
                                            };
                                            enc.Location = new List<Encounter.LocationComponent>()
                                            {
                                                new Encounter.LocationComponent()
                                                {
                                                    Location=location?.GetResourceReference(),
                                                    Status=Encounter.EncounterLocationStatus.Completed,
                                                    Period=enc.Period
                                                }
                                            };
                                            // The reference's display text is set only when the
                                            // department has a name.
                                            if (item_.ten_khoa.IsNotNullAndNotEmpty())
                                            {
                                                enc.Location[0].Location.Display = item_.ten_khoa;
                                            }

                                            //ThongTinVaoVien
                                            ThongTinVaoVien thongTinVaoVien = new ThongTinVaoVien()
                                            {
                                                Location = location,
                                                Encounter = enc
                                            };

                                            //cskb
                                            if (item_.ten_cskcb.IsNotNullAndNotEmpty())
                                            {
                                                var reportingOrganization = new Hl7.Fhir.Model.Organization()
                                                {
                                                    Id = item_.ma_cskcb,
                                                    Identifier = new List<Hl7.Fhir.Model.Identifier>()
                                                    {
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value=item_.ma_cskcb
                                                        }
                                                    },
                                                    Name = item_.ten_cskcb,
                                                };
                                                enc.Hospitalization = new Encounter.HospitalizationComponent() { Origin = reportingOrganization?.GetResourceReference() };
                                                enc.Hospitalization.Origin.Display = item_.ten_cskcb;

                                                thongTinVaoVien.Organization = reportingOrganization;
                                            }

                                            // A Condition is built only when the main disease code
                                            // is present. Its Id is that code, so rows sharing a
                                            // diagnosis give Conditions with the same Id.
                                            if (item_.ma_benh.IsNotNullAndNotEmpty())
                                            {
                                                var condition = new Hl7.Fhir.Model.Condition()
                                                {
                                                    Id = $"{item_.ma_benh}",
                                                    Identifier = new List<Identifier>()
                                                    {
                                                        new Identifier(){Value=item_.ma_benh}
                                                    },
                                                    Text = new Narrative() { Div = item_.ten_benh },
                                                    Code = new CodeableConcept()
                                                    {
                                                        Coding = new List<Coding>() { new Coding() { Code = item_.ma_benh, Display = item_.ten_benh } },
                                                        Text = item_.ten_benh
                                                    },
                                                    ClinicalStatus = new CodeableConcept()
                                                    {
                                                        Coding = new List<Coding>() { new Coding() { Code = "resolved", Display = "Resolved", System = "http://terminology.hl7.org/CodeSystem/condition-clinical", Version = "4.0.1" } }
                                                    },
                                                    VerificationStatus = new CodeableConcept()
                                                    {
                                                        Coding = new List<Coding>() { new Coding() { Code = "confirmed", Display = "Confirmed", System = "http://terminology.hl7.org/CodeSystem/condition-ver-status", Version = "4.0.1" } }
                                                    },
                                                    Subject = cacLanVaoVien.HanhChinh.GetResourceReference(),
                                                    Encounter = enc.GetResourceReference(),
                                                };
                                                if (item_.ma_benh_khac.IsNotNullAndNotEmpty())
                                                {
                                                    // Extra disease codes are semicolon separated, and
                                                    // each becomes its own coding after the main one.
                                                    // For example "J18;I10" adds codes J18 and I10, with
                                                    // the code also used as the display.
                                                    var list = item_.ma_benh_khac.Split(new[] { ';' });
                                                    foreach (var item2 in list)
                                                    {
                                                        condition.Code.Coding.Add(new Coding() { Code = item2, Display = item2 });
                                                    }
                                                }
                                                // The single diagnosis entry points to the Condition
                                                // and is marked as a discharge diagnosis (DD).
                                                enc.Diagnosis = new List<Encounter.DiagnosisComponent>() { new Encounter.DiagnosisComponent() { Condition = condition?.GetResourceReference(), Use = new CodeableConcept() { Coding = new List<Coding>() { new Coding() { Code = "DD", Display = "Discharge diagnosis" } } } } };
                                                thongTinVaoVien.Condition = condition;
                                            }
                                            // The list is created on first use, so it stays null
                                            // when no entry is ever added.
                                            if (cacLanVaoVien.ThongTinVaoVien == null)
                                            {
                                                cacLanVaoVien.ThongTinVaoVien = new List<ThongTinVaoVien>();
                                            }
                                            cacLanVaoVien.ThongTinVaoVien.Add(thongTinVaoVien);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex) { this.LogError(ex); }
                        finally { session.Disconnect(); }
                    }
                }

                // Strips the wrapping quotes so the store search uses bare codes. Several codes
                // become one comma list, which the search takes as any one of them.
                MaBenhVien = MaBenhVien.Trim(new[] { '\'' });
                MaBenhNhan = MaBenhNhan.Trim(new[] { '\'' }).Replace("','", ",");
                // The page offset comes from the request's "start" parameter and defaults to 0
                // when it is missing or not an integer. The same offset is used for both searches
                // below.
                int start = FhirParameterParser.ParseIntParameter(Request.GetParameter("start")) ?? 0;
                // Repeats the identifier parameter. Under FHIR search rules a match must carry the
                // hospital code and also one of the patient codes.
                List<Tuple<string, string>> searchParams = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("identifier", MaBenhVien),
                    new Tuple<string, string>("identifier", MaBenhNhan)
                };
                // The search parameters are fixed here, so both the Patient and the Encounter
                // searches below use these two identifier conditions.
                var fhirParams = SearchParams.FromUriParamList(searchParams);

                #region nếu pt là null tạo pt ở đây
                if (cacLanVaoVien == null || cacLanVaoVien.HanhChinh == null)
                {
                    // Runs only when the database gave no patient. This covers no rows, a skipped
                    // database step, and a failure before the Patient was attached.
                    var fhirResponse = _fhirService.Search(ResourceType.Patient.GetLiteral(), fhirParams, start);
                    if (fhirResponse.StatusCode == HttpStatusCode.OK)
                    {
                        if (fhirResponse.Resource is Bundle patientBundle)
                        {
                            // Takes the first entry of the bundle. If that entry is not a Patient,
                            // the cast gives null and no result is created.
                            var patient = patientBundle.Entry.Select(x => x.Resource as Patient).FirstOrDefault();
                            if (patient != null)
                            {
                                // A patient from the store starts a fresh result with no visits.
                                // Its visits come only from the Encounter search below.
                                cacLanVaoVien = new CacLanVaoVien() { HanhChinh = patient };
                            }
                        }
                    }
                }
                #endregion

                // Stored Encounters are fetched for any known patient, whether it came from the
                // database or the store.
                if (cacLanVaoVien != null && cacLanVaoVien.HanhChinh != null)
                {
                    foreach (var item in cacLanVaoVien.HanhChinh.Identifier)
                    {
                        if (item.Value != MaBenhNhan && item.Value != MaBenhVien)
                        {
                            searchParams.Add(new Tuple<string, string>("identifier", item.Value));
                        }
                    }
                    // Searches the Encounter store with the same identifier conditions as the
                    // Patient search and the same page offset.
                    var fhirResponse = _fhirService.Search(ResourceType.Encounter.GetLiteral(), fhirParams, start);
                    if (fhirResponse.StatusCode == HttpStatusCode.OK)
                    {
                        if (fhirResponse.Resource is Bundle encounterBundle)
                        {
                            // Entries that are not Encounters become nulls in this list.
                            var encounterList = encounterBundle.Entry.Select(x => x.Resource as Encounter).ToList();
                            if (encounterList != null && encounterList.Count > 0)
                            {
                                // Stored visits are appended after any visits built from the
                                // database, so the list may hold database entries first and store
                                // entries after them.
                                foreach (var item in encounterList)
                                {
                                    // Adds one entry per location reference that reads
                                    // successfully. An Encounter with two locations gives two
                                    // entries, and one whose location cannot be read gives none.
                                    foreach (var item_ in item.Location)
                                    {
                                        if (item_.Location?.Reference != null)
                                        {
                                            // The Location id is the reference's last part:
                                            // "Location/K01" gives "K01".
                                            var location = new ResourceIdentity(item_.Location.Reference).Id;
                                            // Builds a read key for the Location resource type and
                                            // the id taken from the reference.
                                            var key = Key.Create(Hl7.Fhir.Model.ResourceType.Location.GetLiteral(), location);
                                            // Passes the current request's conditional headers on
                                            // to the read.
                                            var headers = new ConditionalHeaderParameters(Request);
                                            fhirResponse = _fhirService.Read(key, headers);
                                            // Reads that do not return OK are skipped silently,
                                            // without logging.
                                            if (fhirResponse.StatusCode == HttpStatusCode.OK)
                                            {
                                                var loc = fhirResponse.Resource as Hl7.Fhir.Model.Location;
                                                if (cacLanVaoVien.ThongTinVaoVien == null)
                                                {
                                                    cacLanVaoVien.ThongTinVaoVien = new List<ThongTinVaoVien>();
                                                }
                                                cacLanVaoVien.ThongTinVaoVien.Add(new ThongTinVaoVien() { Encounter = item, Location = loc });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { this.LogError(ex); }
            // Returns null when no patient was found or an error came first. Otherwise the Patient
            // and any visits gathered from the database and the store are returned.
            return cacLanVaoVien;
        }
    }
}
