using Common.Data;
using EHR.DataService;
using MDB;
using Microsoft.AspNetCore.Http;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using Spark.EHRService;
using Spark.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    /// <summary>
    /// CORS allows any origin, header and method for every endpoint in this controller.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class KhaoSatController : ApiController
    {

        /// <summary>
        /// Saves a list of other-issue entries for one province health office. Returns 200 with the
        /// saved list, or 400 when nothing comes back.
        /// </summary>
        public async Task<HttpResponseMessage> SaveHSSK_VANDE_KHAC_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<EHR.DataService.HSSK_VANDE_KHAC> data)
        {
            try
            {
                EHRController ehrHSSK = new EHRController();
                // Every endpoint in this class tags its entries with NguonEHR.KSK as the source.
                // Callers cannot pick a different source.
                var s = ehrHSSK.SaveHSSK_VANDE_KHAC(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                // A null or empty result counts as failure, so an empty input list also ends in
                // 400 instead of 200 with an empty array.
                if (s != null && s.Count > 0)
                {
                    // The "as" cast gives null instead of throwing when the service returns
                    // another list type. That case falls through to the 400 below.
                    var data1 = s as List<EHR.DataService.HSSK_VANDE_KHAC>;
                    if (data1 != null)
                    {
                        // Task.FromResult is awaited only to fit the async signature. The save
                        // above runs synchronously on the request thread.
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, data1));
                    }
                }
                // The failure body is DBNull.Value rather than an error message. Clients can only
                // tell success from failure by the status code.
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                // The exception is logged here, and the client gets only a fixed message, so no
                // exception details reach the response.
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }


        public async Task<HttpResponseMessage> SaveHSSK_PTHUAT_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<EHR.DataService.HSSK_PTHUAT> data)
        {
            try
            {
                EHRController ehrHSSK = new EHRController();
                var s = ehrHSSK.SaveHSSK_PTHUAT(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (s != null && s.Count > 0)
                {
                    var data1 = s as List<EHR.DataService.HSSK_PTHUAT>;
                    if (data1 != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, data1));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }

        /// <summary>
        /// Takes a single reproductive-health record, not a list, and returns only the first saved
        /// record.
        /// </summary>
        public async Task<HttpResponseMessage> SaveHSSK_SKSS_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, EHR.DataService.HSSK_SKSS data)
        {
            try
            {

                EHRController ehrHSSK = new EHRController();
                var s = ehrHSSK.SaveHSSK_SKSS(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (s != null && s.Count > 0)
                {
                    // The service returns a list even for one record, so only its first element is
                    // sent back.
                    var data1 = (s as List<EHR.DataService.HSSK_SKSS>).FirstOrDefault();
                    if (data1 != null)
                    {
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, data1));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }


        /// <summary>
        /// Takes and returns the Spark model type, while the service works with
        /// EHR.DataService.HSSK_DIUNG. The response shape matches the request shape.
        /// </summary>
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<Spark.Models.PHR_HSSK_DIUNG> data)
        {
            try
            {
                EHRController ehrHSSK = new EHRController();
                var s = ehrHSSK.SaveHSSK_DIUNG(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (s != null && s.Count > 0)
                {
                    var data1 = s as List<EHR.DataService.HSSK_DIUNG>;
                    if (data1 != null)
                    {
                        // Only these six fields are copied back. Any other field on the service
                        // entity is dropped from the response.
                        var result = data1.Select(x => new Spark.Models.PHR_HSSK_DIUNG
                        {
                        DIUNG_Id = x.DIUNG_Id,
                        HSSK_Id = x.HSSK_Id,
                        MOTA = x.MOTA,
                        nguoinhap = x.nguoinhap,
                        maynhap = x.maynhap,
                        ngaynhap = x.ngaynhap
                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }

        /// <summary>
        /// Family-allergy entries. Same flow as the allergy endpoint, with NGUOI_MAC carried in
        /// both directions.
        /// </summary>
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_GD_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<Spark.Models.PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                EHRController ehrHSSK = new EHRController();
                var s = ehrHSSK.SaveHSSK_DIUNG_GD(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                if (s != null && s.Count > 0)
                {
                    var data1 = s as List<EHR.DataService.HSSK_DIUNG_GD>;
                    if (data1 != null)
                    {
                        // The mapping mirrors the allergy one, plus NGUOI_MAC. A field added to
                        // the model has to be added here too, or it comes back empty.
                        var result = data1.Select(x => new Spark.Models.PHR_HSSK_DIUNG_GD
                        {
                            DIUNG_Id= x.DIUNG_Id,
                            HSSK_Id = x.HSSK_Id,
                            MOTA = x.MOTA,
                            NGUOI_MAC = x.NGUOI_MAC,
                            nguoinhap = x.nguoinhap,
                            maynhap = x.maynhap,
                            ngaynhap = x.ngaynhap

                        }).ToList();
                        return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                    }
                }
                return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
            }
        }

        /// <summary>
        /// Disease entries. The response maps every listed service field back onto
        /// PHR_HSSK_BENHTAT.
        /// </summary>
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_KSAsync(string token, string ApplicationCode, string MaTinhThanhSoYTe, List<Spark.Models.PHR_HSSK_BENHTAT> data)
        {
            {
                try
                {
                    EHRController ehrHSSK = new EHRController();
                    var s = ehrHSSK.SaveHSSK_BENHTAT(token, ApplicationCode, data, EHR.DataService.NguonEHR.KSK, MaTinhThanhSoYTe);
                    if (s != null && s.Count > 0)
                    {
                        var data1 = s as List<EHR.DataService.HSSK_BENHTAT>;
                        if (data1 != null)
                        {
                            // Fields not listed here are not returned, even if the service stored
                            // them.
                            var result = data1.Select(x => new Spark.Models.PHR_HSSK_BENHTAT
                            {
                                BENHTAT_Id = x.BENHTAT_Id,
                                TenBenh = x.TenBenh,
                                Type = x.Type,
                                HSSK_Id = x.HSSK_Id,
                                DANGBENH = x.DANGBENH,
                                MAVACCINE = x.MAVACCINE,
                                CACBENHDAMAC = x.CACBENHDAMAC,
                                MABENH = x.MABENH,
                                BENHMAN = x.BENHMAN,
                                XULYVE = x.XULYVE,
                                BENHVIEN = x.BENHVIEN,
                                BACSICHIDINH = x.BACSICHIDINH,
                                CHAMHONG = x.CHAMHONG,
                                ngaynhap = x.ngaynhap,
                                maynhap = x.maynhap,
                                nguoinhap = x.nguoinhap
                            }).ToList();
                            return await Task.FromResult(Request.CreateResponse(HttpStatusCode.OK, result));
                        }
                    }
                    return await Task.FromResult(Request.CreateResponse(HttpStatusCode.BadRequest, DBNull.Value));
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    return await Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "An error occurred while processing the request."));
                }
            }
        }
        
    }
}
