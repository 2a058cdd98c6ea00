/*
 * Serves GET routes under api/EHIS that return one section of a person's health record, chosen by
 * the type argument passed to GetData<T>. The person is found by MaDangKyOrMaThe within the
 * province given by MaTinhThanhSoYTe. Every route ends in GetData<T>, either directly or through a
 * mapper or another route. GetData<T> checks the key and the token, reads the person's HSSK ids
 * from the EHR database, then reads the section rows for those ids from the HPHR database. Some
 * sections go through a mapper that copies entity fields into a PHR_ model, while the rest are
 * sent as the entities themselves. The controller keeps no fields: each call builds its own
 * EHRController, HSSKProvider and database contexts, and each route turns a missing result into
 * 200 with DBNull.Value and an exception into 400 with its message.
 */
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using EHR.DataService;
using Spark.Models;
using System.Web.Http.Cors;
using Cda2Fhir.Core.Extension;
using MongoDB.Driver.Linq;
using MDB;

namespace Spark.Controllers
{
    /// <summary>
    /// Cross-origin calls are accepted from any origin, with any header and any method, for every
    /// action in this controller, because the attribute sits on the class.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class EHISController : ApiController
    {
        /// <summary>
        /// Shared reader behind every route. T chooses which section GetHistory&lt;T&gt; returns.
        /// The result is null or an IList with at least one item. It is never an empty list,
        /// because an empty history is turned into null below. The lookup runs in a fixed order:
        /// check the key, check the token, look up the EHR connection, read the ids, look up the
        /// HPHR connection, then read the history. A failure at any step stops the later ones.
        /// </summary>
        internal IList GetData<T>(string token, string ApplicationCode, string MaTinhThanhSoYTe,  string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            // The key is checked before the token, so an empty key fails without a token lookup.
            // This throw and the token throw sit outside the try, so GetData does not log them.
            // The calling route's catch logs them and answers 400 with the message.
            if (MaDangKyOrMaThe.IsNullOrEmpty())
            {
                throw new Exception("GetHSSK_CN_EHIS: MaDangKyOrMaThe đang rỗng");
            }
            // A new EHRController is created on every call. It is used only for the token check
            // and the two per-province connection-string lookups.
            var ehrController = new EHRController();
            // TokenIsValid pairs the token with ApplicationCode. A false result becomes an
            // exception, so a rejected token reaches the client as 400 with this message rather
            // than as a distinct status.
            if (!ehrController.TokenIsValid(token, ApplicationCode))
			{
                throw new Exception("GetHSSK_CN_EHIS: token không hợp lệ");
			}

            try
            {
                // Connection strings are chosen per province. The same MaTinhThanhSoYTe selects
                // both the EHR database here and the HPHR database further down, so a province
                // must be configured for both before any history can be read.
                var ehr_domain_ConnectionString = ehrController.GetConnectionStringEHR(MaTinhThanhSoYTe);
                if (ehr_domain_ConnectionString.IsNullOrEmpty())
                {
                    throw new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                }
                // One provider instance serves both database contexts: first for the id lookup,
                // then for the history read.
                var provider = new HSSKProvider();
				List<string> hsskIDList = null;
				// The EHR context is disposed as soon as the ids are read. Only the plain
				// List<string> of ids is carried over into the second context.
				using (var db = new EHREntities(ehr_domain_ConnectionString))
				{
                    // The id lookup always passes NguonEHR.HPHR, whatever the caller asked for.
                    // The caller's nguonEHR reaches only GetHistory<T>, so changing the source
                    // value of a route changes which history is read, not which ids are found.
                    hsskIDList = provider.GetListHSSKIDOfHSSK_CN(db, MaDangKyOrMaThe, NguonEHR.HPHR);
                }

                // A null id list and an empty id list are treated the same: both go to the else
                // branch, which logs and returns null.
                if (hsskIDList != null && hsskIDList.Count > 0)
                {
                    // The HPHR connection is looked up only after ids are found. For example,
                    // suppose a province has an EHR connection but no HPHR connection. A person
                    // with no ids gets null here, and the route answers 200 with DBNull. A person
                    // with ids hits the throw below, and the route answers 400.
                    var hphr_domain_ConnectionString = ehrController.GetConnectionStringHPHR(MaTinhThanhSoYTe);
                    if (hphr_domain_ConnectionString.IsNullOrEmpty())
                    {
                        throw new Exception($"Chưa cấu hình HPHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                    }
                    using (var db = new EHREntities(hphr_domain_ConnectionString))
                    {
                        // GetHistory<T> reads the rows of type T for all ids in the list, passing
                        // the caller's nguonEHR. The returned list is checked and returned before
                        // this context is disposed.
                        var list = provider.GetHistory<T>(db, hsskIDList, nguonEHR);
                        // An empty history is turned into null, so callers only ever test for null
                        // and never see an empty list.
                        if (list != null && list.Count > 0)
                        {
                            return list;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else
                {
					// A person with no ids is not an error for the caller. The missing id is
					// logged with the key in the message, and null is returned, which every route
					// answers as 200 with DBNull.Value.
					this.LogError(new Exception($"Không tìm thấy hsskcn id của '{MaDangKyOrMaThe}'"));
                    return null;
				}
            }
            catch (Exception ex)
            {
				// A failure inside the try is logged here and then thrown again. The route that
				// called GetData catches it and logs it a second time before answering 400.
				this.LogError(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Mapper for the HSSK_CN section. It returns a list of PHR_HSSK_CN models, or null when
        /// GetData finds nothing. nguonEHR defaults to HPHR, and the sync route relies on that
        /// default by leaving the argument out.
        /// </summary>
        internal List<PHR_HSSK_CN> GetHSSK_CN(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR = NguonEHR.HPHR)
        {
            try
            {
                // GetData may throw for an empty key, a rejected token, a missing connection or a
                // database failure. The catch below passes all of these on to the route.
                var list = GetData<HSSK_CN>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    // Cast throws InvalidCastException if GetHistory returned items of another
                    // type. Distinct removes repeated rows using HSSK_CN's Equals and GetHashCode,
                    // so what counts as a repeat depends on that type.
                    var listData = list.Cast<HSSK_CN>().Distinct().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // Every field is copied as it is, except CreateDate. When ngaycapnhat has
                        // a value, CreateDate takes it; when ngaycapnhat is null, CreateDate keeps
                        // the row's own CreateDate. For example, a row with ngaycapnhat set and an
                        // older CreateDate comes out with the ngaycapnhat value as CreateDate.
                        // InActive is copied, not used as a filter, so inactive rows are returned
                        // too.
                        List<PHR_HSSK_CN> models = (from s in listData
                                                       select new PHR_HSSK_CN
                                                       {
                                                           bidanh = s.bidanh,
                                                           bienphaptranhthai_id = s.bienphaptranhthai_id,
                                                           biethieu = s.biethieu,
                                                           CMND = s.CMND,
                                                           CMND_NCSC = s.CMND_NCSC,
                                                           COS_MATHE = s.COS_MATHE,
                                                           COS_MATHE_DANGKY = s.COS_MATHE_DANGKY,
                                                           CreateBy = s.CreateBy,
                                                           CreateDate = s.ngaycapnhat != null ? s.ngaycapnhat : s.CreateDate,
                                                           cutru_id = s.cutru_id,
                                                           DAN_TOC = s.DAN_TOC,
                                                           DIA_CHI = s.DIA_CHI,
                                                           DIA_CHI_DKTT = s.DIA_CHI_DKTT,
                                                           HSSK_Id = s.HSSK_Id,
                                                           DIEN_THOAI = s.DIEN_THOAI,
                                                           DIEN_THOAI_DD = s.DIEN_THOAI_DD,
                                                           DIEN_THOAI_DD_NCSC = s.DIEN_THOAI_DD_NCSC,
                                                           DIEN_THOAI_NCSC = s.DIEN_THOAI_NCSC,
                                                           EMAIL = s.EMAIL,
                                                           GIOI_TINH = s.GIOI_TINH,
                                                           HE_RH = s.HE_RH,
                                                           honnhan_id = s.honnhan_id,
                                                           HO_TEN = s.HO_TEN,
                                                           HO_TEN_BO = s.HO_TEN_BO,
                                                           HO_TEN_ME = s.HO_TEN_ME,
                                                           HO_TEN_NCSC = s.HO_TEN_NCSC,
                                                           InActive = s.InActive,
                                                           khuyettat_id = s.khuyettat_id,
                                                           MA_HOGD = s.MA_HOGD,
                                                           MA_HSSKCN = s.MA_HSSKCN,
                                                           MA_HUYEN = s.MA_HUYEN,
                                                           MA_KHUVUC = s.MA_KHUVUC,
                                                           MA_QGIA = s.MA_QGIA,
                                                           MA_TINH = s.MA_TINH,
                                                           MA_XA = s.MA_XA,
                                                           MOI_QH_CH = s.MOI_QH_CH,
                                                           MOI_QH_NCSC = s.MOI_QH_NCSC,
                                                           NDKKS_MA_TINH = s.NDKKS_MA_TINH,
                                                           NAM_SINH = s.NAM_SINH,
                                                           ngaydangky = s.ngaydangky,
                                                           ngaykhhgd = s.ngaykhhgd,
                                                           NGAY_CAP = s.NGAY_CAP,
                                                           NGAY_SINH = s.NGAY_SINH,
                                                           NGHE_NGHIEP = s.NGHE_NGHIEP,
                                                           ngoaingu_id = s.ngoaingu_id,
                                                           NGUON_NHAP = s.NGUON_NHAP,
                                                           nguyenquan = s.nguyenquan,
                                                           NHOM_MAU = s.NHOM_MAU,
                                                           noilamviec = s.noilamviec,
                                                           noisinh = s.noisinh,
                                                           NOI_CAP = s.NOI_CAP,
                                                           NOI_O_MA_HUYEN = s.NOI_O_MA_HUYEN,
                                                           NOI_O_MA_TINH = s.NOI_O_MA_TINH,
                                                           NOI_O_MA_XA = s.NOI_O_MA_XA,
                                                           STT = s.STT,
                                                           tdcm_id = s.tdcm_id,
                                                           tdvh = s.tdvh,
                                                           tenthuonggoi = s.tenthuonggoi,
                                                           TEN = s.TEN,
                                                           THANG_SINH = s.THANG_SINH,
                                                           tiengdantoc_id = s.tiengdantoc_id,
                                                           TON_GIAO = s.TON_GIAO,
                                                       }).Distinct().ToList();
                        // The model list follows the order in which GetHistory returned the rows.
                        // Distinct on the models compares with PHR_HSSK_CN's Equals.
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes on to the route without being logged here. Any logging
                // already happened inside GetData, and the route logs again.
                throw ex;
            }
            // Reached when GetData returned null, meaning no ids or no history. The route turns
            // this into 200 with DBNull.Value.
            return null;
        }

        /// <summary>
        /// Sync route for HSSK_CN. It answers with PHR_HSSK_CN models, not the raw entities, and it
        /// is the route that GetHSSK_CN_EHisAsync calls and reads back.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_CN")]
        [ResponseType(typeof(List<PHR_HSSK_CN>))]
        public HttpResponseMessage GetHSSK_CN_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // No source value is passed, so the mapper's default HPHR is used for GetHistory.
                var data = GetHSSK_CN(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    // "No data" is still a success status. The body is DBNull.Value instead of a
                    // list, so a client must check for a null body rather than an empty array or a
                    // 404.
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Every failure becomes 400 with only ex.Message in the body. This covers a bad
                // key, a rejected token, a missing province configuration and database errors
                // alike.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
        /// <summary>
        /// Route for HSSK_TT_LUC_SINH. There is no mapper here, so the client receives the entity
        /// type itself, with whatever properties it carries.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_TT_LUC_SINH")]
        [ResponseType(typeof(List<HSSK_TT_LUC_SINH>))]
        public HttpResponseMessage GetHSSK_TT_LUC_SINH_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR. The list is either null or non-empty, because
                // of how GetData works.
                var list = GetData<HSSK_TT_LUC_SINH>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    // Cast copies the items into a typed list so that the serializer sees
                    // List<HSSK_TT_LUC_SINH>, matching the declared ResponseType.
                    List<HSSK_TT_LUC_SINH> listData = list.Cast<HSSK_TT_LUC_SINH>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Mapper for the HSSK_YTSK section, following the same pattern as GetHSSK_CN. It returns
        /// PHR_HSSK_YTSK models or null, and exceptions from GetData pass through to the route
        /// unchanged.
        /// </summary>
        internal List<PHR_HSSK_YTSK> GetHSSK_YTSK(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            try
            {
                var list = GetData<HSSK_YTSK>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    List<HSSK_YTSK> listData = list.Cast<HSSK_YTSK>().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // Eight fields are copied one to one with no derived values. Distinct then
                        // compares models with PHR_HSSK_YTSK's Equals, so rows are only merged if
                        // that type treats them as equal.
                        List<PHR_HSSK_YTSK> models = (from x in listData
                                                         select new PHR_HSSK_YTSK
                                                         {
                                                             DA_BO = x.DA_BO,
                                                             HSSK_Id = x.HSSK_Id,
                                                             MO_TA = x.MO_TA,
                                                             TAN_SUAT = x.TAN_SUAT,
                                                             YTSK_Id = x.YTSK_Id,
                                                             nguoinhap = x.nguoinhap,
                                                             maynhap = x.maynhap,
                                                             ngaynhap = x.ngaynhap

                                                         }).Distinct().ToList();
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        [HttpGet]
        [Route("api/EHIS/GetHSSK_YTSK")]
        [ResponseType(typeof(List<PHR_HSSK_YTSK>))]
        public HttpResponseMessage GetHSSK_YTSK_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The route passes HPHR explicitly, because this mapper has no default source
                // value.
                var data = GetHSSK_YTSK(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Mapper for the HSSK_DIUNG section. It copies the rows into PHR_HSSK_DIUNG models and
        /// returns null when GetData finds nothing.
        /// </summary>
        internal List<PHR_HSSK_DIUNG> GetHSSK_DIUNG(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            try
            {
                var list = GetData<HSSK_DIUNG>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    List<HSSK_DIUNG> listData = list.Cast<HSSK_DIUNG>().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // Unlike the CN and YTSK mappers, there is no Distinct here. Every row
                        // from GetHistory yields one model, repeats included, in the order
                        // received.
                        List<PHR_HSSK_DIUNG> models = (from x in listData
                                                       select new PHR_HSSK_DIUNG
                                                       {
                                                           DIUNG_Id = x.DIUNG_Id,
                                                           HSSK_Id = x.HSSK_Id,
                                                           MOTA = x.MOTA,
                                                           nguoinhap = x.nguoinhap,
                                                           maynhap = x.maynhap,
                                                           ngaynhap = x.ngaynhap
                                                       }).ToList();
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        [HttpGet]
        [Route("api/EHIS/GetHSSK_DIUNG")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public HttpResponseMessage GetHSSK_DIUNG_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // HPHR is passed explicitly. A null result becomes the DBNull body, and an
                // exception becomes 400.
                var data = GetHSSK_DIUNG(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Mapper for the HSSK_BENHTAT section. It is declared public, unlike the internal CN, YTSK
        /// and DIUNG mappers, but follows the same null-or-models pattern.
        /// </summary>
        public List<PHR_HSSK_BENHTAT> GetHSSK_BENHTAT(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            try
            {
                var list = GetData<HSSK_BENHTAT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    List<HSSK_BENHTAT> listData = list.Cast<HSSK_BENHTAT>().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // MAC_BENH and LBENH_CN_Id are copied as they are along with the entry
                        // fields. There is no Distinct, so every source row gives one model.
                        List<PHR_HSSK_BENHTAT> models = (from x in listData
                                                         select new PHR_HSSK_BENHTAT
                                                         {
                                                             HSSK_Id = x.HSSK_Id,
                                                             LBENH_CN_Id = x.LBENH_CN_Id,
                                                             MAC_BENH = x.MAC_BENH,
                                                             MOTA = x.MOTA,
                                                             nguoinhap = x.nguoinhap,
                                                             maynhap = x.maynhap,
                                                             ngaynhap = x.ngaynhap                                                          
                                                         }).ToList();
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }


        [HttpGet]
        [Route("api/EHIS/GetHSSK_BENHTAT")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public HttpResponseMessage GetHSSK_BENHTAT_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // Both this sync route and GetHSSK_BENHTAT_EHisAsync call the same mapper with
                // HPHR, so they return the same data.
                var data = GetHSSK_BENHTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Mapper for the HSSK_KTAT section. It is public and copies six fields per row into
        /// PHR_HSSK_KTAT, returning null when GetData finds nothing.
        /// </summary>
        public List<PHR_HSSK_KTAT> GetHSSK_KTAT(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            try
            {
                var list = GetData<HSSK_KTAT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    List<HSSK_KTAT> listData = list.Cast<HSSK_KTAT>().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // A one-to-one copy with no Distinct, so the model count equals the number
                        // of rows GetHistory returned.
                        List<PHR_HSSK_KTAT> models = (from x in listData
                                                      select new PHR_HSSK_KTAT
                                                      {
                                                          HSSK_Id = x.HSSK_Id,
                                                          KTAT_Id = x.KTAT_Id,
                                                          MOTA = x.MOTA,
                                                          nguoinhap = x.nguoinhap,
                                                          maynhap = x.maynhap,
                                                          ngaynhap = x.ngaynhap
                                                      }).ToList();
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        [HttpGet]
        [Route("api/EHIS/GetHSSK_KTAT")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public HttpResponseMessage GetHSSK_KTAT_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                var data = GetHSSK_KTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Route for HSSK_PTHUAT. There is no mapper, so the entities are serialized directly, as
        /// declared by ResponseType.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_PTHUAT")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public HttpResponseMessage GetHSSK_PTHUAT_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR. Any failure in GetData, including the key and
                // token checks, lands in this method's catch.
                var list = GetData<HSSK_PTHUAT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_PTHUAT> listData = list.Cast<HSSK_PTHUAT>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Mapper for the HSSK_DIUNG_GD section. It carries NGUOI_MAC on top of the fields the
        /// DIUNG mapper copies, and returns null when GetData finds nothing.
        /// </summary>
        public List<PHR_HSSK_DIUNG_GD> GetHSSK_DIUNG_GD(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            try
            {
                var list = GetData<HSSK_DIUNG_GD>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    List<HSSK_DIUNG_GD> listData = list.Cast<HSSK_DIUNG_GD>().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // One model per row, with no Distinct, so repeated rows from the source
                        // stay repeated.
                        List<PHR_HSSK_DIUNG_GD> models = (from x in listData
                                                          select new PHR_HSSK_DIUNG_GD
                                                          {
                                                              HSSK_Id = x.HSSK_Id,
                                                              DIUNG_Id = x.DIUNG_Id,
                                                              MOTA = x.MOTA,
                                                              NGUOI_MAC = x.NGUOI_MAC,
                                                              nguoinhap = x.nguoinhap,
                                                              maynhap = x.maynhap,
                                                              ngaynhap = x.ngaynhap
                                                          }).ToList();
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        [HttpGet]
        [Route("api/EHIS/GetHSSK_DIUNG_GD")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public HttpResponseMessage GetHSSK_DIUNG_GD_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // HPHR is passed explicitly, and the answer follows the same 200-list, 200-DBNull
                // or 400 pattern as the other routes.
                var data = GetHSSK_DIUNG_GD(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Route for HSSK_BENHTAT_GD. It returns the entity list with no mapper, unlike
        /// GetHSSK_BENHTAT_EHis, which maps into PHR_ models.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_BENHTAT_GD")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public HttpResponseMessage GetHSSK_BENHTAT_GD_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR. A non-null list always has at least one item
                // here.
                var list = GetData<HSSK_BENHTAT_GD>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_BENHTAT_GD> listData = list.Cast<HSSK_BENHTAT_GD>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Route for HSSK_SKSS, returning the entities unmapped.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_SKSS")]
        [ResponseType(typeof(List<HSSK_SKSS>))]
        public HttpResponseMessage GetHSSK_SKSS_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // GetData does all the checking. This method only casts the list and chooses the
                // status.
                var list = GetData<HSSK_SKSS>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_SKSS> listData = list.Cast<HSSK_SKSS>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Route for HSSK_VANDE_KHAC. It is the only route that passes NguonEHR.EHIS to GetData.
        /// GetHSSK_VANDE_KHAC_EHisAsync passes HPHR for the same section, so the two routes can
        /// read different histories for the same person.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_VANDE_KHAC")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public HttpResponseMessage GetHSSK_VANDE_KHAC_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // A second controller instance is built just to call GetData. GetData reads no
                // instance fields, so this only changes which instance its LogError calls run on.
                var ehisCtrler = new EHISController();
                // EHIS reaches GetHistory only. The id lookup inside GetData still uses HPHR, so
                // both routes resolve the same ids.
                var list = ehisCtrler.GetData<HSSK_VANDE_KHAC>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.EHIS);
                if (list != null)
                {
                    List<HSSK_VANDE_KHAC> listData = list.Cast<HSSK_VANDE_KHAC>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Route for HSSK_TIEM_CHUNG, returning the entities unmapped with the HPHR source value.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_TIEM_CHUNG")]
        [ResponseType(typeof(List<HSSK_TIEM_CHUNG>))]
        public HttpResponseMessage GetHSSK_TIEM_CHUNG_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // A null result means the person has no ids or no rows. Both cases give the same
                // DBNull answer.
                var list = GetData<HSSK_TIEM_CHUNG>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_TIEM_CHUNG> listData = list.Cast<HSSK_TIEM_CHUNG>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Route for HSSK_TCHUNG_UVAN, returning the entities unmapped.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_TCHUNG_UVAN")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public HttpResponseMessage GetHSSK_TCHUNG_UVAN_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR, as in the other unmapped routes apart from
                // the sync VANDE_KHAC route.
                var list = GetData<HSSK_TCHUNG_UVAN>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_TCHUNG_UVAN> listData = list.Cast<HSSK_TCHUNG_UVAN>().ToList();

                    return Request.CreateResponse(HttpStatusCode.OK, listData);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

		/// <summary>
		/// Mapper for the HSSK_BHYT section. It copies the card rows into PHR_BHYT models and
		/// returns null when GetData finds nothing.
		/// </summary>
		public List<PHR_BHYT> GetHSSK_BHYT(string token, string ApplicationCode, string MaTinhThanhSoYTe, string MaDangKyOrMaThe, NguonEHR nguonEHR)
        {
            try
            {
				var list = GetData<HSSK_BHYT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, nguonEHR);
                if (list != null)
                {
                    List<HSSK_BHYT> listData = list.Cast<HSSK_BHYT>().ToList();

                    if (listData != null && listData.Count > 0)
                    {
                        // CreateDate is copied straight from the row here. Unlike the CN mapper,
                        // no other date takes its place. There is no Distinct, so every row yields
                        // one model.
                        List<PHR_BHYT> models = (from s in listData
                                                    select new PHR_BHYT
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
                        return models;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return null;
        }

        [HttpGet]
        [Route("api/EHIS/GetHSSK_BHYT")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public HttpResponseMessage GetHSSK_BHYT_EHis([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // HPHR is passed explicitly. The same mapper also serves GetHSSK_BHYT_EHisAsync.
                var data = GetHSSK_BHYT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, data);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
		
        /// <summary>
        /// Async route for HSSK_CN. It reuses the sync route in full and then reads that route's
        /// response back into a model list before answering again.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_CNAsync")]
        [ResponseType(typeof(List<PHR_HSSK_CN>))]
        public async Task<HttpResponseMessage> GetHSSK_CN_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The sync route returns a finished HttpResponseMessage whose body is an object
                // still to be serialized. The code below serializes that body to text and parses
                // it back into a new List<PHR_HSSK_CN>, so the client receives a fresh copy of the
                // same data.
                var response = this.GetHSSK_CN_EHis(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe);
                // Errors from the inner endpoint arrive here as a 400 response, not an exception,
                // and are answered as they are.
                if (response.IsSuccessStatusCode)
                {
                    //Get the content of response
                    var responseContent = response.Content.ReadAsStringAsync().Result;

                    //Deserialize the response content
                    var data = JsonConvert.DeserializeObject<List<PHR_HSSK_CN>>(responseContent);
                    // Only a JSON null body (no record) gives null here, answered as the sync route does.
                    if (data != null)
                    {
                        // Task.FromResult gives a task that is already complete, so each await in
                        // this method resumes at once. Apart from the blocking read of the body,
                        // the route runs synchronously on the request thread.
                        return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                    }
                    else
                    {
                        return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));

                    }
                }
                else
                {

                    // The sync route's 400 response is returned as the same object, with its
                    // status and message body unchanged.
                    return await Task.FromResult<HttpResponseMessage>(response);
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                // This catch is reached by failures in reading or parsing the body. Failures
                // inside the sync route were already turned into a response and logged there.
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }


		/// <summary>
		/// The inner endpoint returns an HttpResponseMessage that is never null and has already
		/// caught its own errors; it is answered as it is.
		/// </summary>
		[HttpGet]
        [Route("api/EHIS/GetHSSK_TT_LUC_SINHAsync")]
        [ResponseType(typeof(List<HSSK_TT_LUC_SINH>))]
        public async Task<HttpResponseMessage> GetHSSK_TT_LUC_SINH_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // Unlike the CN async route, the response is not read back. Whatever status and
                // body the sync route built are returned as they are.
                var response = GetHSSK_TT_LUC_SINH_EHis(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe);
                if (response != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(response);
                }
                else
                {

                    // This branch is kept for a null response and answers in the same form the
                    // sync route uses for "no data".
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }

        /// <summary>
        /// Async route for HSSK_YTSK. It calls the same mapper with HPHR that the sync route uses,
        /// and wraps each finished response in a completed task.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_YTSKAsync")]
        [ResponseType(typeof(List<PHR_HSSK_YTSK>))]
        public async Task<HttpResponseMessage> GetHSSK_YTSK_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
				// The mapper is called directly rather than through the sync route, so its
				// exceptions land in this method's catch and are logged here.
				var data = GetHSSK_YTSK(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_DIUNG. It produces the same data and status rules as the sync
        /// route, with completed tasks around the responses.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_DIUNGAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG>))]
        public async Task<HttpResponseMessage> GetHSSK_DIUNG_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
				// HPHR is passed explicitly. A null result becomes the DBNull body, and an
				// exception becomes 400 with the message.
				var data = GetHSSK_DIUNG(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_BENHTAT. It uses the public mapper with HPHR, the same as the sync
        /// route.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_BENHTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_BENHTAT>))]
        public async Task<HttpResponseMessage> GetHSSK_BENHTAT_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
				// Any failure in GetData or in the mapping reaches the catch below, which logs it
				// and answers 400.
				var data = GetHSSK_BENHTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_KTAT, mirroring the sync route.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_KTATAsync")]
        [ResponseType(typeof(List<PHR_HSSK_KTAT>))]
        public async Task<HttpResponseMessage> GetHSSK_KTAT_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
				// The source value is HPHR, so this route and the sync route read the same
				// history.
				var data = GetHSSK_KTAT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_PTHUAT. It calls GetData itself instead of the sync route and
        /// returns the entities unmapped.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_PTHUATAsync")]
        [ResponseType(typeof(List<HSSK_PTHUAT>))]
        public async Task<HttpResponseMessage> GetHSSK_PTHUAT_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR, as in the sync route. The cast list is
                // non-empty whenever it is not null.
                var list = GetData<HSSK_PTHUAT>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_PTHUAT> listData = list.Cast<HSSK_PTHUAT>().ToList();

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, listData));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_DIUNG_GD. It uses the same mapper and source value as the sync
        /// route.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_DIUNG_GDAsync")]
        [ResponseType(typeof(List<PHR_HSSK_DIUNG_GD>))]
        public async Task<HttpResponseMessage> GetHSSK_DIUNG_GD_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
				// A null result from the mapper means no ids or no rows. Both cases give the same
				// DBNull answer.
				var data = GetHSSK_DIUNG_GD(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }
        }
        /// <summary>
        /// Async route for HSSK_BENHTAT_GD. It returns the entities unmapped, with HPHR as the
        /// source value.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_BENHTAT_GDAsync")]
        [ResponseType(typeof(List<HSSK_BENHTAT_GD>))]
        public async Task<HttpResponseMessage> GetHSSK_BENHTAT_GD_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {

                // GetData runs the key and token checks first. Their exceptions reach the catch
                // below and become 400.
                var list = GetData<HSSK_BENHTAT_GD>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_BENHTAT_GD> listData = list.Cast<HSSK_BENHTAT_GD>().ToList();

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, listData));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_SKSS, returning the entities unmapped.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_SKSSAsync")]
        [ResponseType(typeof(List<HSSK_SKSS>))]
        public async Task<HttpResponseMessage> GetHSSK_SKSS_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR, matching the sync route.
                var list = GetData<HSSK_SKSS>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_SKSS> listData = list.Cast<HSSK_SKSS>().ToList();

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, listData));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_VANDE_KHAC. It calls GetData on this instance with HPHR, whereas
        /// the sync route uses a new instance and EHIS, so the two can return different rows.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_VANDE_KHACAsync")]
        [ResponseType(typeof(List<HSSK_VANDE_KHAC>))]
        public async Task<HttpResponseMessage> GetHSSK_VANDE_KHAC_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // Only GetHistory sees this HPHR value. The id lookup is the same for both
                // VANDE_KHAC routes.
                var list = GetData<HSSK_VANDE_KHAC>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_VANDE_KHAC> listData = list.Cast<HSSK_VANDE_KHAC>().ToList();

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, listData));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_TIEM_CHUNG, returning the entities unmapped.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_TIEM_CHUNGAsync")]
        [ResponseType(typeof(List<HSSK_TIEM_CHUNG>))]
        public async Task<HttpResponseMessage> GetHSSK_TIEM_CHUNG_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR, as in the sync route.
                var list = GetData<HSSK_TIEM_CHUNG>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_TIEM_CHUNG> listData = list.Cast<HSSK_TIEM_CHUNG>().ToList();

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, listData));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
        /// <summary>
        /// Async route for HSSK_TCHUNG_UVAN, returning the entities unmapped.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_TCHUNG_UVANAsync")]
        [ResponseType(typeof(List<HSSK_TCHUNG_UVAN>))]
        public async Task<HttpResponseMessage> GetHSSK_TCHUNG_UVAN_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
                // The source value is fixed to HPHR. A null list and an exception are handled as
                // in every other route.
                var list = GetData<HSSK_TCHUNG_UVAN>(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (list != null)
                {
                    List<HSSK_TCHUNG_UVAN> listData = list.Cast<HSSK_TCHUNG_UVAN>().ToList();

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, listData));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }

        /// <summary>
        /// Async route for HSSK_BHYT. It calls the public mapper with HPHR, so it returns PHR_BHYT
        /// models exactly as the sync route does.
        /// </summary>
        [HttpGet]
        [Route("api/EHIS/GetHSSK_BHYTAsync")]
        [ResponseType(typeof(List<PHR_BHYT>))]
        public async Task<HttpResponseMessage> GetHSSK_BHYT_EHisAsync([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaDangKyOrMaThe)
        {
            try
            {
				// The mapper is called directly, so its exceptions are logged in this method's
				// catch rather than in the sync route's catch.
				var data = GetHSSK_BHYT(token, ApplicationCode, MaTinhThanhSoYTe, MaDangKyOrMaThe, NguonEHR.HPHR);
                if (data != null)
                {
                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, data));
                }
                else
                {

                    return await Task.FromResult<HttpResponseMessage>(Request.CreateResponse(HttpStatusCode.OK, System.DBNull.Value));
                }
            }
            catch (Exception ex)
            {
				this.LogError(ex);
                return await Task.FromResult<HttpResponseMessage>(Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message));
            }

        }
    }
}
