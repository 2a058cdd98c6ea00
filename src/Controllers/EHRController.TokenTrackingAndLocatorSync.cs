/*
 * Checks caller tokens against the shared TokenList cache or a remote token service, and serves a
 * personal health record lookup over HTTP. It also has helpers that write request tracking to
 * MongoDB and copy posted rows and a locator record into other EHREntities databases. GetHSSK_CN
 * calls TokenIsValid first and searches the EHR database, then the PHR database. Once the token
 * passes, its finally block tries to write a Tracking record built from the cached token data and
 * from getHost, which combines GetClientIp with a reverse DNS lookup. StartSyncLocator and
 * StartTracking take a CancellationToken and swallow their exceptions. They pause through
 * ProcessCancellation after each failure, cancellation included.
 */
using EHR.DataService;
using Inventec.Core;
using MDB;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using Newtonsoft.Json;
using Spark.Models;
using Spark.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web;
using System.Web.Http;
using Inventec.Token.Core;
using System.Net.NetworkInformation;
using System.ServiceModel.Channels;
using Cda2Fhir.Core.Extension;
using static Hl7.Fhir.Model.OperationOutcome;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Returns true when the token is already cached with an unexpired ExpireTime, or when the
        /// remote token service confirms it. Every failure path ends in false rather than an
        /// exception: empty inputs, an HTTP error, a null Data field, or any exception.
        /// </summary>
        public bool TokenIsValid(string token, string Applicationcode)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var keyToken = Guid.NewGuid().ToString();
            try
            {
                // This throw is caught by the catch below, so an empty token is logged twice and
                // the method returns false to the caller.
                if (token.IsNullOrEmpty())
                {
                    var ex = new Exception("token đang rỗng");
                    this.LogError(ex);
                    throw ex;
                }

                if (Applicationcode.IsNullOrEmpty())
                {
                    var ex = new Exception("Applicationcode không hợp lệ");
                    this.LogError(ex);
                    throw ex;
                }

                // The filter skips entries whose ExpireTime has passed, so an expired token is
                // checked remotely again. Entries are only ever appended to TokenList here, never
                // removed.
                var ExistsToken = TokenList.Where(x => x.TokenCode == token && x.ExpireTime >= DateTime.Now);
                if (ExistsToken == null || ExistsToken.Count() == 0)
                {
                    using (var httpClient = new HttpClient())
                    {
                        this.Log("Start check token '" + keyToken + "' from " + getHost());
                        // The service address comes from Settings.THEDiaChiACS, and the token and
                        // application code travel as request headers, not as query values.
                        httpClient.BaseAddress = new Uri(Settings.THEDiaChiACS);
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        // TimeSpan(0, 0, 1000) is 1000 seconds, so a stalled token service can
                        // hold this request for 16 minutes 40 seconds.
                        httpClient.Timeout = new TimeSpan(0, 0, 1000);
                        httpClient.DefaultRequestHeaders.Add("ApplicationCode", Applicationcode);
                        httpClient.DefaultRequestHeaders.Add("TokenCode", token);

                        // .Result blocks the request thread until the remote call returns or the
                        // timeout above expires.
                        var response = httpClient.GetAsync("api/Token/GetAuthenticated").Result;
                        if (response.IsSuccessStatusCode)
                        {
                            var contentData = response.Content.ReadAsStringAsync().Result;
                            var apiResult = JsonConvert.DeserializeObject<ApiResultObject<TokenData>>(contentData);
                            // A successful status with a null Data payload counts as rejection,
                            // and nothing is cached.
                            if (apiResult.Data != null)
                            {
                                // Later calls with this token are answered from the cache until
                                // the ExpireTime sent back by the service passes.
                                TokenList.Add(apiResult.Data);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A non-success status is only logged; control falls through to the
                            // final return false.
                            this.LogError($"/api/Token/GetAuthenticated with StatusCode:{response.StatusCode}");
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
            }
            finally
            {
                // The finally block runs on the early returns as well, so every check logs its
                // elapsed time under the same keyToken.
                stopWatch.Stop();
                this.Log("Stop check token '" + keyToken + "'. Total:" + stopWatch.ElapsedMilliseconds + " ms");
            }
            return false;
        }

        /// <summary>
        /// Looks up a personal record by registration code or card number. It checks the EHR
        /// database first and the PHR database second, and reports any failure as HTTP 500 with the
        /// exception message.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/GetHSSK_CN")]
        public object GetHSSK_CN(
         [System.Web.Http.FromUri] string token,
         [System.Web.Http.FromUri] string ApplicationCode,
         [System.Web.Http.FromUri] string MaDangKyOrMaThe)
        {
            var key = Guid.NewGuid().ToString();
            // This check sits outside the try, so a rejected token throws a plain exception. No
            // HttpResponseException is built for it and no tracking record is written.
            if (!this.TokenIsValid(token, ApplicationCode))
            {
                var ex = new Exception("token không hợp lệ");
                throw ex;
            }
            try
            {
                var connectionstring = GetConnectionStringEHR();
                if (connectionstring.IsNotNullAndNotEmpty())
                {
                    var stopWatch = new Stopwatch();
                    this.Log("Start GetHSSK_CN: '" + key);
                    stopWatch.Start();
                    using (EHREntities dbContext = new EHREntities(connectionstring))
                    {
                        try
                        {
                            var provider = new HSSKProvider();
                            var result = provider.GetHSSK_CN(dbContext, MaDangKyOrMaThe);
                            // A null result from EHR is the only thing that triggers the PHR
                            // lookup. An exception from EHR goes to the catch below instead.
                            if (result == null)
                            {
                                // Try danh sách trên hệ thống PHR
                                var connectionstringPHR = GetConnectionStringPHR();
                                if (connectionstringPHR.IsNotNullAndNotEmpty())
                                {
                                    using (EHREntities dbContextPHR = new EHREntities(connectionstringPHR))
                                    {
                                        try
                                        {
                                            // The PHR result is returned as is, so a record found
                                            // in neither database comes back as null.
                                            result = provider.GetHSSK_CN(dbContextPHR, MaDangKyOrMaThe);
                                            return result;
                                        }
                                        catch (Exception e)
                                        {
                                            // This exception is caught again by the EHR catch
                                            // below, so the client sees the EHR prefix placed
                                            // before the PHR prefix and the original message.
                                            var ex = new Exception("Lỗi phát sinh trên db PHR:\n" + e.Message);
                                            this.LogError(ex);
                                            throw ex;
                                        }
                                    }
                                }
                                else
                                {
                                    // A missing PHR configuration is likewise re-wrapped by the
                                    // EHR catch and reported with the EHR prefix.
                                    var ex = new Exception("Chưa cấu hình hệ thống PHR");
                                    this.LogError(ex);
                                    throw ex;
                                }
                            }
                            else
                            {
                                return result;
                            }
                        }
                        catch (Exception e)
                        {
                            var ex = new Exception("Lỗi phát sinh trên db EHR:\n" + e.Message);
                            this.LogError(ex);
                            throw ex;
                        }
                        finally
                        {
                            // Runs for the successful returns and for the exceptions alike, so the
                            // timing log is written either way.
                            stopWatch.Stop();
                            this.Log("Stop GetHSSK_CN:'" + key + "'. Total " + stopWatch.ElapsedMilliseconds + " ms");
                        }
                    }
                }
                else
                {
                    var ex = new Exception("Chưa cấu hình hệ thống EHR");
                    this.LogError(ex);
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Every failure after the token check reaches the client as 500
                // InternalServerError carrying the innermost wrapped message.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }
            finally
            {
                // Once the token has passed, this block runs on success and on failure, so every
                // such lookup attempt is tracked.
                string user = "";
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        // The lookup matches on TokenCode alone and ignores ExpireTime. The first
                        // cached entry for the token supplies the user recorded in tracking.
                        var tokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tokenData != null)
                        {
                            user = JsonConvert.SerializeObject(tokenData);
                        }
                    }
                    catch { }
                }
                try
                {
                    var tracking = new Tracking()
                    {
                        User = user.IsNullOrEmpty() ? "token: " + token : user,
                        Computer = getHost(),
                        GhiChu = "host:" + EHRHost + ";db:" + EHRDatabase + ";ApplicationCode:" + ApplicationCode,
                        NoiDung = "GetHSSK_CN from " + MaDangKyOrMaThe,
                        Ngay = DateTime.Now,
                        Key = key
                    };

                    // Any exception here is swallowed so that tracking can never change the
                    // response already decided above.
                    SaveTrackingAsync(tracking);
                }
                catch { }
            }
            return false;
        }

        public String getHost()
        {
            try
            {
                var ip = this.GetClientIp();
                IPAddress address = IPAddress.Parse(ip);
                // A reverse lookup that fails throws, and the catch returns an empty string, so
                // the IP is dropped along with the host name.
                IPHostEntry hostEntry = Dns.GetHostEntry(address);
                var ipString = address == null ? "" : address.ToString();
                return "IP:" + ipString + ";" + "Host:" + hostEntry?.HostName;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Tries the address sources in a fixed order and returns the first one found. It falls
        /// back to the controller's own Request when no message is passed.
        /// </summary>
        private string GetClientIp(HttpRequestMessage request = null)
        {
            request = request ?? Request;

            // context is read without a null check, so a missing HttpContext throws on the next
            // line. getHost's catch turns that into an empty result.
            HttpContext context = HttpContext.Current;

            // The address of the connection itself: an X-Forwarded-For header is whatever the
            // client sets.
            string ipAddress = context.Request.ServerVariables["REMOTE_ADDR"];
            if (ipAddress.IsNotNullAndNotEmpty())
            {
                return ipAddress;
            }
            // Web-hosted requests carry the ASP.NET context under the MS_HttpContext property.
            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                return ((HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.UserHostAddress;
            }
            // Self-hosted requests carry the remote endpoint under this WCF message property
            // instead.
            if (request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                RemoteEndpointMessageProperty prop = (RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessageProperty.Name];
                return prop.Address;
            }
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Request.UserHostAddress;
            }

            return "";
        }

        /// <summary>
        /// Writes one Tracking document into the "Tracking" collection of the HL7 database. Insert
        /// is called directly, so the caller waits for it to finish. Every failure is logged and
        /// none is thrown.
        /// </summary>
        public void SaveTrackingAsync(Tracking tracking)
        {
            if (tracking != null)
            {
                var stopWatch = new Stopwatch();
                var key = Guid.NewGuid().ToString();
                try
                {
                    this.Log("Start tracking " + key);
                    stopWatch.Start();
                    // A null database means tracking is not configured; the record is logged as an
                    // error and dropped.
                    var db = GetDatabaseHL7();
                    if (db != null)
                    {
                        var collection = db.GetCollection<Tracking>("Tracking");
                        // Overwriting Key makes the stored document match the Start and Stop log
                        // lines written under this same key.
                        tracking.Key = key;
                        collection.Insert(tracking);
                    }
                    else
                    {
                        this.LogError("Chưa cấu hình server tracking.");
                    }
                }
                catch (Exception ex)
                {
                    // The whole record is serialized into the error log, so nothing is lost when
                    // the insert fails.
                    this.LogError("Không lưu được tracking.\n" + JsonConvert.SerializeObject(tracking) +
                        "\n" + ex.ToString());
                }
                finally
                {
                    stopWatch.Stop();
                    this.Log("Stop tracking '" + key + "'. Total " + stopWatch.ElapsedMilliseconds + " ms");
                }
            }
            else
            {
                this.LogError("tracking is null");
            }
        }

        /// <summary>
        /// Updates the locator in the PHR database, then bulk-adds the rows in data to the HPHR
        /// database. Failures and cancellation are logged after a ProcessCancellation pause and
        /// never reach the caller.
        /// </summary>
        private void StartSyncLocator(
            IList data,
            locator locate,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Locator errors are handled inside SyncLocator, so they do not stop the row copy.
                // A cancellation here, however, jumps to the outer catch and skips the rows
                // entirely.
                if (locate != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    SyncLocator(locate);
                }

                if (data != null && data.Count > 0)
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // The copy adds rows of its own: the save beside it keeps the posted rows and their keys.
                        var rows = (IList)Activator.CreateInstance(data.GetType());
                        // MemberwiseClone makes a shallow copy: value fields and strings are
                        // duplicated, but referenced objects and navigation collections are still
                        // shared with the posted rows.
                        foreach (var row in data) rows.Add(typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(row, null));
                        data = rows;
                        // The connection string is looked up once and then kept in
                        // ConnectionStringHPHR for later calls.
                        if (ConnectionStringHPHR.IsNullOrEmpty())
                        {
                            ConnectionStringHPHR = GetConnectionStringHPHR();
                        }

                        if (ConnectionStringHPHR.IsNotNullAndNotEmpty())
                        {
                            using (EHREntities dbContext = new EHREntities(ConnectionStringHPHR))
                            {
                                // Dispatch uses the concrete list type, so only a List<T> of one
                                // of the entity types below adds anything. Any other IList adds no
                                // rows, and SaveChanges then has nothing to write.
                                if (data is List<HSSK_CN>)
                                {
                                    foreach (var row in data as List<HSSK_CN>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_CN.Add(row);
                                    }
                                }
                                else if (data is List<HSSK_TT_LUC_SINH>)
                                {
                                    foreach (var row in data as List<HSSK_TT_LUC_SINH>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_TT_LUC_SINH.Add(row);
                                    }
                                }
                                else if (data is List<HSSK_YTSK>)
                                {
                                    foreach (var row in data as List<HSSK_YTSK>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_YTSK.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_DIUNG>)
                                {
                                    foreach (var row in data as List<HSSK_DIUNG>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_DIUNG.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_BENHTAT>)
                                {
                                    foreach (var row in data as List<HSSK_BENHTAT>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_BENHTAT.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_KTAT>)
                                {
                                    foreach (var row in data as List<HSSK_KTAT>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_KTAT.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_PTHUAT>)
                                {
                                    foreach (var row in data as List<HSSK_PTHUAT>)
                                    {
                                        dbContext.HSSK_PTHUAT.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_DIUNG_GD>)
                                {
                                    foreach (var row in data as List<HSSK_DIUNG_GD>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_DIUNG_GD.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_BENHTAT_GD>)
                                {
                                    foreach (var row in data as List<HSSK_BENHTAT_GD>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_BENHTAT_GD.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_SKSS>)
                                {
                                    foreach (var row in data as List<HSSK_SKSS>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_SKSS.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_VANDE_KHAC>)
                                {
                                    foreach (var row in data as List<HSSK_VANDE_KHAC>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_VANDE_KHAC.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_BHYT>)
                                {
                                    foreach (var row in data as List<HSSK_BHYT>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_BHYT.Add(row);
                                    }
                                }

                                else if (data is List<HSSK_TIEM_CHUNG>)
                                {
                                    foreach (var row in data as List<HSSK_TIEM_CHUNG>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_TIEM_CHUNG.Add(row);
                                    }
                                }
                                else if (data is List<HSSK_TCHUNG_UVAN>)
                                {
                                    foreach (var row in data as List<HSSK_TCHUNG_UVAN>)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                        dbContext.HSSK_TCHUNG_UVAN.Add(row);
                                    }
                                }
                                // All added rows are written in one SaveChanges call. A
                                // cancellation before this point discards every added row when the
                                // context is disposed.
                                try
                                {
                                    dbContext.SaveChanges();
                                }
                                catch (Exception ex)
                                {
                                    // A failed save is only logged, after a 10-second pause, and
                                    // the posted rows are not retried.
                                    ProcessCancellation();
                                    this.LogError(ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch also receives the OperationCanceledException from the row
                        // loops. It also receives failures from copying the list, such as a
                        // collection type with no parameterless constructor.
                        ProcessCancellation();
                        this.LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by a cancellation before or during the locator step, which pauses and
                // then logs it as an error.
                ProcessCancellation();
                this.LogError(ex);
            }
        }

        /// <summary>
        /// Upserts one locator row in the PHR database, keyed on hssk_id, matinhthanh and
        /// matinhthanhhokhau. Every error is logged and swallowed.
        /// </summary>
        private void SyncLocator(locator locate)
        {
            if (locate != null)
            {
                var connectionString = GetConnectionStringPHR();
                if (connectionString.IsNotNullAndNotEmpty())
                {
                    using (EHREntities dbContext = new EHREntities(connectionString))
                    {
                        try
                        {
                            // Two records that differ in either province field are separate rows
                            // even when their hssk_id is the same.
                            var exist = dbContext.locators.Where(x => x.hssk_id == locate.hssk_id.ToString() &&
                                         x.matinhthanh == locate.matinhthanh && x.matinhthanhhokhau == locate.matinhthanhhokhau).FirstOrDefault();
                            if (exist == null)
                            {
                                exist = new locator()
                                {
                                    hssk_id = locate.hssk_id,
                                    hoten = locate.hoten,
                                    ngaysinh = locate.ngaysinh,
                                    gioitinh = locate.gioitinh,
                                    cos_mathe = locate.cos_mathe,
                                    cos_mathe_dangky = locate.cos_mathe_dangky,
                                    mahssk_cn = locate.mahssk_cn,
                                    socmnd = locate.socmnd,
                                    sodienthoai = locate.sodienthoai,
                                    sobhyt = locate.sobhyt,
                                    matinhthanh = locate.matinhthanh,
                                    matinhthanhhokhau = locate.matinhthanhhokhau
                                };

                                dbContext.locators.Add(exist);
                            }
                            else
                            {
                                // The matching row keeps its three key fields; only the
                                // descriptive and identifying fields are overwritten from locate.
                                exist.hoten = locate.hoten;
                                exist.ngaysinh = locate.ngaysinh;
                                exist.gioitinh = locate.gioitinh;
                                exist.cos_mathe = locate.cos_mathe;
                                exist.cos_mathe_dangky = locate.cos_mathe_dangky;
                                exist.mahssk_cn = locate.mahssk_cn;
                                exist.socmnd = locate.socmnd;
                                exist.sodienthoai = locate.sodienthoai;
                                exist.sobhyt = locate.sobhyt;
                            }

                            // A single SaveChanges covers both the insert and the update branch.
                            dbContext.SaveChanges();
                        }
                        catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                        {
                            // Entity Framework validation details sit inside
                            // EntityValidationErrors rather than in the exception message. The
                            // stack trace, each failing entry and each message are joined onto
                            // separate lines for the log.
                            string err = dbEx.StackTrace + Environment.NewLine;
                            foreach (var validationErrors in dbEx.EntityValidationErrors)
                            {
                                err += validationErrors + Environment.NewLine;

                                foreach (var validationError in validationErrors.ValidationErrors)
                                {
                                    err += validationError.ErrorMessage + Environment.NewLine;
                                }
                            }

                            this.LogError(err);
                        }
                        catch (Exception ex)
                        {
                            this.LogError(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves one tracking record unless cancellation was already requested, then holds the
        /// thread for 1 second. SaveTrackingAsync handles its own errors, so mostly cancellation
        /// reaches this catch.
        /// </summary>
        private void StartTracking(
            Tracking data,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                SaveTrackingAsync(data);
                // The one-second sleep runs after every successful save and adds to the time each
                // call blocks.
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                ProcessCancellation();
                this.LogError(ex);
            }
        }

        /// <summary>
        /// Blocks the calling thread for 10000 ms (10 seconds). Every catch in the sync and
        /// tracking helpers calls it before logging, so each failure also delays its caller by that
        /// much.
        /// </summary>
        private void ProcessCancellation()
        {
            Thread.Sleep(10000);
        }
    }
}
