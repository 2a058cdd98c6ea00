/*
 * Serves reference catalogues (gender, religion, disability, department and healthcare facility
 * lists) from an Entity Framework EHREntities context through the shared generic LoadDanhMuc
 * loader, and narrows the facility list in memory by province, district or ward code. It also
 * writes national card codes into the hssk_cn and hssk_bhyt tables with raw SQL whose values go
 * through the AddSqlParameter placeholder helper, and opens MongoDB databases from settings. The
 * catalogue actions that return plain lists report failure by throwing a wrapped exception; the
 * facility filters return HTTP 400 with the exception as the body instead. Each action opens its
 * own context in a using block, so nothing is held between requests.
 */
using Cda2Fhir.Core.Extension;
using EHR.DataService;
using MDB;
using Newtonsoft.Json;
using Spark.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Lấy danh mục giới tính
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMGioiTinh")]
        public List<GIOI_TINH> LoadDMGioiTinh([FromUri] string token, [FromUri] string ApplicationCode)
        {
            // Resolves the PHR connection string, opens a context on it and hands the token and
            // application code to LoadDanhMuc, which does the actual loading for the GIOI_TINH
            // type.
            try
            {
                var connectionString = GetConnectionStringPHR();
                // Because this check sits inside the try, the exception it throws is caught below,
                // logged a second time and rethrown with the catalogue suffix added to its
                // message.
                if (connectionString.IsNullOrEmpty())
                {
                    var exception = new Exception("Chưa cấu hình EHR");
                    this.LogError(exception);
                    throw exception;
                }
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    // The `as` cast yields null rather than throwing when LoadDanhMuc returns
                    // something that is not a List<GIOI_TINH>, so callers can receive a null list.
                    return LoadDanhMuc<GIOI_TINH>(entities, token, ApplicationCode) as List<GIOI_TINH>;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Wraps the message of the original exception into the message of a new
                // exception that is thrown to the caller.
                throw new Exception(ex.Message + "\nKhông load đươc danh mục giới tính");
            }
        }

        /// <summary>
        /// Lấy danh mục cơ sở khám chữa bệnh
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMCSKCB")]
        public List<CSKCB> LoadDMCSKCB([FromUri] string token, [FromUri] string ApplicationCode)
        {
            // Same flow as the gender catalogue, with CSKCB as the catalogue type; the
            // missing-configuration message here reads PHR rather than EHR.
            try
            {
                var connectionString = GetConnectionStringPHR();
                if (connectionString.IsNullOrEmpty())
                {
                    var exception = new Exception("Chưa cấu hình PHR");
                    this.LogError(exception);
                    throw exception;
                }
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    return LoadDanhMuc<CSKCB>(entities, token, ApplicationCode) as List<CSKCB>;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục cơ sở khám chữa bệnh");
            }
        }

        /// <summary>
        /// Lấy danh mục cơ sở khám chữa bệnh theo mã tỉnh thành
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <param name="MaTinhThanh"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMCSKCBbyMaTinhThanh")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCBbyMaTinhThanh([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaTinhThanh)
        {
            // Input checks run outside the try and return 400 directly, so their messages reach
            // the caller without the catalogue suffix that the catch adds.
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                var exception = new Exception($"MaTinhThanhSoYTe đang rỗng.");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            // The province code of the health department picks the connection string, so each
            // department can point to a different database.
            var connectionString = GetConnectionStringPHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                var exception = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            // MaTinhThanh is validated only after the connection lookup, so a missing department
            // configuration is reported before a missing filter value.
            if (MaTinhThanh.IsNullOrEmpty())
            {
                var exception = new Exception($"MaTinhThanh đang rỗng.");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            try
            {
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    // The department code is also passed to LoadDanhMuc, unlike the catalogue
                    // actions above that pass only the token and application code.
                    var list = LoadDanhMuc<CSKCB>(entities, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (list != null && list.Count > 0)
                    {
                        // Filtering happens in memory after the whole facility list is loaded,
                        // using ordinal case-sensitive string equality; for example a stored
                        // MA_TINH of "01" does not match a request value of "1".
                        var result = list.Where(s => s.MA_TINH == MaTinhThanh).ToList();
                        if (result != null)
                            return Request.CreateResponse(HttpStatusCode.OK, result);
                        else return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    // A null or empty catalogue still answers 200, with DBNull.Value as the body
                    // instead of an empty list.
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var exception = new Exception(ex.Message + $"\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '{MaTinhThanhSoYTe}'");
                // Failures inside the query come back as 400 with the wrapped exception serialized
                // as the response body.
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
        }

        /// <summary>
        /// Lấy danh mục cơ sở khám chữa bệnh theo mã quận huyện
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <param name="MaQuanHuyen"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMCSKCBbyMaQuanHuyen")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCBbyMaQuanHuyen([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaQuanHuyen)
        {
            // Same checks and order as the province filter: department code, then its connection
            // string, then the district code.
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                var exception = new Exception($"MaTinhThanhSoYTe đang rỗng.");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            var connectionString = GetConnectionStringPHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                var exception = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            if (MaQuanHuyen.IsNullOrEmpty())
            {
                var exception = new Exception($"MaQuanHuyen đang rỗng.");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            try
            {
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    var list = LoadDanhMuc<CSKCB>(entities, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (list != null && list.Count > 0)
                    {
                        // Keeps only facilities whose MA_QH equals the requested district code
                        // exactly; an empty match produces an empty list with status 200.
                        var result = list.Where(s => s.MA_QH == MaQuanHuyen).ToList();
                        if (result != null)
                            return Request.CreateResponse(HttpStatusCode.OK, result);
                        else return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var exception = new Exception(ex.Message + $"\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '{MaTinhThanhSoYTe}'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
        }

        /// <summary>
        /// Lấy danh mục cơ sở khám chữa bệnh theo mã phường xã
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <param name="MaPhuongXa"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMCSKCBbyMaPhuongXa")]
        [ResponseType(typeof(List<CSKCB>))]
        public HttpResponseMessage LoadDMCSKCBbyMaPhuongXa([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaPhuongXa)
        {
            // Same checks and order as the province filter, with the ward code validated last.
            if (MaTinhThanhSoYTe.IsNullOrEmpty())
            {
                var exception = new Exception($"MaTinhThanhSoYTe đang rỗng.");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            var connectionString = GetConnectionStringPHR(MaTinhThanhSoYTe);
            if (connectionString.IsNullOrEmpty())
            {
                var exception = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            if (MaPhuongXa.IsNullOrEmpty())
            {
                var exception = new Exception($"MaPhuongXa đang rỗng.");
                this.LogError(exception);
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            try
            {
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    var list = LoadDanhMuc<CSKCB>(entities, token, ApplicationCode, MaTinhThanhSoYTe) as List<CSKCB>;
                    if (list != null && list.Count > 0)
                    {
                        // Keeps only facilities whose MA_PX equals the requested ward code
                        // exactly.
                        var result = list.Where(s => s.MA_PX == MaPhuongXa).ToList();
                        if (result != null)
                            return Request.CreateResponse(HttpStatusCode.OK, result);
                        else return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                    return Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                var exception = new Exception(ex.Message + $"\nKhông load đươc danh mục cơ sở khám chữa bệnh của Sở y tế '{MaTinhThanhSoYTe}'");
                return Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
        }


        /// <summary>
        /// Lấy danh mục tôn giáo
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMTonGiao")]
        public List<TON_GIAO> LoadDMTonGiao([FromUri] string token, [FromUri] string ApplicationCode)
        {
            // Same load path as the gender catalogue, typed to TON_GIAO.
            try
            {
                var connectionString = GetConnectionStringPHR();
                if (connectionString.IsNullOrEmpty())
                {
                    var exception = new Exception("Chưa cấu hình PHR");
                    this.LogError(exception);
                    throw exception;
                }
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    return LoadDanhMuc<TON_GIAO>(entities, token, ApplicationCode) as List<TON_GIAO>;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục tôn giáo");
            }
        }
        /// <summary>
        /// Lấy danh mục khuyết tật
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMKhuyetTat")]
        public List<KHUYET_TAT> LoadDMKhuyetTat([FromUri] string token, [FromUri] string ApplicationCode)
        {
            // Same load path as the gender catalogue, typed to KHUYET_TAT.
            try
            {
                var connectionString = GetConnectionStringPHR();
                if (connectionString.IsNullOrEmpty())
                {
                    var exception = new Exception("Chưa cấu hình PHR");
                    this.LogError(exception);
                    throw exception;
                }
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    return LoadDanhMuc<KHUYET_TAT>(entities, token, ApplicationCode) as List<KHUYET_TAT>;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục khuyết tật");
            }
        }
        /// <summary>
        /// Lấy danh mục khoa
        /// </summary>
        /// <param name="token"></param>
        /// <param name="ApplicationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/EHR/LoadDMKhoa")]
        public List<KHOA> LoadDMKhoa([FromUri] string token, [FromUri] string ApplicationCode)
        {
            // Same load path as the gender catalogue, typed to KHOA.
            try
            {
                var connectionString = GetConnectionStringPHR();
                if (connectionString.IsNullOrEmpty())
                {
                    var exception = new Exception("Chưa cấu hình PHR");
                    this.LogError(exception);
                    throw exception;
                }
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    return LoadDanhMuc<KHOA>(entities, token, ApplicationCode) as List<KHOA>;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw new Exception(ex.Message + "\nKhông load đươc danh mục khoa");
            }
        }      

        /// <summary>
        /// Writes a national card code or registration code onto matching person records, and when
        /// an insurance card number is given, onto matching insurance rows and their persons as
        /// well. It validates the token itself and uses the EHR connection string rather than the
        /// PHR one used by the catalogue actions. It returns true whenever no exception occurs,
        /// even when no row matched.
        /// </summary>
        [HttpPost]
        [Route("api/EHR/CapNhatMaTheQuocGia")]
        public bool CapNhatMaTheQuocGia([FromUri] string token, [FromUri] string ApplicationCode, [FromBody] ThongTinThe ThongTinThe)
        {
            // A null body is rejected before the try, so this exception is logged once and thrown
            // unwrapped.
            if (ThongTinThe == null)
            {
                var ex = new Exception("Data is null");
                this.LogError(ex);
                throw ex;
            }
            try
            {
                // The invalid-token exception is not logged here; the catch below logs it and
                // appends the failure suffix.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    var ex = new Exception("Token không hợp lệ");
                    throw ex;
                }
                var connectionString = GetConnectionStringEHR();
                if (connectionString.IsNullOrEmpty())
                {
                    var exception = new Exception("Chưa cấu hình EHR");
                    this.LogError(exception);
                    throw exception;
                }
                using (EHREntities entities = new EHREntities(connectionString))
                {
                    string MaThe = "", MaDangKy = "";
                    // Exactly 16 characters marks the value as a card code (cos_mathe); any other
                    // length is treated as a registration code (cos_mathe_dangky). A null value
                    // throws here and surfaces through the catch.
                    if (ThongTinThe.MaTheOrMaDangKy.Length == 16)
                        MaThe = ThongTinThe.MaTheOrMaDangKy;
                    else
                        MaDangKy = ThongTinThe.MaTheOrMaDangKy;
                    var parameters = new List<object>();
                    // The SET list holds one or both assignments, comma-separated only when both
                    // are present; with the length split above only one of them is ever filled.
                    string sql = "update hssk_cn set ";
                    if (MaThe.IsNotNullAndNotEmpty())
                        sql += "cos_mathe =" + AddSqlParameter(parameters, MaThe);
                    if (MaDangKy.IsNotNullAndNotEmpty())
                    {
                        if (MaThe.IsNotNullAndNotEmpty())
                            sql += ",";
                        sql += "cos_mathe_dangky =" + AddSqlParameter(parameters, MaDangKy);
                    }
                    // The person update runs only when a phone number or ID number is present,
                    // since those are the values its WHERE clause can match on.
                    if (ThongTinThe.SoDienThoai.IsNotNullAndNotEmpty() || ThongTinThe.SoCMND.IsNotNullAndNotEmpty())
                    {
                        var hoTen = AddSqlParameter(parameters, ThongTinThe.HoVaTen.ToUpper());
                        var gioiTinh = AddSqlParameter(parameters, ThongTinThe.GioiTinh);
                        var dienThoai = AddSqlParameter(parameters, ThongTinThe.SoDienThoai);
                        var cmnd = AddSqlParameter(parameters, ThongTinThe.SoCMND);
                        // A row matches either on upper-cased name, gender, exact birth date and a
                        // phone in either phone column, or on the ID number alone. Birth year,
                        // month and day are inserted as integer literals, while the other values
                        // are placeholders. The same placeholder (for example {2} for the phone)
                        // is reused, so one parameter serves every place it appears.
                        sql += $" where ((upper(ho_ten)={hoTen} and gioi_tinh={gioiTinh} and nam_sinh={ThongTinThe.NgaySinh.Year} and thang_sinh={ThongTinThe.NgaySinh.Month} and ngay_sinh={ThongTinThe.NgaySinh.Day} and ((dien_thoai={dienThoai} or dien_thoai_dd={dienThoai}) and {dienThoai}!='')) or (cmnd={cmnd} and {cmnd}!=''))";
                        // Parameters are passed positionally, so the order of AddSqlParameter
                        // calls must match the {n} indices already written into the SQL.
                        var soDong = entities.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                        this.Log($"Cập nhật thông tin thẻ: {ThongTinThe.HoVaTen} {soDong} dòng HSSK_CN");
                    }
                    // With an insurance card number present, two more statements run: first the
                    // insurance rows, then the persons linked to those insurance numbers.
                    if (ThongTinThe.SoTheBHYT.IsNotNullAndNotEmpty())
                    {
                        //Cập nhật mã thẻ của BHYT
                        parameters = new List<object>();
                        // A fresh parameter list is needed because placeholder numbering restarts
                        // at {0} for each statement.
                        sql = "update hssk_bhyt set ";
                        if (MaThe.IsNotNullAndNotEmpty())
                            sql += "cos_mathe =" + AddSqlParameter(parameters, MaThe);
                        if (MaDangKy.IsNotNullAndNotEmpty())
                        {
                            if (MaThe.IsNotNullAndNotEmpty())
                                sql += ",";
                            sql += "cos_mathe_dangky =" + AddSqlParameter(parameters, MaDangKy);
                        }
                        // SET parameters were added first, so these WHERE parameters continue the
                        // numbering after them; for a card-code-only update the name becomes {1}.
                        var hoTen = AddSqlParameter(parameters, ThongTinThe.HoVaTen.ToUpper());
                        var gioiTinh = AddSqlParameter(parameters, ThongTinThe.GioiTinh);
                        var theBHYT = AddSqlParameter(parameters, ThongTinThe.SoTheBHYT.ToUpper());
                        // The card number is added twice: the upper-cased copy is compared with
                        // upper(ma_the), while the original is the one tested against the empty
                        // string.
                        var theBHYTGoc = AddSqlParameter(parameters, ThongTinThe.SoTheBHYT);
                        var dienThoai = AddSqlParameter(parameters, ThongTinThe.SoDienThoai);
                        var cmnd = AddSqlParameter(parameters, ThongTinThe.SoCMND);
                        // An insurance row is updated when its person in hssk_cn matches name,
                        // gender and birth date plus either this card number or a phone, or when
                        // that person's ID number matches.
                        sql += $" where exists(select 1 from hssk_cn b where b.hssk_id=hssk_bhyt.hssk_id and ((upper(ho_ten)={hoTen} and gioi_tinh={gioiTinh} and nam_sinh={ThongTinThe.NgaySinh.Year} and thang_sinh={ThongTinThe.NgaySinh.Month} and ngay_sinh={ThongTinThe.NgaySinh.Day}  and ((upper(hssk_bhyt.ma_the)={theBHYT} and {theBHYTGoc}!='') or ((dien_thoai={dienThoai} or dien_thoai_dd={dienThoai}) and {dienThoai}!=''))) or (cmnd={cmnd} and {cmnd}!='')))";
                        var soDong = entities.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                        this.Log($"Cập nhật thông tin thẻ: {ThongTinThe.HoVaTen} {soDong} dòng BHYT");
                        //Cập nhật mã thẻ của HSSK_CN
                        parameters = new List<object>();
                        // This second person update can reach records the first one skipped,
                        // because it matches through the insurance card instead of phone or ID
                        // number.
                        sql = "update hssk_cn set ";
                        if (MaThe.IsNotNullAndNotEmpty())
                            sql += "cos_mathe =" + AddSqlParameter(parameters, MaThe);
                        if (MaDangKy.IsNotNullAndNotEmpty())
                        {
                            if (MaThe.IsNotNullAndNotEmpty())
                                sql += ",";
                            sql += "cos_mathe_dangky =" + AddSqlParameter(parameters, MaDangKy);
                        }
                        hoTen = AddSqlParameter(parameters, ThongTinThe.HoVaTen.ToUpper());
                        gioiTinh = AddSqlParameter(parameters, ThongTinThe.GioiTinh);
                        theBHYT = AddSqlParameter(parameters, ThongTinThe.SoTheBHYT.ToUpper());
                        // Persons are matched on name, gender and birth date and must own an
                        // hssk_bhyt row whose upper-cased card number equals the given one.
                        sql += $" where (upper(ho_ten)={hoTen} and gioi_tinh={gioiTinh} and nam_sinh={ThongTinThe.NgaySinh.Year} and thang_sinh={ThongTinThe.NgaySinh.Month} and ngay_sinh={ThongTinThe.NgaySinh.Day} and hssk_id in(select hssk_id from hssk_bhyt where upper(ma_the)={theBHYT}))";
                        soDong = entities.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                        this.Log($"Cập nhật thông tin thẻ: {ThongTinThe.HoVaTen} {soDong} dòng HSSK_CN");
                    }
                    // Reached even when every update touched zero rows; the row counts appear only
                    // in the log.
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Any failure, including SQL errors and the token check, is logged and rethrown
                // with the update-failure suffix appended to its message.
                throw new Exception(ex.Message + "\nKhông cập nhật được thông tin thẻ");
            }
        }

        /// <summary>
        /// Appends the value and returns its positional placeholder: on an empty list the first
        /// call returns "{0}", and the next returns "{1}". A null value is stored as an empty
        /// string, which is the value the `!= ''` guards in the WHERE clauses compare against.
        /// </summary>
        private static string AddSqlParameter(List<object> parameters, object value)
        {
            parameters.Add(value ?? string.Empty);
            return "{" + (parameters.Count - 1) + "}";
        }

        #region MongoDB
        /// <summary>
        /// Returns null when MongoUrl is not set, so callers must handle a missing database; the
        /// database name comes from the path part of that URL.
        /// </summary>
        public MongoDB.Driver.MongoDatabase GetDatabaseHL7()
        {
            try
            {
                if (Settings.MongoUrl.IsNotNullAndNotEmpty())
                {
                    var connectionString = Settings.MongoUrl;
                    string conventionName = "Ignore null values";
                    var conventionPack = new MongoDB.Bson.Serialization.Conventions.ConventionPack();
                    // The convention pack makes null members be left out when documents are
                    // serialized.
                    conventionPack.Add(new MongoDB.Bson.Serialization.Conventions.IgnoreIfNullConvention(true));
                    // The filter `t => true` applies the convention to every type, and the
                    // registration is global, so it affects all serialization in the process, not
                    // only this database.
                    MongoDB.Bson.Serialization.Conventions.ConventionRegistry.Register(conventionName, conventionPack, t => true);

                    MongoDB.Driver.MongoUrl mongoUrl = new MongoDB.Driver.MongoUrl(connectionString);
                    var client = new MongoDB.Driver.MongoClient(mongoUrl);
                    return client.GetServer().GetDatabase(mongoUrl.DatabaseName);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
            return null;
        }

        private MongoDB.Driver.MongoDatabase GetDatabaseDWH()
        {
            try
            {
                // All three of host, port and database name must be set; if any is missing the
                // method returns null instead of throwing.
                if (Settings.DWHHost.IsNotNullAndNotEmpty() && Settings.DWHPort.IsNotNullAndNotEmpty() && Settings.DWHDatabase.IsNotNullAndNotEmpty())
                {
                    string conventionName = "Ignore null values";
                    var conventionPack = new MongoDB.Bson.Serialization.Conventions.ConventionPack();
                    conventionPack.Add(new MongoDB.Bson.Serialization.Conventions.IgnoreIfNullConvention(true));
                    MongoDB.Bson.Serialization.Conventions.ConventionRegistry.Register(conventionName, conventionPack, t => true);

                    MongoDB.Driver.MongoUrl mongoUrl = new MongoDB.Driver.MongoUrl($"mongodb://{Settings.DWHHost}:{Settings.DWHPort}/{Settings.DWHDatabase}");
                    var client = new MongoDB.Driver.MongoClient(mongoUrl);
                    return client.GetServer().GetDatabase(mongoUrl.DatabaseName);
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                throw ex;
            }
            return null;
        }
        #endregion
    }
}
