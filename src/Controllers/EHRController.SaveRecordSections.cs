/*
 * Saves HSSK record sections, each a single entity or a list, into a database picked by a NguonEHR
 * value. Each section has an internal method that checks its input, stamps nguonnhaplieu as 1
 * (mapping PHR_ input types onto entity types where needed) and hands the result to the generic
 * SaveHSSK. That method picks a connection string, opens an EHREntities context and passes
 * everything to the SaveHSSK overload that takes the context. Each POST route wraps one internal
 * method, passing NguonEHR.PHR and no MaTinhThanhSoYTe, and answers true when the returned list
 * has items. SaveHSSK_CN saves the NguoiGiamHo record first so its saved copy can be attached to
 * the main record.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using Hl7.Fhir.Model;
using MDB;
using Newtonsoft.Json;
using Spark.MetaStore;
using Spark.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        #region HSSK LANG_TAM

        /// <summary>
        /// Lưu dữu liệu HSSK theo đối tượng truyền vào
        /// </summary>
        private IList SaveHSSK<T>(T value, string token, string ApplicationCode, LoaiHoSo? LoaiVacXin = null, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            // The check comes before any connection lookup, so a null value never opens a context;
            // nothing is logged here, since the section methods log their own failures.
            if (value == null)
            {
                var ex = new Exception("data is null");
                throw ex;
            }

            try
            {
                var connectioninfo = "";
                // Only PHR and HPHR have their own lookups; every other NguonEHR value, Web
                // included, falls through to the EHR connection. MaTinhThanhSoYTe goes to
                // whichever lookup runs, and the public routes in this file always send null.
                if (nguonEHR == NguonEHR.PHR)
                {
                    connectioninfo = GetConnectionStringPHR(MaTinhThanhSoYTe);
                }
                else if (nguonEHR == NguonEHR.HPHR)
                {
                    connectioninfo = GetConnectionStringHPHR(MaTinhThanhSoYTe);
                }
                else
                {
                    connectioninfo = GetConnectionStringEHR(MaTinhThanhSoYTe);
                }
                // A connection string that fails IsNotNullAndNotEmpty means the source is not set
                // up, so the call throws instead of opening a context.
                if (connectioninfo.IsNotNullAndNotEmpty())
                {
                    // The using block disposes the context when the inner save returns or throws,
                    // so each call to this method gets its own short-lived context.
                    using (var datactx = new EHREntities(connectioninfo))
                    {
                        // The inner overload takes its arguments in a different order: the context
                        // comes fourth, then MaTinhThanhSoYTe, then LoaiVacXin.
                        return SaveHSSK(value, token, ApplicationCode, datactx, MaTinhThanhSoYTe, LoaiVacXin);
                    }
                }
                else
                {
                    // The message ends with the NguonEHR name, which tells which source's
                    // connection lookup came back empty.
                    var ex = new Exception("Chưa cấu hình hệ thống " + nguonEHR.ToString());
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Rethrows whatever the lookup, the context or the inner save raised, with no
                // wrapping or logging at this level.
                throw ex;
            }
        }

        /// <summary>
        /// Saves one HSSK_CN built from a PHR_HSSK_CN, saving its NguoiGiamHo first when one is
        /// given. The result is the generic save's list cast with as, so it is null when that list
        /// is not a List&lt;HSSK_CN&gt;.
        /// </summary>
        internal IList SaveHSSK_CN(string token, string ApplicationCode, PHR_HSSK_CN data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // The stamp is set on the input before Convert2HSSKCN so the converted record
                // carries the source number; the NguoiGiamHo input gets the same stamp before its
                // own conversion.
                data.NGUON_NHAP = (int)nguonEHR;
                HSSK_CN NguoiGiamHo = null;
                if (data.NguoiGiamHo != null)
                {
                    data.NguoiGiamHo.NGUON_NHAP = (int)nguonEHR;
                    // The NguoiGiamHo is converted and saved on its own, before the main record,
                    // because the main record is given the saved copy.
                    var _NguoiGiamHo = data.NguoiGiamHo.Convert2HSSKCN();
                    if (nguonEHR == EHR.DataService.NguonEHR.Web)
                    {
                        // new Guid throws on a null CreateBy or one not in GUID format, so a
                        // Web-source NguoiGiamHo must have a GUID string in CreateBy or the whole
                        // save stops.
                        _NguoiGiamHo.UserID_thuthap = new Guid(_NguoiGiamHo.CreateBy);
                        _NguoiGiamHo.NGUON_NHAP = (int)EHR.DataService.NguonEHR.EHR;
                    }
                    // For a Web request nguonEHR is still Web at this point, since it is changed
                    // only further down; the generic save still uses the EHR connection, because
                    // Web falls to its last branch. LoaiVacXin is passed as null.
                    var NguoiGiamHo_Res = this.SaveHSSK(_NguoiGiamHo, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe) as List<HSSK_CN>;
                    // If the save gives null, a result that is not a List<HSSK_CN>, or an empty
                    // list, NguoiGiamHo stays null and the main record is saved without one; no
                    // error is raised for that.
                    if (NguoiGiamHo_Res != null && NguoiGiamHo_Res.Count > 0)
                    {
                        NguoiGiamHo = NguoiGiamHo_Res.FirstOrDefault();
                    }
                }
                var hssk_cn = data.Convert2HSSKCN();
                // The person of a Web source is stored as EHR the same way.
                if (nguonEHR == EHR.DataService.NguonEHR.Web)
                {
                    nguonEHR = EHR.DataService.NguonEHR.EHR;
                    // The same Guid rule as for NguoiGiamHo applies: CreateBy must parse as a GUID
                    // or an exception ends the save.
                    hssk_cn.UserID_thuthap = new Guid(hssk_cn.CreateBy);
                    hssk_cn.NGUON_NHAP = (int)EHR.DataService.NguonEHR.EHR;
                }

                // The saved NguoiGiamHo from the first save is attached, not the converted input
                // object.
                if (NguoiGiamHo != null)
                {
                    hssk_cn.NguoiGiamHo = NguoiGiamHo;
                }
                List<HSSK_CN> ret = this.SaveHSSK(hssk_cn, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe) as List<HSSK_CN>;
                // The saved NguoiGiamHo is set again on each returned item, so every result
                // carries it whatever the inner save put there.
                if (ret != null && ret.Count > 0 && NguoiGiamHo != null)
                {
                    foreach (HSSK_CN item in ret)
                    {
                        item.NguoiGiamHo = NguoiGiamHo;
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Web API entry: token and ApplicationCode come from the query string and the record from
        /// the body; it always saves against the PHR source with no MaTinhThanhSoYTe.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_CN")]
        public bool SaveHSSK_CN([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] PHR_HSSK_CN data)
        {
            if (data == null)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                IList lstRs = SaveHSSK_CN(token, ApplicationCode, data, NguonEHR.PHR, null);
                // The route answers true only when at least one record comes back; a null or empty
                // result gives false, while an exception goes out after logging.
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        internal IList SaveHSSK_TT_LUC_SINH(string token, string ApplicationCode, HSSK_TT_LUC_SINH data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            try
            {
                // Here the null check sits inside the try, unlike most section methods, so its
                // exception also passes through the catch below before leaving.
                if (data == null)
                {
                    var ex = new Exception("Data is null");
                    this.LogError(ex);
                    throw ex;
                }
                // nguonnhaplieu is set to 1 on every section saved in this file, whatever nguonEHR
                // says, and the caller's object is changed in place.
                data.nguonnhaplieu = 1;
                return SaveHSSK<HSSK_TT_LUC_SINH>(data, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_TT_LUC_SINH")]
        public bool SaveHSSK_TT_LUC_SINH([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] HSSK_TT_LUC_SINH data)
        {
            try
            {
                // A null body reaches the internal method and ends in a logged, rethrown
                // exception, not a false result.
                IList lstRs = SaveHSSK_TT_LUC_SINH(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies each PHR_HSSK_YTSK into a new HSSK_YTSK; fields missing from the initializer keep
        /// their defaults and the input objects stay unchanged. An empty list is rejected just like
        /// null.
        /// </summary>
        internal IList SaveHSSK_YTSK(string token, string ApplicationCode, List<PHR_HSSK_YTSK> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // ngaynhap is the server's local time at mapping, not a time from the input, so
                // every item in one request gets nearly the same stamp.
                var lsttBenh = data.Select(x => new HSSK_YTSK
                {
                    DA_BO = x.DA_BO,
                    HSSK_Id = x.HSSK_Id,
                    MO_TA = x.MO_TA,
                    TAN_SUAT = x.TAN_SUAT,
                    YTSK_Id = x.YTSK_Id,
                    nguoinhap = x.nguoinhap,
                    nguonnhaplieu = 1,
                    maynhap = x.maynhap,
                    ngaynhap = DateTime.Now
                }).ToList();
                // The whole list goes to the generic save as one value, so T is List<HSSK_YTSK>
                // and all items share one context.
                return SaveHSSK(lsttBenh, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_YTSK")]
        public bool SaveHSSK_YTSK([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<PHR_HSSK_YTSK> data)
        {
            try
            {
                IList lstRs = SaveHSSK_YTSK(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same mapping pattern as SaveHSSK_YTSK for KTAT rows: HSSK_Id, KTAT_Id and MOTA are
        /// copied, nguoinhap and maynhap come from the input, and the entry time comes from the
        /// server clock.
        /// </summary>
        internal IList SaveHSSK_KTAT(string token, string ApplicationCode, List<PHR_HSSK_KTAT> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                var _lsttBenh = data.Select(x => new HSSK_KTAT
                {
                    HSSK_Id = x.HSSK_Id,
                    KTAT_Id = x.KTAT_Id,
                    MOTA = x.MOTA,
                    nguoinhap = x.nguoinhap,
                    nguonnhaplieu = 1,
                    maynhap = x.maynhap,
                    ngaynhap = DateTime.Now
                }).ToList();
                return this.SaveHSSK(_lsttBenh, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_KTAT")]
        public bool SaveHSSK_KTAT([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<PHR_HSSK_KTAT> data)
        {
            try
            {
                // Same result rule as the other routes: false for a null or empty result,
                // exceptions logged and rethrown.
                IList lstRs = SaveHSSK_KTAT(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Takes HSSK_PTHUAT entities directly instead of mapping them, so the saved objects are
        /// the request's own instances.
        /// </summary>
        internal IList SaveHSSK_PTHUAT(string token, string ApplicationCode, List<HSSK_PTHUAT> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // These entity objects are changed in place before saving.
                foreach (var item in data)
                {
                    item.nguonnhaplieu = 1;
                }

                // An empty list never gets here, because the check above throws for a count of
                // zero just as for null.
                return this.SaveHSSK(data, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_PTHUAT")]
        public bool SaveHSSK_PTHUAT([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<HSSK_PTHUAT> data)
        {
            try
            {
                IList lstRs = SaveHSSK_PTHUAT(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Single-record path like SaveHSSK_TT_LUC_SINH, but the null check is outside the try, so
        /// that exception is logged only once here.
        /// </summary>
        internal IList SaveHSSK_SKSS(string token, string ApplicationCode, HSSK_SKSS data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                data.nguonnhaplieu = 1;
                return SaveHSSK(data, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_SKSS")]
        public bool SaveHSSK_SKSS([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] HSSK_SKSS data)
        {
            try
            {
                // SKSS uses the PHR source and the same true-on-items result rule as the other
                // routes.
                IList lstRs = SaveHSSK_SKSS(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same in-place stamping as SaveHSSK_PTHUAT, applied to VANDE_KHAC rows.
        /// </summary>
        internal IList SaveHSSK_VANDE_KHAC(string token, string ApplicationCode, List<HSSK_VANDE_KHAC> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                foreach (var item in data)
                {
                    item.nguonnhaplieu = 1;
                }

                return SaveHSSK(data, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_VANDE_KHAC")]
        public bool SaveHSSK_VANDE_KHAC([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<HSSK_VANDE_KHAC> data)
        {
            try
            {
                IList lstRs = SaveHSSK_VANDE_KHAC(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike most section methods, the null or empty check here throws without calling
        /// LogError; the public route logs the exception when it catches it.
        /// </summary>
        internal IList SaveHSSK_DIUNG(string token, string ApplicationCode, List<PHR_HSSK_DIUNG> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                throw ex;
            }
            try
            {
                // Each row keeps DIUNG_Id, HSSK_Id and MOTA from the input; ngaynhap is taken from
                // the server clock at mapping.
                var lsttBenh = data.Select(x => new HSSK_DIUNG
                {
                    DIUNG_Id = x.DIUNG_Id,
                    HSSK_Id = x.HSSK_Id,
                    MOTA = x.MOTA,
                    nguoinhap = x.nguoinhap,
                    nguonnhaplieu = 1,
                    maynhap = x.maynhap,
                    ngaynhap = DateTime.Now
                }).ToList();
                return SaveHSSK(lsttBenh, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_DIUNG")]
        public bool SaveHSSK_DIUNG([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<PHR_HSSK_DIUNG> data)
        {
            try
            {
                IList lstRs = SaveHSSK_DIUNG(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        internal IList SaveHSSK_DIUNG_GD(string token, string ApplicationCode, List<PHR_HSSK_DIUNG_GD> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // NGUOI_MAC is the one field added over the SaveHSSK_DIUNG mapping; the other
                // copied and stamped fields match it.
                var lsttBenh = data.Select(x => new HSSK_DIUNG_GD
                {
                    HSSK_Id = x.HSSK_Id,
                    DIUNG_Id = x.DIUNG_Id,
                    MOTA = x.MOTA,
                    NGUOI_MAC = x.NGUOI_MAC,
                    nguoinhap = x.nguoinhap,
                    nguonnhaplieu = 1,
                    maynhap = x.maynhap,
                    ngaynhap = DateTime.Now
                }).ToList();
                return SaveHSSK(lsttBenh, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_DIUNG_GD")]
        public bool SaveHSSK_DIUNG_GD([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<PHR_HSSK_DIUNG_GD> data)
        {
            try
            {
                IList lstRs = SaveHSSK_DIUNG_GD(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        internal IList SaveHSSK_BENHTAT(string token, string ApplicationCode, List<PHR_HSSK_BENHTAT> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // MAC_BENH and LBENH_CN_Id are carried over along with the usual entry fields;
                // ngaynhap again comes from DateTime.Now.
                var lsttBenh = data.Select(x => new HSSK_BENHTAT
                {
                    HSSK_Id = x.HSSK_Id,
                    LBENH_CN_Id = x.LBENH_CN_Id,
                    MAC_BENH = x.MAC_BENH,
                    MOTA = x.MOTA,
                    nguoinhap = x.nguoinhap,
                    nguonnhaplieu = 1,
                    maynhap = x.maynhap,
                    ngaynhap = DateTime.Now
                }).ToList();
                return SaveHSSK(lsttBenh, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_BENHTAT")]
        public bool SaveHSSK_BENHTAT([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<PHR_HSSK_BENHTAT> data)
        {
            try
            {
                IList lstRs = SaveHSSK_BENHTAT(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Takes HSSK_BENHTAT_GD entities directly, as SaveHSSK_PTHUAT does, and, as in
        /// SaveHSSK_DIUNG, throws on null or empty input without logging.
        /// </summary>
        internal IList SaveHSSK_BENHTAT_GD(string token, string ApplicationCode, List<HSSK_BENHTAT_GD> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                throw ex;
            }
            try
            {
                foreach (var item in data)
                {
                    item.nguonnhaplieu = 1;
                }
                return SaveHSSK(data, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        [HttpPost]
        [Route("api/EHR/SaveHSSK_BENHTATGD")]
        public bool SaveHSSK_BENHTAT_GD([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<HSSK_BENHTAT_GD> data)
        {
            try
            {
                IList lstRs = SaveHSSK_BENHTAT_GD(token, ApplicationCode, data, NguonEHR.PHR, null);
                if (lstRs == null || lstRs.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same in-place stamping as SaveHSSK_VANDE_KHAC for TCHUNG_UVAN rows; no HttpPost route in
        /// this file wraps this method.
        /// </summary>
        internal IList SaveHSSK_TCHUNG_UVAN(string token, string ApplicationCode, List<HSSK_TCHUNG_UVAN> data, EHR.DataService.NguonEHR nguonEHR = NguonEHR.PHR, string MaTinhThanhSoYTe = null)
        {
            if (data == null || data.Count == 0)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                foreach (var item in data)
                {
                    item.nguonnhaplieu = 1;
                }
                // The caller's list is stamped and then passed on as is, so after the call each
                // item holds nguonnhaplieu 1 whether or not the save succeeded.
                return SaveHSSK(data, token, ApplicationCode, null, nguonEHR, MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }
        #endregion
    }
}
