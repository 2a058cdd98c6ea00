/*
 * Two POST endpoints look up a person's health records from administrative search details and
 * return the assembled 831 record set. Each one checks the token and the input, resolves a
 * connection string, opens an EHREntities context and asks HSSKProvider for matching HSSK_CN rows.
 * It then passes the most recently updated row and every distinct HSSK_Id to GetHoSo831. Every
 * outcome comes back as an Output with a Success flag instead of an exception. A finally block
 * logs timing under a per-request GUID and builds a Tracking entry for SaveTrackingAsync. The
 * endpoints differ only in where the connection string comes from and in the province-code check.
 */
using EHR.DataService;
using Inventec.Core;
using Inventec.Token.Core;
using MDB;
using MedilinkHL7;
using MedilinkHL7.SDK;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using Cda2Fhir.Core.Extension;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using static EHR.DataService.HSSKProvider;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        #region Bộ hồ sơ chăm sóc 831
        /// <summary>
        /// Lấy thông bộ hồ sơ chăm sóc sức khỏe 831 từ bộ thông tin hành chánh
        /// </summary>
        /// <param name="token"></param>
        /// <param name="BoHanhChinhTimKiem">Thông tin hành chánh tìm kiếm</param>
        /// <returns></returns>
        [Route("api/EHR/GetHoSo831ByBoHanhChanh")]
        [HttpPost]
        [ResponseType(typeof(Output))]
        public Output GetHoSo831ByBoHanhChanh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] BoHanhChanhTimKiem BoHanhChinhTimKiem)
        {
            // The token is checked first, so a bad token is rejected before any input is read.
            // Each guard logs the same exception it returns, with Success false and Data null.
            if (!TokenIsValid(token, ApplicationCode))
            {
                Exception ex = new Exception($"token '{token}' không hợp lệ");
                ExceptionExtend.LogError(this, ex);

                return new Output()
                {
                    Message = $"token '{token}' không hợp lệ",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            // The province code picks the database below, so it is checked before the search body.
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                Exception ex = new Exception("MaTinhThanhSoYTe đang rỗng");
                ExceptionExtend.LogError(this, ex);

                return new Output()
                {
                    Message = "MaTinhThanhSoYTe đang rỗng",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            // A missing or unbindable request body arrives as null. It must be caught here,
            // because the IsValid call below would throw on null.
            if (BoHanhChinhTimKiem == null)
            {
                Exception ex = new Exception("Thông tin tìm kiếm đang rỗng");
                ExceptionExtend.LogError(this, ex);

                return new Output()
                {
                    Message = "Thông tin tìm kiếm đang rỗng",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            if (!BoHanhChinhTimKiem.IsValid())
            {
                Exception ex = new Exception("Thông tin tìm kiếm không hợp lệ");
                ExceptionExtend.LogError(this, ex);
                // The rejected search object is logged as JSON so the failing input can be
                // inspected later.
                ExceptionExtend.LogError(this, JsonConvert.SerializeObject(BoHanhChinhTimKiem));

                return new Output()
                {
                    Message = "Thông tin tìm kiếm không hợp lệ",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }
            // The timer and request id are created only after validation. Requests rejected above
            // produce no Start/Stop log lines and no tracking record, because the finally block
            // belongs only to the try below.
            Stopwatch stopwatchStart = new Stopwatch();
            stopwatchStart.Start();
            string requestId = Guid.NewGuid().ToString();
            

            try
            {
                // The requestId ties this Start line to the matching Stop line written in finally.
                ExceptionExtend.Log(this, "Start GetHoSo831ByBoHanhChanh: '" + requestId + "'");
                // Lấy database theo mã tỉnh trên thông tin hành chánh
                string connectionString = GetConnectionStringEHR(MaTinhThanhSoYTe);
                // An empty connection string means no database is known for the province. That
                // case returns a failed Output rather than throwing.
                if (connectionString.IsNotNullAndNotEmpty())
                {
                    // The using block disposes the context on every return path inside it.
                    using (EHR.DataService.EHREntities ehrContext = new EHREntities(connectionString))
                    {
                        HSSKProvider _HSSKProvider = new HSSKProvider();
                        List<EHR.DataService.HSSK_CN> listHSSK_CN = _HSSKProvider.GetHSSK_CN(ehrContext, BoHanhChinhTimKiem);

                        // A null or empty result is not an error. It returns Success true with
                        // Data null, so callers must check Data as well as Success.
                        if (listHSSK_CN != null && listHSSK_CN.Count > 0)
                        {
                            // The row with the latest ngaycapnhat is chosen. For example, rows
                            // updated on days 1, 3 and 2 give the day-3 row. OrderByDescending is
                            // stable, so among equal dates the one earliest in the list wins.
                            var newestRecord = listHSSK_CN.OrderByDescending(s => s.ngaycapnhat).FirstOrDefault();
                            // Rows that share an HSSK_Id collapse to one string. For example, ids
                            // 7, 7, 9 become ["7", "9"].
                            var hssk_id = listHSSK_CN.Select(s => s.HSSK_Id.ToString()).Distinct().ToList();
                            var HoSo = _HSSKProvider.GetHoSo831(ehrContext, newestRecord, hssk_id, false, true);

                            return new Output()
                            {
                                Data = HoSo,
                                Success = true
                            };
                        }

                        return new Output()
                        {
                            Message = "Không có dữ liệu",
                            Data = null,
                            Success = true
                        };
                    }
                }
                else
                {
                    // The province code goes into the message so the failing configuration can be
                    // found in the log.
                    Exception ex = new Exception("Không lấy được thông tinh database của tỉnh: " + MaTinhThanhSoYTe);
                    ExceptionExtend.LogError(this, ex);
                    ExceptionExtend.LogError(this, JsonConvert.SerializeObject(BoHanhChinhTimKiem));
                    return new Output() { Message = ex.Message, Error = ex, Success = false };
                }
            }
            catch (Exception ex)
            {
                ExceptionExtend.LogError(this, ex);
                ExceptionExtend.LogError(this, JsonConvert.SerializeObject(BoHanhChinhTimKiem));
                // Only the message is copied into a new Exception for the caller. The original
                // stack trace and inner exceptions reach only the log written above.
                return new Output() { Message = "Lỗi phát sinh", Error = new Exception(ex.Message), Success = false };
            }
            finally
            {
                // This runs after every return inside the try, including the no-data,
                // missing-database and exception paths. It stops the timer and logs the elapsed
                // milliseconds.
                stopwatchStart.Stop();
                ExceptionExtend.Log(this, "Stop GetHoSo831ByBoHanhChanh: '" + requestId + "'. Total " + stopwatchStart.ElapsedMilliseconds + " ms");
                string userTrackingData = "";
                // The TokenList lookup has its own empty catch. An exception thrown inside finally
                // would replace the Output the method is already returning.
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        // The first TokenList entry whose TokenCode equals the request token is
                        // serialized as the user for tracking.
                        var tokenTrackingData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tokenTrackingData != null)
                        {
                            userTrackingData = JsonConvert.SerializeObject(tokenTrackingData);
                        }
                    }
                    catch { }
                }
                // When no entry matched, User falls back to the literal "token: " followed by the
                // raw token.
                try
                {
                    Tracking tracking = new Tracking()
                    {
                        User = (userTrackingData.IsNullOrEmpty() ? ("token: " + token) : userTrackingData),
                        Computer = getHost(),
                        NoiDung = "GetHoSo831ByBoHanhChanh from " + JsonConvert.SerializeObject(BoHanhChinhTimKiem),
                        GhiChu = "ApplicationCode: " + ApplicationCode,
                        Ngay = DateTime.Now
                    };
                    // The empty catch keeps a failure to build or submit the tracking record from
                    // changing the chosen response.
                    SaveTrackingAsync(tracking);
                }
                catch { }
            }
        }

        /// <summary>
        /// Lấy thông bộ hồ sơ chăm sóc sức khỏe 831 từ bộ thông tin hành chánh tại cloud PHR
        /// </summary>
        /// <param name="token"></param>
        /// <param name="BoHanhChinhTimKiem">Thông tin hành chánh tìm kiếm</param>
        /// <returns></returns>
        [Route("api/EHR/GetPHRByBoHanhChanh")]
        [HttpPost]
        [ResponseType(typeof(Output))]
        public Output GetPHRByBoHanhChanh([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] BoHanhChanhTimKiem BoHanhChinhTimKiem)
        {
            // The flow matches GetHoSo831ByBoHanhChanh step for step, but there is no province
            // code: every lookup goes to the single PHR database.
            if (!TokenIsValid(token, ApplicationCode))
            {
                Exception ex = new Exception($"token '{token}' không hợp lệ");
                ExceptionExtend.LogError(this, ex);

                return new Output()
                {
                    Message = $"token '{token}' không hợp lệ",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }
            
            // A null body is rejected before IsValid is called on it.
            if (BoHanhChinhTimKiem == null)
            {
                Exception ex = new Exception("Thông tin tìm kiếm đang rỗng");
                ExceptionExtend.LogError(this, ex);

                return new Output()
                {
                    Message = "Thông tin tìm kiếm đang rỗng",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }

            if (!BoHanhChinhTimKiem.IsValid())
            {
                Exception ex = new Exception("Thông tin tìm kiếm không hợp lệ");
                ExceptionExtend.LogError(this, ex);
                // The invalid search object is logged as JSON next to the exception.
                ExceptionExtend.LogError(this, JsonConvert.SerializeObject(BoHanhChinhTimKiem));

                return new Output()
                {
                    Message = "Thông tin tìm kiếm không hợp lệ",
                    Error = ex,
                    Data = null,
                    Success = false
                };
            }
            // As above, only validated requests are timed and tracked.
            Stopwatch stopwatchStart = new Stopwatch();
            stopwatchStart.Start();
            string requestId = Guid.NewGuid().ToString();


            try
            {
                ExceptionExtend.Log(this, "Start GetPHRByBoHanhChanh: '" + requestId + "'");
                // Null is passed here, so the province plays no part in choosing this database. An
                // empty result is handled by the branch below.
                string connectionString = GetConnectionStringPHR(null);
                if (connectionString.IsNotNullAndNotEmpty())
                {
                    using (EHR.DataService.EHREntities ehrContext = new EHREntities(connectionString))
                    {
                        HSSKProvider _HSSKProvider = new HSSKProvider();
                        List<EHR.DataService.HSSK_CN> listHSSK_CN = _HSSKProvider.GetHSSK_CN(ehrContext, BoHanhChinhTimKiem);

                        if (listHSSK_CN != null && listHSSK_CN.Count > 0)
                        {
                            // The newest row is chosen by ngaycapnhat here as well, with ties
                            // resolved by list order.
                            var newestRecord = listHSSK_CN.OrderByDescending(s => s.ngaycapnhat).FirstOrDefault();
                            // Distinct HSSK_Id strings from every matched row are passed on with
                            // the newest row.
                            var hssk_id = listHSSK_CN.Select(s => s.HSSK_Id.ToString()).Distinct().ToList();
                            var HoSo = _HSSKProvider.GetHoSo831(ehrContext, newestRecord, hssk_id, false, true);

                            return new Output()
                            {
                                Data = HoSo,
                                Success = true
                            };
                        }

                        // A search with no matches again returns Success true and Data null.
                        return new Output()
                        {
                            Message = "Không có dữ liệu",
                            Data = null,
                            Success = true
                        };
                    }
                }
                else
                {
                    // A failure here points at the PHR connection configuration, not at a
                    // province.
                    Exception ex = new Exception("Không lấy được thông tinh database PHR");
                    ExceptionExtend.LogError(this, ex);
                    ExceptionExtend.LogError(this, JsonConvert.SerializeObject(BoHanhChinhTimKiem));
                    return new Output() { Message = ex.Message, Error = ex, Success = false };
                }
            }
            catch (Exception ex)
            {
                ExceptionExtend.LogError(this, ex);
                ExceptionExtend.LogError(this, JsonConvert.SerializeObject(BoHanhChinhTimKiem));
                // Only the original message reaches the caller; the full exception is in the log.
                return new Output() { Message = "Lỗi phát sinh", Error = new Exception(ex.Message), Success = false };
            }
            finally
            {
                stopwatchStart.Stop();
                ExceptionExtend.Log(this, "Stop GetPHRByBoHanhChanh: '" + requestId + "'. Total " + stopwatchStart.ElapsedMilliseconds + " ms");
                string userTrackingData = "";
                // Serializing the token entry is guarded so it cannot disturb the returned Output.
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        var tokenTrackingData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tokenTrackingData != null)
                        {
                            userTrackingData = JsonConvert.SerializeObject(tokenTrackingData);
                        }
                    }
                    catch { }
                }
                try
                {
                    // NoiDung starts with this endpoint's name, so tracking entries from the two
                    // endpoints can be told apart.
                    Tracking tracking = new Tracking()
                    {
                        User = (userTrackingData.IsNullOrEmpty() ? ("token: " + token) : userTrackingData),
                        Computer = getHost(),
                        NoiDung = "GetPHRByBoHanhChanh from " + JsonConvert.SerializeObject(BoHanhChinhTimKiem),
                        GhiChu = "ApplicationCode: " + ApplicationCode,
                        Ngay = DateTime.Now
                    };
                    // Failures building or submitting tracking are swallowed by the catch below.
                    SaveTrackingAsync(tracking);
                }
                catch { }
            }
        }
        #endregion
    }
}
