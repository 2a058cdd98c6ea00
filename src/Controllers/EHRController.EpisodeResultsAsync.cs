using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Cors;
using MDB;
using Spark.Models;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>The HIS application code: "Nếu gửi HISBHYT2022 thì thành công".</summary>
        internal const string HIS_TTTH = "HISBHYT2022";
        /// <summary>The start of a versioned HIS application code ("HISBHYT2022 ... v1.0.0.0").</summary>
        internal const string HIS_TTTH_VER = HIS_TTTH + " v";
        /// <summary>Code and description answered to any other application.</summary>
        internal const string API_INVALID = "API không hợp lệ";

        #region CHI PHI  

        /// <summary>
        /// Returns one treatment episode's cost summary for the given MaCSKCB. The token is checked
        /// against ApplicationCode before any data is read.
        /// GetChiPhiByIDDotKhamChuaBenhAsync
        /// 
        /// KÝu: get-chi-phi
        /// Chức năng: Truy vấn chi phí theo id đợt khám
        /// Input là MaLk, Mã CSKCB
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="ApplicationCode">HISBHYT2022 hoặc Cda2Fhir-Test</param>
        /// <param name="IDDotKhamChuaBenh">ma_lk</param>
        /// <param name="MaCSKCB">ma_cskcb</param>
        [HttpGet]
        [Route("api/EHR/GetChiPhiByIDDotKhamChuaBenhAsync")]
        [ResponseType(typeof(ChiPhiBenhNhan))]
        public async Task<HttpResponseMessage> GetChiPhiByIDDotKhamChuaBenhAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string IDDotKhamChuaBenh, [FromUri] string MaCSKCB)
        {
            try
            {
                if (!TokenIsValid(token, ApplicationCode))
                {
                    Exception exx = new Exception("token không hợp lệ");
                    // Each LogError call in this controller passes a different number (6410, 6420,
                    // 6621, 6631, 6766, 6776).
                    this.LogError(exx, 6410);
                    // The exception object itself is serialized as the 400 body, so its message
                    // reaches the client.
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
                }


                #region Task main
                Task<ChiPhiBenhNhan> task = Task.Run(() => GetChiPhiByIDDotKhamChuaBenh(IDDotKhamChuaBenh, MaCSKCB));
                #endregion

                #region Task when End
                /// 2022-04-11 KÝ ban hành HISBHYT2022 UUID v1.0.0.0 là 3. Nếu gửi HISBHYT2022 thì thành công và mặc định connectionstring (TrackingConnectionString) là EHRTL
                if (!string.IsNullOrEmpty(ApplicationCode) && (ApplicationCode.Equals(HIS_TTTH) || ApplicationCode.StartsWith(HIS_TTTH_VER)))
                {
                    return Spark.Controllers.ExceptionHandler.ValidOutput<ChiPhiBenhNhan>(task.Result, "get-chi-phi", HIS_TTTH, "Truy vấn chi phí theo id đợt khám");
                }
                else
                {
                    return Spark.Controllers.ExceptionHandler.ValidOutput<ChiPhiBenhNhan>(task.Result, "get-chi-phi", API_INVALID, API_INVALID);
                }
                #endregion

            }
            catch (Exception e)
            {
                this.LogError(e, 6420);
            }
            // Only reached when the catch block has run, since the try block always returns. The
            // reply is 500 with DBNull.Value as the body.
            return await Task.FromResult(Request.CreateResponse(HttpStatusCode.InternalServerError, DBNull.Value));
        }

        #endregion


        #region GET CLS _ KET QUA CLS

        /// <summary>
        /// Returns the episode's lab and imaging results as a list of KetQuaCLS.
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="ApplicationCode">
        /// HISBHYT2022.
        /// </param>
        /// <param name="IDDotKhamChuaBenh">ma_lk</param>
        /// <param name="MaCSKCB">ma_cs_kcb</param>
        [HttpGet]
        [Route("api/EHR/GetKQCLSByIDDotKhamChuaBenhAsync")]
        [ResponseType(typeof(List<KetQuaCLS>))]
        public async Task<HttpResponseMessage> GetKQCLSByIDDotKhamChuaBenhAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string IDDotKhamChuaBenh, [FromUri] string MaCSKCB)
        {
            Exception exx = null;
            try
            {
                if (!TokenIsValid(token, ApplicationCode))
                {
                    exx = new Exception("token không hợp lệ");
                    this.LogError(exx, 6621);
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
                }

                Task<List<KetQuaCLS>> task = Task.Run(() => GetKQCLSByIDDotKhamChuaBenh(IDDotKhamChuaBenh, MaCSKCB));

                return Spark.Controllers.ExceptionHandler.ValidOutputByInNgoaiTru<List<KetQuaCLS>>(task.Result, "get-cls", HIS_TTTH, "Truy vấn kết quả cls của hs, gồm 3 API: Truy vấn chi phí theo id đợt khám, Truy vấn cls xn, Truy vấn cls cdha, Truy vấn cls pttt");

            }
            catch (Exception e1)
            {
                exx = e1;
                this.LogError(exx, 6631);
            }
            // Only reached when the catch block has run: 500 with the exception's message.
            return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, exx.Message));
        }

        /// <summary>
        /// Returns the episode's surgical procedure results, also as KetQuaCLS, so they share one
        /// shape with the lab results.
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="ApplicationCode">
        /// HISBHYT2022.
        /// </param>
        [HttpGet]
        [Route("api/EHR/GetPTTTByIDDotKhamChuaBenhAsync")]
        [ResponseType(typeof(List<KetQuaCLS>))]
        public async Task<HttpResponseMessage> GetPTTTByIDDotKhamChuaBenhAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string IDDotKhamChuaBenh, [FromUri] string MaCSKCB)
        {
            Exception exx = null;
            try
            {
                if (!TokenIsValid(token, ApplicationCode))
                {
                    exx = new Exception("token không hợp lệ");
                    this.LogError(exx, 6766);
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
                }

                Task<List<KetQuaCLS>> task = Task.Run(() => GetPTTTByIDDotKhamChuaBenh(IDDotKhamChuaBenh, MaCSKCB));
                return Spark.Controllers.ExceptionHandler.ValidOutputByInNgoaiTru<List<KetQuaCLS>>(task.Result, "get-cls", HIS_TTTH, "Truy vấn kết quả cls của hs, gồm 3 API: Truy vấn chi phí theo id đợt khám, Truy vấn cls xn, Truy vấn cls cdha, Truy vấn cls pttt");

            }
            catch (Exception e1)
            {
                exx = e1;
                this.LogError(exx, 6776);
                // Here a failed lookup is answered with 400 and the exception's message, the same
                // way as a rejected token. Callers cannot tell the two apart by status alone.
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, exx.Message));
            }
        }

        #endregion 

    }
}
