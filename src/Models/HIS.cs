/*
 * Exposes HTTP endpoints that read or change database rows over MDB connections and answer with an
 * Output of Data, Error and Success. Each endpoint first checks its required inputs and returns a
 * failed Output at the first missing one. GetDSKham returns rows over a date range. SaveDatLich
 * takes FHIR patient, location, appointment and optional coverage data and turns the requested
 * periods into a whole-day range. For cancelled appointments it refuses if processed rows exist,
 * and otherwise deletes the matching ones. Caught exceptions are logged and returned as failures
 * that carry only their message. A separate action filter sets Cache-Control on responses.
 */
using Hl7.Fhir.Model;
using MDB;
using FendavexDatabases;
using MedilinkHL7.SDK;
using Newtonsoft.Json;
using PMS.Access;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Models
{
    /// <summary>
    /// Cross-origin calls are allowed from any origin, with any header and any method, for every
    /// action of this controller.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class HISController : ApiController
    {
        /// <summary>
        /// Both query values are required and are parsed by ThuVien.ToDate inside the try, so any
        /// exception from parsing becomes a failed Output.
        /// </summary>
        [Route("api/HIS/GetDSKham")]
        [HttpGet]
        public Output GetDSKham([FromUri] string TuNgay, [FromUri] string DenNgay)
        {
            if (TuNgay.IsNullOrEmpty())
            {
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception("TuNgay is null"),
                    Success = false,
                };
            }
            if (DenNgay.IsNullOrEmpty())
            {
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception("DenNgay is null"),
                    Success = false,
                };
            }

            try
            {
                DateTime TN = PMS.Access.ThuVien.ToDate(TuNgay);
                DateTime DN = PMS.Access.ThuVien.ToDate(DenNgay);
                // MY is placed verbatim inside the mmyy in(...) filter, so the query is limited to
                // the mmyy values MMYY derives from both dates.
                string MY = PMS.Access.ThuVien.MMYY(TuNgay, DenNgay);
                Database db = new Database("");
                using MDBConnection DBC = new MDBConnection(db.ConnectionString);
                DBC.Open();
                // Only an open connection runs the query; otherwise control falls through to the
                // closing Success = true result with null Data.
                if (DBC != null && DBC.State == ConnectionState.Open)
                {
                    // Bounds run from 00:00 of TN to 23:59 of DN in Oracle to_date format, so TN
                    // equal to DN still covers that whole day. Only rows with loaiba 3 whose
                    // idkhoaphong joins to a row of b are returned.
                    string cmd = "select b.tenkhoaphong,a.ngay,a.maql from " + Database.Schema + ".p_benhandt a " +
                       "inner join " + Database.Schema + ".p_dmkhoaphongbenhvien b on a.idkhoaphong=b.idkhoaphong " +
                       "where a.ngay between to_date('" + TN.ToDDMMYYYY() + " 00:00','dd/MM/yyyy hh24:mi') and " +
                       "to_date('" + DN.ToDDMMYYYY() + " 23:59','dd/MM/yyyy hh24:mi') and a.loaiba=3 and a.mmyy in(" + MY + ")";
                    DataTable TB = new DataTable();
                    MDBDataAdapter DA = new MDBDataAdapter(cmd, DBC);
                    DA.Fill(TB);
                    // An empty table is not returned: it falls through to Success = true with null
                    // Data, the same answer as when the connection is not open.
                    if (TB.IsNotNullOrEmpty()) return new Output()
                    {
                        Data = TB,
                        Error = null,
                        Success = true,
                    };
                }
            }
            catch (System.Exception ex)
            {
                this.LogError(ex);
                // Only the message is copied into a new exception, so callers get the text without
                // the original stack trace.
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception(ex.Message),
                    Success = false,
                };
            }
            return new Output()
            {
                Data = null,
                Error = null,
                Success = true,
            };

        }
        [Route("api/HIS/Login")]
        [HttpGet]
        public Output Login([FromUri] string UserName, [FromUri] string Password)
        {
            if (UserName.IsNullOrEmpty())
            {
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception("UserName is null"),
                    Success = false,
                };
            }
            if (Password.IsNullOrEmpty())
            {
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception("Password is null"),
                    Success = false,
                };
            }
            try
            {

            }
            catch (System.Exception ex)
            {
                this.LogError(ex);
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception(ex.Message),
                    Success = false,
                };
            }
            return new Output()
            {
                Data = null,
                Error = null,
                Success = true,
            };
        }
        /// <summary>
        /// The user name and password come from the query string and the booking from the JSON
        /// body. Validation stops at the first missing item, in the order patient, location,
        /// appointment, then coverage.
        /// </summary>
        [Route("api/HIS/SaveDatLich")]
        [HttpPost]
        public Output SaveDatLich([FromUri] string TenDangNhap,
                                    [FromUri] string MatKhau,
                                    [FromBody] ThongTinDatLich ThongTinDatLich)
        {
            if (TenDangNhap.IsNullOrEmpty()) { return new Output() { Data = null, Error = new System.Exception("TenDangNhap đang rỗng"), Success = false, }; }
            if (MatKhau.IsNullOrEmpty()) { return new Output() { Data = null, Error = new System.Exception("MatKhau đang rỗng"), Success = false, }; }
            if (ThongTinDatLich == null) { return new Output() { Data = null, Error = new System.Exception("ThongTinDatLich đang rỗng"), Success = false, }; }
            if (ThongTinDatLich.patient == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh hành chính đang rỗng"), Success = false, }; }
            if (ThongTinDatLich.patient.Identifier == null || ThongTinDatLich.patient.Identifier.Count == 0) { return new Output() { Data = null, Error = new System.Exception("Thông tinh hành chính thiếu mã bệnh nhân"), Success = false, }; }
            int namesWithGiven = 0;
            if (ThongTinDatLich.patient.Name == null || ThongTinDatLich.patient.Name.Count == 0) { return new Output() { Data = null, Error = new System.Exception("Thông tinh hành chính thiếu họ và tên bệnh nhân"), Success = false, }; }
            // Counts names with a non-empty Given list; a patient whose names carry only a family
            // part is rejected.
            namesWithGiven = ThongTinDatLich.patient.Name.Where(w => w.Given.IsNotNullOrEmpty()).Count();
            if (namesWithGiven == 0) { return new Output() { Data = null, Error = new System.Exception("Thông tinh hành chính thiếu họ và tên bệnh nhân"), Success = false, }; }
            if (ThongTinDatLich.patient.BirthDate.IsNullOrEmpty()) { return new Output() { Data = null, Error = new System.Exception("Thông tinh hành chính thiếu ngày sinh bệnh nhân"), Success = false, }; }
            if (ThongTinDatLich.patient.Gender == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh hành chính thiếu giới tính bệnh nhân"), Success = false, }; }
            if (ThongTinDatLich.location == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh phòng khám đang rỗng"), Success = false, }; }
            if (ThongTinDatLich.location.Identifier == null || ThongTinDatLich.location.Identifier.Count == 0) { return new Output() { Data = null, Error = new System.Exception("Thông tinh phòng khám thiếu idkhoaphong"), Success = false, }; }
            if (ThongTinDatLich.appointment == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh đặt lịch đang rỗng"), Success = false, }; }
            if (ThongTinDatLich.appointment.RequestedPeriod == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh đặt lịch thiếu thông tin ngày khám"), Success = false, }; }
            // Coverage is optional, and its card checks run only when Dependent is non-empty; a
            // coverage without Dependent passes unchecked.
            if (ThongTinDatLich.coverage != null)
            {
                if (ThongTinDatLich.coverage.Dependent.IsNotNullOrEmpty())
                {
                    if (ThongTinDatLich.coverage.Dependent == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh BHYT thiếu mã số của thẻ"), Success = false, }; }
                    if (ThongTinDatLich.coverage.Period == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh BHYT thiếu hạn sử dụng của thẻ"), Success = false, }; }
                    if (ThongTinDatLich.coverage.PolicyHolder == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh BHYT thiếu nơi đăng ký khám chữa bệnh ban đầu"), Success = false, }; }
                    if (ThongTinDatLich.coverage.PolicyHolder.Identifier == null) { return new Output() { Data = null, Error = new System.Exception("Thông tinh BHYT thiếu nơi đăng ký khám chữa bệnh ban đầu"), Success = false, }; }
                    if (ThongTinDatLich.coverage.PolicyHolder.Identifier.Value.IsNullOrEmpty()) { return new Output() { Data = null, Error = new System.Exception("Thông tinh BHYT thiếu mã nơi đăng ký khám chữa bệnh ban đầu"), Success = false, }; }
                }
            }
            try
            {
                // Both dates start as the current time and are replaced below by the range parsed
                // from the requested periods, before MY is recomputed from them.
                DateTime TuNgay = DateTime.Now;
                DateTime DenNgay = DateTime.Now;
                string MY = PMS.Access.ThuVien.MMYY(TuNgay, DenNgay);
                Database db = new Database("");
                using MDBConnection DBC = new MDBConnection(db.ConnectionString);
                DBC.Open();
                if (DBC != null && DBC.State == ConnectionState.Open)
                {
                    var ListMaBN = ThongTinDatLich.patient.Identifier.Where(w => w.Value.IsNotNullOrEmpty()).ToList();
                    // Identifiers with empty values are dropped, and the rest become a quoted SQL
                    // IN list with embedded quotes doubled and duplicates removed after quoting.
                    // For example, values A1, O'B, A1 give 'A1','O''B'.
                    string ConcatMabn = string.Join(",", ListMaBN.Select(s => "'" + s.Value.Replace("'", "''") + "'").Distinct().ToArray());
                    var ListKhoaPhong = ThongTinDatLich.location.Identifier.Where(w => w.Value.IsNotNullOrEmpty()).ToList();
                    // Department identifiers become an IN list the same way.
                    string ConcatKhoaPhong = string.Join(",", ListKhoaPhong.Select(s => "'" + s.Value.Replace("'", "''") + "'").Distinct().ToArray());
                    // Takes the smallest Start text by string comparison, which is the earliest
                    // time for FHIR date-times written in one uniform format. Min over no matching
                    // periods yields null, which the check below catches.
                    string NgayKham = ThongTinDatLich.appointment.RequestedPeriod.Where(w => w.Start.IsNotNullOrEmpty()).Min(m => m.Start);
                    if (NgayKham.IsNullOrEmpty())
                    {
                        return new Output() { Data = null, Error = new System.Exception("Thông tinh đặt lịch thiếu thông tin ngày khám"), Success = false, };
                    }
                    try
                    {
                        // A Start that cannot be converted fails the request, with a format notice
                        // in Data and the parser's message in Error.
                        FhirDateTime xhoantat = new FhirDateTime() { Value = NgayKham };
                        // The value is converted through a DateTimeOffset with offset zero, and
                        // only its DateTime part is kept for the day bounds.
                        TuNgay = xhoantat.ToDateTime().ToDateTimeOffset(TimeSpan.Zero).DateTime;
                    }
                    catch (System.Exception ex)
                    {
                        return new Output()
                        {
                            Data = "Không đúng định dạng ngày của HL7 FHIR",
                            Error = new System.Exception(ex.Message),
                            Success = false,
                        };
                    }
                    // The range end is the largest End; when no period has one, the start is
                    // reused, so the range covers a single day.
                    string NgayKhamToi = ThongTinDatLich.appointment.RequestedPeriod.Where(w => w.End.IsNotNullOrEmpty()).Max(m => m.End);
                    if (NgayKhamToi.IsNullOrEmpty())
                    {
                        NgayKhamToi = NgayKham;
                    }
                    try
                    {
                        FhirDateTime xketthuc = new FhirDateTime() { Value = NgayKhamToi };
                        DenNgay = xketthuc.ToDateTime().ToDateTimeOffset(TimeSpan.Zero).DateTime;
                    }
                    catch
                    {
                        // An End that cannot be converted is not an error: the range shrinks to
                        // the start day.
                        DenNgay = TuNgay;
                    }

                    MY = PMS.Access.ThuVien.MMYY(TuNgay, DenNgay);
                    MDBDataAdapter DA = null;
                    DataTable TB = new DataTable();
                    // Only a Cancelled appointment touches the database; any other status goes
                    // straight to a success result without reading or writing rows.
                    if (ThongTinDatLich.appointment.Status == Hl7.Fhir.Model.Appointment.AppointmentStatus.Cancelled)
                    {
                        // Looks for rows of the same patients, departments and days whose done
                        // value is neither 0 nor 7; any such row blocks the cancellation.
                        string LenhHuy = "select maql from " + Database.Schema + ".p_benhandt a where mabn in (" + ConcatMabn + ") and a.mmyy in (" + MY + ") and idkhoaphong in (" + ConcatKhoaPhong + ") and a.ngay between to_date('" + TuNgay.ToString("dd/MM/yyyy") + " 00:00','dd/MM/yyyy hh24:mi') and to_date('" + DenNgay.ToString("dd/MM/yyyy") + " 23:59','dd/MM/yyyy hh24:mi') and a.done not in (0,7) and loaiba=0";
                        DA = new MDBDataAdapter(LenhHuy, DBC);
                        TB = new DataTable();
                        DA.Fill(TB);
                        if (TB.IsNotNullOrEmpty())
                        {
                            return new Output()
                            {
                                Data = "Bệnh nhân đã được xử trí khám. Không thể hủy lịch đăng ký",
                                Error = new System.Exception("Bệnh nhân đã được xử trí khám"),
                                Success = false,
                            };
                        }
                        // Deletes the complementary set, rows with done 0 or 7 under the same
                        // filters. ExecuteNonQuery returns the affected row count, so 2 deleted
                        // rows give Data "2 dòng đã được hủy".
                        LenhHuy = "delete " + Database.Schema + ".p_benhandt a where mabn in (" + ConcatMabn + ") and a.mmyy in (" + MY + ") and idkhoaphong in (" + ConcatKhoaPhong + ") and a.ngay between to_date('" + TuNgay.ToString("dd/MM/yyyy") + " 00:00','dd/MM/yyyy hh24:mi') and to_date('" + DenNgay.ToString("dd/MM/yyyy") + " 23:59','dd/MM/yyyy hh24:mi') and done in (0,7)  and loaiba=0";
                        MDBCommand CM = new MDBCommand(LenhHuy, DBC);
                        int Count = CM.ExecuteNonQuery();
                        return new Output()
                        {
                            Data = Count.ToString() + " dòng đã được hủy",
                            Success = true,
                        };
                    }
                    return new Output()
                    {
                        Error = null,
                        Success = true,
                    };
                }
            }
            catch (System.Exception ex)
            {
                // Database and conversion errors not handled above land here; they are logged and
                // reduced to their message.
                this.LogError(ex);
                return new Output()
                {
                    Data = null,
                    Error = new System.Exception(ex.Message),
                    Success = false,
                };
            }
            // Reached only when the opened connection does not report Open.
            return new Output()
            {
                Data = null,
                Error = null,
                Success = true,
            };

        }
    }
    /// <summary>
    /// Action filter that, after the action runs, writes a public, must-revalidate Cache-Control
    /// header whose max-age is Duration seconds; for example, Duration 60 gives max-age=60.
    /// </summary>
    public class CacheClientAttribute : System.Web.Http.Filters.ActionFilterAttribute
    {
        /// <summary>
        /// Seconds for max-age; left unset it is 0, which sends max-age=0.
        /// </summary>
        public int Duration
        {
            get;
            set;
        }
        public override void OnActionExecuted(System.Web.Http.Filters.HttpActionExecutedContext actionExecutedContext)
        {
            // Replaces any Cache-Control header already set on the action's response.
            actionExecutedContext.Response.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                MaxAge = new System.TimeSpan?(System.TimeSpan.FromSeconds(Duration)),
                MustRevalidate = true,
                Public = true
            };
        }
    }
}
