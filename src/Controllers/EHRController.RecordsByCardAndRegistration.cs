/*
 * Serves HTTP GET endpoints that return a patient's health-record data, each guarded by
 * TokenIsValid on a token and application code. The card-number endpoint reads a FHIR Patient
 * through _fhirService and then runs one identifier search across six resource types to fill an
 * EHRData. The visit endpoints strip an optional "authority^^^id" wrapper and pass the bare ID and
 * authority to two-argument overloads. The registration-code endpoints gather records from one or
 * more EHREntities databases. Several of them write a Tracking entry in a finally block, so a call
 * that passed the token check is recorded whether it returns or throws.
 */
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Hl7.Fhir.Model;
using Spark.Service;
using Spark.Engine.Extensions;
using Hl7.Fhir.Rest;
using Spark.Engine.Core;
using MDB;
using EHR.DataService;
using static EHR.DataService.HSSKProvider;
using Spark.Engine.Utility;
using Cda2Fhir.Core.Extension;
using Inventec.Token.Core;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        #region ThongTinBenhNhan

        /// <summary>
        /// The card number is checked before the token. An empty card number is logged and answered
        /// with 400, and an invalid token gets 400 without logging. If the Patient read is not OK,
        /// data stays null and the reply is 200 with a null body. Any exception is logged and
        /// answered with 500, built from HttpError(ex, false), which leaves out exception detail.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetChiPhiByMaTheKhamChuaBenh")]
        [ResponseType(typeof(EHRData))]
        public HttpResponseMessage GetChiPhiByMaTheKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTheKhamChuaBenh)
        {
            EHRData data = null;
            try
            {
                if (MaTheKhamChuaBenh.IsNullOrEmpty())
                {
                    var errDesc = new Exception("Số thẻ khám chữa bệnh đang rỗng");
                    this.LogError(errDesc);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, errDesc);
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var errDesc = new Exception("token không hợp lệ");
                    return Request.CreateResponse(HttpStatusCode.BadRequest, errDesc);
                }
                // Carries the request's conditional headers into the Patient read.
                ConditionalHeaderParameters condition = new ConditionalHeaderParameters(Request);
                Key key = Key.Create("Patient", MaTheKhamChuaBenh);
                FhirResponse response = _fhirService.Read(key, condition);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    data = new EHRData();
                    Patient patient = response.Resource as Patient;
                    data.Patient = patient;

                    // When the "start" parameter is absent or the parser yields null, paging
                    // starts at 0. The same offset is reused for all six searches below.
                    var startParam = Request.GetParameter("start");
                    int start = FhirParameterParser.ParseIntParameter(startParam) ?? 0;

                    var uriParamList = new List<Tuple<string, string>>();
                    uriParamList.Add(new Tuple<string, string>("identifier", MaTheKhamChuaBenh));
                    // One SearchParams, identifier = card number, is built once and shared by
                    // every resource search that follows.
                    SearchParams searchParams = SearchParams.FromUriParamList(uriParamList);
                    // Each search reuses response. A non-OK status or a non-Bundle resource leaves
                    // only that EHRData list null, and the remaining searches still run.
                    response = _fhirService.Search("InsurancePlan", searchParams, start);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Bundle group = response.Resource as Bundle;
                        if (group != null)
                        {
                            // Because of the "as" cast, an entry of another resource type becomes
                            // a null element, so the list length always equals the entry count.
                            var insurances = group.Entry.Select(x => x.Resource as InsurancePlan).ToList();
                            data.Insurances = insurances;
                        }
                    }
                    response = _fhirService.Search("MedicationStatement", searchParams, start);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Bundle group = response.Resource as Bundle;
                        if (group != null)
                        {
                            var MedicationStatements = group.Entry.Select(x => x.Resource as MedicationStatement).ToList();
                            data.MedicationStatements = MedicationStatements;
                        }
                    }
                    response = _fhirService.Search("Observation", searchParams, start);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Bundle group = response.Resource as Bundle;
                        if (group != null)
                        {
                            var Observations = group.Entry.Select(x => x.Resource as Observation).ToList();
                            data.Observations = Observations;
                        }
                    }
                    response = _fhirService.Search("Condition", searchParams, start);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Bundle group = response.Resource as Bundle;
                        if (group != null)
                        {
                            var Conditions = group.Entry.Select(x => x.Resource as Condition).ToList();
                            data.Conditions = Conditions;
                        }
                    }
                    response = _fhirService.Search("ServiceRequest", searchParams, start);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Bundle group = response.Resource as Bundle;
                        if (group != null)
                        {
                            var ServiceRequests = group.Entry.Select(x => x.Resource as ServiceRequest).ToList();
                            data.ServiceRequests = ServiceRequests;
                        }
                    }
                    response = _fhirService.Search("MedicationRequest", searchParams, start);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Bundle group = response.Resource as Bundle;
                        if (group != null)
                        {
                            var MedicationRequests = group.Entry.Select(x => x.Resource as MedicationRequest).ToList();
                            data.MedicationRequests = MedicationRequests;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, new HttpError(ex, false));
            }
            return Request.CreateResponse(HttpStatusCode.OK, data);
        }

        /// <summary>
        /// An invalid token is logged and the method returns null without throwing. Because that
        /// check sits before the try, no Tracking entry is written for it.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetChiPhiByIDDotKhamChuaBenh")]
        public ChiPhiBenhNhan GetChiPhiByIDDotKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string IDDotKhamChuaBenh)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                var errDesc = new Exception("token không hợp lệ");
                this.LogError(errDesc);
                return null;
            }
            try
            {
                var assigningAuthority = "";
                // The ID is split only when it contains "^^^". For example, "^^BV01^^^12345^^" is
                // trimmed to "BV01^^^12345" and split into authority "BV01" and ID "12345".
                // "^^^123" trims to "123", a single piece, so the ID is "123" and the authority
                // stays empty. "A^^^^B" splits into "A" and "^B", and the inner Trim yields "B".
                if (IDDotKhamChuaBenh.Contains("^^^"))
                {
                    IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('^');
                    string[] tmps = IDDotKhamChuaBenh.Split(new string[] { "^^^" }, StringSplitOptions.None);
                    if (tmps.Length > 1)
                    {
                        assigningAuthority = tmps[0]?.Trim('^');
                        IDDotKhamChuaBenh = tmps[1]?.Trim('^');
                    }
                    else if (tmps.Length > 0)
                    {
                        IDDotKhamChuaBenh = tmps[0]?.Trim('^');
                    }


                }
                // Passes the bare ID and the authority, which is empty when there was no "^^^", to
                // the two-argument overload.
                var resultData = GetChiPhiByIDDotKhamChuaBenh(IDDotKhamChuaBenh, assigningAuthority);

                return resultData;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }
            finally
            {
                // Runs after both a return and an exception. The user is the serialized TokenList
                // entry whose TokenCode matches the token, falling back to "token: " plus the
                // token. Lookup and serialization errors are swallowed so that auditing cannot
                // replace the method's result or exception.
                var user = "";

                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        var tmp = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tmp != null)
                        {
                            user = Newtonsoft.Json.JsonConvert.SerializeObject(tmp);
                        }
                    }
                    catch { }
                }
                try
                {
                    // NoiDung records IDDotKhamChuaBenh after parsing, because the parameter was
                    // reassigned above. Ngay is local server time.
                    var trackingInfo = new Tracking()
                    {
                        User = user.IsNullOrEmpty() ? "token: " + token : user,
                        Computer = getHost(),
                        NoiDung = $"GetChiPhiByIDDotKhamChuaBenh from {IDDotKhamChuaBenh}",
                        Ngay = DateTime.Now,
                        GhiChu = "ApplicationCode:" + ApplicationCode
                    };
                    // SaveTrackingAsync writes the record before it returns, and logs its own
                    // failures.
                    SaveTrackingAsync(trackingInfo);
                }
                catch
                {
                }

            }

        }
        [HttpGet]
        [Route("api/EHR/GetKQCLSByIDDotKhamChuaBenh")]
        public List<KetQuaCLS> GetKQCLSByIDDotKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string IDDotKhamChuaBenh)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                var errDesc = new Exception("token không hợp lệ");
                // The token check sits outside the try, so this exception reaches the caller
                // unlogged. An empty ID, by contrast, is logged by the catch below.
                throw errDesc;
            }
            try
            {
                if (IDDotKhamChuaBenh.IsNullOrEmpty())
                {
                    var errDesc = new Exception("ID đợt khám chữa bệnh đang rỗng");
                    throw errDesc;
                }
                string assigningAuthority = "";
                // Uses the same "^^^" parsing as the cost endpoint, so "^^^X" yields ID "X" with
                // an empty authority.
                if (IDDotKhamChuaBenh.Contains("^^^"))
                {
                    IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('^');
                    string[] tmps = IDDotKhamChuaBenh.Split(new string[] { "^^^" }, StringSplitOptions.None);
                    if (tmps.Length > 1)
                    {
                        assigningAuthority = tmps[0]?.Trim('^');
                        IDDotKhamChuaBenh = tmps[1]?.Trim('^');
                    }
                    else if (tmps.Length > 0)
                    {
                        IDDotKhamChuaBenh = tmps[0]?.Trim('^');
                    }

                }
                var resultData = GetKQCLSByIDDotKhamChuaBenh(IDDotKhamChuaBenh, assigningAuthority);
                return resultData;

            }
            catch (Exception ex)
            {
                // Any failure, including an empty ID, is logged and answered with 500 and its
                // message.
                this.LogError(ex);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }
            return null;
        }
        /// <summary>
        /// Unlike GetKQCLSByIDDotKhamChuaBenh, an invalid token is logged before it is thrown. An
        /// empty ID and any downstream failure become a 500 carrying the exception message. No
        /// Tracking entry is written.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetPTTTByIDDotKhamChuaBenh")]
        public List<KetQuaCLS> GetPTTTByIDDotKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string IDDotKhamChuaBenh)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                var errDesc = new Exception("token không hợp lệ");
                this.LogError(errDesc);
                throw errDesc;
            }
            try
            {
                if (IDDotKhamChuaBenh.IsNullOrEmpty())
                {
                    var errDesc = new Exception("ID đợt khám chữa bệnh đang rỗng");
                    throw errDesc;
                }
                // The same "^^^" split applies: the piece before it is the authority, and the
                // piece after it, trimmed of '^', is the ID.
                string assigningAuthority = "";
                if (IDDotKhamChuaBenh.Contains("^^^"))
                {
                    IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('^');
                    string[] tmps = IDDotKhamChuaBenh.Split(new string[] { "^^^" }, StringSplitOptions.None);
                    if (tmps.Length > 1)
                    {
                        assigningAuthority = tmps[0]?.Trim('^');
                        IDDotKhamChuaBenh = tmps[1]?.Trim('^');
                    }
                    else if (tmps.Length > 0)
                    {
                        IDDotKhamChuaBenh = tmps[0]?.Trim('^');
                    }
                }
                var resultData = GetPTTTByIDDotKhamChuaBenh(IDDotKhamChuaBenh, assigningAuthority);
                return resultData;

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }
            return null;
        }

        /// <summary>
        /// An empty registration code throws before the try, so neither a Start nor a Stop log line
        /// is written for it. The requestId pairs the Start and Stop lines of one call. The result
        /// is a list holding one merged record, or null when nothing was found.
        /// </summary>
        internal List<HSSKProvider.HoSo831> GetDSHoSo831ByMaDangKy(string MaDangKy, string MaTinhThanhSoYTe = null)
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var requestId = Guid.NewGuid().ToString();
            if (MaDangKy.IsNullOrEmpty())
            {
                var errDesc = new Exception("Mã đăng ký đang rỗng");
                this.LogError(errDesc);
                throw errDesc;
            }
            try
            {
                this.Log("Start GetDSHoSo831ByMaDangKy: '" + requestId + "'");

                HSSKProvider hsskProvider = new HSSKProvider();
                // When GetDB yields null, a single EHR database chosen by MaTinhThanhSoYTe is used
                // instead. On that path the provider's list is returned as is, without the merge
                // below, and the context is disposed by the using block. A non-null but empty list
                // goes straight to the merge and ends in null.
                List<EHR.DataService.EHREntities> contexts = GetDB(MaDangKy);
                if (contexts == null)
                {
                    var connectionString = GetConnectionStringEHR(MaTinhThanhSoYTe);
                    if (connectionString.IsNotNullAndNotEmpty())
                    {
                        using (EHR.DataService.EHREntities ctx = new EHR.DataService.EHREntities(connectionString))
                        {
                            var hoso = hsskProvider.GetHoSo831ByMaDangKy(ctx, MaDangKy, false, false);
                            return hoso;
                        }

                    }
                    else
                    {
                        var errDesc = new Exception("Chưa cấu hình db PHR");
                        this.LogError(errDesc);
                        throw errDesc;
                    }
                }

                List<HoSo831> hoSo831 = new List<HoSo831>();
                
                // Records are de-duplicated by MA_HSSKCN across databases, so for a repeated
                // MA_HSSKCN the copy from the earliest context in the list is kept.
                foreach (var ctx in contexts)
                {
                    var dtohoso = hsskProvider.GetHoSo831ByMaDangKy(ctx, MaDangKy, false, true);
                    if (dtohoso != null && dtohoso.Count > 0)
                    {
                        foreach (var temp in dtohoso)
                        {
                            if (hoSo831.Where(s => s.ThongTinHanhChinh.MA_HSSKCN == temp.ThongTinHanhChinh.MA_HSSKCN).Count()==0)
                            {
                                hoSo831.Add(temp);
                            }
                        }
                    }
                }
                HSSKProvider.HoSo831 hoSo = null;
                // The most recently updated record becomes the base, and the treatment and lab
                // lists of every older record are appended to it. For example, with records
                // updated at T3 > T2 > T1, the result is T3's record holding T3's, then T2's, then
                // T1's entries. Ties keep their discovery order. The base object itself is
                // mutated.
                var resultList = hoSo831.OrderByDescending(s => s.ThongTinHanhChinh.NgayCapNhat).ToList();
                foreach (var obj in resultList)
                {
                    if (hoSo == null)
                    {
                        hoSo = obj;
                    }
                    else
                    {
                        hoSo.ThongTinDieuTri.AddRange(obj.ThongTinDieuTri);
                        hoSo.KetQuaCanLamSang.AddRange(obj.KetQuaCanLamSang);
                    }
                }
                // The list is reused to hold at most one merged record. Null, not an empty list,
                // is returned when nothing was found.
                hoSo831.Clear();
                if (hoSo != null)
                {
                    hoSo831.Add(hoSo);
                }
                if (hoSo831.Count > 0)
                {
                    return hoSo831;
                }

            }
            finally
            {
                // The elapsed time is logged even when a lookup throws.
                sw.Stop();
                this.Log("Stop GetDSHoSo831ByMaDangKy: '" + requestId + "'. Total " + sw.ElapsedMilliseconds.ToString() + " ms");
            }

            return null;
        }

        /// <summary>
        /// This method is private, so Web API does not select it as an action despite the shared
        /// route. It forwards the code with no token check.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetHoSo831ByMaDangKy")]
        private object GetHoSo831ByMaDangKy([FromUri] string MaDangKy)
        {
            try
            {
                return GetDSHoSo831ByMaDangKy(MaDangKy);

            }
            catch (Exception ex)
            {
                throw ex;

            }
        }
        /// <summary>
        /// The token check is outside the try, so a rejected call writes no Tracking entry.
        /// MaTinhThanhSoYTe is not supplied, so any single-database fallback uses the null key.
        /// Exceptions propagate unchanged once tracking has run.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetHoSo831ByMaDangKy")]
        public object GetHoSo831ByMaDangKy([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaDangKy)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                var errDesc = new Exception("token không hợp lệ");
                this.LogError(errDesc);
                throw errDesc;
            }

            try
            {
                return GetDSHoSo831ByMaDangKy(MaDangKy);

            }
            finally
            {
                var user = "";
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        var tmp = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tmp != null)
                        {
                            user = Newtonsoft.Json.JsonConvert.SerializeObject(tmp);
                        }
                    }
                    catch { }
                }
                try
                {
                    var trackingInfo = new Tracking()
                    {
                        User = user.IsNullOrEmpty() ? "token: " + token : user,
                        Computer = getHost(),
                        NoiDung = $"GetHoSo831ByMaDangKy from {MaDangKy}",
                        GhiChu = "ApplicationCode: " + ApplicationCode,
                        Ngay = DateTime.Now
                    };
                    SaveTrackingAsync(trackingInfo);
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Being internal, this method is not exposed as a Web API action. It reads first from the
        /// PHR database and then from the EHR database. An empty code throws before the try and
        /// writes no log.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetPHRByMaDangKy")]
        internal object GetPHRByMaDangKy([FromUri] string MaDangKy)
        {
            if (MaDangKy.IsNullOrEmpty())
            {
                this.LogError("MaDangKy is null");
                throw new Exception("MaDangKy is null");
            }
           var requestId = Guid.NewGuid().ToString();
            var sw = new System.Diagnostics.Stopwatch();
            // The stopwatch starts only after the PHR configuration check. A missing PHR
            // configuration therefore produces a Stop line reporting 0 ms and no Start line.
            try
            {
                var connectionString = GetConnectionStringPHR(null);
                if (connectionString.IsNotNullAndNotEmpty())
                {
                    this.Log("Start GetPHRByMaDangKy: '" + requestId + "'");
                    sw.Start();


                    using (EHR.DataService.EHREntities ctx = new EHR.DataService.EHREntities(connectionString))
                    {
                        HSSKProvider hsskProvider = new HSSKProvider();
                        List<string> listHSSK = null;
                        HSSK_CN hssk_cn = null;
                        // The PHR database is consulted first. The EHR database below supplies the
                        // HSSK_CN only when the PHR lookup returned null.
                        hssk_cn = hsskProvider.GetHSSK_CN(ctx, MaDangKy, null);
                        listHSSK = hsskProvider.GetListHSSKID(ctx, MaDangKy);
                        var connectionStringEHR = GetConnectionStringEHR(null);

                        if (connectionStringEHR.IsNotNullAndNotEmpty())
                        {
                            using (EHR.DataService.EHREntities ctxEHR = new EHR.DataService.EHREntities(connectionStringEHR))
                            {
                                if (hssk_cn == null)
                                {
                                    hssk_cn = hsskProvider.GetHSSK_CN(ctxEHR, MaDangKy, null);
                                }
                                // The EHR IDs are appended after the PHR IDs without
                                // de-duplication.
                                var listHSSKEHR = hsskProvider.GetListHSSKID(ctxEHR, MaDangKy);
                                if (listHSSKEHR != null && listHSSKEHR.Count > 0)
                                {
                                    if (listHSSK == null)
                                    {
                                        listHSSK = new List<string>();
                                    }

                                    listHSSK.AddRange(listHSSKEHR);
                                }
                            }
                        }
                        else
                        {
                            // A missing EHR configuration throws even when the PHR database
                            // already returned data.
                            var errDesc = new Exception("Chưa cấu hình db EHR");
                            this.LogError(errDesc);
                            throw errDesc;
                        }

                        // All three conditions must hold. Otherwise the method falls through and
                        // returns null.
                        if (listHSSK != null && listHSSK.Count > 0 && hssk_cn != null)
                        {
                            var data = new List<HoSo831>();

                            // The record is built from the PHR context ctx with the combined ID
                            // list, after the EHR context has been disposed. A null result still
                            // returns an empty list, not null.
                            var hoso831 = hsskProvider.GetHoSo831(ctx, hssk_cn, listHSSK, false, false);
                            if (hoso831 != null)
                            {
                                data.Add(hoso831);
                            }
                            return data;
                        }

                    }

                }
                else
                {
                    var errDesc = new Exception("Chưa cấu hình db PHR");
                    this.LogError(errDesc);
                    throw errDesc;
                }
            }
            finally
            {
                sw.Stop();
                this.Log("Stop GetPHRByMaDangKy: '" + requestId + "'. Total: " + sw.ElapsedMilliseconds.ToString() + " ms");
            }

            return null;
        }
        /// <summary>
        /// Same guard and tracking pattern as the other registration-code endpoint. Here the
        /// rejection message names the ApplicationCode.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetPHRByMaDangKy")]
        public object GetPHRByMaDangKy([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaDangKy)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                var errDesc = new Exception($"token ApplicationCode:'{ApplicationCode}' không hợp lệ");
                this.LogError(errDesc);
                throw errDesc;
            }
           
            try
            {
                return GetPHRByMaDangKy(MaDangKy);
                
            }
            finally
            {
                var user = "";
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        // Matches the TokenList entry on TokenCode. A missing entry leaves user
                        // empty, so the raw token is recorded instead.
                        var tmp = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tmp != null)
                        {
                            user = Newtonsoft.Json.JsonConvert.SerializeObject(tmp);
                        }
                    }
                    catch { }
                }
                // Wrapped in its own empty catch so a tracking failure cannot mask the PHR result
                // or its exception.
                try
                {
                    var trackingInfo = new Tracking()
                    {
                        User = user.IsNullOrEmpty() ? "token: " + token : user,
                        Computer = getHost(),
                        NoiDung = $"GetPHRByMaDangKy from {MaDangKy}",
                        GhiChu = "ApplicationCode: " + ApplicationCode,
                        Ngay = DateTime.Now
                    };
                    SaveTrackingAsync(trackingInfo);
                }
                catch
                {
                }

            }
        
        }
        #endregion
    }
}
