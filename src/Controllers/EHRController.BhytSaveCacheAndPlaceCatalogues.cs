/*
 * Exposes the EHR controller's Web API endpoints that save hospital-sent insurance and
 * consultation health records, and that serve reference catalogues such as provinces, districts,
 * wards, countries and ethnic groups. The save endpoints forward incoming lists to shared save
 * routines tagged with the hospital-to-PHR source, and they report success when the result is
 * non-empty. The catalogue endpoints first check that a PHR connection string is configured and
 * that the token is valid, then open an EHREntities context and call LoadDanhMuc. LoadDanhMuc
 * reads the controller's shared cache first and, on a miss, queries the matching table and caches
 * the list for four hours. The filtered district and ward endpoints add their own cache keys on
 * top of the full lists, and catalogue loads write Tracking records and log lines.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using Inventec.Token.Core;
using MDB;
using Newtonsoft.Json;
using PMS.Access;
using Spark.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        #region HSSK_TCHUNG_UVAN

        /// <summary>
        /// Hàm lưu hồ sơ sức khỏe tư vấn (Sử dụng khi gửi hồ sơ từ bệnh viện)
        /// </summary>
        /// <param name="token">token cấp quyền truy cập</param>
        /// <param name="ApplicationCode">Mã ứng dụng</param>
        /// <param name="data">Dữ liệu hồ sơ sức khỏe</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_TCHUNG_UVAN")]
        public bool SaveHSSK_TCHUNG_UVAN([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<HSSK_TCHUNG_UVAN> data)
        {
            try
            {
                // Passes the posted list to the four-argument overload with the hospital-to-PHR
                // source; exceptions are logged and rethrown, not turned into false.
                var rs = SaveHSSK_TCHUNG_UVAN(token, ApplicationCode, data, NguonEHR.BenhVienGuiPHR);
                // A null or empty result list counts as failure, so the endpoint answers false
                // without throwing.
                if (rs == null || rs.Count == 0) return false;
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Maps posted PHR_BHYT rows onto HSSK_BHYT entities and passes them to SaveHSSK with the
        /// given source and health-department province code; the IList it returns is whatever
        /// SaveHSSK reports.
        /// </summary>
        internal IList SaveHSSK_BHYT(string token, string ApplicationCode, List<PHR_BHYT> data, NguonEHR nguonEHR = NguonEHR.BenhVienGuiPHR, string MaTinhThanhSoYTe = null)
        {
            // Null or empty input throws before the try block, so this case is not sent through
            // LogError here.
            if (data == null || data.Count == 0)
            {
                var ex1 = new Exception("Data is null");
                throw ex1;
            }
            try
            {
                // CreateDate is set to the server's local time at mapping; the other listed fields
                // are copied one to one from each incoming row.
                List<HSSK_BHYT> ls = data.Select(s => new HSSK_BHYT()
                {
                    BHYT_ID = s.BHYT_ID,
                    HSSK_Id = s.HSSK_Id,
                    MA_THE = s.MA_THE,
                    GT_THE_TU = s.GT_THE_TU,
                    GT_THE_DEN = s.GT_THE_DEN,
                    MA_DKBD = s.MA_DKBD,
                    CreateDate = DateTime.Now,
                    CreateBy = s.CreateBy,
                    COS_MATHE = s.COS_MATHE,
                    COS_MATHE_DANGKY = s.COS_MATHE_DANGKY
                }).ToList();
                return this.SaveHSSK(ls, token, ApplicationCode, nguonEHR: nguonEHR, MaTinhThanhSoYTe: MaTinhThanhSoYTe);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm lưu hồ sơ sức khỏe Bảo hiểm y tế (Sử dụng khi gửi hồ sơ từ bệnh viện)
        /// </summary>
        /// <param name="token">token cấp quyền truy cập</param>
        /// <param name="ApplicationCode">Mã ứng dụng</param>
        /// <param name="data">Dữ liệu hồ sơ sức khỏe</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/EHR/SaveHSSK_BHYT")]
        public bool SaveHSSK_BHYT([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] List<PHR_BHYT> data)
        {
            try
            {
                // Four arguments select the internal overload above, not this three-parameter
                // endpoint, so the call does not recurse.
                var rs = this.SaveHSSK_BHYT(token, ApplicationCode, data, NguonEHR.BenhVienGuiPHR);
                if (rs == null || rs.Count == 0) return false;
                return true;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
        }
        #endregion

        #region cache  

        /// <summary>
        /// Reads a catalogue list stored under Key, a hyphen and the province code; a null code
        /// leaves a trailing hyphen, so Key "X" reads entry "X-". The method returns a fresh
        /// List&lt;T&gt; copy, or null when the entry is missing, expired, of another type or
        /// empty.
        /// </summary>
        internal object LoadCache<T>(string Key, string MaTinhThanhSoYTe = null)
        {
            try
            {
                IList<T> rs = new List<T>();
                // The as cast gives null when the stored object is not an IList<T>, and that is
                // handled the same as a miss.
                rs = cache.Get(Key + "-" + MaTinhThanhSoYTe) as IList<T>;
                // An empty cached list is reported as a miss, so an empty catalogue is re-queried
                // on every call.
                if (rs == null || rs.Count == 0) return null;
                return rs.ToList();
            }
            catch (Exception ex)
            {
                // Cache errors are logged and swallowed; the caller sees null and falls back to
                // the database.
                this.LogError(ex.ToString() + "\nKhông lấy được danh mục từ cache: " + typeof(T).ToString() + (MaTinhThanhSoYTe.IsNullOrEmpty() ? "" : " của Sở y tế '" + MaTinhThanhSoYTe + "'"));
            }
            return null;
        }

        /// <summary>
        /// Stores DanhMuc under the same key layout that LoadCache reads (Key, hyphen, province
        /// code), so both calls must use identical Key and MaTinhThanhSoYTe values to meet.
        /// </summary>
        internal void AddCache<T>(T DanhMuc, string Key, string MaTinhThanhSoYTe = null)
        {
            try
            {
                // Entries expire at a fixed time 240 minutes (four hours) after insertion, however
                // often they are read.
                CacheItemPolicy policy = new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(240)
                };
                cache.Add(Key + "-" + MaTinhThanhSoYTe, DanhMuc, policy);
            }
            catch (Exception ex)
            {
                // A failure to cache is only logged; the caller still returns the data it loaded.
                this.LogError(ex.ToString() + "\nKhông lưu được cache: " + typeof(T).ToString() + (MaTinhThanhSoYTe.IsNullOrEmpty() ? "" : " của Sở y tế '" + MaTinhThanhSoYTe + "'"));
            }
        }
        #endregion

        #region Danh mục

        /// <summary>
        /// Returns the whole catalogue table for T. It reads from cache when present; otherwise it
        /// queries the DbSet chosen by matching T's type name and caches that result. The finally
        /// block saves a Tracking record and logs elapsed time whether the load succeeded or threw.
        /// </summary>
        internal IList LoadDanhMuc<T>(EHREntities content, Tracking track = null, string MaTinhThanhSoYTe = null)
        {
            // Type.ToString gives the full type name including namespace. That string is both the
            // cache key and the text the branches below match against.
            string Table = typeof(T).ToString();
            Stopwatch stopWatch = new Stopwatch();

            // A random id ties together the start and stop log lines of one call.
            string guiIdStart = Guid.NewGuid().ToString();
            stopWatch.Start();
            try
            {
                this.Log("Start LoadDanhMuc of " + Table + ": '" + guiIdStart + "'");
                IList<T> rs = new List<T>();
                // On a hit this is the copy made by LoadCache, so changing it does not touch the
                // cached list.
                rs = LoadCache<T>(Table, MaTinhThanhSoYTe) as List<T>;
                if (rs == null || rs.Count == 0)
                {
                    // Branches test substrings of the type name in order, so GIOI_TINH must stay
                    // before TINH, because a GIOI_TINH name also contains TINH and would otherwise
                    // load the province table. Each branch queries its table, caches the result
                    // and returns the same list instance it handed to AddCache.
                    if (typeof(T).ToString().Contains("GIOI_TINH"))
                    {
                        // ToList runs the query at once, so the list stays usable after the caller
                        // disposes the context.
                        rs = content.GIOI_TINH.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("TINH"))
                    {
                        rs = content.TINHs.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("QUAN_HUYEN"))
                    {
                        rs = content.QUAN_HUYEN.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("PHUONG_XA"))
                    {
                        rs = content.PHUONG_XA.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("QUOC_GIA"))
                    {
                        rs = content.QUOC_GIA.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("DAN_TOC"))
                    {
                        rs = content.DAN_TOC.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("CSKCB"))
                    {
                        rs = content.CSKCBs.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("TON_GIAO"))
                    {
                        rs = content.TON_GIAO.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("KHUYET_TAT"))
                    {
                        rs = content.KHUYET_TAT.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("KHOA"))
                    {
                        rs = content.KHOAs.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().Contains("DiaDiemCachLy"))
                    {
                        rs = content.DiaDiemCachLys.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().ToLower().Contains("dmdichvu"))
                    {
                        // This branch and the next compare a lower- or upper-cased name, so
                        // type-name casing does not matter there, while the earlier branches match
                        // case-sensitively.
                        rs = content.DMDichVus.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                    else if (typeof(T).ToString().ToUpper().Contains("XETNGHIEM_KETQUA"))
                    {
                        rs = content.XETNGHIEM_KETQUA.ToList() as List<T>;
                        this.AddCache(rs, typeof(T).ToString(), MaTinhThanhSoYTe);
                        return rs as List<T>;
                    }
                }
                // Reached on a cache hit; ToList makes another copy of the list LoadCache already
                // copied.
                return rs.ToList();
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
            finally
            {
                // Tracking is best effort: any exception while building or saving it is swallowed,
                // so it cannot replace the result or the original exception.
                try
                {
                    // Callers that pass no track get a default record naming the configured host,
                    // database and user; the token overload passes its own record instead.
                    if (track == null)
                    {
                        track = new Tracking()
                        {
                            Table = Table,
                            NoiDung = "LoadDanhMuc: " + Table,
                            GhiChu = "Of Host: " + EHRHost + ";database:" + EHRDatabase + ";user:" + EHRUserID,
                            Computer = getHost(),
                            Ngay = DateTime.Now
                        };
                    }
                    this.SaveTrackingAsync(track);
                }
                catch (Exception) { }

                stopWatch.Stop();
                // Elapsed time covers the cache lookup or database query plus the tracking call.
                this.Log("Stop LoadDanhMuc of " + Table + ": '" + guiIdStart + "'. Total " + stopWatch.ElapsedMilliseconds + " ms");
            }
        }

        /// <summary>
        /// Builds a Tracking record that identifies the caller from the token, then calls the other
        /// overload so that this record is saved in place of the default one.
        /// </summary>
        internal IList LoadDanhMuc<T>(EHREntities content, string token, string ApplicationCode, string MaTinhThanhSoYTe = null)
        {
            string Table = typeof(T).ToString();
            string userData = "";
            // Looks the caller up in the in-memory TokenList. When found, the whole TokenData is
            // serialized to JSON as the user text; otherwise the raw token is recorded with a
            // "token: " prefix.
            if (token.IsNotNullAndNotEmpty() && TokenList != null && TokenList.Count > 0)
            {
                try
                {
                    TokenData TokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                    if (TokenData != null)
                    {
                        userData = JsonConvert.SerializeObject(TokenData);
                    }
                }
                catch { }
            }

            // GhiChu records the data source and database of the context actually passed in, plus
            // the application code.
            Tracking track = new Tracking()
            {
                User = userData.IsNullOrEmpty() ? "token: " + token : userData,
                Table = Table,
                NoiDung = "LoadDanhMuc: " + Table,
                GhiChu = "Of Host: " + content.Database.Connection.DataSource + ";database:" + content.Database.Connection.Database + ";ApplicationCode=" + ApplicationCode,
                Computer = getHost(),
                Ngay = DateTime.Now
            };
            var rs = LoadDanhMuc<T>(content, track, MaTinhThanhSoYTe);
            return rs;
        }

        /// <summary>
        /// Hàm tải xuống danh mục tỉnh thành
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMTinhThanh")]
        public List<TINH> LoadDMTinhThanh([FromUri] string token, [FromUri] string ApplicationCode)
        {
            // The configuration check sits outside the try, so a missing PHR connection string
            // propagates with its own message instead of being wrapped like the later errors.
            string ConnectionStringPHR = GetConnectionStringPHR();
            if (ConnectionStringPHR.IsNullOrEmpty())
            {
                var ex = new Exception("Chưa cấu hình PHR");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // Token and application code are checked before any context is opened or the cache
                // is read.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;
                }
                // The context is disposed on return; the list survives because LoadDanhMuc
                // materializes it with ToList.
                using (EHREntities phr = new EHREntities(ConnectionStringPHR))
                {
                    // The named token and ApplicationCode arguments select the LoadDanhMuc
                    // overload that records the caller in tracking.
                    var rs = this.LoadDanhMuc<TINH>(phr, token: token, ApplicationCode: ApplicationCode) as List<TINH>;
                    return rs;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The wrapped message includes the message of the inner exception.
                throw new Exception(ex.Message + "\nKhông load đươc danh mục tỉnh thành");
            }
        }

        /// <summary>
        /// Hàm tải về danh mục mục Quận huyện
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMQuanHuyen")]
        public List<QUAN_HUYEN> LoadDMQuanHuyen([FromUri] string token, [FromUri] string ApplicationCode)
        {
            try
            {
                // Here the configuration check is inside the try, so its message is wrapped with
                // the district failure text.
                string ConnectionStringPHR = GetConnectionStringPHR();
                if (ConnectionStringPHR.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình PHR");
                    this.LogError(ex);
                    throw ex;
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;
                }
                using (EHREntities phr = new EHREntities(ConnectionStringPHR))
                {
                    // Returns every district of every province; the filtered action below builds
                    // on this list.
                    var data = this.LoadDanhMuc<QUAN_HUYEN>(phr, token: token, ApplicationCode: ApplicationCode) as List<QUAN_HUYEN>;
                    return data;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục quận huyện");
            }
        }

        /// <summary>
        /// Hàm tải danh mục Quận huyện theo mã Tỉnh thành
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param>
        /// <param name="MaTinhThanh">Mã Tỉnh thành</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMQuanHuyen")]
        public List<QUAN_HUYEN> LoadDMQuanHuyen([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanh)
        {
            // Both LoadDMQuanHuyen actions share one route, and Web API picks this one when the
            // query string also carries MaTinhThanh. The id marks this call's start log line.
            var guiIdStart = Guid.NewGuid();
            // An empty province code throws before the try, so no tracking record is written and
            // the error is not logged here.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var ex1 = new Exception("MaTinhThanh đang rỗng");
                throw ex1;
            }
            try
            {
                string ConnectionStringPHR = GetConnectionStringPHR();
                if (ConnectionStringPHR.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình PHR");
                    this.LogError(ex);
                    throw ex;
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;

                }
                // Per-province key. LoadCache appends a hyphen, so province 01 is stored under
                // QUAN_HUYEN_01-, separate from the full-table entry keyed by the type name.
                var key = "QUAN_HUYEN_" + MaTinhThanh;
                this.Log("Start LoadDanhMuc of QUAN_HUYEN: '" + guiIdStart + "'");

                List<QUAN_HUYEN> rs = new List<QUAN_HUYEN>();
                rs = LoadCache<QUAN_HUYEN>(key) as List<QUAN_HUYEN>;
                if (rs == null || rs.Count == 0)
                {
                    // A miss calls the unfiltered action, which checks the token again and loads
                    // or reuses the cached full list. That inner call saves its own tracking
                    // record, so a miss yields two records and a hit yields one.
                    var data = LoadDMQuanHuyen(token, ApplicationCode);
                    // If no districts load at all, rs stays null from LoadCache and null is
                    // returned without caching.
                    if (data != null && data.Count > 0)
                    {
                        // Filters on exact MA_TINH equality; a province with no districts caches
                        // an empty list, which LoadCache later treats as a miss.
                        rs = data.Where(w => w.MA_TINH == MaTinhThanh).ToList();
                        this.AddCache(rs, key);
                    }
                }
                return rs;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // The failure text comes first, then the inner message, which may already carry
                // the unfiltered action's own wrapping.
                throw new Exception("Không load đươc danh mục quận huyện" + Environment.NewLine + ex.Message);
            }
            finally
            {
                // Records the call in tracking even when validation or loading failed, using the
                // same token-to-user lookup as the LoadDanhMuc overload.
                string userData = "";
                if (token.IsNotNullAndNotEmpty() && TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        TokenData TokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (TokenData != null)
                        {
                            userData = JsonConvert.SerializeObject(TokenData);
                        }
                    }
                    catch { }
                }

                // Host, database and user come from the configured EHR fields, since this method
                // opens no context of its own.
                Tracking track = new Tracking()
                {
                    User = userData.IsNullOrEmpty() ? "token: " + token : userData,
                    Table = "QUAN_HUYEN",
                    NoiDung = "LoadDanhMuc: QUAN_HUYEN",
                    GhiChu = "Of Host: " + EHRHost + ";database:" + EHRDatabase + ";user:" + EHRUserID + ";ApplicationCode=" + ApplicationCode,
                    Computer = getHost(),
                    Ngay = DateTime.Now
                };
                SaveTrackingAsync(track);
            }
        }

        /// <summary>
        /// Hàm tải xuống danh mục Phường xã
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMPhuongXa")]
        public List<PHUONG_XA> LoadDMPhuongXa([FromUri] string token, [FromUri] string ApplicationCode)
        {
            try
            {
                string ConnectionStringPHR = GetConnectionStringPHR();
                if (ConnectionStringPHR.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình PHR");
                    this.LogError(ex);
                    throw ex;
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;
                }
                using (EHREntities phr = new EHREntities(ConnectionStringPHR))
                {
                    // Returns all wards of all provinces; the filtered action below reuses this
                    // list.
                    var data = this.LoadDanhMuc<PHUONG_XA>(phr, token: token, ApplicationCode: ApplicationCode) as List<PHUONG_XA>;
                    return data;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục phường xã");
            }
        }

        /// <summary>
        /// Hàm tải về danh mục Phường xã theo mã Tỉnh thành
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param> 
        /// <param name="MaTinhThanh">Mã Tỉnh thành</param>
        /// <param name="MaQuanHuyen">Mã Quận huyện</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMPhuongXa")]
        public List<PHUONG_XA> LoadDMPhuongXa([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanh, [FromUri] string MaQuanHuyen)
        {
            // Shares its route with the unfiltered ward action, and the query must carry both
            // MaTinhThanh and MaQuanHuyen to select this one. The id marks this call's start log
            // line.
            var guiIdStart = Guid.NewGuid();
            // Unlike the district action, an empty province code is logged before it is thrown; it
            // still throws before the try, so no tracking is saved.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var ex1 = new Exception("MaTinhThanh is null");
                this.LogError(ex1);
                throw ex1;
            }
            try
            {
                string ConnectionStringPHR = GetConnectionStringPHR();
                if (ConnectionStringPHR.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình PHR");
                    this.LogError(ex);
                    throw ex;
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;
                }
                // The key combines province and district. For province 01 and district 001,
                // LoadCache uses PHUONG_XA_01_001-; with no district it uses PHUONG_XA_01_-, so
                // district-filtered and province-only results never share an entry.
                var key = "PHUONG_XA_" + MaTinhThanh + "_" + MaQuanHuyen;
                this.Log("Start LoadDanhMuc of PHUONG_XA: '" + guiIdStart + "'");

                List<PHUONG_XA> rs = new List<PHUONG_XA>();
                rs = LoadCache<PHUONG_XA>(key) as List<PHUONG_XA>;
                if (rs == null || rs.Count == 0)
                {
                    // A miss loads the full ward list through the unfiltered action, which
                    // revalidates the token and writes its own tracking record.
                    var data = LoadDMPhuongXa(token, ApplicationCode);
                    if (data != null && data.Count > 0)
                    {
                        rs = data.Where(w => w.MA_TINH == MaTinhThanh).ToList();
                        // With a district code, the province list is narrowed by exact MA_QUAN
                        // match, and only that narrower list is cached. For example, 50 wards in
                        // province 01 with 12 in district 001 caches and returns those 12.
                        if (MaQuanHuyen.IsNotNullAndNotEmpty())
                        {
                            // If the province has no wards, the method returns null at once,
                            // without caching and without applying the district filter.
                            if (rs == null || rs.Count == 0)
                            {
                                return null;
                            }
                            var list = rs.Where(x => x.MA_QUAN == MaQuanHuyen).ToList();
                            this.AddCache(list, key);
                            return list;
                        }
                        else
                        {
                            // Without a district code, the whole province list is cached and
                            // returned.
                            this.AddCache(rs, key);
                            return rs;
                        }
                    }
                }
                // Reached on a cache hit, or when no wards loaded at all, in which case rs is
                // still null from LoadCache.
                return rs;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục phường xã");
            }
            finally
            {
                // Writes a tracking record for every call that got past the province check,
                // success or failure, with the same token-to-user lookup as the district action.
                string userData = "";
                if (token.IsNotNullAndNotEmpty() && TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        TokenData TokenData = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (TokenData != null)
                        {
                            userData = JsonConvert.SerializeObject(TokenData);
                        }
                    }
                    catch { }
                }

                Tracking track = new Tracking()
                {
                    User = userData.IsNullOrEmpty() ? "token: " + token : userData,
                    Table = "PHUONG_XA",
                    NoiDung = "LoadDanhMuc: PHUONG_XA",
                    GhiChu = "Of Host: " + EHRHost + ";database:" + EHRDatabase + ";user:" + EHRUserID + ";ApplicationCode=" + ApplicationCode,
                    Computer = getHost(),
                    Ngay = DateTime.Now
                };
                SaveTrackingAsync(track);
            }
        }

        /// <summary>
        /// Hàm tải về danh mục quốc gia
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMQuocGia")]
        public List<QUOC_GIA> LoadDMQuocGia([FromUri] string token, [FromUri] string ApplicationCode)
        {
            try
            {
                string ConnectionStringPHR = GetConnectionStringPHR();
                if (ConnectionStringPHR.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình PHR");
                    this.LogError(ex);
                    throw ex;
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;
                }
                using (EHREntities phr = new EHREntities(ConnectionStringPHR))
                {
                    // Loads the complete country table through LoadDanhMuc; this catalogue has no
                    // filtered action.
                    var data = this.LoadDanhMuc<QUOC_GIA>(phr, token: token, ApplicationCode: ApplicationCode) as List<QUOC_GIA>;
                    return data;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục quốc gia");
            }
        }

        /// <summary>
        /// Hàm tải về danh mục dân tộc
        /// </summary>
        /// <param name="token">Mã xác thực</param>
        /// <param name="ApplicationCode">APP Code</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMDanToc")]
        public List<DAN_TOC> LoadDMDanToc([FromUri] string token, [FromUri] string ApplicationCode)
        {
            try
            {
                // Follows the same order as the other catalogue actions: configuration, then
                // token, then the cached or queried table. Any failure is logged and rethrown with
                // the ethnic-group message appended.
                string ConnectionStringPHR = GetConnectionStringPHR();
                if (ConnectionStringPHR.IsNullOrEmpty())
                {
                    var ex = new Exception("Chưa cấu hình PHR");
                    this.LogError(ex);
                    throw ex;
                }
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex1 = new Exception("token không hợp lệ");
                    throw ex1;
                }
                using (EHREntities phr = new EHREntities(ConnectionStringPHR))
                {
                    var data = this.LoadDanhMuc<DAN_TOC>(phr, token: token, ApplicationCode: ApplicationCode) as List<DAN_TOC>;
                    return data;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục dân tộc");
            }
        }
        #endregion
    }
}
