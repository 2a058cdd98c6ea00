using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using MDB;
using Spark.Models;

namespace Spark.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public partial class EHRController : ApiController
    {
        #region CHI PHI  

        /// <summary>
        /// Returns one treatment episode's cost summary for the given MaCSKCB. The token is checked
        /// against ApplicationCode before any data is read.
        /// </summary>
        [HttpGet]
        public async Task<HttpResponseMessage> GetChiPhiByIDDotKhamChuaBenhAsync(string token, string ApplicationCode, string IDDotKhamChuaBenh, string MaCSKCB)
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


                ChiPhiBenhNhan cpp = GetChiPhiByIDDotKhamChuaBenh(IDDotKhamChuaBenh, MaCSKCB);
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, cpp));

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
        [HttpGet]
        public async Task<HttpResponseMessage> GetKQCLSByIDDotKhamChuaBenhAsync(string token, string ApplicationCode, string IDDotKhamChuaBenh, string MaCSKCB)
        {
            string IDDotKhamChuaBenhold = IDDotKhamChuaBenh;
            Stopwatch stopWatch = new Stopwatch();

            Exception exx = null;
            List<KetQuaCLS> cls = null;
            try
            {
                if (!TokenIsValid(token, ApplicationCode))
                {
                    exx = new Exception("token không hợp lệ");
                    this.LogError(exx, 6621);
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
                }

                cls = GetKQCLSByIDDotKhamChuaBenh(IDDotKhamChuaBenh, MaCSKCB);
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, cls));

            }
            catch (Exception e1)
            {
                exx = e1;
                this.LogError(exx, 6631);
            }
            return null;
        }

        /// <summary>
        /// Returns the episode's surgical procedure results, also as KetQuaCLS, so they share one
        /// shape with the lab results.
        /// </summary>
        [HttpGet]
        public async Task<HttpResponseMessage> GetPTTTByIDDotKhamChuaBenhAsync(string token, string ApplicationCode, string IDDotKhamChuaBenh, string MaCSKCB)
        {
            string IDDotKhamChuaBenhold = IDDotKhamChuaBenh;
            Stopwatch stopWatch = new Stopwatch();

            Exception exx = null;
            List<KetQuaCLS> cls = null;
            try
            {
                if (!TokenIsValid(token, ApplicationCode))
                {
                    exx = new Exception("token không hợp lệ");
                    this.LogError(exx, 6766);
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
                }

                cls = GetPTTTByIDDotKhamChuaBenh(IDDotKhamChuaBenh, MaCSKCB);
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, cls));

            }
            catch (Exception e1)
            {
                exx = e1;
                this.LogError(exx, 6776);
                // Here a failed lookup is answered with 400 and the exception as the body, the
                // same way as a rejected token. Callers cannot tell the two apart by status alone.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, exx));
            }
        }

        #endregion 

    }
}
