/*
 * Exposes PACS imaging endpoints over Web API: storing an image record in the PHR database,
 * listing a patient's imaging results from the HL7 MongoDB data, and forwarding worklist requests
 * to a listener. Every action follows the same order: reject a missing input, create an
 * EHRController helper, check the token against the application code, then start a stopwatch and
 * do the work inside try. The finally block runs on every path after the token check, including
 * early returns from inside try, so each such request writes a tracking record and an end log line
 * with its elapsed time. Exceptions are caught and returned inside Output with Success false.
 */
using EHR.DataService;
using MDB;
using MedilinkHL7.SDK;
using MedilinkHL7Server;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using PMS.Access;
using Spark.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    /// <summary>
    /// The attribute allows any origin, any header and any method for every action in this
    /// controller.
    /// </summary>
    [EnableCorsAttribute("*", "*", "*")]
    public class PACSController : ApiController
    {
        /// <summary>
        /// The image body and its MasterPatientId are checked before the token, so a missing body
        /// or MPI fails without a token check, a log line or a tracking record.
        /// </summary>
        [Route("api/PACS/Insert")]
        [HttpPost]
        public Output Insert([FromUri] string token, [FromUri] string ApplicationCode, [FromBody]HinhAnh Dicom)
        {
            // This initial value is replaced on every path; each branch builds its own Output.
            Output output = new Output();
            if (Dicom == null)
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("Thông tin hình ảnh đang bị null"),
                    Success = false
                };
                return output;
            }
            else
            {
              
                if (Dicom.MasterPatientId.IsNullOrEmpty())
                {
                    output = new Output()
                    {
                        Data = null,
                        Error = new Exception("Thông tin MPI đang bị null"),
                        Success = false
                    };
                    return output;
                }

            }

            // The controller is created directly with new and used only as a helper for token
            // checks, host name, connection strings and tracking, so none of its request context
            // is set.
            EHRController eHRControllerBasic = new EHRController();

            // A rejected token returns before the stopwatch and try block, so no tracking record
            // is written for it.
            if (!eHRControllerBasic.TokenIsValid(token, ApplicationCode))
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("Token không hợp lệ"),
                    Success = false
                };
                return output;
            }
            // A fresh GUID pairs the start and end log lines of one call.
            string traceId = Guid.NewGuid().ToString();
            this.Log($"Start Insert '{traceId}'");
            // Trim(';') removes semicolons only at the ends, e.g. ";srv1;" becomes "srv1" while
            // "a;b" stays unchanged.
            var host = eHRControllerBasic.getHost().Trim(';');
            var dicomJson = "";
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                #region ADD
                // A missing ID gets a new GUID before serialization, so the saved record and the
                // tracking text carry the same ID.
                if (Dicom.ID.IsNullOrEmpty())
                {
                    Dicom.ID = Guid.NewGuid();
                }
                // The JSON is kept in an outer variable so the finally block can record it; if
                // serialization is not reached it stays an empty string.
                dicomJson = JsonConvert.SerializeObject(Dicom);
                string stringConnecttionPHR = eHRControllerBasic.GetConnectionStringPHR();
                // With no PHR connection string the method returns a failure here; since this is
                // inside try, the finally block still writes tracking.
                if (stringConnecttionPHR.IsNullOrEmpty())
                {
                    output = new Output()
                    {
                        Data = null,
                        Error = new Exception("Chưa cấu hình hệ thống PHR"),
                        Success = false
                    };
                    return output;
                }
                // The context is disposed when the using block ends, after SaveHSSK has finished.
                using (EHREntities db = new EHREntities(stringConnecttionPHR))
                {
                    HSSKProvider _provider = new HSSKProvider();
                    // A non-generic IList holds the single image because SaveHSSK takes the list
                    // by ref; whatever list it leaves in DataHSSK becomes Data of the result.
                    IList DataHSSK = new List<HinhAnh>() { Dicom };
                    _provider.SaveHSSK(db, Dicom.ID, "", ref DataHSSK);

                    output = new Output()
                    {
                        Data = DataHSSK ,
                        Error = null,
                        Success = true
                    };
                    #endregion

                }

            }
            catch (Exception ex)
            {
                // Only the message is copied into the returned exception; the full exception goes
                // to the log.
                this.LogError(ex);
                output = new Output()
                {
                    Data = null,
                    Error = new Exception(ex.Message),
                    Success = false
                };

            }
            finally
            {
                // The whole tracking step sits in an empty catch, so a tracking failure cannot
                // replace the Output or stop the end log line.
                try
                {
                    string userName = "";
                    // User is the JSON of the entry in the static TokenList whose TokenCode equals
                    // the token; when the list is null, empty or has no match, "token: " plus the
                    // raw token is stored instead.
                    if (EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            var tokenData = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (tokenData != null)
                            {

                                userName = JsonConvert.SerializeObject(tokenData);
                            }
                        }
                        catch { }
                    }

                    var _tracking = new Tracking()
                    {
                        User = (userName.IsNullOrEmpty() ? "token: " + token : userName),
                        Table = "HinhAnh",
                        NoiDung = "Cập nhật thông tin: " + dicomJson,
                        GhiChu = "Of database PHR appCode=" + ApplicationCode,
                        Computer = host,
                        Ngay = DateTime.Now
                    };

                    // The call is not awaited here, so the response does not wait on it.
                    eHRControllerBasic.SaveTrackingAsync(_tracking);
                }
                catch
                { }
                // Stopping in finally makes the logged time cover every path, including the early
                // return and the catch.
                sw.Stop();
                this.Log($"End Insert '{traceId}'. Total {sw.ElapsedMilliseconds} ms");
            }

            return output;
        }
        /// <summary>
        /// Searches the HL7 received-message data for one patient and returns each match as a
        /// HinhAnh; an empty MasterPatientID fails before the token check and without tracking.
        /// </summary>
        [Route("api/PACS/GetDSCacLanChup")]
        [HttpGet]
        public Output GetDSCacLanChup([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MasterPatientID)
        {
            Output output = new Output();      
              
                if (MasterPatientID.IsNullOrEmpty())
                {
                    output = new Output()
                    {
                        Data = null,
                        Error = new Exception("MasterPatientID đang bị null"),
                        Success = false
                    };
                    return output;
                }

           

            EHRController eHRControllerBasic = new EHRController();

            if (!eHRControllerBasic.TokenIsValid(token, ApplicationCode))
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("Token không hợp lệ"),
                    Success = false
                };
                return output;
            }
            // The patient ID itself is the trace ID in the log lines, so repeated calls for one
            // patient share it.
            string traceId = MasterPatientID;
            this.Log($"Start GetDSCacLanChup '{traceId}'");
            var host = eHRControllerBasic.getHost().Trim(';');
            // input keeps the ID as sent, before the uppercase step, for the tracking text.
            string input = "MasterPatientID: "+ MasterPatientID;
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                #region 
                // The legacy MongoDatabase API is used; the records come from the collection named
                // "Received".
                MongoDatabase databasemg = eHRControllerBasic.GetDatabaseHL7();
                // Only the search value and SoTheBHYT are uppercased, so the other five fields
                // match only if stored in upper case; e.g. "ab12" becomes "AB12", matching a
                // stored SoTheBHYT "ab12" but not a stored SoCMND "ab12".
                MasterPatientID = MasterPatientID.ToUpper();
                // One value is compared against six identifiers with OR, so a record matching any
                // of them is included; ToList runs the query and loads all matches into memory.
                var results = databasemg.GetCollection<Received>("Received").AsQueryable().Where(w => w.MaMS == MasterPatientID || w.PatientID == MasterPatientID || w.SoCMND == MasterPatientID || 
                 w.SoTheKCB == MasterPatientID || w.SoTheBHYT.ToUpper()== MasterPatientID || w.SoDiDong == MasterPatientID).ToList();
                if(results!= null && results.Count>0)
                {
                    // Each matched message becomes one HinhAnh: Wadolink becomes URL,
                    // NgayTraKetQua becomes ImageDateTime and NgaySinh is converted with
                    // ToDateTime.
                    List<HinhAnh> lstHinhAnh = results.Select(s => new HinhAnh()
                    {
                        URL = s.Wadolink,
                        MasterPatientId = s.MaMS,
                        InsuranceNumber = s.SoTheBHYT,
                        PatientId = s.PatientID,
                        PatientAddress = s.PatientAddr,
                        PatientName = s.PatientName,
                        PatientSex = s.PatientSex,
                        PatientPhone = s.SoDiDong,
                        PatientDateOfBirth = s.NgaySinh.ToDateTime(), // Ngày sinh
                        ImageDateTime = s.NgayTraKetQua
                    }).ToList();
                    output = new Output()
                    {
                        Data = lstHinhAnh,
                        Error = null,
                        Success = true
                    };
                         return output;
                }
                // No match returns Success true with Data null and an error message set, so a
                // caller has to look at Data and Error as well as Success.
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("Không tìm thấy dữ liệu"),
                    Success = true
                };
                return output;


                #endregion

            }
            catch (Exception ex)
            {
                // Only the message is passed on; the finally block still writes tracking and logs
                // the time.
                this.LogError(ex);
                output = new Output()
                {
                    Data = null,
                    Error = new Exception(ex.Message),
                    Success = false
                };

            }
            finally
            {
                try
                {
                    string userName = "";
                    // Same user lookup as in Insert: token entry JSON if found, otherwise "token:
                    // " plus the token.
                    if (EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            var tokenData = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (tokenData != null)
                            {

                                userName = JsonConvert.SerializeObject(tokenData);
                            }
                        }
                        catch { }
                    }

                    var _tracking = new Tracking()
                    {
                        User = (userName.IsNullOrEmpty() ? "token: " + token : userName),
                        Table = "HinhAnh",
                        NoiDung = "Lấy dữ liệu: " + input,
                        GhiChu = "Of database HL7 appCode=" + ApplicationCode,
                        Computer = host,
                        Ngay = DateTime.Now
                    };

                    // Not awaited here, as in Insert.
                    eHRControllerBasic.SaveTrackingAsync(_tracking);
                }
                catch
                { }
                sw.Stop();
                this.Log($"End GetDSCacLanChup '{traceId}'. Total {sw.ElapsedMilliseconds} ms");
            }

            return output;
        }

        /// <summary>
        /// Forwards a worklist request, taken from the body, to the listener set in Settings; both
        /// GET and POST are routed here.
        /// </summary>
        [Route("api/PACS/SendRequestToIQWL")]
        [HttpGet]
        [HttpPost]
        public Output SendRequestToIQWL([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] MedilinkHL7.SDK.IQWorklist.ThongTinYeuCau ThongTinYeuCau)
        {
            Output output = new Output();
            if (ThongTinYeuCau == null)
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("ThongTinYeuCau đang bị null"),
                    Success = false
                };
                return output;
            }
            // The body is checked before the token, so a missing body returns without tracking.
            EHRController eHRControllerBasic = new EHRController();

            if (!eHRControllerBasic.TokenIsValid(token, ApplicationCode))
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("Token không hợp lệ"),
                    Success = false
                };
                return output;
            }
            string traceId = Guid.NewGuid().ToString();
            this.Log($"Start GetDSCacLanChup '{traceId}'");
            var host = eHRControllerBasic.getHost().Trim(';');
            // input is fixed text with no patient value, so the tracking content is the same for
            // every call.
            string input = "MasterPatientID: ";
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // A PHR connection string must be configured before the request is forwarded;
                // without one a failure is returned and finally still runs.
                string stringConnecttionPHR = eHRControllerBasic.GetConnectionStringPHR();
                if (stringConnecttionPHR.IsNullOrEmpty())
                {
                    output = new Output()
                    {
                        Data = null,
                        Error = new Exception("Chưa cấu hình hệ thống PHR"),
                        Success = false
                    };
                    return output;
                }
                MedilinkHL7.SDK.IQWorklist.SendRequest iQWorklist = new MedilinkHL7.SDK.IQWorklist.SendRequest();
               
                // The listener address and port come from Settings.SERVERPACSIQWL_IPListener and
                // Settings.SERVERPACSIQWL_PortListener; the response is returned as it comes back,
                // after finally has written tracking.
                var response = iQWorklist.SendRequestToCloud(ThongTinYeuCau, Settings.SERVERPACSIQWL_IPListener
               , Settings.SERVERPACSIQWL_PortListener
                );

                return response;

            }
            catch (Exception ex)
            {
                // A failure from the send is logged and returned as a failed Output with its
                // message.
                this.LogError(ex);
                output = new Output()
                {
                    Data = null,
                    Error = new Exception(ex.Message),
                    Success = false
                };

            }
            finally
            {
                try
                {
                    string userName = "";
                    if (EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            var tokenData = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (tokenData != null)
                            {

                                userName = JsonConvert.SerializeObject(tokenData);
                            }
                        }
                        catch { }
                    }

                    var _tracking = new Tracking()
                    {
                        User = (userName.IsNullOrEmpty() ? "token: " + token : userName),
                        Table = "HinhAnh",
                        NoiDung = "Lấy dữ liệu: " + input,
                        GhiChu = "Of database PHR appCode=" + ApplicationCode,
                        Computer = host,
                        Ngay = DateTime.Now
                    };

                    eHRControllerBasic.SaveTrackingAsync(_tracking);
                }
                catch
                { }
                sw.Stop();
                this.Log($"End GetDSCacLanChup '{traceId}'. Total {sw.ElapsedMilliseconds} ms");
            }

            return output;
        }
        /// <summary>
        /// Applies the same body, token and PHR connection string checks as SendRequestToIQWL.
        /// </summary>
        [Route("api/PACS/SendGetWadolink")]
        [HttpGet]
        [HttpPost]
        public Output SendGetWadolink([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] MedilinkHL7.SDK.IQWorklist.ThongTinYeuCau ThongTinYeuCau)
        {
            Output output = new Output();
            if (ThongTinYeuCau == null)
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("ThongTinYeuCau đang bị null"),
                    Success = false
                };
                return output;
            }
            EHRController eHRControllerBasic = new EHRController();

            if (!eHRControllerBasic.TokenIsValid(token, ApplicationCode))
            {
                output = new Output()
                {
                    Data = null,
                    Error = new Exception("Token không hợp lệ"),
                    Success = false
                };
                return output;
            }
            string traceId = Guid.NewGuid().ToString();
            this.Log($"Start GetDSCacLanChup '{traceId}'");
            var host = eHRControllerBasic.getHost().Trim(';');
            string input = "MasterPatientID: ";
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                string stringConnecttionPHR = eHRControllerBasic.GetConnectionStringPHR();
                if (stringConnecttionPHR.IsNullOrEmpty())
                {
                    output = new Output()
                    {
                        Data = null,
                        Error = new Exception("Chưa cấu hình hệ thống PHR"),
                        Success = false
                    };
                    return output;
                }
                // When the connection string is set, a new MedilinkHL7.SDK.Output with default
                // values is returned; the finally block still writes tracking and the end log
                // line.
                return new MedilinkHL7.SDK.Output();

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                output = new Output()
                {
                    Data = null,
                    Error = new Exception(ex.Message),
                    Success = false
                };

            }
            finally
            {
                try
                {
                    string userName = "";
                    if (EHRController.TokenList != null && EHRController.TokenList.Count > 0)
                    {
                        try
                        {
                            var tokenData = EHRController.TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                            if (tokenData != null)
                            {

                                userName = JsonConvert.SerializeObject(tokenData);
                            }
                        }
                        catch { }
                    }

                    var _tracking = new Tracking()
                    {
                        User = (userName.IsNullOrEmpty() ? "token: " + token : userName),
                        Table = "HinhAnh",
                        NoiDung = "Lấy dữ liệu: " + input,
                        GhiChu = "Of database PHR appCode=" + ApplicationCode,
                        Computer = host,
                        Ngay = DateTime.Now
                    };

                    eHRControllerBasic.SaveTrackingAsync(_tracking);
                }
                catch
                { }
                sw.Stop();
                this.Log($"End GetDSCacLanChup '{traceId}'. Total {sw.ElapsedMilliseconds} ms");
            }

            // Reached only after the catch block, since every path inside try returns.
            return output;
        }
    }
}
