/*
 * Exposes three kinds of HTTP endpoints on KhaoSatController: writing a card code or registration
 * code onto matching health-record rows, saving a user account, and listing user accounts with
 * their facility and quarantine-place details. Each endpoint first checks its input and the token
 * through a fresh EHRController. It then gets a connection string and opens an EHREntities context
 * for the duration of the request. The card update builds its SQL text piece by piece and collects
 * the bound values in a list. The two list endpoints join the users they read against the CSKCB
 * and DiaDiemCachLy catalogs before returning them. Failures come back as 400 responses that carry
 * an Exception or its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data;
using System.Xml.XPath;
using System.Web;
using System.Web.Http;
using Spark.Models;
using System.Web.Http.Cors;
using System.Web.Http.Description;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Cda2Fhir.Core.Extension;
using Spark.Controllers;
using MDB;
using System.Diagnostics;
using Common.Winforms;

namespace Spark.Controllers
{
    public partial class KhaoSatController : ApiController
    {
        /// <summary>
        /// CapNhatMaTheQuocGia_KS
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/CapNhatMaTheQuocGia")]
        [ResponseType(typeof(List<bool>))]
        public HttpResponseMessage CapNhatMaTheQuocGia_KS([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] ThongTinThe ThongTinThe)
        {
            // A missing body is rejected before any token or database work, so no connection is
            // opened for it.
            if (ThongTinThe == null)
            {
                Exception exception = new Exception("Data đang rỗng");

                this.LogError(exception);

                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }

            var ctrl = new EHRController();

            try
            {
                // The token failure is thrown rather than returned, so the catch below logs it and
                // appends the province suffix to the message.
                if (!ctrl.TokenIsValid(token, ApplicationCode))
                {
                    Exception exception = new Exception($"Token ApplicationCode:'{ApplicationCode}' không hợp lệ");

                    throw exception;
                }

                // The EHR connection string is requested with null, so MaTinhThanhSoYTe only
                // appears in messages in this method.
                string connectionString = ctrl.GetConnectionStringEHR(null);

                if (connectionString.IsNullOrEmpty())
                {
                    Exception exception = new Exception($"Chưa cấu hình EHR cho Sở y tế '{MaTinhThanhSoYTe}'");

                    this.LogError(exception);
                    return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                }


                using (var dbContext = new EHR.DataService.EHREntities(connectionString))
                {
                    var MaThe = "";
                    var MaDangKy = "";

                    // A 16-character value is treated as a card code and any other length as a
                    // registration code. For example, "0123456789ABCDEF" fills MaThe and leaves
                    // MaDangKy as "". At most one of the two is non-empty, so the comma branches
                    // below only run if both somehow were.
                    if (ThongTinThe.MaTheOrMaDangKy.Length == 16)
                    {
                        MaThe = ThongTinThe.MaTheOrMaDangKy;
                    }
                    else
                    {
                        MaDangKy = ThongTinThe.MaTheOrMaDangKy;
                    }

                    // These null-coalesced copies are what get bound into the WHERE clauses, while
                    // the guard below tests the original properties.
                    var soDienThoai = ThongTinThe.SoDienThoai ?? "";
                    var soCMND = ThongTinThe.SoCMND ?? "";

                    var parameters = new List<object>();
                    // Records each value and returns its positional placeholder "{n}" for
                    // ExecuteSqlCommand to bind. The first call returns "{0}", the next "{1}", and
                    // so on. A value used several times, such as the phone number, gets a new
                    // index on each call, and the order of calls must match the order of the list.
                    Func<object, string> param = value =>
                    {
                        parameters.Add(value);
                        return "{" + (parameters.Count - 1) + "}";
                    };

                    // With MaThe set, the statement below binds MaThe as {0} and the upper-cased
                    // name as {1}. The phone is bound three times as {2}..{4} and the CMND twice
                    // as {5},{6}.
                    var sql = "update hssk_cn set ";
                    if (MaThe.IsNotNullAndNotEmpty())
                    {
                        sql += "cos_mathe =" + param(MaThe);
                    }

                    if (MaDangKy.IsNotNullAndNotEmpty())
                    {
                        if (MaThe.IsNotNullAndNotEmpty())
                        {
                            sql += ",";
                        }
                        sql += "cos_mathe_dangky =" + param(MaDangKy);
                    }

                    // The hssk_cn update runs only when a phone or CMND is supplied. It matches
                    // rows by name, sex and full birth date together with the phone (landline or
                    // mobile column), or by CMND alone. Each "!=''" test stops an empty phone or
                    // CMND from matching rows where that column is also empty.
                    if (ThongTinThe.SoDienThoai.IsNotNullAndNotEmpty() || ThongTinThe.SoCMND.IsNotNullAndNotEmpty())
                    {
                        sql += " where ((upper(ho_ten)=" + param(ThongTinThe.HoVaTen.ToUpper()) + " and gioi_tinh="+ ThongTinThe.GioiTinh + " and nam_sinh="+ ThongTinThe.NgaySinh.Year + " and thang_sinh="+ ThongTinThe.NgaySinh.Month + " and ngay_sinh="+ ThongTinThe.NgaySinh.Day + " and ((dien_thoai=" + param(soDienThoai) + " or dien_thoai_dd=" + param(soDienThoai) + ") and " + param(soDienThoai) + "!='')) or (cmnd="+ param(soCMND) + " and "+ param(soCMND) + "!=''))";

                        // n is the affected-row count reported by the database and is written to
                        // the log only, not returned.
                        var n = dbContext.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                        this.Log($"Cập nhật thông tin thẻ: {ThongTinThe.HoVaTen} {n} dòng HSSK_CN");
                    }


                    // The BHYT block only runs when an insurance card number is given, and it
                    // issues two more updates in this order.
                    if (ThongTinThe.SoTheBHYT.IsNotNullAndNotEmpty())
                    {
                        // Clearing restarts placeholder numbering at {0}. Without it, the new
                        // statement's indices would not line up with the array passed to
                        // ExecuteSqlCommand.
                        parameters.Clear();
                        sql = "update hssk_bhyt set ";
                        if (MaThe.IsNotNullAndNotEmpty())
                        {
                            sql += "cos_mathe =" + param(MaThe);
                        }

                        if (MaDangKy.IsNotNullAndNotEmpty())
                        {
                            if (MaThe.IsNotNullAndNotEmpty())
                            {
                                sql += ",";
                            }
                            sql += "cos_mathe_dangky =" + param(MaDangKy);
                        }


                        // Updates insurance rows whose owning hssk_cn record matches name, sex and
                        // birth date plus either this card number (compared upper-cased) or the
                        // phone. Rows whose owner matches the CMND alone are also updated.
                        sql += " where exists(select 1 from hssk_cn b where b.hssk_id=hssk_bhyt.hssk_id and ((upper(ho_ten)=" + param(ThongTinThe.HoVaTen.ToUpper()) + " and gioi_tinh=" + ThongTinThe.GioiTinh + " and nam_sinh=" + ThongTinThe.NgaySinh.Year + " and thang_sinh=" + ThongTinThe.NgaySinh.Month + " and ngay_sinh=" + ThongTinThe.NgaySinh.Day + "  and ((upper(hssk_bhyt.ma_the)=" + param(ThongTinThe.SoTheBHYT.ToUpper()) + " and " + param(ThongTinThe.SoTheBHYT) + "!='') or ((dien_thoai=" + param(soDienThoai) + " or dien_thoai_dd=" + param(soDienThoai) + ") and " + param(soDienThoai) + "!=''))) or (cmnd=" + param(soCMND) + " and " + param(soCMND) + "!='')))";

                        var n = dbContext.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                        this.Log($"Cập nhật thông tin thẻ: {ThongTinThe.HoVaTen} {n} dòng BHYT");

                        // The second update copies the code onto hssk_cn rows that match name, sex
                        // and birth date and own an insurance row with this card number. These
                        // rows may not have matched the earlier phone/CMND update.
                        parameters.Clear();
                        sql = "update hssk_cn set ";
                        if (MaThe.IsNotNullAndNotEmpty())
                        {
                            sql += "cos_mathe =" + param(MaThe);
                        }

                        if (MaDangKy.IsNotNullAndNotEmpty())
                        {
                            if (MaThe.IsNotNullAndNotEmpty())
                            {
                                sql += ",";
                            }
                            sql += "cos_mathe_dangky =" + param(MaDangKy);
                        }


                        sql += " where (upper(ho_ten)=" + param(ThongTinThe.HoVaTen.ToUpper()) + " and gioi_tinh=" + ThongTinThe.GioiTinh + " and nam_sinh=" + ThongTinThe.NgaySinh.Year + " and thang_sinh=" + ThongTinThe.NgaySinh.Month + " and ngay_sinh=" + ThongTinThe.NgaySinh.Day + " and hssk_id in(select hssk_id from hssk_bhyt where upper(ma_the)=" + param(ThongTinThe.SoTheBHYT.ToUpper()) + "))";

                        n = dbContext.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                        this.Log($"Cập nhật thông tin thẻ: {ThongTinThe.HoVaTen} {n} dòng HSSK_CN");
                    }


                    // Success returns the string "True" whether or not any rows changed.
                    return this.Request.CreateResponse(HttpStatusCode.OK, true.ToString());
                }
            }
            catch (Exception exception)
            {
                this.LogError(exception);
                // The original message is kept and the province is appended, then sent with status
                // 400 rather than 500.
                exception = new Exception(exception.Message+$"\nKhông cập nhật được thông tin thẻ cho Sở y tế '{MaTinhThanhSoYTe}'");
                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
        }
        /// <summary>
        /// SaveUser
        /// </summary>
        [HttpPost]
        [Route("api/KhaoSat/SaveUser")]
        [ResponseType(typeof(string))]
        public HttpResponseMessage SaveUser([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromBody] Spark.Models.PHRUser data)
        {
            // A null body returns 400 before the token check.
            if (data == null)
            {
                Exception exception = new Exception("Data đang rỗng");

                this.LogError(exception);

                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            var ctrl = new EHRController();
            // Unlike the card endpoint, a bad token here returns directly and is not logged.
            if (!ctrl.TokenIsValid(token, ApplicationCode))
            {
                Exception exception = new Exception($"token ApplicationCode:'{ApplicationCode}' không hợp lệ");


                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }
            try
            {
                // The password is passed through Converter.Encrypt before it goes into the entity.
                // A null MaDiaDiemCachLy is stored as 0, which the list endpoints below also
                // report when no place matches.
                var phrUser = new EHR.DataService.User
                {
                    BranchCode = data.BranchCode,
                    FullName = data.FullName,
                    HSSK_Id =   data.HSSK_Id,
                    Password =  Converter.Encrypt(data.Password),
                    RoleType =  data.RoleType,
                    UserID =    data.UserID,
                    UserName =    data.UserName,
                    madiadiemcachly = data.MaDiaDiemCachLy??0
                };


                // Users live in the PHR database, which is chosen per province, unlike the EHR
                // string used for card updates.
                var connectionString = ctrl.GetConnectionStringPHR(MaTinhThanhSoYTe);
                if (connectionString.IsNullOrEmpty())
                {
                    Exception exception = new Exception($"Chưa cấu hình cho Sở y tế: '{MaTinhThanhSoYTe}'");

                    this.LogError(exception);

                    return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                }
                using (var dbPhrContext = new EHR.DataService.EHREntities(connectionString))
                {
                    var sc = new EHR.DataService.SecurityProvider();
                    // UserSave reports problems as a returned string. An empty or null string
                    // means success, and any text is wrapped in an Exception with status 400.
                    var loi = sc.UserSave(dbPhrContext, phrUser, null);
                    if (loi.IsNullOrEmpty())
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, true.ToString());
                    }
                    return this.Request.CreateResponse(HttpStatusCode.BadRequest, new Exception(loi));
                }
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Exceptions here return only the message text through CreateErrorResponse, not
                // the Exception object.
                return this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Lists the user accounts of one facility code, enriched with quarantine-place data. An
        /// empty result is still a 200 response.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMUserByMaCSKCB")]
        [ResponseType(typeof(List<PHRAcount>))]
        public HttpResponseMessage LoadDMUserByMaCSKCB([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string MaCSKCB)
        {
            // An empty facility code is rejected before the stopwatch starts, so that case gets no
            // timing log.
            if (MaCSKCB.IsNullOrEmpty())
            {
                Exception exception = new Exception($"MaCSKCB đang rỗng");

                this.LogError(exception);

                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }

            var stopwatch = new Stopwatch();
            // The GUID ties the Start and End log lines of one call together when calls overlap.
            var sessionId = Guid.NewGuid().ToString();

            stopwatch.Start();


            var ctrl = new EHRController();
            // This return sits outside the try, so the finally below does not run and no End line
            // is logged for a bad token.
            if (!ctrl.TokenIsValid(token, ApplicationCode))
            {
                Exception exception = new Exception($"token ApplicationCode:'{ApplicationCode}' không hợp lệ");
                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }

            try
            {
                var connectionString = "";


                // If the connection string is missing, the return inside the try still reaches the
                // finally, so an End line is logged without a matching Start.
                connectionString = ctrl.GetConnectionStringPHR(MaTinhThanhSoYTe);

                if (connectionString.IsNullOrEmpty())
                {
                    Exception exception = new Exception($"Chưa cấu hình EHR cho Sở y tế: '{MaTinhThanhSoYTe}'");

                    this.LogError(exception);

                    return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                }

                this.Log($"Start LoadDMUser '{sessionId}'");


                using (var dbPhrContext = new EHR.DataService.EHREntities(connectionString))
                {
                    // MaCSKCB is bound through the {0} placeholder of SqlQuery, and the rows are
                    // mapped onto User by column name.
                    var sql = "select * from users where BranchCode={0}";

                    var lst_user =
                        dbPhrContext.Database.SqlQuery<EHR.DataService.User>(sql, MaCSKCB).ToList();

                    if (lst_user != null && lst_user.Count > 0)
                    {
                        // The "as" casts give null if LoadDanhMuc returns something other than a
                        // List of that type. A null or empty facility list leads to the 400 branch
                        // below.
                        var lst_mst_cskcb = ctrl.LoadDanhMuc<EHR.DataService.CSKCB>(dbPhrContext, token, ApplicationCode, MaTinhThanhSoYTe) as List<EHR.DataService.CSKCB>;


                        var lst_DiaDiemCachLy = ctrl.LoadDanhMuc<EHR.DataService.DiaDiemCachLy>(dbPhrContext, token, ApplicationCode, MaTinhThanhSoYTe) as List<EHR.DataService.DiaDiemCachLy>;

                        // An empty list replaces null so that the group join below has a source to
                        // enumerate.
                        if (lst_DiaDiemCachLy==null)
                        {
                            lst_DiaDiemCachLy=new List<EHR.DataService.DiaDiemCachLy>();
                        }    

                        if (lst_mst_cskcb != null && lst_mst_cskcb.Count > 0)
                        {
                            // The inner join on BranchCode = MaTinhThanh_CSKCB drops users whose
                            // branch is missing from the facility catalog. A user matching several
                            // facility entries appears once per match. The group join with
                            // DefaultIfEmpty is a left join on the quarantine-place code. For
                            // example, a user with madiadiemcachly 0 and no place with Code 0 gets
                            // MaDiaDiemCachLy 0 and TenDiaDiemCachLy "".
                            var ds = (from us in lst_user
                                      join cskcb in lst_mst_cskcb on us.BranchCode equals cskcb.MaTinhThanh_CSKCB
                                      join
                                      ddcl in lst_DiaDiemCachLy
                                      on us.madiadiemcachly equals ddcl.Code
                                      into tmps
                                      from tmp in tmps.DefaultIfEmpty()
                                      select new PHRAcount
                                      {
                                          // The password is not copied into PHRAcount, so listings
                                          // never return it.
                                          BranchCode = us.BranchCode,
                                          FullName = us.FullName,
                                          HSSK_Id = us.HSSK_Id,
                                          RoleType = us.RoleType,
                                          UserID = us.UserID,
                                          UserName = us.UserName,
                                          MaDiaDiemCachLy = tmp == null ? 0 : tmp.Code,
                                          TenDiaDiemCachLy=tmp == null ? "" : tmp.Name,
                                      }).ToList();
                            return this.Request.CreateResponse(HttpStatusCode.OK, ds);
                        }
                        else
                        {
                            Exception exception = new Exception($"Không load được danh mục cơ sở khám chữa bệnh");

                            this.LogError(exception);

                            return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                        }
                    }
                    else
                    {
                        // No users for the code gives 200 with DBNull.Value rather than an empty
                        // list.
                        return this.Request.CreateResponse(HttpStatusCode.OK, DBNull.Value);
                    }
                }
            }
            catch (Exception exception)
            {
                this.LogError(exception);
                return this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, exception.Message);
            }
            finally
            {
                // The finally runs on every exit from inside the try, including exceptions, so the
                // elapsed time covers the token check, the query and the joins.
                stopwatch.Stop();
                this.Log($"End LoadDMUser '{sessionId}'. Total {stopwatch.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// Looks up accounts by user name, ignoring case, and returns them enriched the same way as
        /// the facility listing.
        /// </summary>
        [HttpGet]
        [Route("api/KhaoSat/LoadDMUserByUserName")]
        [ResponseType(typeof(List<PHRAcount>))]
        public HttpResponseMessage LoadDMUserByUserName([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaTinhThanhSoYTe, [FromUri] string UserName)
        {
            if (UserName.IsNullOrEmpty())
            {
                Exception exception = new Exception($"UserName đang rỗng");

                this.LogError(exception);

                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }

            var stopwatch = new Stopwatch();
            // When a province is given, it is appended to the GUID so the log lines show which
            // province was queried.
            var sessionId = Guid.NewGuid().ToString() + (MaTinhThanhSoYTe.IsNullOrEmpty() ? "" : $" of MaTinhThanhSoYTe: '{MaTinhThanhSoYTe}'");

            stopwatch.Start();


            var ctrl = new EHRController();
            if (!ctrl.TokenIsValid(token, ApplicationCode))
            {
                Exception exception = new Exception($"token ApplicationCode:'{ApplicationCode}' không hợp lệ");
                return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
            }

            try
            {
                var connectionString = "";


                connectionString = ctrl.GetConnectionStringPHR(MaTinhThanhSoYTe);

                if (connectionString.IsNullOrEmpty())
                {
                    Exception exception = new Exception($"Chưa cấu hình EHR cho Sở y tế: '{MaTinhThanhSoYTe}'");

                    this.LogError(exception);

                    return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                }

                this.Log($"Start LoadDMUser '{sessionId}'");


                using (var dbPhrContext = new EHR.DataService.EHREntities(connectionString))
                {
                    // Both sides are lowered, so "Admin" and "admin" match. Every account whose
                    // name differs only by case is returned, not only the first.
                    var lst_user = dbPhrContext.Users.Where(x => x.UserName.ToLower() == UserName.ToLower()
                                 ).ToList();

                    if (lst_user != null && lst_user.Count > 0)
                    {
                        // The catalogs are loaded only after at least one user is found, so a miss
                        // avoids these extra calls.
                        var lst_mst_cskcb = ctrl.LoadDanhMuc<EHR.DataService.CSKCB>(dbPhrContext, token, ApplicationCode, MaTinhThanhSoYTe) as List<EHR.DataService.CSKCB>;

                        var lst_DiaDiemCachLy = ctrl.LoadDanhMuc<EHR.DataService.DiaDiemCachLy>(dbPhrContext, token, ApplicationCode, MaTinhThanhSoYTe) as List<EHR.DataService.DiaDiemCachLy>;
                        // The null list is replaced with an empty one for the same reason as in
                        // the facility listing, so users without a place still pass the left join.
                        if (lst_DiaDiemCachLy == null)
                        {
                            lst_DiaDiemCachLy = new List<EHR.DataService.DiaDiemCachLy>();
                        }

                        if (lst_mst_cskcb != null && lst_mst_cskcb.Count > 0)
                        {
                            // The join logic matches the facility listing exactly. A matched user
                            // whose branch is absent from the catalog yields an empty list with
                            // status 200, not the not-found error.
                            var ds = (from us in lst_user
                                      join cskcb in lst_mst_cskcb on us.BranchCode equals cskcb.MaTinhThanh_CSKCB
                                       join
                                      ddcl in lst_DiaDiemCachLy
                                      on us.madiadiemcachly equals ddcl.Code
                                      into tmps
                                      from tmp in tmps.DefaultIfEmpty()
                                      select new PHRAcount
                                      {
                                          BranchCode = us.BranchCode,
                                          FullName = us.FullName,
                                          HSSK_Id = us.HSSK_Id,
                                          RoleType = us.RoleType,
                                          UserID = us.UserID,
                                          UserName = us.UserName,
                                          MaDiaDiemCachLy = tmp == null ? 0 : tmp.Code,
                                          TenDiaDiemCachLy = tmp == null ? "" : tmp.Name,
                                      }).ToList();
                            return this.Request.CreateResponse(HttpStatusCode.OK, ds);
                        }
                        else
                        {
                            Exception exception = new Exception($"Không load được danh mục cơ sở khám chữa bệnh");

                            this.LogError(exception);

                            return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                        }
                    }
                    else
                    {
                        // Unlike the facility listing, finding no user is treated as an error and
                        // returns 400, without writing to the error log.
                        Exception exception = new Exception($"Không tìm thấy người dùng: '{UserName}'");

                        return this.Request.CreateResponse(HttpStatusCode.BadRequest, exception);
                    }
                }
            }
            catch (Exception exception)
            {
                this.LogError(exception);
                return this.Request.CreateErrorResponse(HttpStatusCode.BadRequest, exception.Message);
            }
            finally
            {
                // The End line is logged for every exit from the try, carrying the same sessionId
                // as the Start line.
                stopwatch.Stop();
                this.Log($"End LoadDMUser '{sessionId}'. Total {stopwatch.ElapsedMilliseconds} ms");
            }
        }

    }
}
