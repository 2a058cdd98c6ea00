/*
 * Serves three GET endpoints that return cost, paraclinical-result and procedure data for one
 * treatment episode at one facility code, each wrapped in an Output with Success, Message, Error
 * and Data. Every endpoint first checks the token against ApplicationCode with TokenIsValid and
 * returns a failure Output without querying when that check fails. The results and procedure
 * endpoints also reject an empty IDDotKhamChuaBenh or Ma_CSKCB before querying. Query exceptions
 * are logged and turned into a failure Output. The cost endpoint also writes a tracking record in
 * a finally block, reading token details from the shared static TokenList.
 */
using System.Web.Http;
using Spark.Models;
using System.Net.Http;
using MedilinkHL7.SDK;
using System.Collections.Generic;
using System;
using EHR.DataService;
using System.Linq;
using MDB;
using Newtonsoft.Json.Linq;
using MongoDB.Bson;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Spark.Engine.Core;
using Cda2Fhir.Core.Extension;
using Inventec.Token.Core;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {

        /// <summary>
        /// Pairs an episode identifier with a DBEHR instance; the empty constructor leaves both
        /// properties null.
        /// </summary>
        public class DotKhamChuaBenh
        {
            public string IDDotKhamChuaBenh { get; set; }
            public EHR.DataService.DBEHR DBEHR { get; set; }

            public DotKhamChuaBenh()
            {
                
            }
        }


        #region EHR
        [System.Web.Http.HttpGet]
        [Route("api/EHR/GetChiPhiTheoDotKhamChuaBenh")]
        [System.Web.Http.Description.ResponseType(typeof(Output))]
        public Output GetChiPhiTheoDotKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string Ma_CSKCB, [FromUri] string IDDotKhamChuaBenh)
        {
            // The token check runs before anything else, and the rejected token is echoed back in
            // Message.
            if (!TokenIsValid(token, ApplicationCode))
            {
                var ex = new System.Exception("token không hợp lệ");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "token '" + token + "' không hợp lệ", Error = ex, Data = null, Success = false };
            }
            try
            {
                // IDDotKhamChuaBenh and Ma_CSKCB go to the query without the empty checks the
                // other two endpoints make, so a bad value surfaces only as an exception in the
                // catch below.
                var lstdata = GetChiPhiByIDDotKhamChuaBenh(IDDotKhamChuaBenh, Ma_CSKCB);
                return new Output() { Data = lstdata, Success = true };
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex);
                // Only the message is copied into a new Exception, so the response carries neither
                // the original exception type nor its stack trace.
                return new Output() { Message = "Lỗi phát sinh", Error = new Exception(ex.Message), Success = false };
            }
            finally
            {
                // The finally runs on every exit path, including the invalid-token return, so each
                // call to this endpoint produces a tracking record.
                string value = "";
                // A null or empty TokenList leaves value empty, and the tracking record then falls
                // back to the raw token string.
                if (TokenList != null && TokenList.Count > 0)
                {
                    // Errors are swallowed here because an exception thrown inside finally would
                    // propagate and discard the Output already being returned.
                    try
                    {
                        // If several entries share the same TokenCode, only the first one found is
                        // used.
                        var tokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (tokenData != null)
                        {
                            value = Newtonsoft.Json.JsonConvert.SerializeObject(tokenData);
                        }
                    }
                    catch
                    {

                    }
                }
                try
                {
                    // For example, with no matching TokenData, User becomes "token: " followed by
                    // the token. Otherwise it holds the JSON of the matching entry.
                    var tracking = new Spark.Models.Tracking()
                    {
                        User = value.IsNullOrEmpty() ? "token: " + token : value,
                        Computer = getHost(),
                        NoiDung = "GetChiPhiByIDDotKhamChuaBenh from " + IDDotKhamChuaBenh,
                        Ngay = DateTime.Now,
                        GhiChu = "ApplicationCode:" + ApplicationCode
                    };
                    // The call is made without awaiting it or reading any result, so the response
                    // does not depend on its outcome.
                    SaveTrackingAsync(tracking);
                }
                catch
                {

                }
            }
        }

        [System.Web.Http.HttpGet]
        [Route("api/EHR/GetKQCLSTheoDotKhamChuaBenh")]
        [System.Web.Http.Description.ResponseType(typeof(Output))]
        public Output GetKQCLSTheoDotKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string Ma_CSKCB, [FromUri] string IDDotKhamChuaBenh)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                var ex = new System.Exception("token không hợp lệ");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "token '" + token + "' không hợp lệ", Error = ex, Data = null, Success = false };
            }

            // The checks run in the order token, episode ID, facility code, and the first one that
            // fails decides the message returned.
            if (IDDotKhamChuaBenh.IsNullOrEmpty())
            {
                var ex = new System.Exception("ID đợt khám chữa bệnh đang rỗng");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "ID đợt khám chữa bệnh đang rỗng", Error = ex, Data = null, Success = false };
            }

            if (Ma_CSKCB.IsNullOrEmpty())
            {
                var ex = new System.Exception("Ma_CSKCB khám chữa bệnh đang rỗng");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "Ma_CSKCB khám chữa bệnh đang rỗng", Error = ex, Data = null, Success = false };
            }

            try
            {
                // An exception here is caught, logged and turned into a failure Output instead of
                // propagating to the client.
                var lstdata = GetKQCLSByIDDotKhamChuaBenh(IDDotKhamChuaBenh, Ma_CSKCB);
                return new Output() { Data = lstdata, Success = true };
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "Lỗi phát sinh", Error = new Exception(ex.Message), Success = false };
            }
        }

        /// <summary>
        /// Shared by all requests, which may add to it at the same time. The tracking code above reads
        /// it and treats null or empty as "no token details available".
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentBag<TokenData> TokenList = null;
        /// <summary>
        /// These host, user, password and database fields are static and start null, so they are
        /// shared by every controller instance.
        /// </summary>
        internal static string EHRHost = null;
        internal static string EHRUserID = null;
        internal static string EHRPassword = null;
        internal static string EHRDatabase = null;


        internal static string PHRHost = null;
        internal static string PHRUserID = null;
        internal static string PHRPassword = null;
        internal static string PHRDatabase = null;

        internal static string HPHRHost = null;
        internal static string HPHRUserID = null;
        internal static string HPHRPassword = null;
        internal static string HPHRDatabase = null;

        /// <summary>
        /// These private statics are null as declared and are shared across all requests, like the
        /// fields above.
        /// </summary>
        private static List<TINH> ListTinh = null;
        private static string ConnectionStringPHR = null;
        private static string ConnectionStringHPHR = null;

        [System.Web.Http.HttpGet]
        [Route("api/EHR/GetPTTTTheoDotKhamChuaBenh")]
        [System.Web.Http.Description.ResponseType(typeof(Output))]
        public Output GetPTTTTheoDotKhamChuaBenh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string Ma_CSKCB, [FromUri] string IDDotKhamChuaBenh)
        {
            if (!TokenIsValid(token, ApplicationCode))
            {
                // Unlike the other two endpoints, the logged exception message here also includes
                // the token.
                var ex = new System.Exception("token '" + token + "' không hợp lệ");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "token '" + token + "' không hợp lệ", Error = ex, Data = null, Success = false };
            }

            if (IDDotKhamChuaBenh.IsNullOrEmpty())
            {
                var ex = new System.Exception("ID đợt khám chữa bệnh đang rỗng");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "ID đợt khám chữa bệnh đang rỗng", Error = ex, Data = null, Success = false };
            }

            if (Ma_CSKCB.IsNullOrEmpty())
            {
                var ex = new System.Exception("Ma_CSKCB khám chữa bệnh đang rỗng");
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "Ma_CSKCB khám chữa bệnh đang rỗng", Error = ex, Data = null, Success = false };
            }

            try
            {
                // On success the query result is returned as Data as-is; any exception goes to the
                // catch below.
                var lstdata = GetPTTTByIDDotKhamChuaBenh(IDDotKhamChuaBenh, Ma_CSKCB);
                return new Output() { Data = lstdata, Success = true };
            }
            catch (Exception ex)
            {
                MDB.ExceptionExtend.LogError(this, ex);
                return new Output() { Message = "Lỗi phát sinh", Error = new Exception(ex.Message), Success = false };
            }
        }
    #endregion EHR
    }
}
