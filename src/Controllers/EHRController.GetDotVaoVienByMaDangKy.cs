/*
 * Looks up a patient's hospital visits by one or more registration codes across every database
 * that GetLocator returns for those codes. The routed action checks the token, calls the
 * non-action overload, and always saves a tracking entry. For each locator, the overload opens its
 * own XPO session and runs SQL that maps the codes to clinic and patient codes. It groups the
 * patient codes by clinic, calls GetDotVaoVienByMaBenhNhan once per clinic, and appends each visit
 * list to the first result it kept. A failure in one locator is logged and the loop goes on, so
 * partial results can come back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using Cda2Fhir.Core.Extension;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using EHR.DataService;
using Inventec.Token.Core;
using Common.Winforms;
using Newtonsoft.Json;
using Spark.Models;
using MDB;
using MedilinkHL7.SDK;
using System.Diagnostics;
using System.Web.Http;

namespace Spark.Controllers
{
    public partial class EHRController : System.Web.Http.ApiController
    {

        #region api/EHR/GetDotVaoVienByMaDangKy

        [Description("Lấy chi phí của bệnh nhân theo mã số đăng ký")]
        [NonAction]
        public CacLanVaoVien GetDotVaoVienByMaDangKy([FromUri] string MaDangKy)
        {
            CacLanVaoVien rs = null;
            // One key for the whole call, so the log lines and tracking entries from every locator
            // can be matched together.
            string key = Guid.NewGuid().ToString();
            // The stopwatch is started per locator but never reset, so each Stop log reports the
            // running total across locators so far.
            Stopwatch watch = new Stopwatch();
            try
            {
                // An empty code stops the call before any database is touched; the outer catch
                // logs it and null is returned.
                if (MaDangKy.IsNullOrEmpty())
                    throw new Exception("Mã số đăng ký đang rỗng");
                var locators = GetLocator(MaDangKy);
                foreach (var locator in locators)
                {
                    this.Log("Start GetDotVaoVienByMaDangKy: '" + key + "'", 591, "GetDotVaoVienByMaDangKy");
                    watch.Start();
                    using (new MedilinkHL7.SDK.UnitOfWork())
                    {
                        // Each locator's database is read through a session of this request alone.
                        Session session = new Session();
                        try
                        {
                            // The stored password is decrypted before it goes into the connection
                            // string.
                            string pass = Converter.Decrypt(locator.password);
                            session.ConnectionString = MSSqlConnectionProvider.GetConnectionString(locator.servername, locator.username, pass, locator.databasename);
                            session.Connect();
                            // If the connection did not open, this locator adds nothing, but the
                            // finally block still disconnects and tracks.
                            if (session.IsConnected)
                            {
                                // The codes as a quoted SQL list, built afresh for each locator.
                                string maDangKy = MaDangKy;
                                // Example: "ab,cd" has no "','", so it becomes "ab','cd", is
                                // upper-cased to "AB','CD", split into AB and CD, and finally
                                // wrapped as 'AB','CD'.
                                if (!maDangKy.Contains("','"))
                                    maDangKy = maDangKy.Replace(",", @"','");
                                maDangKy = maDangKy.Trim('\'').ToUpper();
                                // Doubling any quote inside a code keeps each code within its own
                                // SQL string literal.
                                maDangKy = string.Join("','", maDangKy.Split(new[] { "','" }, StringSplitOptions.None).Select(v => v.Replace("'", "''")));
                                if (!maDangKy.StartsWith("'"))
                                    maDangKy = "'" + maDangKy + "'";
                                // The same list is matched against both the registration-code
                                // column and the card-code column.
                                string cmd = "select g.HSSK_Id as bhyt_id,c.ma_cskcb,c.ma_bn FROM HS_khambenh c inner join hssk_cn g on g.HSSK_Id = c.HSSK_Id where (g.cos_mathe_dangky in (" + maDangKy + ") or g.cos_mathe in (" + maDangKy + "))";
                                var classInfo = session.GetClassInfo<BHYTEHR>();
                                // Rows of the raw SQL are loaded as BHYTEHR objects through its
                                // XPO class info.
                                var query = session.GetObjectsFromQuery(classInfo, cmd);
                                if (query != null && query.Count > 0)
                                {
                                    var rows = query.Cast<BHYTEHR>().ToList();

                                    // Distinct relies on ClinicPatientPair equality, so a clinic
                                    // and patient pair found in several rows is kept once.
                                    var pairs = rows.Select(a => new ClinicPatientPair<string, string>(a.ma_cskcb, a.ma_bn)).Distinct();

                                    // Example: pairs (A,1), (A,2), (B,3) become (A, "'1','2'") and
                                    // (B, "'3'"); here ma_bn holds a quoted list of codes rather
                                    // than a single code.
                                    var patientsByClinic = pairs.GroupBy(a => a.ma_cskcb).Select(gro => new ClinicPatientPair<string, string>(gro.Key, string.Join(",", gro.Select(x => "'" + x.ma_bn + "'").ToArray()).Trim(',')));
                                    foreach (var clinicPatients in patientsByClinic)
                                    {
                                        var value = GetDotVaoVienByMaBenhNhan(clinicPatients.ma_cskcb, clinicPatients.ma_bn);
                                        // The first value is kept as the result object even if it
                                        // is null; once a non-null result exists, later visit
                                        // lists are appended to its list.
                                        if (rs == null)
                                            rs = value;
                                        else if (value?.ThongTinVaoVien != null)
                                        {
                                            if (rs.ThongTinVaoVien == null)
                                                rs.ThongTinVaoVien = new List<ThongTinVaoVien>();
                                            rs.ThongTinVaoVien.AddRange(value.ThongTinVaoVien);
                                        }
                                    }


                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged and swallowed so the next locator is still tried.
                            this.LogError(ex, 652, "GetDotVaoVienByMaDangKy");
                        }
                        finally
                        {
                            // Runs even when Connect failed or the query threw.
                            session.Disconnect();
                            try
                            {
                                Tracking track = new Tracking()
                                {
                                    Computer = getHost(),
                                    NoiDung = "GetPHRByMaDangKy from " + MaDangKy,
                                    Ngay = DateTime.Now,
                                    Key = key,

                                };
                                // Tracking errors are swallowed so they cannot change the lookup
                                // result.
                                SaveTrackingAsync(track);
                            }
                            catch { }
                            watch.Stop();
                            this.Log("Stop GetDotVaoVienByMaDangKy: '" + key + "'. Total " + watch.ElapsedMilliseconds.ToString() + " ms", 669, "GetDotVaoVienByMaDangKy");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Whatever was merged before the failure is still returned, or null if nothing
                // was.
                this.LogError(e, 676, "GetDotVaoVienByMaDangKy");
            }
            return rs;
        }
        #endregion
        #region api/EHR/GetDotVaoVienByMaDangKy
        [Description("Lấy chi phí của bệnh nhân theo mã số đăng ký")]
        [HttpGet]
        [System.Web.Http.Route("api/EHR/GetDotVaoVienByMaDangKy")]
        public CacLanVaoVien GetDotVaoVienByMaDangKy([FromUri] string token, [FromUri] string ApplicationCode, [FromUri] string MaDangKy)
        {
            CacLanVaoVien rs = null;
            try
            {

                // The token must be valid for this ApplicationCode before any lookup runs.
                if (!TokenIsValid(token, ApplicationCode))
                {
                    throw new Exception("token không hợp lệ");
                }
                rs = GetDotVaoVienByMaDangKy(MaDangKy);

            }
            catch (Exception ex)
            {
                this.LogError(ex, 697, "GetDotVaoVienByMaDangKy");
                // The overload swallows its own errors, so what reaches this point is mostly a
                // rejected token, which is passed on to the caller after logging.
                throw ex;
            }
            finally
            {
                var json = "";
                // When the token is in TokenList, its details are serialized for the tracking user
                // field; otherwise the raw token is recorded.
                if (TokenList != null && TokenList.Count > 0)
                {
                    try
                    {
                        var kq = TokenList.Where(x => x.TokenCode == token).FirstOrDefault();
                        if (kq != null)
                            json = JsonConvert.SerializeObject(kq);

                    }
                    catch { }
                }


                try
                {

                    // Written in the finally block, so rejected and failed requests are tracked
                    // too.
                    Tracking track = new Tracking()
                    {
                        User = json.IsNullOrEmpty() ? "token: " + token : json,
                        Computer = getHost(),
                        NoiDung = "GetPHRByMaDangKy from '" + MaDangKy + "'",
                        Ngay = DateTime.Now,
                        GhiChu = "ApplicationCode:" + ApplicationCode

                    };
                    SaveTrackingAsync(track);
                }
                catch { }
            }
            return rs;
        }
        #endregion
    }

    /// <summary>
    /// A clinic code and a patient code taken as one value: two pairs with equal parts are equal,
    /// so Distinct drops repeats.
    /// </summary>
    public class ClinicPatientPair<T1, T2>
    {
        public ClinicPatientPair(T1 ma_cskcb, T2 ma_bn)
        {
            this.ma_cskcb = ma_cskcb;
            this.ma_bn = ma_bn;
        }

        public T1 ma_cskcb { get; }
        public T2 ma_bn { get; }

        /// <summary>
        /// The static Equals handles null parts, so two pairs whose clinic codes are both null
        /// still compare equal.
        /// </summary>
        public override bool Equals(object obj) => obj is ClinicPatientPair<T1, T2> other && Equals(ma_cskcb, other.ma_cskcb) && Equals(ma_bn, other.ma_bn);

        /// <summary>
        /// Hashing the same two parts as Equals gives equal pairs the same hash, which Distinct
        /// needs.
        /// </summary>
        public override int GetHashCode() => (ma_cskcb, ma_bn).GetHashCode();
    }
}
