using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using MongoDB.Bson;
using MongoDB.Driver;
using MDB;
using Spark.Models;
using Spark.Controllers;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using System.Data.Entity;
using System.Diagnostics;
using System.Web.Http.Cors;
using System.Data.Entity.Validation;
using EHR.DataService;
using EHR;
using Inventec.Common.Data;
using Inventec.Cache.RedisCache;

namespace Spark.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public partial class EHRController : ApiController
    {
        #region My-APIs

        /// <summary>
        /// Lưu hồ sơ SK - YTSK cua dan sứ
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_YTSKAsync")]
        [ResponseType(typeof(List<PHR_HSSK_YTSK>))]
        public async Task<HttpResponseMessage> SaveHSSK_YTSKAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_YTSK> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// lưu hồ sơ khai thác các thiếu
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_KTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_KTATAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_KTAT> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// luu hồ sơ thủ thuật
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_PTHUATAsync")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_PTHUATAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_PTHUAT> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// luu hồ sơ sức khoẻ sinh sản
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_SKSSAsync")]
        [ResponseType(typeof(HSSK_SKSS))]
        public async Task<HttpResponseMessage> SaveHSSK_SKSSAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] HSSK_SKSS data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Id_HSSK; }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Luu hồ sơ vân đề khác
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_VANDE_KHACAsync")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public async Task<HttpResponseMessage> SaveHSSK_VANDE_KHACAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_VANDE_KHAC> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lưu hồ sơ sử dụng thuốc
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_DIUNGAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNGAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_DIUNG> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lưu hồ sơ sử dụng thuôs phối hợp thuốc
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_DIUNG_GDAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_DIUNG_GDAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lưu hồ sơ bệnh tật tiền sử bệnh bản thân
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BENHTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTATAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_HSSK_BENHTAT> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// luu hồ sơ bệnh tật chẩn đoán
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BENHTAT_GDAsync")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public async Task<HttpResponseMessage> SaveHSSK_BENHTAT_GDAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_BENHTAT_GD> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lưu hồ sơ sinh hoạt lối sống-tư vấn chung
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_TCHUNG_UVANAsync")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public async Task<HttpResponseMessage> SaveHSSK_TCHUNG_UVANAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<HSSK_TCHUNG_UVAN> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lưu hồ sơ bảo hiểm y tế
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BHYTAsync")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public async Task<HttpResponseMessage> SaveHSSK_BHYTAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] List<PHR_BHYT> data)
        {
            try
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, await Task.Run(() => { return data.Count(); }));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        #region DM Xét nghiệm

        [HttpGet]
        [Route("api/EHR/LoadDMXetNghiem")]
        public List<Models.dmxetnghiem> LoadDMXetNghiem([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                var danhMucName = "dmxetnghiem"; 
                Stopwatch stopwatch = new Stopwatch();
                var transactionId = Guid.NewGuid().ToString();
                stopwatch.Start();
                try
                {
                    this.Log("Start LoadDanhMuc of " + danhMucName + ": '" + transactionId +"'");
                    List<Models.dmxetnghiem> lst = new List<Models.dmxetnghiem>();
                    lst = LoadCache<Models.dmxetnghiem>(danhMucName, MaTinhThanhSoYTe) as List<Models.dmxetnghiem>;
                    if (lst == null || lst.Count == 0)
                    {
                        var m = GetDatabaseHL7();
                        var clt = m.GetCollection<Models.dmxetnghiem>("dmxetnghiem");

                        lst = clt.AsQueryable().ToList();
                        AddCache(lst, danhMucName, MaTinhThanhSoYTe);
                        return lst;
                    }
                    else
                    {
                        return lst.ToList();
                    }

                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                    throw ex;
                }
                finally
                {
                    try
                    {
                        Tracking t = new Tracking
                        {
                            Table = danhMucName,
                            NoiDung = "LoadDanhMuc: " + danhMucName,
                            Computer = getHost(),
                            Ngay = DateTime.Now
                        };
                        SaveTrackingAsync(t);
                    }
                    catch
                    {
                    }
                    stopwatch.Stop();

                    this.Log("Stop LoadDanhMuc of " + danhMucName + ": '" + transactionId + "'. Total " + stopwatch.ElapsedMilliseconds.ToString() + " ms");
                }

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.ToString() + "\n" + "Không load đươc danh mục xét nghiệm");
            }
        }

        [HttpGet]
        [Route("api/EHR/LoadDMXetNghiemAsync")]
        [ResponseType(typeof(List<Models.dmxetnghiem>))]
        public async Task<HttpResponseMessage> LoadDMXetNghiemAsync([FromUri]string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            var data = await Task.Run(() => { return LoadDMXetNghiem(token, ApplicationCode, MaTinhThanhSoYTe); });

            return Request.CreateResponse(System.Net.HttpStatusCode.OK, data);
        }
        #endregion

        #endregion
    }
}
