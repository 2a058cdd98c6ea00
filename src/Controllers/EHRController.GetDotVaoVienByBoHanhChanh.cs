/*
 * Serves a POST endpoint that looks up personal health records in a province's own database by a
 * set of demographic search fields, and returns the patient and their visits as FHIR resources
 * inside an Output envelope. The public action checks the token, the province code and the search
 * body, and opens an EHREntities context from the province's connection string. It asks
 * HSSKProvider for matching HSSK_CN rows and hands their distinct ids to the private helper. The
 * helper runs two raw SQL queries over the same parameterised id list: one builds a single
 * Patient, and the other yields one ThongTinVaoVien per visit-detail row. Every call that passes
 * validation logs its elapsed time and queues a tracking entry in the finally block, whether it
 * succeeds or fails.
 */
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Inventec.Token.Core;
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;
using EHR.DataService;
using Spark.Models;
using MDB;
using PMS.Access;
using System.ComponentModel;
using System.Runtime.Caching;
using Cda2Fhir.Core.Extension;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        #region Lầy thông tin dựa vào tên database medicalrecord

        /// <summary>
        /// Builds a CacLanVaoVien from a list of HSSK ids, using the caller's context without
        /// disposing it. It throws, after logging, on a null or empty list. It returns null both
        /// when no personal row matches and when personal rows exist but no visit row does, so a
        /// patient with no visits is never returned on its own.
        /// </summary>
        [Description("Lấy danh sách các vào viện của bệnh nhân theo mã bệnh viện và mã bệnh nhân")]
        private CacLanVaoVien GetDotVaoVienByHSSKID(EHREntities content, List<string> HSSK_IDs)
        {
            // Stays null unless the visit query returns rows, which is why both empty outcomes
            // read as null to the caller.
            CacLanVaoVien cacLanVaoVien = null;
            // Rejected before any SQL is built, since an empty list would leave the IN clause with
            // nothing inside it.
            if (HSSK_IDs == null || HSSK_IDs.Count == 0)
            {
                Exception ex = new Exception("HSSK_ID đang rỗng");
                ExceptionExtend.LogError(this, ex);
                throw ex;
            }


            try
            {
                // Builds one numbered placeholder per id, so three ids give "{0},{1},{2}".
                // Database.SqlQuery turns these into parameters instead of pasting the id text
                // into the statement.
                string idSt = string.Join(",", HSSK_IDs.Select((s, i) => "{" + i + "}").ToArray()).Trim(',');
                // The ids are passed in list order, so placeholder {i} receives the i-th id; both
                // queries rely on this pairing.
                object[] idParams = HSSK_IDs.Cast<object>().ToArray();
                // The first query reads only the personal-record rows. It is used to pick the
                // newest demographic record, to gather the identifiers and contacts, and to decide
                // early whether there is anything to return. A missing birth day, month or sex
                // reads as 0, as the other visit lookups read it.
                string sql = @"select b.hssk_id,b.ho_ten,b.ma_hsskcn,  coalesce(b.ngay_sinh, 0) as ngay_sinh, coalesce(b.thang_sinh, 0) as thang_sinh, b.nam_sinh, coalesce(b.gioi_tinh, 0) as gioi_tinh, b.dia_chi , b.dien_thoai, b.dien_thoai_dd, b.email, b.cmnd, b.ngaycapnhat FROM HSSK_CN b where b.hssk_id in (" + idSt + ")";
                // Columns are mapped by name onto EncounterEHR, which both queries share; each
                // query fills only the columns it selects and leaves the rest at their defaults.
                List<EncounterEHR> ehrEncounterInfos = content.Database.SqlQuery<EncounterEHR>(sql, idParams).ToList();
                // With no personal rows the method returns at once and the visit query is never
                // run.
                if (ehrEncounterInfos == null || ehrEncounterInfos.Count() == 0)
                {
                    return null;
                }
                else
                {
                    // There is one row per visit-detail line, with visit header and detail joined.
                    // A visit with several department rows therefore yields several rows and
                    // several ThongTinVaoVien entries. The left joins keep rows whose result,
                    // discharge status, department or facility lookup is missing. A missing result,
                    // discharge status, weight or visit type reads as 0.
                    sql = @"select c.hssk_id,c.ma_bn ,c.ma_lk, c.ma_cskcb, c.ngay_batdau, c.ngay_ketthuc, coalesce(c.ket_qua_dtri, 0) as id_ket_qua_dtri, h.dien_giai as ket_qua_dtri, coalesce(c.tinh_trang_rv, 0) as id_tinh_trang_rv, i.dien_giai as tinh_trang_rv, coalesce(c.can_nang, 0) as can_nang, d.ma_khoa, case when d.ten_khoa is null then k.dien_giai else d.ten_khoa end as ten_khoa, d.ma_benh, d.ten_benh, d.ma_benh_khac, coalesce(d.ma_loai_kcb, 0) as ma_loai_kcb,l.ten_cskcb from HS_khambenh c inner join HS_khambenh_dt d on c.hs_id = d.hs_id left join ket_qua_dtri h on c.ket_qua_dtri = h.ket_qua_dtri left join tinh_trang_rv i on c.tinh_trang_rv = i.tinh_trang_rv left join khoa k on d.ma_khoa=k.ma_khoa left join cskcb l on c.ma_cskcb=l.ma_cskcb where c.hssk_id in (" + idSt + ") ";

                    // The id array is rebuilt in the same order as before, so it still lines up
                    // with the placeholders in idSt.
                    List<EncounterEHR> sql_ehrEncounterInfos = content.Database.SqlQuery<EncounterEHR>(sql, HSSK_IDs.Cast<object>().ToArray()).ToList();
                    // When personal rows exist but no visit row does, nothing below runs and the
                    // method returns null.
                    if (sql_ehrEncounterInfos != null && sql_ehrEncounterInfos.Count() > 0)
                    {
                        // Newest visit first. With the default comparer a null start date sorts
                        // below every date, so in this descending order visits without a start
                        // date come last.
                        var sortSql_ehrEncounterInfos = sql_ehrEncounterInfos.OrderByDescending(x => x.ngay_batdau);
                        cacLanVaoVien = new CacLanVaoVien();

                        // The most recently updated personal row supplies the name, birth date,
                        // sex, address and Patient id. The list is known to be non-empty here, so
                        // a row is always found.
                        EncounterEHR record = ehrEncounterInfos.OrderByDescending(s => s.ngaycapnhat).FirstOrDefault();
                        string ho_ten = record.ho_ten;
                        string family = "";
                        string First_name = "";
                        string Middle_name = "";
                        // The family part becomes HumanName.Family. The first and middle parts are
                        // joined with a space into one Given entry, and a blank part is trimmed
                        // away.
                        ThuVien.SplitHoTenBN(ho_ten, ref family, ref First_name, ref Middle_name);
                        // A bare year is a valid FHIR partial date and is kept as is unless both
                        // day and month are known.
                        string fhir_birthdate = record.nam_sinh.ToString();
                        // Both day and month must be nonzero, and the query turns missing ones
                        // into 0. Month 3 with day 0 therefore leaves just "1985".
                        if (record.ngay_sinh.ToString() != "" && record.thang_sinh.ToString() != "" && record.ngay_sinh.ToString() != "0" && record.thang_sinh.ToString() != "0")
                        {
                            // Month and day take two digits, so year 1985, month 3, day 7 becomes
                            // "1985-03-07".
                            fhir_birthdate = fhir_birthdate + "-" + record.thang_sinh.ToString("00") + "-" + record.ngay_sinh.ToString("00");
                        }
                        // The id and the first identifier come only from the newest row's hssk_id;
                        // the hssk_ids of other matched rows are not added. Gender is Male only
                        // when gioi_tinh is 1; any other value, including 0 for a missing sex,
                        // gives Female.
                        Patient patient = new Patient
                        {
                            Id = record.hssk_id.ToString(),
                            Identifier = new List<Identifier>() {
                            new Identifier()
                            {
                                Value = record.hssk_id.ToString()
                            }
                        },
                            Name = new List<HumanName>()
                        {
                            new HumanName()
                            {
                                Family = family,
                                Given = new string[] {(First_name.Trim() + " " + Middle_name.Trim()).Trim()}
                            }
                        },
                            BirthDate = fhir_birthdate,
                            Gender = record.gioi_tinh.ToString() == "1" ? AdministrativeGender.Male : AdministrativeGender.Female
                        };

                        // Extra identifiers are collected from the personal records of the first
                        // query, which carry them; the visit rows do not.
                        var patientIdentifier = ehrEncounterInfos.Where(x => x.ma_hsskcn.IsNotNullAndNotEmpty() || x.cmnd.IsNotNullAndNotEmpty());

                        // Each personal row may add at most two identifiers, its ma_hsskcn and
                        // then its cmnd.
                        if (patientIdentifier != null && patientIdentifier.Count() > 0)
                        {
                            foreach (EncounterEHR item in patientIdentifier)
                            {
                                string temp = item.ma_hsskcn;
                                if (temp.IsNotNullAndNotEmpty())
                                {
                                    // A value is skipped when any existing identifier contains it
                                    // as a substring. With "12345" already present, "234" is not
                                    // added, and the hssk_id added first takes part in this check.
                                    if (!patient.Identifier.Any(x => x.Value.Contains(temp)))
                                    {
                                        patient.Identifier.Add(new Identifier() { Value = temp });
                                    }
                                }
                                // The cmnd of the same row is checked after its ma_hsskcn, so it
                                // is compared against that value too.
                                temp = item.cmnd;
                                if (temp.IsNotNullAndNotEmpty())
                                {
                                    if (!patient.Identifier.Any(x => x.Value.Contains(temp)))
                                    {
                                        patient.Identifier.Add(new Identifier() { Value = temp });
                                    }
                                }
                            }
                        }

                        // Only the newest personal row gives the address; addresses on older rows
                        // are ignored.
                        if (record.dia_chi.IsNotNullAndNotEmpty())
                        {
                            patient.Address = new List<Address>() { new Address() { Text = record.dia_chi.ToString() } };
                        }

                        // Contacts are also gathered from every personal record. Containment-based
                        // dedup applies here as well.
                        var telecom = ehrEncounterInfos.Where(x => x.dien_thoai.IsNotNullAndNotEmpty() || x.dien_thoai_dd.IsNotNullAndNotEmpty() || x.email.IsNotNullAndNotEmpty());
                        // Telecom is created only when at least one personal row has a phone,
                        // mobile or email, so a patient without contacts keeps Telecom unset.
                        if (telecom != null && telecom.Count() > 0)
                        {
                            patient.Telecom = new List<ContactPoint>();

                            foreach (EncounterEHR item in telecom)
                            {
                                string temp = item.dien_thoai;
                                if (temp.IsNotNullAndNotEmpty())
                                {
                                    if (!patient.Telecom.Any(x => x.Value.Contains(temp)))
                                    {
                                        // Home phones get rank 2, mobiles rank 1 and emails rank
                                        // 3. In FHIR a lower rank is preferred, so the mobile
                                        // number comes first.
                                        patient.Telecom.Add(new ContactPoint()
                                        {
                                            Value = temp,
                                            Use = ContactPoint.ContactPointUse.Home,
                                            System = ContactPoint.ContactPointSystem.Phone,
                                            Rank = 2
                                        });
                                    }
                                }
                                temp = item.dien_thoai_dd;
                                if (temp.IsNotNullAndNotEmpty())
                                {
                                    if (!patient.Telecom.Any(x => x.Value.Contains(temp)))
                                    {
                                        patient.Telecom.Add(new ContactPoint()
                                        {
                                            Value = temp,
                                            Use = ContactPoint.ContactPointUse.Mobile,
                                            System = ContactPoint.ContactPointSystem.Phone,
                                            Rank = 1
                                        });
                                    }
                                }
                                temp = item.email;
                                if (temp.IsNotNullAndNotEmpty())
                                {
                                    if (!patient.Telecom.Any(x => x.Value.Contains(temp)))
                                    {
                                        patient.Telecom.Add(new ContactPoint()
                                        {
                                            Value = temp,
                                            Use = ContactPoint.ContactPointUse.Work,
                                            System = ContactPoint.ContactPointSystem.Email,
                                            Rank = 3
                                        });
                                    }
                                }
                            }
                        }

                        // The same Patient instance serves as the administrative part and as the
                        // subject of every encounter and condition built below.
                        cacLanVaoVien.HanhChinh = patient;

                        // Each visit-detail row yields its own entry. A visit with two department
                        // rows gives two entries whose encounters share one Id.
                        foreach (EncounterEHR item in sortSql_ehrEncounterInfos)
                        {
                            // The Id joins facility code and ma_lk with "^^^^", so "79001" and
                            // "LK01" give "79001^^^^LK01". Status and its history are always
                            // Finished, because the source rows carry no status.
                            Encounter encounter = new Encounter
                            {
                                Id = item.ma_cskcb + "^^^^" + item.ma_lk,
                                Status = Encounter.EncounterStatus.Finished,
                                StatusHistory = new List<Encounter.StatusHistoryComponent>
                                {
                                    new Encounter.StatusHistoryComponent
                                    {
                                        Status = Encounter.EncounterStatus.Finished
                                    }
                                },
                                ServiceType = new CodeableConcept
                                {
                                    Text = item.ma_loai_kcb.ToString() == "2" ? "Inpatients" : "Outpatients",
                                    Coding = new List<Coding> {
                                    new Coding()
                                    {
                                        // A ma_loai_kcb of 2 maps to "Inpatients"; any other
                                        // value, including the 0 used for a missing type, maps to
                                        // "Outpatients".
                                        Code = item.ma_loai_kcb.ToString() == "2" ? "Inpatients" : "Outpatients",
                                        Display = item.ma_loai_kcb.ToString() == "2" ? "Inpatients" : "Outpatients"
                                    } }
                                },
                                Subject = patient?.GetResourceReference()
                            };
                            // The first three identifiers are the patient code at the facility,
                            // the facility code and the composite Id.
                            encounter.Identifier = new List<Identifier>() { new Identifier() { Value = item.ma_bn }, new Identifier() { Value = item.ma_cskcb }, new Identifier() { Value = item.ma_cskcb + "^^^^" + item.ma_lk } };
                            // The patient's identifiers are copied onto each encounter, with the
                            // same substring test used to skip values already covered.
                            foreach (Identifier identifier in patient.Identifier)
                            {
                                if (!encounter.Identifier.Any(x=>x.Value.Contains(identifier.Value)))
                                {
                                    encounter.Identifier.Add(new Identifier() { Value = identifier.Value });
                                }
                            }
                            // A period is set only when the start is known. An end date without a
                            // start is dropped.
                            if (item.ngay_batdau != null)
                            {
                                DateTime date = item.ngay_batdau.Value;
                                encounter.Period = new Period()
                                {
                                    Start = new FhirDateTime(date).Value
                                };

                                if (item.ngay_ketthuc != null)
                                {
                                    encounter.Period.End = new FhirDateTime(item.ngay_ketthuc.Value).Value;
                                }
                            }

                            // One Location per row, built from the department. Its name is the
                            // detail's own name, or the department table's description when the
                            // detail has none.
                            Location location = new Location()
                            {
                                Id = item.ma_khoa,
                                Name = item.ten_khoa,
                                Identifier = new List<Identifier>() { new Identifier() { Value = item.ma_khoa } },
                                Status = Location.LocationStatus.Active,
                                Mode = Location.LocationMode.Kind
                            };
                            // The location component refers to the same Period object as the
                            // encounter, so a later change to either period shows in both.
                            encounter.Location = new List<Encounter.LocationComponent>() { new Encounter.LocationComponent() { Location = location?.GetResourceReference() ,Status=Encounter.EncounterLocationStatus.Completed, Period= encounter.Period} };
                            if (item.ten_khoa.IsNotNullAndNotEmpty())
                            {
                                // Location[0] is the single component created just above. Display
                                // is set only when a department name exists.
                                encounter.Location[0].Location.Display = item.ten_khoa;
                            }

                            // Organization and Condition are left null here and are filled only
                            // when their data is present.
                            ThongTinVaoVien thongTinvaoVien = new ThongTinVaoVien()
                            {
                                Location = location,
                                Encounter = encounter
                            };


                            // A facility name exists only when the facility lookup found a match.
                            // Without it the encounter has no Hospitalization and the entry has no
                            // Organization.
                            if (item.ten_cskcb.IsNotNullAndNotEmpty())
                            {
                                Organization organization = new Organization()
                                {
                                    Id = item.ma_cskcb,
                                    Identifier = new List<Identifier>() { new Identifier() { Value = item.ma_cskcb } },
                                    Name = item.ten_cskcb
                                };
                                encounter.Hospitalization = new Encounter.HospitalizationComponent()
                                {
                                    Origin = organization?.GetResourceReference()
                                };
                                // The reference displays the facility name, so readers need not
                                // resolve the Organization to show it.
                                encounter.Hospitalization.Origin.Display = item.ten_cskcb;
                                thongTinvaoVien.Organization = organization;
                            }

                            // A Condition is built only for rows with a main disease code. The
                            // code itself is the Id, so two visits with the same code give
                            // conditions with the same Id.
                            if (item.ma_benh.IsNotNullAndNotEmpty())
                            {
                                Condition clinical = new Condition()
                                {
                                    Id = item.ma_benh

                                };
                                clinical.Identifier = new List<Identifier>()
                                {
                                    new Identifier(){Value = item.ma_benh}
                                };
                                // The disease name goes into the narrative div as plain text.
                                clinical.Text = new Narrative() { Div = item.ten_benh };
                                clinical.Code = new CodeableConcept()
                                {
                                    Coding = new List<Coding>() {
                                    new Coding()
                                    {
                                        Code = item.ma_benh,
                                        Display = item.ten_benh

                                    }
                                },
                                    Text = item.ten_benh
                                };
                                // Clinical and verification statuses are fixed values and are not
                                // read from the row.
                                clinical.ClinicalStatus = new CodeableConcept()
                                {
                                    Coding = new List<Coding>()
                                    {
                                        new Coding()
                                        {
                                            Code = "resolved",
                                            Display = "Resolved",
                                            System = "http://terminology.hl7.org/CodeSystem/condition-clinical",
                                            Version = "4.0.1"
                                        }
                                    }
                                };

                                clinical.VerificationStatus = new CodeableConcept()
                                {
                                    Coding = new List<Coding>()
                                    {
                                        new   Coding()
                                        {
                                            Code = "confirmed",
                                            Display = "Confirmed",
                                            System = "http://terminology.hl7.org/CodeSystem/condition-ver-status",
                                            Version = "4.0.1"
                                        }
                                    }
                                };
                                clinical.Subject = patient?.GetResourceReference();
                                clinical.Encounter = encounter?.GetResourceReference();
                                if (item.ma_benh_khac.IsNotNullAndNotEmpty())
                                {
                                    // Each extra disease code separated by ';' becomes another
                                    // coding with the code as its display, so "J20;K29" adds two
                                    // codings after the main one.
                                    foreach (String code in item.ma_benh_khac.Split(new char[] { ';' }))
                                    {
                                        clinical.Code.Coding.Add(new Coding { Code = code, Display = code });
                                    }
                                }
                                // The single diagnosis entry links the encounter back to this
                                // condition and marks it as the discharge diagnosis.
                                encounter.Diagnosis = new List<Encounter.DiagnosisComponent>()
                                {
                                    new Encounter.DiagnosisComponent()
                                    {
                                       Condition=clinical?.GetResourceReference(),
                                       Use= new CodeableConcept()
                                       {
                                            Coding = new List<Coding>()
                                            {
                                                new Coding()
                                                {
                                                     Code="DD",
                                                     Display="Discharge diagnosis"
                                                }
                                            }
                                       }

                                    }
                                };

                                thongTinvaoVien.Condition = clinical;
                            }

                            // The list is created on the first entry, so it is never left empty in
                            // a returned object.
                            if (cacLanVaoVien.ThongTinVaoVien == null)
                            {
                                cacLanVaoVien.ThongTinVaoVien = new List<ThongTinVaoVien>();
                            }

                            cacLanVaoVien.ThongTinVaoVien.Add(thongTinvaoVien);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or mapping is logged and passed on, so the caller
                // reports it instead of "no visits".
                ExceptionExtend.LogError(this, ex);
                // Rethrowing with a bare throw keeps the original stack trace for the caller's
                // catch.
                throw;
            }
            // Null when no personal or visit rows were found; otherwise it holds the patient and
            // at least one visit entry.
            return cacLanVaoVien;
        }

        #endregion


        #region Lấy theo bộ thông tin hành chính

        /// <summary>
        /// Every failure is reported inside the Output envelope rather than thrown. Validation
        /// failures return before the timed block, so they produce no timing log and no tracking
        /// entry.
        /// </summary>
        [Description("Lấy chi phí của bệnh nhân theo bộ thông tin hành chính")]
        [HttpPost]
        [Route("api/EHR/GetDotVaoVienByBoHanhChanh")]
        [ResponseType(typeof(MedilinkHL7.SDK.Output))]
        public MedilinkHL7.SDK.Output GetDotVaoVienByBoHanhChanh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] BoHanhChanhTimKiem BoHanhChinhTimKiem)
        {
            // The token is checked first, so a bad token is reported even when the other inputs
            // are also wrong.
            if (!TokenIsValid(token, ApplicationCode))
            {
                Exception ex = new Exception("token '" + token + "' không hợp lệ");
                ExceptionExtend.LogError(this, ex);
                return new MedilinkHL7.SDK.Output()
                {
                    Message = "token '" + token + "' không hợp lệ",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }
            // The province code picks the database, so nothing can be looked up without it.
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                Exception ex = new Exception("MaTinhThanhSoYTe đang rỗng");
                ExceptionExtend.LogError(this, ex);
                return new MedilinkHL7.SDK.Output()
                {
                    Message = "MaTinhThanhSoYTe đang rỗng",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            // A missing body is reported separately from one whose fields fail validation.
            if (BoHanhChinhTimKiem == null)
            {
                Exception ex = new Exception("Thông tin tìm kiếm đang rỗng");
                ExceptionExtend.LogError(this, ex);
                return new MedilinkHL7.SDK.Output()
                {
                    Message = "Thông tin tìm kiếm đang rỗng",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            // IsValid decides whether the fields are enough to search on. The rejected body is
            // serialised into the error log so the request can be seen afterwards.
            if (!BoHanhChinhTimKiem.IsValid())
            {
                Exception ex = new Exception("Thông tin tìm kiếm không hợp lệ");
                ExceptionExtend.LogError(this, ex);
                ExceptionExtend.LogError(this, Newtonsoft.Json.JsonConvert.SerializeObject(BoHanhChinhTimKiem), "");
                return new MedilinkHL7.SDK.Output()
                {
                    Message = "Thông tin tìm kiếm không hợp lệ",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            // Timing starts only after validation passes and is stopped and logged in the finally
            // block.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // The random GUID only ties the start and stop log lines of one call together.
            string requestId = Guid.NewGuid().ToString();
            try
            {
                ExceptionExtend.Log(this, "Start GetDotVaoVienByBoHanhChanh: '" + requestId + "'");
                // Each province has its own database. An empty result falls through to the error
                // block after the if.
                string ConnectionString = GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (ConnectionString.IsNotNullAndNotEmpty())
                {
                    // The context is disposed when this block ends, so the helper must finish all
                    // its queries before then.
                    using (EHR.DataService.EHREntities content = new EHR.DataService.EHREntities(ConnectionString))
                    {
                        HSSKProvider hSSKProvider = new HSSKProvider();
                        // The provider returns the personal rows matching the search fields in
                        // this province's database.
                        List<HSSK_CN> hSSK_CNs = hSSKProvider.GetHSSK_CN(content, BoHanhChinhTimKiem);

                        if (hSSK_CNs != null && hSSK_CNs.Count > 0)
                        {
                            var record = hSSK_CNs.OrderByDescending(s => s.ngaycapnhat).FirstOrDefault();
                            // Duplicate ids are removed before the IN clause is built, so each id
                            // is sent only once.
                            List<string> hSSK_IDs = hSSK_CNs.Select(s => s.HSSK_Id.ToString()).Distinct().ToList();
                            CacLanVaoVien cacLanVaoVien = GetDotVaoVienByHSSKID(content, hSSK_IDs);


                            // Success is true even when cacLanVaoVien is null, which means the
                            // records have no visits; a failure inside the helper reaches the catch
                            // below.
                            return new MedilinkHL7.SDK.Output()
                            {
                                Data = cacLanVaoVien,
                                Success = true
                            };
                        }

                        // No matching personal record counts as a successful empty result rather
                        // than an error.
                        return new MedilinkHL7.SDK.Output()
                        {
                            Message = "Không có dữ liệu",
                            Data = null,
                            Success = true
                        };

                    }
                }

                {
                    // Reached only when the province's connection string is null or empty.
                    Exception ex = new Exception("Không lấy được thông tinh database của tỉnh: " + MaTinhThanhSoYTe);
                    ExceptionExtend.LogError(this, ex);
                    ExceptionExtend.LogError(this, Newtonsoft.Json.JsonConvert.SerializeObject(BoHanhChinhTimKiem), "");
                    return new MedilinkHL7.SDK.Output()
                    {
                        Message = "Không lấy được thông tinh database của tỉnh: " + MaTinhThanhSoYTe,
                        Error = ex,
                        Data = null,
                        Success = false
                    };
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed back inside a new exception, so the caller does not
                // get the original stack trace.
                ExceptionExtend.LogError(this, ex);
                return new MedilinkHL7.SDK.Output()
                {
                    Message = "Lỗi phát sinh",
                    Error = new Exception(ex.Message),
                    Data = null,
                    Success = false
                };
            }
            finally
            {
                // Runs after every return inside the try, whether it succeeds, fails, or has an
                // empty connection string.
                stopWatch.Stop();
                ExceptionExtend.Log(this, "Stop GetHoSo831ByBoHanhChanh: '" + requestId + "'. Total " + stopWatch.ElapsedMilliseconds + " ms");
                string user = "";

                // The caller's token data, when found in TokenList, is serialised as the user. Any
                // error in this lookup is ignored so that tracking still runs.
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        TokenData tokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tokenData != null)
                        {
                            user = Newtonsoft.Json.JsonConvert.SerializeObject(tokenData);
                        }
                    }
                    catch { }
                }

                try
                {
                    // When no token data was found, the raw token stands in as the user text.
                    Spark.Models.Tracking tracking = new Spark.Models.Tracking()
                    {
                        User = user.IsNullOrEmpty() ? "token: " + token : user,
                        Computer = getHost(),
                        NoiDung = "GetDotVaoVienByBoHanhChanh from '" + Newtonsoft.Json.JsonConvert.SerializeObject(BoHanhChinhTimKiem) + "'",
                        Ngay = DateTime.Now,
                        GhiChu = "ApplicationCode:" + ApplicationCode

                    };
                    // Errors raised while building or queuing the tracking entry are swallowed, so
                    // tracking can never change the response already chosen.
                    SaveTrackingAsync(tracking);
                }
                catch { }
            }
        }

        #endregion

    }
}
