/*
 * Serves read-only catalog lookups over HTTP GET, with one action per row type: CSKCB, TON_GIAO,
 * KHUYET_TAT and KHOA. Each action first resolves a connection string from MaTinhThanhSoYTe
 * through a new EHRController. It then opens an EHREntities context on that string and asks
 * LoadDanhMuc<T> for the catalog, passing token and ApplicationCode through. A catalog that is
 * null or empty answers 200 with DBNull.Value; otherwise the list is returned. Three CSKCB actions
 * load the same whole catalog and narrow it in memory by MA_TINH, MA_QH or MA_PX. Caught
 * exceptions are logged and returned as 400.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using MDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        #region EHR
        /// <summary>
        /// Returns the whole CSKCB catalog for MaTinhThanhSoYTe. This action does not test the code
        /// for emptiness before the lookup, unlike the filtered variants. Its whole body,
        /// connection-string lookup included, sits inside the try.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMCSKCB")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCB_KS([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                // The EHRController instance is used here only to reach GetConnectionStringEHR and
                // LoadDanhMuc.
                EHRController sv = new EHRController();
                string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
                // A null or empty connection string is treated as no EHR configuration for this
                // code. The request stops with 400, with the exception object as the body, before
                // any context is opened.
                if (connectionString.IsNullOrEmpty())
                {
                    var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }

                // The context is disposed when the block ends, including on the early returns
                // inside it.
                using (EHREntities db = new EHREntities(connectionString))
                {
                    // The as cast yields null when LoadDanhMuc's result is not a List<CSKCB>. That
                    // case then falls into the same branch as an empty catalog.
                    var dm = sv.LoadDanhMuc<CSKCB>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (dm == null || dm.Count() == 0)
                    {
                        // Null and empty catalogs both answer 200 with DBNull.Value rather than an
                        // empty array, so callers must read that body as no rows.
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, dm);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The caught message is kept, and a Vietnamese line naming MaTinhThanhSoYTe is
                // appended after a newline. The new exception is built from the text alone,
                // without the caught one as its inner exception.
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        /// <summary>
        /// Same CSKCB catalog, narrowed to rows whose MA_TINH equals MaTinhThanh. Checks run in
        /// this order: MaTinhThanhSoYTe, then the connection string, then MaTinhThanh. So a request
        /// missing both codes reports MaTinhThanhSoYTe first.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMCSKCBbyMaTinhThanh")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCBbyMaTinhThanh_KS(
                [FromUri] string token,
                [FromUri] string ApplicationCode,
                [FromUri] string MaTinhThanhSoYTe,
                  [FromUri] string MaTinhThanh
            )
        {
            // Testing here gives an empty code its own message instead of the not-configured one
            // from the connection-string check.
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                var e = new Exception("MaTinhThanhSoYTe đang rỗng.");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            EHRController sv = new EHRController();
            string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                this.LogError(notConfigured);
                return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
            }
            // MaTinhThanh is checked only after the connection string resolves. With an
            // unconfigured MaTinhThanhSoYTe and an empty MaTinhThanh, the configuration error is
            // the one reported.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var e = new Exception("MaTinhThanh đang rỗng.");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            // Only the database work sits inside this try. An exception from
            // GetConnectionStringEHR above is not caught by this catch.
            try
            {
                using (EHREntities db = new EHREntities(connectionString))
                {
                    var dm = sv.LoadDanhMuc<CSKCB>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (dm != null && dm.Count() > 0)
                    {
                        // Matching uses ordinal, case-sensitive string equality on the fully
                        // loaded list. For example, MaTinhThanh "01" matches MA_TINH "01" but not
                        // "1" or " 01". Rows with a null MA_TINH never match, since MaTinhThanh is
                        // non-empty by this point.
                        List<CSKCB> cSKCBs = dm.Where(s => s.MA_TINH == MaTinhThanh).ToList();
                        if (cSKCBs != null)
                        {
                            // ToList never returns null, so any non-empty catalog reaches this
                            // return. When no row matches, the body is an empty list, not
                            // DBNull.Value.
                            return Request.CreateResponse(HttpStatusCode.OK, cSKCBs);
                        }
                    }
                    // Reached only when the catalog itself is null, empty, or not a List<CSKCB>.
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        /// <summary>
        /// Mirrors LoadDMCSKCBbyMaTinhThanh but compares MA_QH with MaQuanHuyen. It keeps the same
        /// check order and the same split between an empty filtered list and DBNull.Value.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMCSKCBbyMaQuanHuyen")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCBbyMaQuanHuyen_KS(
            [FromUri] string token,
            [FromUri] string ApplicationCode,
            [FromUri] string MaTinhThanhSoYTe,
              [FromUri] string MaQuanHuyen
        )
        {
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                var e = new Exception("MaTinhThanhSoYTe đang rỗng.");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            EHRController sv = new EHRController();
            string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                this.LogError(notConfigured);
                return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
            }
            // As with the province variant, an empty MaQuanHuyen is reported only once the
            // connection string has resolved.
            if (MaQuanHuyen.IsNullOrEmpty())
            {
                var e = new Exception("MaQuanHuyen đang rỗng.");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            try
            {
                using (EHREntities db = new EHREntities(connectionString))
                {
                    var dm = sv.LoadDanhMuc<CSKCB>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (dm != null && dm.Count() > 0)
                    {
                        // The full catalog for MaTinhThanhSoYTe is still fetched on every call,
                        // and only then cut down by exact MA_QH match.
                        List<CSKCB> cSKCBs = dm.Where(s => s.MA_QH == MaQuanHuyen).ToList();
                        if (cSKCBs != null)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, cSKCBs);
                        }
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        /// <summary>
        /// Mirrors the other two filtered CSKCB actions, comparing MA_PX with MaPhuongXa.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMCSKCBbyMaPhuongXa")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCBbyMaPhuongXa_KS(
            [FromUri] string token,
            [FromUri] string ApplicationCode,
            [FromUri] string MaTinhThanhSoYTe,
                [FromUri] string MaPhuongXa
        )
        {
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                var e = new Exception("MaTinhThanhSoYTe đang rỗng.");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }
            EHRController sv = new EHRController();
            string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                this.LogError(notConfigured);
                return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
            }
            // MaPhuongXa is validated last, after both MaTinhThanhSoYTe and the connection string.
            if (MaPhuongXa.IsNullOrEmpty())
            {
                var e = new Exception("MaPhuongXa đang rỗng.");
                this.LogError(e);
                return Request.CreateResponse(HttpStatusCode.BadRequest, e);
            }

            try
            {
                using (EHREntities db = new EHREntities(connectionString))
                {
                    var dm = sv.LoadDanhMuc<CSKCB>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (dm != null && dm.Count() > 0)
                    {
                        // A catalog with rows but none for this MaPhuongXa yields 200 with an
                        // empty list.
                        List<CSKCB> cSKCBs = dm.Where(s => s.MA_PX == MaPhuongXa).ToList();
                        if (cSKCBs != null)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, cSKCBs);
                        }
                    }
                    // Reached only when the catalog itself is null, empty, or not a List<CSKCB>.
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        /// <summary>
        /// Returns the TON_GIAO catalog in the same shape as LoadDMCSKCB: configuration check,
        /// load, then DBNull.Value for null or empty, or the list otherwise.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMTonGiao")]
        [ResponseType(typeof(List<TON_GIAO>))]
        public HttpResponseMessage LoadDMTonGiao_KS([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                EHRController sv = new EHRController();
                string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }

                using (EHREntities db = new EHREntities(connectionString))
                {

                    // The type argument and the cast type must name the same row type. A mismatch
                    // makes dm null, and the action answers 200 with DBNull.Value instead of
                    // failing.
                    var dm = sv.LoadDanhMuc<TON_GIAO>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<TON_GIAO>;
                    if (dm == null || dm.Count() == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    else
                    {

                        return Request.CreateResponse(HttpStatusCode.OK, dm);
                    }
                }

            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Only the appended Vietnamese line differs from the CSKCB actions, and it still
                // names MaTinhThanhSoYTe.
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục tôn giáo của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        /// <summary>
        /// Returns the KHUYET_TAT catalog with the same flow. An empty MaTinhThanhSoYTe is not
        /// tested before the lookup and goes straight to GetConnectionStringEHR.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMKhuyetTat")]
        [ResponseType(typeof(List<KHUYET_TAT>))]
        public HttpResponseMessage LoadDMKhuyetTat_KS([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                EHRController sv = new EHRController();
                string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }

                using (EHREntities db = new EHREntities(connectionString))
                {
                    // Null and empty results share the DBNull.Value answer below, so the two
                    // cannot be told apart by the caller.
                    var dm = sv.LoadDanhMuc<KHUYET_TAT>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<KHUYET_TAT>;
                    if (dm == null || dm.Count() == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    else
                    {

                        return Request.CreateResponse(HttpStatusCode.OK, dm);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The caught exception is logged in full before the shorter wrapped one is sent
                // back as the 400 body.
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục khuyết tật của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        /// <summary>
        /// Returns the KHOA catalog with the same flow as the other unfiltered actions. Its whole
        /// body is inside the try, so any failure becomes a logged 400.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMKhoa")]
        [ResponseType(typeof(List<KHOA>))]
        public HttpResponseMessage LoadDMKhoa_KS([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe)
        {
            try
            {
                EHRController sv = new EHRController();
                string connectionString = sv.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    var notConfigured = new Exception("Chưa cấu hình EHR cho Sở y tế '" + MaTinhThanhSoYTe + "'");
                    this.LogError(notConfigured);
                    return Request.CreateResponse(HttpStatusCode.BadRequest, notConfigured);
                }

                using (EHREntities db = new EHREntities(connectionString))
                {

                    // A non-empty list is returned as loaded, with no filtering or ordering
                    // applied here.
                    var dm = sv.LoadDanhMuc<KHOA>(db, token, ApplicationCode, MaTinhThanhSoYTe) as List<KHOA>;
                    if (dm == null || dm.Count() == 0)
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    else
                    {

                        return Request.CreateResponse(HttpStatusCode.OK, dm);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Only the appended Vietnamese line differs from the other catalogs' error text.
                var error = new Exception(ex.Message + "\nKhông load đươc danh mục khoa của Sở y tế '" + MaTinhThanhSoYTe + "'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, error);
            }
        }
        #endregion
    }
}
