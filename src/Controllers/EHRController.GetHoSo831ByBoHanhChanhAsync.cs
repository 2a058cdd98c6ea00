/*
 * Answers a POST of search criteria with a combined record for the newest matching entry in a
 * per-province EHR database, wrapped in an Output envelope. The request must first pass four
 * guards in order: the token against ApplicationCode, a non-empty MaTinhThanhSoYTe, a non-null
 * body, and body.IsValid(). Each failing guard is logged and answered with Success false.
 * Otherwise GetConnectionStringEHR maps the province code to a connection string, and an
 * EHREntities context is opened on it. HSSKProvider.GetHSSK_CN then finds candidate rows, and
 * GetHoSo831 builds the result from the newest row plus the ids of all the rows. Once past the
 * guards, the finally block logs the elapsed time and saves a tracking entry on every outcome.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using Inventec.Token.Core;
using MDB;
using MedilinkHL7.SDK;
using Newtonsoft.Json;

namespace Spark.Controllers
{
    public partial class EHRController : System.Web.Http.ApiController
    {
        [HttpPost]
        [Route("api/EHR/GetHoSo831ByBoHanhChanhAsync")]
        [ResponseType(typeof(Output))]
        public async Task<HttpResponseMessage> GetHoSo831ByBoHanhChanhAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] EHR.DataService.BoHanhChanhTimKiem BoHanhChinhTimKiem)
        {
            // Each guard returns before the timer starts and before the try block, so these
            // rejections are neither timed nor recorded in tracking.
            if (!this.TokenIsValid(token, ApplicationCode))
            {
                Exception exception = new Exception("token '" + token + "' không hợp lệ");
                this.LogError(exception, 6788, "GetHoSo831ByBoHanhChanhAsync");
                Output ot = new Output { Error = exception, Message = "token '" + token + "' không hợp lệ", Success = false, Data = null };
                return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.NonAuthoritativeInformation, ot));
            }
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                Exception exception = new Exception("MaTinhThanhSoYTe đang rỗng");
                this.LogError(exception, 6801, "GetHoSo831ByBoHanhChanhAsync");
                Output ot = new Output { Error = exception, Message = "MaTinhThanhSoYTe đang rỗng", Success = false, Data = null };
                return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.BadRequest, ot));
            }
            if (BoHanhChinhTimKiem == null)
            {
                Exception exception = new Exception("Thông tin tìm kiếm đang rỗng");
                this.LogError(exception, 6814, "GetHoSo831ByBoHanhChanhAsync");
                Output ot = new Output { Error = exception, Message = "Thông tin tìm kiếm đang rỗng", Success = false, Data = null };
                return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.BadRequest, ot));
            }
            if (!BoHanhChinhTimKiem.IsValid())
            {
                Exception exception = new Exception("Thông tin tìm kiếm không hợp lệ");
                this.LogError(exception, 6827, "GetHoSo831ByBoHanhChanhAsync");
                // The rejected criteria are also logged as JSON so the invalid body can be
                // inspected afterwards.
                this.LogError(JsonConvert.SerializeObject(BoHanhChinhTimKiem), "", 6828, "GetHoSo831ByBoHanhChanhAsync");
                Output ot = new Output { Error = exception, Message = "Thông tin tìm kiếm không hợp lệ", Success = false, Data = null };
                return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.BadRequest, ot));
            }

            Stopwatch TotalTimer = new Stopwatch();
            TotalTimer.Start();
            // processingId ties the start and stop log lines of one call together when concurrent
            // requests interleave in the log.
            string processingId = Guid.NewGuid().ToString();

            try
            {
                this.Log("Start GetHoSo831ByBoHanhChanh: '" + processingId + "'", 6843, "GetHoSo831ByBoHanhChanhAsync");

                var hSSKProvider = new HSSKProvider();
                string connectionString = this.GetConnectionStringEHR(MaTinhThanhSoYTe);
                // When the connection string fails IsNotNullAndNotEmpty, no database is opened and
                // the else branch answers with a 500.
                if (connectionString.IsNotNullAndNotEmpty())
                {
                    // The context is disposed when the using block ends, which includes the
                    // returns inside it.
                    using (EHREntities context = new EHREntities(connectionString))
                    {
                        var hsskList = hSSKProvider.GetHSSK_CN(context, BoHanhChinhTimKiem);

                        if (hsskList != null && hsskList.Count > 0)
                        {
                            // Rows are ranked by ngaycapnhat, newest first. For example, given
                            // rows with HSSK_Id 5 (older), 5 (newer) and 9 (newest), newestRecord
                            // is the row with id 9 and hssk_idList is ["5","9"], because Distinct
                            // collapses ids that span several rows. OrderByDescending is stable,
                            // so among rows tied on ngaycapnhat, the earliest in list order is the
                            // one chosen.
                            var newestRecord = hsskList.OrderByDescending(s => s.ngaycapnhat).FirstOrDefault();
                            var hssk_idList = hsskList.Select(s => s.HSSK_Id.ToString()).Distinct().ToList();
                            var hSo = hSSKProvider.GetHoSo831(context, newestRecord, hssk_idList);
                            Output ot = new Output { Success = true, Data = hSo };
                            return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.OK, ot));
                        }
                        else
                        {
                            // Finding no rows counts as success: the response is 200 with null
                            // Data and a message rather than an error status.
                            Output ot = new Output { Message = "Không tìm thấy dữ liệu", Success = true, Data = null };
                            return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.OK, ot));
                        }
                    }
                }
                else
                {
                    Exception exception = new Exception("Không lấy được thông tinh database của tỉnh: " + MaTinhThanhSoYTe);
                    this.LogError(exception, 6878, "GetHoSo831ByBoHanhChanhAsync");
                    this.LogError(JsonConvert.SerializeObject(BoHanhChinhTimKiem), "", 6879, "GetHoSo831ByBoHanhChanhAsync");
                    Output ot = new Output { Error = exception, Message = "Không lấy được thông tinh database của tỉnh: " + MaTinhThanhSoYTe, Success = false };
                    return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.InternalServerError, ot));
                }
            }
            catch (Exception e)
            {
                this.LogError(e, 6891, "GetHoSo831ByBoHanhChanhAsync");
                this.LogError(JsonConvert.SerializeObject(BoHanhChinhTimKiem), "", 6892, "GetHoSo831ByBoHanhChanhAsync");
                // Only the message is copied into a fresh exception, so the serialized response
                // carries none of the original exception's stack trace or inner details.
                Output ot = new Output { Error = new Exception(e.Message), Message = "Lỗi phát sinh", Success = false };
                return await Task.FromResult(this.Request.CreateResponse<Output>(HttpStatusCode.InternalServerError, ot));
            }
            finally
            {
                // This block runs after whichever return inside the try fired. Timing and tracking
                // therefore cover the success, empty, missing-database and exception paths alike.
                TotalTimer.Stop();
                this.Log("Stop GetHoSo831ByBoHanhChanh: '" + processingId + "'. Total " + TotalTimer.ElapsedMilliseconds.ToString() + " ms", 6904, "GetHoSo831ByBoHanhChanhAsync");
                string username = "";
                // The user recorded in tracking is the JSON of the TokenList entry whose TokenCode
                // equals the token. When there is no entry or the lookup throws, it falls back to
                // the raw token. The empty catch keeps a lookup failure from replacing the
                // response that has already been chosen.
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        var tokenData = TokenList.Where(s => s.TokenCode == token).FirstOrDefault();
                        if (tokenData != null)
                        {
                            username = JsonConvert.SerializeObject(tokenData);
                        }
                        tokenData = null;
                    }
                    catch
                    {
                    }
                }
                try
                {
                    Spark.Models.Tracking tk = new Spark.Models.Tracking
                    {
                        User = username.IsNullOrEmpty() ? "token: " + token : username,
                        Computer = this.getHost(),
                        NoiDung = "GetHoSo831ByMaDangKy from " + JsonConvert.SerializeObject(BoHanhChinhTimKiem),
                        GhiChu = "ApplicationCode: " + ApplicationCode,
                        Ngay = DateTime.Now
                    };
                    // The call is not awaited, so the surrounding catch only covers exceptions
                    // raised before SaveTrackingAsync returns, and the response does not wait for
                    // the tracking write to finish.
                    this.SaveTrackingAsync(tk);
                    tk = null;
                }
                catch
                { }
                username = null;
            }
        }
    }

}
