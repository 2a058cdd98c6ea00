using EHR.DataService;
using MDB;
using Newtonsoft.Json;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
namespace Spark.Controllers
{
    /// <summary>
    /// Nhóm các hàm gọi web service, phục vụ cho hệ thống HIS
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class PHISController : ApiController
    {
        #region Hàm của hệ thống HIS, Nhóm các hàm gọi webservice

        /// <summary>
        /// Lấy dữ liệu Chi Nhánh
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_CN")]
        [ResponseType(typeof(List<PHR_HSSK_CN>))]
        public HttpResponseMessage GetHSSK_CN_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                // A new EHISController is built for each request and dropped afterwards. No state
                // is kept between calls.
                EHISController ehisController = new EHISController();
                // The last argument is the same fixed NguonEHR value in every action of this
                // class. All reads through this controller go out under that one source.
                var kq = ehisController.GetHSSK_CN(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                // A null result still answers 200, with DBNull.Value as the body. Callers must
                // tell "no record" apart from data by the body, not by the status code.
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                // Every exception, whether from the data layer, bad input or the formatter, is
                // logged and answered as 400 with the exception's message in the body. The status
                // code therefore does not tell a caller-side error from a server-side one.
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }


        /// <summary>
        /// Lấy dữ liệu Thông Tin Lúc Sinh
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_TT_LUC_SINH")]
        [ResponseType(typeof(List<HSSK_TT_LUC_SINH>))]
        public HttpResponseMessage GetHSSK_TT_LUC_SINH_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The generic GetData<T> picks the section by its type argument. The type here
                // must match the Cast<T> below and the ResponseType attribute, or the cast fails
                // at run time.
                var kq = ehisController.GetData<HSSK_TT_LUC_SINH>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    // GetData returns its rows without the section type. Cast<T> re-types each row
                    // and throws InvalidCastException if any row is not HSSK_TT_LUC_SINH. The
                    // catch below logs that and answers 400. ToList makes sure the whole cast runs
                    // here, inside the try, and not later during serialization where the catch
                    // cannot see it.
                    var data = kq.Cast<HSSK_TT_LUC_SINH>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }


        /// <summary>
        /// Lấy dữ liệu Y Tế Sức Khoẻ
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_YTSK")]
        [ResponseType(typeof(List<HSSK_YTSK>))]
        public HttpResponseMessage GetHSSK_YTSK_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The typed accessor returns its result as is, with no Cast step, unlike the
                // GetData<T> sections.
                var kq = ehisController.GetHSSK_YTSK(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }


        /// <summary>
        /// Lấy dữ liệu Dị Ứng
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_DIUNG")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public HttpResponseMessage GetHSSK_DIUNG_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The typed accessor is passed straight through. Null answers 200 with
                // DBNull.Value.
                var kq = ehisController.GetHSSK_DIUNG(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Bệnh Tật
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_BENHTAT")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public HttpResponseMessage GetHSSK_BENHTAT_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The typed accessor is passed straight through. Null answers 200 with
                // DBNull.Value.
                var kq = ehisController.GetHSSK_BENHTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Khám Tầm Soát Bệnh Tật
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_KTAT")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public HttpResponseMessage GetHSSK_KTAT_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The typed accessor is passed straight through. Null answers 200 with
                // DBNull.Value.
                var kq = ehisController.GetHSSK_KTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu PT Và Thủ Thuật
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_PTHUAT")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public HttpResponseMessage GetHSSK_PTHUAT_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The type argument must match the Cast<HSSK_PTHUAT> below. A different section
                // type would make the cast throw and the call answer 400.
                var kq = ehisController.GetData<HSSK_PTHUAT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    // Re-types the untyped rows. A row of another type throws here, inside the
                    // try, so the call answers 400.
                    var data = kq.Cast<HSSK_PTHUAT>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Di Ứng Gia Đình
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_DIUNG_GD")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public HttpResponseMessage GetHSSK_DIUNG_GD_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The typed accessor is passed straight through. Null answers 200 with
                // DBNull.Value.
                var kq = ehisController.GetHSSK_DIUNG_GD(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Bệnh Tật Gia Đình
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_BENHTAT_GD")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public HttpResponseMessage GetHSSK_BENHTAT_GD_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_BENHTAT_GD> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_BENHTAT_GD>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    // The cast runs in full here through ToList, so a mismatched row fails inside
                    // the try and not during serialization.
                    var data = kq.Cast<HSSK_BENHTAT_GD>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Sức Khỏe Sinh Sản
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_SKSS")]
        [ResponseType(typeof(List<HSSK_SKSS>))]
        public HttpResponseMessage GetHSSK_SKSS_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_SKSS> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_SKSS>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                // Unlike the other sections, an empty list is treated like null. The caller then
                // gets the empty-value marker instead of an empty JSON array. Removing the Count
                // check would change this route's answer for a patient with no rows.
                if (kq != null && kq.Count > 0)
                {
                    // The cast runs in full here through ToList, so a mismatched row fails inside
                    // the try.
                    var data = kq.Cast<HSSK_SKSS>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Vấn Để Khác
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_VANDE_KHAC")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public HttpResponseMessage GetHSSK_VANDE_KHAC_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_VANDE_KHAC> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_VANDE_KHAC>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    // The cast runs in full here through ToList, so a mismatched row fails inside
                    // the try.
                    var data = kq.Cast<HSSK_VANDE_KHAC>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Lấy dữ liệu Tiêm Chủng
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_TIEM_CHUNG")]
        [ResponseType(typeof(List<HSSK_TIEM_CHUNG>))]
        public HttpResponseMessage GetHSSK_TIEM_CHUNG_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_TIEM_CHUNG> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_TIEM_CHUNG>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    // The cast runs in full here through ToList, so a mismatched row fails inside
                    // the try.
                    var data = kq.Cast<HSSK_TIEM_CHUNG>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Tiêm Chủng Tư Vấn
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_TCHUNG_UVAN")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public HttpResponseMessage GetHSSK_TCHUNG_UVAN_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_TCHUNG_UVAN> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_TCHUNG_UVAN>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    // The cast runs in full here through ToList, so a mismatched row fails inside
                    // the try.
                    var data = kq.Cast<HSSK_TCHUNG_UVAN>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lấy dữ liệu Bảo Hiểm Y Tế
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_BHYT")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public HttpResponseMessage GetHSSK_BHYT_PHis([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The typed accessor is passed straight through. Null answers 200 with
                // DBNull.Value.
                var kq = ehisController.GetHSSK_BHYT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, kq);
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        #region Hàm asnyc
        /// <summary>
        /// Lấy dữ liệu Chi Nhánh_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_CNAsync")]
        [ResponseType(typeof(List<PHR_HSSK_CN>))]
        public async Task<HttpResponseMessage> GetHSSK_CN_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                // The plain action's error handling runs first. An exception in EHISController is
                // logged there and comes back as a non-success response, not as an exception here.
                var respond = GetHSSK_CN_PHis(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe);
                if (respond.IsSuccessStatusCode)
                {
                    // This method does not query EHISController itself. It runs the plain
                    // GetHSSK_CN_PHis action, reads its serialized body back as text and parses it
                    // again as List<PHR_HSSK_CN>, so both routes answer with the same data. Any
                    // change to what the plain call returns, such as its empty marker or its
                    // element type, changes what this route can parse.
                    string res = respond.Content.ReadAsStringAsync().Result;
                    var res_obj = JsonConvert.DeserializeObject<List<PHR_HSSK_CN>>(res);
                    // A null result from deserializing (no record) is answered with 200, as in the plain calls.
                    if (res_obj != null)
                        return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(res_obj));
                    else
                        return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
                }
                // Reached when the plain call did not succeed, which here means its catch block
                // answered 400. That answer is passed on, and the error already logged there is not repeated.
                return await Task.FromResult(respond);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }


        /// <summary>
        /// Lấy dữ liệu Thông Tin Lúc Sinh
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_TT_LUC_SINHAsync")]
        [ResponseType(typeof(List<HSSK_TT_LUC_SINH>))]
        public async Task<HttpResponseMessage> GetHSSK_TT_LUC_SINH_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                // Unlike the CN async route, this one queries the data layer directly rather than
                // calling the plain action. Each await below is on Task.FromResult, a task that
                // has already finished, so the whole method runs on the request thread just like
                // the plain version.
                EHISController ehisController = new EHISController();
                var kq = ehisController.GetData<HSSK_TT_LUC_SINH>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    var data = kq.Cast<HSSK_TT_LUC_SINH>().ToList();
                    // Awaiting a task that has already finished returns the value at once. The
                    // response body is the same list the plain call returns.
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // As in the plain call, the exception is logged and sent back as 400.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }


        /// <summary>
        /// Lấy dữ liệu Y Tế Sức Khoẻ_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_YTSKAsync")]
        [ResponseType(typeof(List<HSSK_YTSK>))]
        public async Task<HttpResponseMessage> GetHSSK_YTSK_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // The async routes repeat the plain routes' rules: a null result gives 200 with
                // DBNull.Value, and an exception gives a logged 400.
                var kq = ehisController.GetHSSK_YTSK(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(kq));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }


        /// <summary>
        /// Lấy dữ liệu Dị Ứng_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_DIUNGAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public async Task<HttpResponseMessage> GetHSSK_DIUNG_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                var kq = ehisController.GetHSSK_DIUNG(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(kq));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Bệnh Tật_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_BENHTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public async Task<HttpResponseMessage> GetHSSK_BENHTAT_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                var kq = ehisController.GetHSSK_BENHTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(kq));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Khám Tầm Soát Bệnh Tật_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_KTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public async Task<HttpResponseMessage> GetHSSK_KTAT_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                var kq = ehisController.GetHSSK_KTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(kq));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu PT Và Thủ Thuật_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_PTHUATAsync")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public async Task<HttpResponseMessage> GetHSSK_PTHUAT_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_PTHUAT> and the Cast below must name the same type. A mismatch
                // answers 400.
                var kq = ehisController.GetData<HSSK_PTHUAT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    var data = kq.Cast<HSSK_PTHUAT>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Di Ứng Gia Đình_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_DIUNG_GDAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public async Task<HttpResponseMessage> GetHSSK_DIUNG_GD_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                var kq = ehisController.GetHSSK_DIUNG_GD(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(kq));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Bệnh Tật Gia Đình_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_BENHTAT_GDAsync")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public async Task<HttpResponseMessage> GetHSSK_BENHTAT_GD_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_BENHTAT_GD> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_BENHTAT_GD>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    var data = kq.Cast<HSSK_BENHTAT_GD>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Sức Khỏe Sinh Sản_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_SKSSAsync")]
        [ResponseType(typeof(List<HSSK_SKSS>))]
        public async Task<HttpResponseMessage> GetHSSK_SKSS_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_SKSS> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_SKSS>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                // Like the plain SKSS call, an empty list is answered with the empty-value marker
                // rather than an empty array. Keep the two routes alike.
                if (kq != null && kq.Count > 0)
                {
                    var data = kq.Cast<HSSK_SKSS>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Vấn Để Khác_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_VANDE_KHACAsync")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public async Task<HttpResponseMessage> GetHSSK_VANDE_KHAC_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_VANDE_KHAC> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_VANDE_KHAC>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    var data = kq.Cast<HSSK_VANDE_KHAC>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }
        /// <summary>
        /// Lấy dữ liệu Tiêm Chủng_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_TIEM_CHUNGAsync")]
        [ResponseType(typeof(List<HSSK_TIEM_CHUNG>))]
        public async Task<HttpResponseMessage> GetHSSK_TIEM_CHUNG_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_TIEM_CHUNG> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_TIEM_CHUNG>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    var data = kq.Cast<HSSK_TIEM_CHUNG>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Tiêm Chủng Tư Vấn_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_TCHUNG_UVANAsync")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public async Task<HttpResponseMessage> GetHSSK_TCHUNG_UVAN_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                EHISController ehisController = new EHISController();
                // GetData<HSSK_TCHUNG_UVAN> and the Cast below must name the same type.
                var kq = ehisController.GetData<HSSK_TCHUNG_UVAN>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    var data = kq.Cast<HSSK_TCHUNG_UVAN>().ToList();
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(data));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }

        /// <summary>
        /// Lấy dữ liệu Bảo Hiểm Y Tế_Async
        /// </summary>
        /// <param name="token">Mã Token</param>
        /// <param name="ApplicationCode">Mã Ứng Dụng</param>
        /// <param name="MaTinhThanhSoYTe">Mã tỉnh thành sở y tế (Ví dụ: 02, 79)</param>
        /// <param name="MaDangKyOrMaThe">Lấy dữ liệu theo mã đăng ký hoặc số thẻ BHYTs  (1 trong 2 trường bắt buộc phải có dữ liệu)</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/PHIS/GetHSSK_BHYTAsync")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public async Task<HttpResponseMessage> GetHSSK_BHYT_PHisAsync([FromUri]string token, [FromUri]string ApplicationCode, [FromUri]string MaTinhThanhSoYTe, [FromUri]string MaDangKyOrMaThe)
        {
            try
            {
                // Same rules as the plain BHYT call: null gives 200 with DBNull.Value, and an
                // exception gives a logged 400.
                EHISController ehisController = new EHISController();
                var kq = ehisController.GetHSSK_BHYT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.NORVOVAN_HIS);
                if (kq != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(kq));
                }
                else
                    return Request.CreateResponse(HttpStatusCode.OK, await Task.FromResult(DBNull.Value));
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, await Task.FromResult(ex.Message));
            }
        }
        #endregion
        #endregion
    }

}
