/*
 * Gathers the drug, service and test-result records for one or more treatment episodes and returns
 * them as a ChiPhiBenhNhan. The episodes come in IDDotKhamChuaBenh as a comma list. A SQL Server
 * database is chosen from MaCSKCB through GetDBFromMaCSKCB, with the values left by LoadConfig as
 * the fallback. Three queries then run through a DevExpress XPO session, and their rows become
 * FHIR Medication, MedicationStatement, ServiceRequest and Observation objects. Next, the
 * controller's FHIR service is searched for the same three resource types by identifier, the hits
 * are appended, and each hit statement's Medication is read. Each stage catches and logs its own
 * failures, both phases save a Tracking record keyed by codes and facility, and the result stays
 * null when no stage finds anything.
 */
using Cda2Fhir.Core.Extension;
using MDB;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Spark.Engine.Extensions;
using Spark.Engine.Utility;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Builds the result in up to six stages that share the local chiPhiBenhNhan: three SQL
        /// sections, then three FHIR searches. Each stage creates the container only if it is still
        /// null, and creates a list only if that list is still null, so the order of the stages
        /// decides which one allocates and which ones add. MaCSKCB may be null or empty; in that
        /// case the configured database is used and no facility filter is added to the SQL.
        /// </summary>
        private ChiPhiBenhNhan GetChiPhiByIDDotKhamChuaBenh(string IDDotKhamChuaBenh, string MaCSKCB)
        {
            // Throws at once for a null or empty code list, before any database, log or tracking
            // work starts.
            if (IDDotKhamChuaBenh.IsNullOrEmpty())
            {
                throw new Exception("IDDotKhamChuaBenh is null");
            }
            // Stays null until a stage produces data, so the caller gets null when neither the SQL
            // queries nor the FHIR searches yield anything.
            ChiPhiBenhNhan chiPhiBenhNhan = null;
            #region GetDBFromMaCSKCB
            string _EHRHost = null, _EHRDatabase = null;
            string _EHRUserID = null;
            string _EHRPassword = null;
            // The facility code picks the database. GetDBFromMaCSKCB returns a nullable value, and
            // its four connection members are copied only when it has a value.
            if (MaCSKCB.IsNotNullAndNotEmpty())
            {
                var eHRs = GetDBFromMaCSKCB(MaCSKCB);
                if (eHRs != null && eHRs.HasValue)
                {
                    _EHRHost = eHRs.Value.Host;
                    _EHRUserID = eHRs.Value.UserID;
                    _EHRPassword = eHRs.Value.Password;
                    _EHRDatabase = eHRs.Value.Database;
                }
            }
            // If any of the four values is still missing, because MaCSKCB was empty or the lookup
            // gave nothing usable, all four are replaced together. The new values come from the
            // EHRHost, EHRUserID, EHRPassword and EHRDatabase members after LoadConfig runs, so a
            // facility entry is never mixed with configured values.
            if (_EHRHost.IsNullOrEmpty() || _EHRUserID.IsNullOrEmpty() || _EHRPassword.IsNullOrEmpty() || _EHRDatabase.IsNullOrEmpty())
            {
                LoadConfig();
                _EHRHost = EHRHost;
                _EHRUserID = EHRUserID;
                _EHRPassword = EHRPassword;
                _EHRDatabase = EHRDatabase;
            }
            #endregion
            #region Connect
            var stopWatch = new System.Diagnostics.Stopwatch();
            // keylog ties the start and stop log lines and both Tracking records to this call. For
            // example, codes "A1,B2" with facility "01001" give "A1,B2-01001"; with a null MaCSKCB
            // the key ends in a bare dash.
            string keylog = IDDotKhamChuaBenh + "-" + MaCSKCB;
            // The SQL phase runs only when all four connection values are present after the
            // fallback. Otherwise the method goes straight to the FHIR search phase and this
            // stopwatch is never started.
            if (_EHRHost.IsNotNullAndNotEmpty()
                && _EHRUserID.IsNotNullAndNotEmpty()
                && _EHRPassword.IsNotNullAndNotEmpty()
                && _EHRDatabase.IsNotNullAndNotEmpty())
            {
                this.Log("Start GetChiPhiByIDDotKhamChuaBenh: '" + keylog + "'", 5638, "GetChiPhiByIDDotKhamChuaBenh");
                stopWatch.Start();
                // Database work runs inside this unit of work, through a session of this request
                // alone, so a request for another facility cannot re-point it.
                using (new MedilinkHL7.SDK.UnitOfWork())
                {
                    // The session is created before the try so the finally block can disconnect it
                    // in every case, including when building the connection string or connecting
                    // throws.
                    var session = new DevExpress.Xpo.Session();
                    try
                    {
                        session.ConnectionString = DevExpress.Xpo.DB.MSSqlConnectionProvider.GetConnectionString(_EHRHost, _EHRUserID, _EHRPassword, _EHRDatabase);
                        session.Connect();
                        // When the connection does not open, no query runs, but the finally block
                        // still disconnects, saves tracking and logs the elapsed time.
                        if (session.IsConnected)
                        {
                            // Turns the comma list into a quoted SQL IN list. Each item loses
                            // spaces and outer quotes around it, has inner quotes doubled and is
                            // uppercased: "ab12, cd'3" becomes "'AB12','CD''3'". The code is
                            // overwritten here and restored to plain form after the three queries.
                            IDDotKhamChuaBenh = string.Join(",", IDDotKhamChuaBenh.Split(',').Select(x => "'" + x.Trim().Trim('\'').Replace("'", "''").ToUpper() + "'"));
                            // The facility code goes into the SQL text as a quoted literal, so its
                            // single quotes are doubled: "A'B" becomes "A''B". A null or empty
                            // value is passed on unchanged and is never used, since each filter
                            // clause checks MaCSKCB first.
                            string safeMaCSKCB = MaCSKCB.IsNotNullAndNotEmpty() ? MaCSKCB.Replace("'", "''") : MaCSKCB;
                            #region HS_DON_THUOC
                            var qr = "";
                            try
                            {
                                // Collects prescription lines through the chain examination,
                                // examination detail, drug order, prescription line, limited to
                                // episodes whose MA_LK is in the list. The order date ngay_yl
                                // comes from the order row; the other columns come from the
                                // prescription line.
                                qr = "select f.don_thuoc_id, f.ma_hoat_chat, f.ten_thuoc, f.so_dang_ky, f.ham_luong, f.duong_dung, f.lieu_dung, f.don_vi_tinh, f.so_luong, e.ngay_yl " +
                                    " FROM" +
                                    " HS_khambenh c" +
                                    " inner join HS_khambenh_dt d on c.hs_id = d.hs_id" +
                                    " inner join HS_chidinh_thuoc e on d.hs_dt_id = e.hs_dt_id" +
                                    " inner join HS_don_thuoc f on e.chidinh_id = f.chidinh_id" +
                                    " where c.MA_LK in (" + IDDotKhamChuaBenh + ")";
                                // The facility filter is added only for a non-empty MaCSKCB.
                                // Without it, rows from every facility with a matching MA_LK are
                                // returned.
                                if (MaCSKCB.IsNotNullAndNotEmpty())
                                {
                                    qr += " and c.ma_cskcb='" + safeMaCSKCB + "'";
                                }
                                // The rows are loaded as HS_DON_THUOCEHR objects through that
                                // type's class info and then cast back to it below.
                                var classInfo = session.GetClassInfo<HS_DON_THUOCEHR>();
                                var data = session.GetObjectsFromQuery(classInfo, qr);
                                // A null or empty result leaves chiPhiBenhNhan untouched, so a
                                // later stage decides whether the container gets created.
                                if (data != null && data.Count > 0)
                                {
                                    var hS_DON_THUOCs = data.Cast<HS_DON_THUOCEHR>().ToList();
                                    var thongTinThuocs = new List<ThongTinThuoc>();
                                    foreach (var item in hS_DON_THUOCs)
                                    {
                                        // Each row is converted inside its own try. A row that
                                        // throws is logged and skipped, and the remaining rows are
                                        // still converted.
                                        try
                                        {
                                            // The Medication's Id, identifier and code all use the
                                            // active-ingredient code MA_HOAT_CHAT. Two rows with
                                            // the same code therefore yield separate Medication
                                            // objects that share one Id. The registration number
                                            // SO_DANG_KY becomes the batch lot number.
                                            var medication = new Hl7.Fhir.Model.Medication()
                                            {
                                                Id = item.MA_HOAT_CHAT,
                                                Identifier = new List<Hl7.Fhir.Model.Identifier>
                                                {
                                                    new Hl7.Fhir.Model.Identifier()
                                                    {
                                                        Value = item.MA_HOAT_CHAT,
                                                    }
                                                },
                                                Form = new Hl7.Fhir.Model.CodeableConcept()
                                                {
                                                    Coding = new List<Hl7.Fhir.Model.Coding>()
                                                    {
                                                        new Hl7.Fhir.Model.Coding()
                                                        {
                                                            // The form coding uses KhongDau applied to the unit
                                                            // text as its code, and the unit text as stored as
                                                            // its display and text.
                                                            Code=item.DON_VI_TINH.KhongDau(),
                                                            Display=item.DON_VI_TINH,
                                                        }
                                                    },
                                                    Text = item.DON_VI_TINH,
                                                },
                                                Code = new Hl7.Fhir.Model.CodeableConcept()
                                                {
                                                    Coding = new List<Hl7.Fhir.Model.Coding>()
                                                    {
                                                        new Hl7.Fhir.Model.Coding()
                                                        {
                                                            Code=item.MA_HOAT_CHAT,
                                                            Display=item.TEN_THUOC,
                                                        }
                                                    },
                                                    Text = item.HAM_LUONG.IsNotNullAndNotEmpty() ? item.TEN_THUOC.Replace(item.HAM_LUONG,"") + " " + item.HAM_LUONG : item.TEN_THUOC + " " + item.HAM_LUONG,
                                                },
                                                Batch = new Hl7.Fhir.Model.Medication.BatchComponent
                                                {
                                                    LotNumber = item.SO_DANG_KY,
                                                },
                                            };
                                            // The statement is keyed by the prescription line id
                                            // DON_THUOC_ID. It points to the Medication just built
                                            // through GetResourceReference, is always marked
                                            // Completed, and uses the order date as its effective
                                            // time.
                                            var medicationStatement = new Hl7.Fhir.Model.MedicationStatement()
                                            {
                                                Id = item.DON_THUOC_ID.ToString(),
                                                Identifier = new List<Hl7.Fhir.Model.Identifier>
                                                {
                                                    new Hl7.Fhir.Model.Identifier()
                                                    {
                                                        Value = item.DON_THUOC_ID.ToString(),
                                                    }
                                                },
                                                Medication = medication.GetResourceReference(),
                                                Status = Hl7.Fhir.Model.MedicationStatement.MedicationStatementStatusCodes.Completed,
                                                Effective = new Hl7.Fhir.Model.FhirDateTime(item.NGAY_YL),
                                                Dosage = new List<Hl7.Fhir.Model.Dosage>
                                                {
                                                    new Hl7.Fhir.Model.Dosage()
                                                    {
                                                        // Route and method both come from DUONG_DUNG: the
                                                        // coding uses KhongDau applied to it as the code and
                                                        // the stored text as the display.
                                                        Route = new Hl7.Fhir.Model.CodeableConcept()
                                                        {
                                                            Coding = new List<Hl7.Fhir.Model.Coding>()
                                                            {
                                                                new Hl7.Fhir.Model.Coding()
                                                                {
                                                                    Code=item.DUONG_DUNG.KhongDau(),
                                                                    Display=item.DUONG_DUNG,
                                                                }
                                                            },
                                                            Text = item.DUONG_DUNG,
                                                        },
                                                        DoseAndRate = new List<Hl7.Fhir.Model.Dosage.DoseAndRateComponent>
                                                        {
                                                            new Hl7.Fhir.Model.Dosage.DoseAndRateComponent()
                                                            {
                                                                // The quantity SO_LUONG becomes the dose, tagged
                                                                // with the fixed dose type "ordered".
                                                                Dose =  new Hl7.Fhir.Model.FhirDecimal(item.SO_LUONG),
                                                                Type=new Hl7.Fhir.Model.CodeableConcept()
                                                                {
                                                                    Coding = new List<Hl7.Fhir.Model.Coding>()
                                                                    {
                                                                        new Hl7.Fhir.Model.Coding()
                                                                        {
                                                                            Code="ordered",
                                                                            Display="Ordered",
                                                                        }
                                                                    },
                                                                },
                                                            },
                                                        },
                                                        Method = new Hl7.Fhir.Model.CodeableConcept()
                                                        {
                                                            Coding = new List<Hl7.Fhir.Model.Coding>()
                                                            {
                                                                new Hl7.Fhir.Model.Coding()
                                                                {
                                                                    Code=item.DUONG_DUNG.KhongDau(),
                                                                    Display=item.DUONG_DUNG,
                                                                }
                                                            },
                                                            Text = item.DUONG_DUNG,
                                                        },
                                                    }
                                                },
                                                Note = new List<Hl7.Fhir.Model.Annotation>
                                                {
                                                    new Hl7.Fhir.Model.Annotation()
                                                    {
                                                        // The free-text dosage instruction LIEU_DUNG is kept
                                                        // as a note and is not parsed into structured
                                                        // timing.
                                                        Text = new Hl7.Fhir.Model.Markdown
                                                        {
                                                            Value = item.LIEU_DUNG,
                                                        }
                                                    }
                                                }
                                            };
                                            // ThongTinThuoc pairs the Medication object with its
                                            // single statement, held in the member named
                                            // MedicationStatements.
                                            var thongTinThuoc = new ThongTinThuoc()
                                            {
                                                Medication = medication,
                                                MedicationStatements = medicationStatement,
                                            };
                                            thongTinThuocs.Add(thongTinThuoc);
                                        }
                                        catch (Exception ex)
                                        {
                                            this.LogError(ex, 5799, "GetChiPhiByIDDotKhamChuaBenh");
                                        }
                                    }
                                    // This is the first stage that can set the result, so
                                    // chiPhiBenhNhan is always null here. A new container holding
                                    // only the drug list is created, even when every row failed
                                    // and the list is empty.
                                    chiPhiBenhNhan = new ChiPhiBenhNhan
                                    {
                                        MedicationStatements = thongTinThuocs,
                                    };
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure of the query itself or of the loop setup is logged
                                // here, and the service and test-result sections still run.
                                this.LogError(ex, 5810, "GetChiPhiByIDDotKhamChuaBenh");
                            }
                            #endregion
                            #region HS_DICHVU
                            try
                            {
                                // Services are reached through the examination detail, with
                                // HS_dichvu.hs_id matched to the detail id. The department name
                                // comes from the khoa table by a left join, so ten_khoa is null
                                // when the department code has no entry there.
                                qr = "select f.hsdv_id,f.ma_dich_vu,f.ten_dich_vu,f.ma_nhom,f.ma_vat_tu,f.ten_vat_tu, f.so_luong, f.don_vi_tinh,f.ma_benh,f.ma_khoa,f.ma_bacsi,f.ma_giuong,f.ngay_yl,f.ngay_kq, g.dien_giai as ten_khoa" +
                                    " FROM" +
                                    " HS_khambenh c" +
                                    " inner join HS_khambenh_dt d on c.hs_id = d.hs_id" +
                                    " inner join HS_dichvu f on d.HS_DT_Id = f.hs_id" +
                                    " left join khoa g on f.ma_khoa=g.ma_khoa" +
                                    " where c.MA_LK in (" + IDDotKhamChuaBenh + ")";
                                if (MaCSKCB.IsNotNullAndNotEmpty())
                                {
                                    qr += " and c.ma_cskcb='" + safeMaCSKCB + "'";
                                }
                                var classInfo = session.GetClassInfo<HS_DICHVUEHR>();
                                var data = session.GetObjectsFromQuery(classInfo, qr);
                                if (data != null && data.Count > 0)
                                {
                                    // Each row becomes either a service or a supply. MA_DICH_VU
                                    // wins when both codes are set, a row with only MA_VAT_TU
                                    // becomes a medication pair, and a row with neither code is
                                    // dropped without a log entry.
                                    var hS_DICHVUEHRs = data.Cast<HS_DICHVUEHR>().ToList();
                                    var serviceRequests = new List<Hl7.Fhir.Model.ServiceRequest>();
                                    foreach (var item in hS_DICHVUEHRs)
                                    {
                                        try
                                        {
                                            if (item.MA_DICH_VU.IsNotNullAndNotEmpty())
                                            {
                                                // The ServiceRequest is keyed by the row id HSDV_Id
                                                // and fixed as completed, plan and routine. The
                                                // order date NGAY_YL serves as both occurrence and
                                                // authoring time, and the department code and name
                                                // fill the location. The disease code MA_BENH is
                                                // both code and display of the reason.
                                                var serviceRequest = new Hl7.Fhir.Model.ServiceRequest()
                                                {
                                                    Id = item.HSDV_Id.ToString(),
                                                    Identifier = new List<Hl7.Fhir.Model.Identifier>
                                                    {
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value = item.HSDV_Id.ToString(),
                                                        }
                                                    },
                                                    Status = Hl7.Fhir.Model.RequestStatus.Completed,
                                                    Intent = Hl7.Fhir.Model.RequestIntent.Plan,
                                                    Priority = Hl7.Fhir.Model.RequestPriority.Routine,
                                                    Code = new Hl7.Fhir.Model.CodeableConcept()
                                                    {
                                                        Coding = new List<Hl7.Fhir.Model.Coding>()
                                                        {
                                                            new Hl7.Fhir.Model.Coding()
                                                            {
                                                                Code=item.MA_DICH_VU,
                                                                Display=item.TEN_DICH_VU,
                                                            }
                                                        },
                                                        Text = item.TEN_DICH_VU,
                                                    },
                                                    Occurrence = new Hl7.Fhir.Model.FhirDateTime(item.NGAY_YL),
                                                    AuthoredOn = new Hl7.Fhir.Model.FhirDateTime(item.NGAY_YL).ToString(),
                                                    LocationCode = new List<Hl7.Fhir.Model.CodeableConcept>()
                                                    {
                                                        new Hl7.Fhir.Model.CodeableConcept()
                                                        {
                                                            Coding = new List<Hl7.Fhir.Model.Coding>()
                                                            {
                                                                new Hl7.Fhir.Model.Coding()
                                                                {
                                                                    Code=item.MA_KHOA,
                                                                    Display=item.TEN_KHOA,
                                                                }
                                                            },
                                                            Text = item.TEN_KHOA,
                                                        }
                                                    },
                                                    Quantity = new Hl7.Fhir.Model.Quantity
                                                    {
                                                        Value=item.SO_LUONG,
                                                        Unit=item.DON_VI_TINH,
                                                    },
                                                    ReasonCode = new List<Hl7.Fhir.Model.CodeableConcept>
                                                    {
                                                        new Hl7.Fhir.Model.CodeableConcept()
                                                        {
                                                            Coding = new List<Hl7.Fhir.Model.Coding>()
                                                            {
                                                                new Hl7.Fhir.Model.Coding()
                                                                {
                                                                    Code=item.MA_BENH,
                                                                    Display=item.MA_BENH,
                                                                }
                                                            },
                                                            Text = item.MA_BENH,
                                                        }
                                                    },
                                                    Note = new List<Hl7.Fhir.Model.Annotation>
                                                    {
                                                        new Hl7.Fhir.Model.Annotation()
                                                        {
                                                            // The doctor code MA_BACSI is stored as the note
                                                            // text.
                                                            Text = new Hl7.Fhir.Model.Markdown
                                                            {
                                                                Value = item.MA_BACSI,
                                                            }
                                                        }
                                                    },
                                                };
                                                serviceRequests.Add(serviceRequest);
                                            }
                                            else if (item.MA_VAT_TU.IsNotNullAndNotEmpty())
                                            {
                                                // A supply becomes a Medication whose Id, identifier
                                                // and code are the supply code MA_VAT_TU, with the
                                                // unit as its form. Unlike the drug section, it
                                                // carries no batch.
                                                var medication = new Hl7.Fhir.Model.Medication()
                                                {
                                                    Id = item.MA_VAT_TU,
                                                    Identifier = new List<Hl7.Fhir.Model.Identifier>
                                                    {
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value = item.MA_VAT_TU,
                                                        }
                                                    },
                                                    Form = new Hl7.Fhir.Model.CodeableConcept()
                                                    {
                                                        Coding = new List<Hl7.Fhir.Model.Coding>()
                                                        {
                                                            new Hl7.Fhir.Model.Coding()
                                                            {
                                                                Code=item.DON_VI_TINH.KhongDau(),
                                                                Display=item.DON_VI_TINH,
                                                            }
                                                        },
                                                        Text = item.DON_VI_TINH,
                                                    },
                                                    Code = new Hl7.Fhir.Model.CodeableConcept()
                                                    {
                                                        Coding = new List<Hl7.Fhir.Model.Coding>()
                                                        {
                                                            new Hl7.Fhir.Model.Coding()
                                                            {
                                                                Code=item.MA_VAT_TU,
                                                                Display=item.TEN_VAT_TU,
                                                            }
                                                        },
                                                        Text = item.TEN_VAT_TU,
                                                    },
                                                };
                                                // The supply statement reuses the service row id
                                                // HSDV_Id as its Id. It carries only the quantity as
                                                // an ordered dose, with no route or method, and
                                                // keeps the doctor code as its note.
                                                var medicationStatement = new Hl7.Fhir.Model.MedicationStatement()
                                                {
                                                    Id = item.HSDV_Id.ToString(),
                                                    Identifier = new List<Hl7.Fhir.Model.Identifier>
                                                    {
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value = item.HSDV_Id.ToString(),
                                                        }
                                                    },
                                                    Medication = medication.GetResourceReference(),
                                                    Status = Hl7.Fhir.Model.MedicationStatement.MedicationStatementStatusCodes.Completed,
                                                    Effective = new Hl7.Fhir.Model.FhirDateTime(item.NGAY_YL),
                                                    Dosage = new List<Hl7.Fhir.Model.Dosage>
                                                    {
                                                        new Hl7.Fhir.Model.Dosage()
                                                        {
                                                            DoseAndRate = new List<Hl7.Fhir.Model.Dosage.DoseAndRateComponent>
                                                            {
                                                                new Hl7.Fhir.Model.Dosage.DoseAndRateComponent()
                                                                {
                                                                    Dose =  new Hl7.Fhir.Model.FhirDecimal(item.SO_LUONG),
                                                                    Type=new Hl7.Fhir.Model.CodeableConcept()
                                                                    {
                                                                        Coding = new List<Hl7.Fhir.Model.Coding>()
                                                                        {
                                                                            new Hl7.Fhir.Model.Coding()
                                                                            {
                                                                                Code="ordered",
                                                                                Display="Ordered",
                                                                            }
                                                                        },
                                                                    },
                                                                },
                                                            },
                                                        }
                                                    },
                                                    Note = new List<Hl7.Fhir.Model.Annotation>
                                                    {
                                                        new Hl7.Fhir.Model.Annotation()
                                                        {
                                                            Text = new Hl7.Fhir.Model.Markdown
                                                            {
                                                                Value = item.MA_BACSI,
                                                            }
                                                        }
                                                    }
                                                };
                                                var thongTinThuoc = new ThongTinThuoc()
                                                {
                                                    Medication = medication,
                                                    MedicationStatements = medicationStatement,
                                                };
                                                // The drug section may have found nothing, so the
                                                // container and its drug list are created on first
                                                // use here. Supply pairs are added after any drug
                                                // pairs already in the list.
                                                if (chiPhiBenhNhan == null)
                                                {
                                                    chiPhiBenhNhan = new ChiPhiBenhNhan();
                                                }
                                                if (chiPhiBenhNhan.MedicationStatements == null)
                                                {
                                                    chiPhiBenhNhan.MedicationStatements = new List<ThongTinThuoc>();
                                                }
                                                chiPhiBenhNhan.MedicationStatements.Add(thongTinThuoc);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            this.LogError(ex, 6009, "GetChiPhiByIDDotKhamChuaBenh");
                                        }
                                    }
                                    // Runs whenever rows came back, even if every row was a
                                    // supply, had no code or failed. A container created here
                                    // starts with an empty service list.
                                    if (chiPhiBenhNhan == null)
                                    {
                                        chiPhiBenhNhan = new ChiPhiBenhNhan()
                                        {
                                            ServiceRequests = new List<Hl7.Fhir.Model.ServiceRequest>()
                                        };
                                    }
                                    if (chiPhiBenhNhan.ServiceRequests == null)
                                    {
                                        chiPhiBenhNhan.ServiceRequests = new List<Hl7.Fhir.Model.ServiceRequest>();
                                    }
                                    // The list built in this loop is assigned as the service list,
                                    // so after this section ServiceRequests holds exactly these
                                    // requests, possibly none. FHIR search hits are added to this
                                    // same list later.
                                    chiPhiBenhNhan.ServiceRequests = serviceRequests;
                                }
                            }
                            catch (Exception ex)
                            {
                                this.LogError(ex, 6028, "GetChiPhiByIDDotKhamChuaBenh");
                            }
                            #endregion
                            #region KQ_CAN_LAM_SANG
                            try
                            {
                                // Test results are reached through examination, examination
                                // detail, the test record HS_CAN_LAMSANG and its result rows in
                                // KQ_CAN_LAM_SANG. Date, conclusion, description, doctor and test
                                // name come from the test record; value, unit and reference text
                                // come from the result row.
                                qr = "select d.kq_can_lamsang_id,d.hs_can_lamsang_id,d.ma_ketqua,d.ten_ketqua,d.gia_tri,d.chi_so_an_toan, d.don_vi_tinh, c.ngay_kq, c.ket_luan, c.mo_ta, c.ma_bac_si, c.ten_bac_si, c.ma_xetnghiem, c.ten_xetnghiem from HS_KHAMBENH a inner join HS_KHAMBENH_DT b on a.HS_Id=b.HS_Id inner join HS_CAN_LAMSANG c on b.HS_DT_Id=c.HS_DT_Id inner join KQ_CAN_LAM_SANG d on c.HS_CAN_LAMSANG_Id=d.HS_CAN_LAMSANG_Id where a.MA_LK in ("+ IDDotKhamChuaBenh + ")";
                                if (MaCSKCB.IsNotNullAndNotEmpty())
                                {
                                    // The examination table is aliased a in this query, so the
                                    // facility filter names a.ma_cskcb.
                                    qr += " and a.ma_cskcb='" + safeMaCSKCB + "'";
                                }
                                var classInfo = session.GetClassInfo<KQ_CLS>();
                                var data = session.GetObjectsFromQuery(classInfo, qr);
                                // As in the other sections, an empty result leaves the container
                                // and its Observations list as they were.
                                if (data != null && data.Count > 0)
                                {
                                    var hS_DICHVUCLSs = data.Cast<KQ_CLS>().ToList();
                                    var observations = new List<Hl7.Fhir.Model.Observation>();
                                    foreach (var item in hS_DICHVUCLSs)
                                    {
                                        try
                                        {
                                            // Rows without a result code ma_ketqua are skipped
                                            // without a log entry.
                                            if (item.ma_ketqua.IsNotNullAndNotEmpty())
                                            {
                                                // The Observation carries three identifiers: the
                                                // result row id, the test record id and the result
                                                // code. Its status is always Final, and its
                                                // effective time is the result date ngay_kq.
                                                var observation = new Hl7.Fhir.Model.Observation()
                                                {
                                                    Id = item.kq_can_lamsang_id.ToString(),
                                                    Identifier = new List<Hl7.Fhir.Model.Identifier>
                                                    {
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value = item.kq_can_lamsang_id.ToString(),
                                                        },
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value = item.hs_can_lamsang_id.ToString(),
                                                        },
                                                        new Hl7.Fhir.Model.Identifier()
                                                        {
                                                            Value = item.ma_ketqua,
                                                        }
                                                    },
                                                    Status = Hl7.Fhir.Model.ObservationStatus.Final,
                                                    Code = new Hl7.Fhir.Model.CodeableConcept()
                                                    {
                                                        Coding = new List<Hl7.Fhir.Model.Coding>()
                                                        {
                                                            new Hl7.Fhir.Model.Coding()
                                                            {
                                                                Code=item.ma_ketqua,
                                                                Display=item.ten_ketqua,
                                                            }
                                                        },
                                                        Text = item.ten_ketqua,
                                                    },
                                                    Effective = new Hl7.Fhir.Model.FhirDateTime(item.ngay_kq),
                                                    Value = new Hl7.Fhir.Model.FhirString()
                                                    {
                                                        Value = item.gia_tri + " " + item.don_vi_tinh
                                                    },
                                                };
                                                // The reference text chi_so_an_toan is attached only
                                                // when it is present. Text containing a dash is
                                                // tried as a numeric range; other text, such as
                                                // "<5", is kept as text only.
                                                if (item.chi_so_an_toan.IsNotNullAndNotEmpty())
                                                {
                                                    if (item.chi_so_an_toan.Contains("-"))
                                                    {
                                                        // Only the first two dash-separated parts are read.
                                                        // For example, "3.5-5.1" gives low 3.5 and high 5.1,
                                                        // and the full text is kept beside them.
                                                        var ss = item.chi_so_an_toan.Split('-');
                                                        if (ss.Length >= 2)
                                                        {
                                                            try
                                                            {
                                                                var low = ss[0].ToDecimal();
                                                                var high = ss[1].ToDecimal();
                                                                observation.ReferenceRange = new List<Hl7.Fhir.Model.Observation.ReferenceRangeComponent>
                                                                {
                                                                    new Hl7.Fhir.Model.Observation.ReferenceRangeComponent()
                                                                    {
                                                                        Low =  new Hl7.Fhir.Model.Quantity()
                                                                        {
                                                                            Value=low,
                                                                        },
                                                                        High = new Hl7.Fhir.Model.Quantity()
                                                                        {
                                                                            Value=high,
                                                                        },
                                                                        Text=item.chi_so_an_toan,
                                                                    }
                                                                };

                                                            }
                                                            catch
                                                            {
                                                                // If either bound fails to convert, the range falls
                                                                // back to the text alone, so the observation is
                                                                // still kept.
                                                                observation.ReferenceRange = new List<Hl7.Fhir.Model.Observation.ReferenceRangeComponent>
                                                                {
                                                                    new Hl7.Fhir.Model.Observation.ReferenceRangeComponent()
                                                                    {
                                                                        Text=item.chi_so_an_toan,
                                                                    }
                                                                };
                                                            }
                                                        }
                                                        else
                                                        {
                                                            observation.ReferenceRange = new List<Hl7.Fhir.Model.Observation.ReferenceRangeComponent>
                                                            {
                                                                new Hl7.Fhir.Model.Observation.ReferenceRangeComponent()
                                                                {
                                                                    Text=item.chi_so_an_toan,
                                                                }
                                                            };
                                                        }
                                                    }
                                                    else
                                                    {
                                                        observation.ReferenceRange = new List<Hl7.Fhir.Model.Observation.ReferenceRangeComponent>
                                                        {
                                                            new Hl7.Fhir.Model.Observation.ReferenceRangeComponent()
                                                            {
                                                                Text=item.chi_so_an_toan,
                                                            }
                                                        };
                                                    }
                                                }
                                                // Up to four labelled notes are appended in a fixed
                                                // order: test name with its code in brackets, doctor
                                                // name, description and conclusion. Each is added
                                                // only when its text is non-empty, and whichever
                                                // comes first creates the note list.
                                                if (item.ten_xetnghiem.IsNotNullAndNotEmpty())
                                                {
                                                    if (observation.Note == null)
                                                    {
                                                        observation.Note = new List<Hl7.Fhir.Model.Annotation>();
                                                    }
                                                    observation.Note.Add(new Hl7.Fhir.Model.Annotation
                                                    {
                                                        Text = new Hl7.Fhir.Model.Markdown
                                                        {
                                                            Value = "Xét nghiệm: " + item.ten_xetnghiem + "(" + item.ma_xetnghiem +")",
                                                        }
                                                    });
                                                }
                                                if (item.ten_bac_si.IsNotNullAndNotEmpty())
                                                {
                                                    if (observation.Note == null)
                                                    {
                                                        observation.Note = new List<Hl7.Fhir.Model.Annotation>();
                                                    }
                                                    observation.Note.Add(new Hl7.Fhir.Model.Annotation
                                                    {
                                                        Text = new Hl7.Fhir.Model.Markdown
                                                        {
                                                            Value = "Bác sĩ: " + item.ten_bac_si,
                                                        }
                                                    });
                                                }
                                                if (item.mo_ta.IsNotNullAndNotEmpty())
                                                {
                                                    if (observation.Note == null)
                                                    {
                                                        observation.Note = new List<Hl7.Fhir.Model.Annotation>();
                                                    }
                                                    observation.Note.Add(new Hl7.Fhir.Model.Annotation
                                                    {
                                                        Text = new Hl7.Fhir.Model.Markdown
                                                        {
                                                            Value = "Mô tả: " + item.mo_ta,
                                                        }
                                                    });
                                                }
                                                if (item.ket_luan.IsNotNullAndNotEmpty())
                                                {
                                                    if (observation.Note == null)
                                                    {
                                                        observation.Note = new List<Hl7.Fhir.Model.Annotation>();
                                                    }
                                                    observation.Note.Add(new Hl7.Fhir.Model.Annotation
                                                    {
                                                        Text = new Hl7.Fhir.Model.Markdown
                                                        {
                                                            Value = "Kết luận: " + item.ket_luan,
                                                        }
                                                    });
                                                }
                                                // Only observations that were fully built reach the
                                                // list; a row that throws is logged by the catch
                                                // below and left out.
                                                observations.Add(observation);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            this.LogError(ex, 6215, "GetChiPhiByIDDotKhamChuaBenh");
                                        }
                                    }
                                    // As in the service section, the container is created if
                                    // neither earlier section made it. The list from this loop
                                    // then replaces Observations, even when it is empty.
                                    if (chiPhiBenhNhan == null)
                                    {
                                        chiPhiBenhNhan = new ChiPhiBenhNhan()
                                        {
                                            Observations = new List<Hl7.Fhir.Model.Observation>()
                                        };
                                    }
                                    if (chiPhiBenhNhan.Observations == null)
                                    {
                                        chiPhiBenhNhan.Observations = new List<Hl7.Fhir.Model.Observation>();
                                    }
                                    chiPhiBenhNhan.Observations = observations;
                                }
                            }
                            catch (Exception ex)
                            {
                                this.LogError(ex, 6234, "GetChiPhiByIDDotKhamChuaBenh");
                            }
                            #endregion
                            // Restores a plain comma list from the quoted form built earlier:
                            // "'AB12','CD''3'" becomes "AB12,CD3". The codes stay trimmed and
                            // uppercased, and a quote that was inside a code is removed.
                            IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('\'');
                            IDDotKhamChuaBenh = IDDotKhamChuaBenh.Replace("'", "");
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogError(ex, 6242, "GetChiPhiByIDDotKhamChuaBenh");
                    }
                    finally
                    {
                        // Disconnects whether the queries succeeded, failed or never ran because
                        // the connection did not open.
                        session.Disconnect();
                        try
                        {
                            // The tracking text uses IDDotKhamChuaBenh as it stands at this point:
                            // the plain list after a normal run, or the quoted form when an
                            // exception skipped the restoring step. Errors from saving tracking
                            // are swallowed, so they cannot replace the result or skip the stop
                            // log.
                            SaveTrackingAsync(new Tracking
                            {
                                Computer = getHost(),
                                NoiDung = "GetChiPhiByIDDotKhamChuaBenh from " + IDDotKhamChuaBenh,
                                Ngay = DateTime.Now,
                                Key = keylog,
                            });
                        }
                        catch { }
                        stopWatch.Stop();
                        this.Log("Stop GetChiPhiByIDDotKhamChuaBenh: '" + keylog + "'. Total " + stopWatch.ElapsedMilliseconds + " ms", 6259, "GetChiPhiByIDDotKhamChuaBenh");
                    }
                }
            }
            #endregion
            #region Hl7 server
            // A fresh stopwatch times the FHIR search phase on its own. This phase runs whether or
            // not the SQL phase ran or found data.
            stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            try
            {
                this.Log("Start GetChiPhiByIDDotKhamChuaBenh in hl7 server: '" + keylog + "'", 6267, "GetChiPhiByIDDotKhamChuaBenh");
                // Strips quotes again because the restoring step above is skipped when the SQL
                // phase fails partway or never runs. On a list that is already plain, these calls
                // change nothing.
                IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('\'');
                IDDotKhamChuaBenh = IDDotKhamChuaBenh.Replace("'", "");
                // The start parameter of the current request gives the paging offset, 0 when it
                // yields no value. The same offset is used for all three searches, so each search
                // reads only the page that begins there.
                int offset = FhirParameterParser.ParseIntParameter(Request.GetParameter("start")) ?? 0;
                var parameters = new List<Tuple<string, string>>();
                var nids = new List<string>();
                // The non-empty codes make one "identifier" search parameter, a comma list that
                // matches any one of them. Empty items from a trailing or doubled comma are left
                // out.
                foreach (var item in IDDotKhamChuaBenh.Split(','))
                {
                    if (item.IsNotNullAndNotEmpty())
                    {
                        string nid = item.Trim().Trim('\'');
                        // Items are trimmed here because, when the SQL phase did not run, the list
                        // still holds whatever spacing and case the caller sent.
                        nids.Add(nid);
                    }
                }
                if (nids.Count > 0)
                {
                    parameters.Add(new Tuple<string, string>("identifier", string.Join(",", nids)));
                }
                // The same criteria serve all three searches, so each resource type is matched on
                // its identifier alone.
                var criteria = Hl7.Fhir.Rest.SearchParams.FromUriParamList(parameters);
                var search = _fhirService.Search("ServiceRequest", criteria, offset);
                // A search that does not return OK, or whose resource is not a Bundle, adds
                // nothing, and the next search still runs.
                if (search.StatusCode == HttpStatusCode.OK)
                {
                    var bundle = search.Resource as Hl7.Fhir.Model.Bundle;
                    if (bundle != null)
                    {
                        var result = bundle.Entry.Select(x => x.Resource as Hl7.Fhir.Model.ServiceRequest).ToList();
                        if (result != null && result.Count > 0)
                        {
                            if (chiPhiBenhNhan == null)
                            {
                                chiPhiBenhNhan = new ChiPhiBenhNhan()
                                {
                                    ServiceRequests = new List<Hl7.Fhir.Model.ServiceRequest>()
                                };
                            }
                            if (chiPhiBenhNhan.ServiceRequests == null)
                            {
                                chiPhiBenhNhan.ServiceRequests = new List<Hl7.Fhir.Model.ServiceRequest>();
                            }
                            // Search hits are appended after any requests the SQL phase built.
                            chiPhiBenhNhan.ServiceRequests.AddRange(result);
                        }
                    }
                }
                search = _fhirService.Search("MedicationStatement", criteria, offset);
                if (search.StatusCode == HttpStatusCode.OK)
                {
                    var bundle = search.Resource as Hl7.Fhir.Model.Bundle;
                    if (bundle != null)
                    {
                        var result = bundle.Entry.Select(x => x.Resource as Hl7.Fhir.Model.MedicationStatement).ToList();
                        if (result != null && result.Count > 0)
                        {
                            if (chiPhiBenhNhan == null)
                            {
                                chiPhiBenhNhan = new ChiPhiBenhNhan()
                                {
                                    MedicationStatements = new List<ThongTinThuoc>()
                                };
                            }
                            if (chiPhiBenhNhan.MedicationStatements == null)
                            {
                                chiPhiBenhNhan.MedicationStatements = new List<ThongTinThuoc>();
                            }
                            // Each hit statement is paired with the Medication it references, read
                            // from the FHIR service. A failure drops only that statement through
                            // the empty catch: a Medication that is not a resource reference, a
                            // reference too short to split, or a failed read.
                            foreach (var statement in result)
                            {
                                try
                                {
                                    var reference = statement.Medication as Hl7.Fhir.Model.ResourceReference;
                                    // Keeps only the last two path segments as type and id. For
                                    // "/fhir/Medication/abc" the result is "Medication/abc". An
                                    // absolute URL gives its path; a relative reference, such as
                                    // "Medication/abc", is taken as it is.
                                    string str = (reference.Url.IsAbsoluteUri ? reference.Url.LocalPath : reference.Reference).Replace("fhir", "").Trim('/');
                                    str = str.TrimStart('/');
                                    str = str.TrimStart('f', 'h', 'i', 'r');
                                    str = str.TrimStart('g', 'a', 't', 'e', 'w', 'a', 'y');
                                    str = str.TrimStart('f', 'h', 'i', 'r');
                                    str = str.TrimStart('/');
                                    // The last two segments are passed to Key.Create as type and
                                    // id. A string without a slash gives len 1, so the type index
                                    // becomes -1 and the statement is dropped by the catch.
                                    var arr = str.Split('/');
                                    int len = arr.Length;
                                    var resourceType = str.Split('/')[len - 2];
                                    var id = str.Split('/')[len - 1];
                                    var key = Spark.Engine.Core.Key.Create(resourceType, id);
                                    // Read is called with no version, and the response resource is
                                    // cast to Medication. If it is some other type, the pair holds
                                    // a null Medication but the statement is still added.
                                    var medicationResponse = _fhirService.Read(key, null);
                                    var medication = medicationResponse.Resource as Hl7.Fhir.Model.Medication;
                                    chiPhiBenhNhan.MedicationStatements.Add(new ThongTinThuoc()
                                    {
                                        Medication = medication,
                                        MedicationStatements = statement,
                                    });
                                }
                                catch { }
                            }
                        }
                    }
                }
                // Observation hits are appended after the ones built from test results, creating
                // the container or list if no earlier stage did.
                search = _fhirService.Search("Observation", criteria, offset);
                if (search.StatusCode == HttpStatusCode.OK)
                {
                    var bundle = search.Resource as Hl7.Fhir.Model.Bundle;
                    if (bundle != null)
                    {
                        var result = bundle.Entry.Select(x => x.Resource as Hl7.Fhir.Model.Observation).ToList();
                        if (result != null && result.Count > 0)
                        {
                            if (chiPhiBenhNhan == null)
                            {
                                chiPhiBenhNhan = new ChiPhiBenhNhan()
                                {
                                    Observations = new List<Hl7.Fhir.Model.Observation>()
                                };
                            }
                            if (chiPhiBenhNhan.Observations == null)
                            {
                                chiPhiBenhNhan.Observations = new List<Hl7.Fhir.Model.Observation>();
                            }
                            chiPhiBenhNhan.Observations.AddRange(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any search is logged and ends the FHIR phase at that point, keeping
                // whatever the earlier stages added.
                this.LogError(ex, 6381, "GetChiPhiByIDDotKhamChuaBenh");
            }
            finally
            {
                #region save log
                try
                {
                    // The second tracking record marks the FHIR phase under the same key as the
                    // first. Like the first, it cannot throw out of the finally block.
                    SaveTrackingAsync(new Tracking
                    {
                        Computer = getHost(),
                        NoiDung = "GetChiPhiByIDDotKhamChuaBenh in hl7 server of " + IDDotKhamChuaBenh,
                        Ngay = DateTime.Now,
                        Key = keylog,
                    });
                }
                catch { }
                #endregion
                stopWatch.Stop();
                this.Log("Stop GetChiPhiByIDDotKhamChuaBenh: '" + keylog + "'. Total " + stopWatch.ElapsedMilliseconds + " ms", 6398, "GetChiPhiByIDDotKhamChuaBenh");
            }
            #endregion
            // Returns the shared container, or null when no stage created one.
            return chiPhiBenhNhan;
        }
    }
}
