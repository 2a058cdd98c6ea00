/*
 * Provides the HTTP endpoints the personal health app uses to save four kinds of health-record
 * data and to read a lab-test catalogue. Each action calls a synchronous helper on the partial
 * controller, passing the caller's token, application code and MaTinhThanhSoYTe, and save actions
 * also pass NguonEHR.PHR as the record source. A non-empty result of the expected concrete list
 * type yields 200 OK. An empty or unrecognised save result yields 400 with DBNull. Any exception
 * is logged with a fixed code and the action name, then returned as a 400 carrying the exception
 * message.
 */
using MDB;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using EHR.DataService;
namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Lưu hồ sơ bệnh tật tiền sử bệnh bản thân
        /// Saves a patient's disability records submitted from the personal health app. Returns OK
        /// with the saved rows, or BadRequest when nothing comes back or the save throws.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BENHTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTATAsync(string token, string ApplicationCode, List<Spark.Models.PHR_HSSK_BENHTAT> data, string MaTinhThanhSoYTe )
        {
            try
            {
                // The helper runs synchronously, and each later await on Task.FromResult completes
                // at once, so the whole call holds the request thread.
                var dbResults =  SaveHSSK_BENHTAT(token, ApplicationCode, data, EHR.DataService.NguonEHR.PHR, MaTinhThanhSoYTe);
                // The type pattern both tests and casts: rows returned in any collection type
                // other than List<HSSK_BENHTAT> fall to the BadRequest branch even when Count is
                // positive.
                if(dbResults != null && dbResults .Count >0 && dbResults is List<EHR.DataService.HSSK_BENHTAT> savedList)
                {
                    // Projects data-service rows onto the API model, copying only these seven
                    // fields, so any other property of the saved entity is absent from the
                    // response.
                    var dbResults1 = savedList.Select(x => new Spark.Models.PHR_HSSK_BENHTAT()
                    {
                        HSSK_Id = x.HSSK_Id,
                        LBENH_CN_Id = x.LBENH_CN_Id,
                        MAC_BENH = x.MAC_BENH,
                        MOTA = x.MOTA,
                        nguoinhap = x.nguoinhap,
                        maynhap = x.maynhap,
                        ngaynhap = x.ngaynhap
                    }).ToList();

                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, dbResults1));

                }
                else
                {
                    // A null result and an empty result are treated alike as failure, and the body
                    // is DBNull.Value rather than an empty list.
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {
                // The numeric code and action name passed to LogError mark where the failure
                // arose, and each action in this file uses its own code.
                this.LogError(ex, 5415, "SaveHSSK_BENHTATAsync");
                // CreateErrorResponse wraps ex.Message in an error body, so the client receives
                // the exception text with status 400.
                return await Task.FromResult(this.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message));
            }
        }
        /// <summary>
        /// luu hồ sơ bệnh tật chẩn đoán
        /// This endpoint takes the data-service entity type directly and returns the saved list
        /// without mapping. The response therefore exposes every property of HSSK_BENHTAT_GD.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BENHTAT_GDAsync")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_GDAsync(string token, string ApplicationCode, List<EHR.DataService.HSSK_BENHTAT_GD> data, string MaTinhThanhSoYTe)
        {
            try
            {
                var dbResults = SaveHSSK_BENHTAT_GD(token, ApplicationCode, data, EHR.DataService.NguonEHR.PHR, MaTinhThanhSoYTe);
                // There is no projection here: the matched list is serialised as the helper
                // returned it, so the response carries every public property of HSSK_BENHTAT_GD.
                if (dbResults != null && dbResults.Count > 0 && dbResults is List<EHR.DataService.HSSK_BENHTAT_GD> dbResults1)
                {
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, dbResults1));
                }
                else
                {
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex, 5447, "SaveHSSK_BENHTAT_GDAsync");
                return await Task.FromResult(this.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message));
            }
        }


        /// <summary>
        /// Lưu hồ sơ sinh hoạt lối sống-tư vấn chung
        /// As with the family-history endpoint, the entities are accepted and returned unmapped.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_TCHUNG_UVANAsync")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public async Task<HttpResponseMessage> SaveHSSK_TCHUNG_UVANAsync(string token, string ApplicationCode, List<EHR.DataService.HSSK_TCHUNG_UVAN> data, string MaTinhThanhSoYTe)
        {
            try
            {
                var dbResults = SaveHSSK_TCHUNG_UVAN(token, ApplicationCode, data, EHR.DataService.NguonEHR.PHR, MaTinhThanhSoYTe);
                // This uses the same check-and-cast as the other save actions, and the matched
                // list goes back unmapped as HSSK_TCHUNG_UVAN objects.
                if (dbResults != null && dbResults.Count > 0 && dbResults is List<EHR.DataService.HSSK_TCHUNG_UVAN> dbResults1)
                {
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, dbResults1));
                }
                else
                {
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex, 5479, "SaveHSSK_TCHUNG_UVANAsync");
                return await Task.FromResult(this.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message));
            }
        }

        /// <summary>
        /// Lưu hồ sơ bảo hiểm y tế
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BHYTAsync")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public async Task<HttpResponseMessage>SaveHSSK_BHYTAsync (string token, string ApplicationCode, List<Spark.Models.PHR_BHYT> data, string MaTinhThanhSoYTe)
        {
            try
            {
                var dbResults = SaveHSSK_BHYT(token, ApplicationCode, data, EHR.DataService.NguonEHR.PHR, MaTinhThanhSoYTe);
                // Success requires the helper to return a List<HSSK_BHYT> with at least one row,
                // and any other outcome takes the BadRequest branch.
                if (dbResults != null && dbResults.Count > 0 && dbResults is List<EHR.DataService.HSSK_BHYT> savedList)
                {
                    // Copies the ten listed fields into PHR_BHYT, and any property of HSSK_BHYT
                    // not named here is left out of the response.
                    var dbResults1 = savedList.Select(s => new Spark.Models.PHR_BHYT
                    {
                        BHYT_ID = s.BHYT_ID,
                        HSSK_Id = s.HSSK_Id,
                        MA_THE = s.MA_THE,
                        GT_THE_TU = s.GT_THE_TU,
                        GT_THE_DEN = s.GT_THE_DEN,
                        MA_DKBD = s.MA_DKBD,
                        CreateDate = s.CreateDate,
                        CreateBy = s.CreateBy,
                        COS_MATHE = s.COS_MATHE,
                        COS_MATHE_DANGKY = s.COS_MATHE_DANGKY
                    }).ToList();

                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, dbResults1));

                }
                else
                {
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.BadRequest, DBNull.Value));
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex, 5524, "SaveHSSK_BHYTAsync");
                return await Task.FromResult(this.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message));
            }
        }
        

        /// <summary>
        /// Reads the lab-test catalogue for the given MaTinhThanhSoYTe. Unlike the save actions, it
        /// is a GET and passes no record source.
        /// </summary>
        [HttpGet]
        [Route("api/EHR/LoadDMXetNghiemAsync")]
        [ResponseType(typeof(List<Models.dmxetnghiem>))]
        public async Task<HttpResponseMessage> LoadDMXetNghiemAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe)
        {
            try
            {
                var dsXN = LoadDMXetNghiem(token, ApplicationCode, MaTinhThanhSoYTe);
                // A null or empty catalogue still returns 200 OK with a DBNull body, so callers
                // must tell "no entries" apart by the body, not the status code.
                if (dsXN != null && dsXN.Count > 0)
                {
                    // This is a direct cast: if the helper returns another runtime type, the
                    // InvalidCastException is caught below and the caller gets 400 with the cast
                    // message.
                    var data = (List<dmxetnghiem>)dsXN;
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, data));

                }
                else
                {
                    return await Task.FromResult(this.Request.CreateResponse(System.Net.HttpStatusCode.OK, DBNull.Value));
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex, 5602, "LoadDMXetNghiemAsync");
                return await Task.FromResult(this.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ex.Message));
            }
        }
    }
}
