/*
 * Looks up results for one or more visit IDs in a facility's SQL Server database and turns the
 * rows into KetQuaCLS objects. Both methods resolve connection details the same way: the
 * facility's own settings from GetDBFromMaCSKCB when MaCSKCB is given, otherwise the values loaded
 * by LoadConfig. Each method opens its own XPO Session, rewrites the comma-separated ID list into
 * a quoted SQL IN list, runs a raw query whose rows are read as KQ_CLS_CSKCB, and projects them.
 * The lab method then fills in units and normal ranges, first from the dmxetnghiem catalog and
 * then from the PHR database's XETNGHIEM_KETQUA table for gaps that remain. Every attempt that
 * gets past the settings check ends by disconnecting, queuing a Tracking record and logging the
 * elapsed time.
 */
using Common.Winforms;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Spark.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using System.Web.UI;
using System.ServiceModel.Syndication;
using System.Linq.Expressions;
using Hl7.Fhir.Serialization;
using static Cda2Fhir.Core.Extension.LibraryExtension;
using MedilinkHL7.SDK;
using MDB;
using System.Net.Http.Headers;
using EHR.DataService;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    public partial class EHRController : ApiController
    {

        /// <summary>
        /// GetKQCLSByIDDotKhamChuaBenh
        /// </summary>
        List<KetQuaCLS> GetKQCLSByIDDotKhamChuaBenh(string IDDotKhamChuaBenh, string MaCSKCB)
        {
            // The key is "ID-MaCSKCB", for example "LK01,LK02-79001". It is built from the raw ID
            // text and is used in the start/stop log lines and as the tracking Key.
            string log = string.Format("{0}-{1}", IDDotKhamChuaBenh, MaCSKCB);
            Stopwatch stopwatch = new Stopwatch();

            try
            {
                // An empty ID list is logged and answered with null before any connection is made,
                // so no tracking record is written for it.
                if (IDDotKhamChuaBenh.IsNullOrEmpty())
                {
                    Exception ex = new Exception("ID đợt khám chữa bệnh đang rỗng");
                    this.LogError(ex);
                    return null;
                }

                string hostEHR = null;
                string userEHR = null;
                string passEHR = null;
                string databaseEHR = null;

                if (MaCSKCB.IsNotNullAndNotEmpty())
                {
                    // A failure to read the facility's settings is not fatal. The four values are
                    // reset and logged, so the config fallback below can still supply a
                    // connection.
                    try
                    {
                        DBEHR? dbEHR = GetDBFromMaCSKCB(MaCSKCB);
                        if (dbEHR.HasValue)
                        {
                            hostEHR = dbEHR.Value.Host;
                            userEHR = dbEHR.Value.UserID;
                            passEHR = dbEHR.Value.Password;
                            databaseEHR = dbEHR.Value.Database;
                        }
                    }
                    catch (Exception ex)
                    {
                        hostEHR = null;
                        userEHR = null;
                        passEHR = null;
                        databaseEHR = null;
                        this.LogError(ex);
                    }
                }

                // The fallback runs only when all four values are empty. If the facility entry
                // supplies some values but not others, config is not consulted, the completeness
                // check below fails and the else branch is taken.
                if (hostEHR.IsNullOrEmpty() && userEHR.IsNullOrEmpty() && passEHR.IsNullOrEmpty() && databaseEHR.IsNullOrEmpty())
                {
                    LoadConfig();
                    hostEHR = EHRHost;
                    userEHR = EHRUserID;
                    passEHR = EHRPassword;
                    databaseEHR = EHRDatabase;
                }

                // A connection is attempted only when host, user, password and database are all
                // non-empty.
                if (hostEHR.IsNotNullAndNotEmpty() && userEHR.IsNotNullAndNotEmpty() &&
                    passEHR.IsNotNullAndNotEmpty() &&
                    databaseEHR.IsNotNullAndNotEmpty())
                {
                    List<KetQuaCLS> kqclss = null;
                    this.Log("Start GetKQCLSByIDDotKhamChuaBenh: '" + log + "'");
                    stopwatch.Start();
                    using (MedilinkHL7.SDK.UnitOfWork unitOfWork = new MedilinkHL7.SDK.UnitOfWork())
                    {
                        // A session of this request alone, so a request for another facility
                        // cannot re-point it.
                        Session session = new Session();
                        // Any exception from connecting, querying or mapping is caught below and
                        // logged. The method then falls through to the final return null, and the
                        // finally block still disconnects and tracks.
                        try
                        {
                            session.ConnectionString = MSSqlConnectionProvider.GetConnectionString(hostEHR, userEHR, passEHR, databaseEHR);
                            session.Connect();
                            if (session.IsConnected)
                            {
                                // Each ID is trimmed, stripped of surrounding quotes, and has
                                // inner quotes doubled. For example, " lk1, 'lk2' " becomes
                                // "lk1,lk2", then "lk1','lk2", then "LK1','LK2", and finally
                                // "'LK1','LK2'". An empty item such as "a,,b" survives as ''.
                                IDDotKhamChuaBenh = string.Join(",", IDDotKhamChuaBenh.Split(',').Select(s => s.Trim().Trim('\'').Replace("'", "''")));
                                if (!IDDotKhamChuaBenh.Contains("','"))
                                {
                                    IDDotKhamChuaBenh = IDDotKhamChuaBenh.Replace(",", "','");
                                }
                                IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('\'').ToUpper();
                                if (!IDDotKhamChuaBenh.StartsWith("'"))
                                {
                                    IDDotKhamChuaBenh = "'" + IDDotKhamChuaBenh + "'";
                                }
                                // The query joins the visit, visit detail, request and result
                                // tables, so one row is returned per result line of every visit in
                                // the IN list.
                                string query = "select d.kq_can_lamsang_id,d.hs_can_lamsang_id,d.ma_ketqua,d.ten_ketqua,d.gia_tri,d.chi_so_an_toan, d.don_vi_tinh, c.ngay_kq, c.ket_luan, c.mo_ta, c.ma_bac_si, c.ten_bac_si, c.ma_xetnghiem, c.ten_xetnghiem, a.ma_cskcb, a.ma_lk from HS_KHAMBENH a inner join HS_KHAMBENH_DT b on a.HS_Id=b.HS_Id inner join HS_CAN_LAMSANG c on b.HS_DT_Id=c.HS_DT_Id inner join KQ_CAN_LAM_SANG d on c.HS_CAN_LAMSANG_Id=d.HS_CAN_LAMSANG_Id where a.MA_LK in (" + IDDotKhamChuaBenh + ")";
                                // The facility filter is added only when a facility code was
                                // given. Doubling its quotes keeps the literal closed.
                                if (MaCSKCB.IsNotNullAndNotEmpty())
                                {
                                    query += " and a.ma_cskcb='" + MaCSKCB.Replace("'", "''") + "'";
                                }
                                DevExpress.Xpo.Metadata.XPClassInfo xPClassInfo = session.GetClassInfo<KQ_CLS_CSKCB>();
                                // The raw rows are materialized as KQ_CLS_CSKCB objects through
                                // that class's XPO metadata. This is why the column list matches
                                // the class.
                                ICollection ls = session.GetObjectsFromQuery(xPClassInfo, query);
                                // With no rows, nothing is returned here: the finally block runs
                                // and the method ends at the final return null.
                                if (ls != null && ls.Count > 0)
                                {
                                    List<KQ_CLS_CSKCB> kqclskcbs = ls.Cast<KQ_CLS_CSKCB>().ToList();
                                    // The catalog is loaded with empty filters. A null result is
                                    // treated as an empty catalog, so every row then keeps its own
                                    // unit and range.
                                    List<dmxetnghiem> dmxns = this.LoadDMXetNghiem("", "", "");

                                    if (dmxns == null) dmxns = new List<dmxetnghiem>();
                                    // Only catalog entries that carry a mabyt code can match,
                                    // because the join key below uses mabyt.
                                    List<dmxetnghiem> dmxnhs = dmxns.Where(s => s.mabyt.IsNotNullAndNotEmpty()).ToList();

                                    if (dmxnhs == null) dmxnhs = new List<dmxetnghiem>();

                                    // This is a left outer join on (facility, result code). Rows
                                    // with no result code are keyed by "xxx" instead. A row with
                                    // no catalog match yields one item with dm null. A row
                                    // matching several entries yields one item per entry.
                                    kqclss = kqclskcbs
                                       .GroupJoin(dmxnhs, s => new { s1 = s.ma_cskcb, s2 = (s.ma_ketqua.IsNullOrEmpty() ? "xxx" : s.ma_ketqua) }, b => new { s1 = b.macskcb, s2 = b.mabyt }, (s, DM) => new { s, DM })
                                       .SelectMany(
                                            a =>
                                                a.DM.DefaultIfEmpty()
                                                   , (a, dm) => new KetQuaCLS
                                                   {
                                                       LoaiCanLamSang = a.s.gia_tri.IsNullOrEmpty() ? "Chẩn đoán hình ảnh + CLS khác" : "Xét nghiệm",
                                                       Ngay = a.s.ngay_kq.ToString("dd/MM/yyyy"),
                                                       IDDotKhamChuaBenh = a.s.ma_lk,
                                                       KetLuan = a.s.ket_luan,
                                                       MoTa = a.s.mo_ta,
                                                       TenDichVu = a.s.ten_xetnghiem,
                                                       KetQua = a.s.ma_ketqua.IsNullOrEmpty() ? "" : a.s.gia_tri,
                                                       MaChiSo = a.s.ma_ketqua.IsNullOrEmpty() ? a.s.ma_xetnghiem : a.s.ma_ketqua,
                                                       TenChiSo = a.s.ten_ketqua,
                                                       DonVi = dm == null ? a.s.don_vi_tinh : dm.donvi,
                                                       GiaTriBinhThuong = dm == null ? a.s.chi_so_an_toan : (dm.chisobinhthuong.IsNullOrEmpty() ? dm.gioihantren + "-" + dm.gioihanduoi : dm.chisobinhthuong),
                                                       MaCSKCB = a.s.ma_cskcb
                                                   }).ToList();


                                    {
                                        // The PHR lookup is needed only if at least one lab row
                                        // with a code still lacks a range or a unit after the
                                        // catalog join.
                                        List<KetQuaCLS> labResultsMissingRange = kqclss.Where(s => s.LoaiCanLamSang == "Xét nghiệm" && s.MaChiSo.IsNotNullAndNotEmpty() && (s.GiaTriBinhThuong.IsNullOrEmpty() || s.DonVi.IsNullOrEmpty())).ToList();
                                        if (labResultsMissingRange != null && labResultsMissingRange.Count > 0)
                                        {
                                            // Without a PHR connection string, the catalog-only
                                            // results are returned as they are.
                                            string connectionStringPhr = GetConnectionStringPHR("");
                                            if (connectionStringPhr.IsNullOrEmpty())
                                            {
                                                Exception ex = new Exception("Chưa cấu hình PHR");
                                                this.LogError(ex);
                                                return kqclss;
                                            }
                                            try
                                            {
                                                using (EHR.DataService.EHREntities phrEntities = new EHR.DataService.EHREntities(connectionStringPhr))
                                                {
                                                    // The full XETNGHIEM_KETQUA table is read and
                                                    // searched in memory.
                                                    List<EHR.DataService.XETNGHIEM_KETQUA> xetnghiem_ketquas = this.LoadDanhMuc<EHR.DataService.XETNGHIEM_KETQUA>(phrEntities, null, null) as List<EHR.DataService.XETNGHIEM_KETQUA>;

                                                    // An empty or null PHR table skips the loop; the
                                                    // method then reaches the return after this block
                                                    // with unchanged results.
                                                    if (xetnghiem_ketquas != null && xetnghiem_ketquas.Count > 0)
                                                    {
                                                        // Every row with a code is checked here, not only
                                                        // the rows counted above. Values that are already
                                                        // filled are kept.
                                                        foreach (KetQuaCLS ketQua in kqclss)
                                                        {
                                                            if (ketQua.MaChiSo.IsNotNullAndNotEmpty())
                                                            {
                                                                // The catalog code is upper-cased before comparing,
                                                                // and MaChiSo is compared as it stands. The first
                                                                // matching entry is used.
                                                                EHR.DataService.XETNGHIEM_KETQUA catalogEntry = xetnghiem_ketquas.Where(w => w.MA_KETQUA.ToUpper() == ketQua.MaChiSo).FirstOrDefault();
                                                                if (catalogEntry != null)
                                                                {
                                                                    if (ketQua.GiaTriBinhThuong.IsNullOrEmpty())
                                                                    {
                                                                        // The range is filled only when empty, and CHISO_NAM
                                                                        // is the catalog column used for it.
                                                                        ketQua.GiaTriBinhThuong = catalogEntry.CHISO_NAM;
                                                                    }
                                                                    if (ketQua.DonVi.IsNullOrEmpty())
                                                                    {
                                                                        ketQua.DonVi = catalogEntry.DVT;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        return kqclss;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A PHR failure is logged, and the rows built so far
                                                // are still returned, including any that were
                                                // already filled in.
                                                this.LogError(ex);
                                                return kqclss;
                                            }
                                        }
                                    }
                                    // This is reached when no PHR lookup was needed or the PHR
                                    // table was empty.
                                    return kqclss;
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            this.LogError(E);
                        }
                        finally
                        {
                            // This runs on every path out of the connected block, including the
                            // early returns above.
                            session.Disconnect();
                            try
                            {
                                // The tracking record stores the machine from getHost, the
                                // operation text, the current time and the raw key.
                                Spark.Models.Tracking tracking = new Spark.Models.Tracking
                                {
                                    Computer = getHost(),
                                    NoiDung = "GetKQCLSByIDDotKhamChuaBenh of " + log,
                                    Ngay = DateTime.Now,
                                    Key = log
                                };
                                // The returned task is not awaited, so the response does not wait
                                // on tracking. Exceptions thrown synchronously are swallowed by
                                // the empty catch.
                                SaveTrackingAsync(tracking);
                            }
                            catch (Exception E)
                            { }
                            stopwatch.Stop();
                            // The elapsed time covers the connection, the query, the mapping and
                            // the PHR enrichment.
                            this.Log("Stop GetKQCLSByIDDotKhamChuaBenh: '" + log + "'. Total " + stopwatch.ElapsedMilliseconds + " ms");
                        }
                    }
                }
                else
                {
                    // Missing settings are logged and thrown here, but the outer catch logs them
                    // again and returns null, so callers see null rather than an exception.
                    Exception ex = new Exception("Chưa cấu hình database cho cơ sở khám chữa bệnh: " + MaCSKCB);
                    this.LogError(ex);
                    throw ex;
                }
            }
            catch (Exception E)
            {
                this.LogError(E);
            }
            // This is reached on an empty result, a caught query error or a caught settings error.
            return null;
        }

        /// <summary>
        /// GetPTTTByIDDotKhamChuaBenh
        /// </summary>
        List<KetQuaCLS> GetPTTTByIDDotKhamChuaBenh(string IDDotKhamChuaBenh, string MaCSKCB)
        {
            // Unlike the lab method, an empty ID list throws straight to the caller, because this
            // check sits outside any try.
            if (IDDotKhamChuaBenh.IsNullOrEmpty())
            {
                Exception ex = new Exception("ID đợt khám chữa bệnh đang rỗng");
                throw ex;
            }
            string hostEHR = null;
            string userEHR = null;
            string passEHR = null;
            string databaseEHR = null;

            // The settings are resolved exactly as in the lab method. The fallback likewise
            // requires all four facility values to be empty.
            if (MaCSKCB.IsNotNullAndNotEmpty())
            {
                try
                {
                    DBEHR? dbEHR = GetDBFromMaCSKCB(MaCSKCB);
                    if (dbEHR.HasValue)
                    {
                        hostEHR = dbEHR.Value.Host;
                        userEHR = dbEHR.Value.UserID;
                        passEHR = dbEHR.Value.Password;
                        databaseEHR = dbEHR.Value.Database;
                    }
                }
                catch (Exception ex)
                {
                    hostEHR = null;
                    userEHR = null;
                    passEHR = null;
                    databaseEHR = null;
                    this.LogError(ex);
                }
            }

            if (hostEHR.IsNullOrEmpty() && userEHR.IsNullOrEmpty() && passEHR.IsNullOrEmpty() && databaseEHR.IsNullOrEmpty())
            {
                // LoadConfig runs outside the try, so a failure here reaches the caller as an
                // exception.
                LoadConfig();
                hostEHR = EHRHost;
                userEHR = EHRUserID;
                passEHR = EHRPassword;
                databaseEHR = EHRDatabase;
            }

            // The log key is built from the raw ID text, before the normalization below reassigns
            // IDDotKhamChuaBenh.
            string log = string.Format("{0}-{1}", IDDotKhamChuaBenh, MaCSKCB);
            Stopwatch stopwatch = new Stopwatch();
            List<KetQuaCLS> kqclss = null;
            try
            {
                // There is no else branch here. When the settings are incomplete, the method
                // returns null without logging, tracking or throwing.
                if (hostEHR.IsNotNullAndNotEmpty() && userEHR.IsNotNullAndNotEmpty() &&
                    passEHR.IsNotNullAndNotEmpty() &&
                    databaseEHR.IsNotNullAndNotEmpty())
                {
                    this.Log("Start GetPTTTByIDDotKhamChuaBenh: '" + log + "'");
                    stopwatch.Start();
                    using (MedilinkHL7.SDK.UnitOfWork unitOfWork = new MedilinkHL7.SDK.UnitOfWork())
                    {
                        // A session of this request alone, so a request for another facility
                        // cannot re-point it.
                        Session session = new Session();
                        try
                        {
                            session.ConnectionString = MSSqlConnectionProvider.GetConnectionString(hostEHR, userEHR, passEHR, databaseEHR);
                            session.Connect();
                            if (session.IsConnected)
                            {
                                // This uses the same quoting as the lab method, for example " lk1,
                                // 'lk2' " to "'LK1','LK2'".
                                IDDotKhamChuaBenh = string.Join(",", IDDotKhamChuaBenh.Split(',').Select(s => s.Trim().Trim('\'').Replace("'", "''")));
                                if (!IDDotKhamChuaBenh.Contains("','"))
                                {
                                    IDDotKhamChuaBenh = IDDotKhamChuaBenh.Replace(",", "','");
                                }
                                IDDotKhamChuaBenh = IDDotKhamChuaBenh.Trim('\'').ToUpper();
                                if (!IDDotKhamChuaBenh.StartsWith("'"))
                                {
                                    IDDotKhamChuaBenh = "'" + IDDotKhamChuaBenh + "'";
                                }
                                // The columns are aliased, or replaced by nulls, so that they keep
                                // the lab query's order and can be read as KQ_CLS_CSKCB. Only
                                // service rows whose ma_nhom is 8 are selected.
                                string query = "select a.HS_Id as kq_can_lamsang_id,b.HS_DT_Id as hs_can_lamsang_id,d.MA_DICH_VU as ma_ketqua,d.ten_dichvu as ten_ketqua, null as gia_tri, null as chi_so_an_toan, c.don_vi_tinh, c.ngay_yl, null as ket_luan, null as mo_ta, c.ma_bacsi, null as ten_bac_si, null as ma_xetnghiem, null as ten_xetnghiem, a.ma_cskcb, a.ma_lk from HS_KHAMBENH a inner join HS_KHAMBENH_DT b on a.HS_Id=b.HS_Id inner join HS_DICHVU c on b.HS_DT_Id=c.HS_Id inner join DMDichVu d on c.MA_DICH_VU=d.MA_DICH_VU where a.MA_LK in (" + IDDotKhamChuaBenh + ") and c.ma_nhom=8";
                                if (MaCSKCB.IsNotNullAndNotEmpty())
                                {
                                    query += " and a.ma_cskcb='" + MaCSKCB.Replace("'", "''") + "'";
                                }
                                DevExpress.Xpo.Metadata.XPClassInfo xPClassInfo = session.GetClassInfo<KQ_CLS_CSKCB>();
                                ICollection ls = session.GetObjectsFromQuery(xPClassInfo, query);
                                if (ls != null && ls.Count > 0)
                                {
                                    List<KQ_CLS_CSKCB> kqclskcbs = ls.Cast<KQ_CLS_CSKCB>().ToList();
                                    // Only the type, date, visit ID, service name and facility are
                                    // carried over. TenDichVu takes the aliased ten_dichvu, and
                                    // the result, range and unit fields stay unset.
                                    kqclss = kqclskcbs.Select(s => new KetQuaCLS
                                    {
                                        LoaiCanLamSang = "PTTT",
                                        Ngay = s.ngay_kq.ToString("dd/MM/yyyy"),
                                        IDDotKhamChuaBenh = s.ma_lk,
                                        TenDichVu = s.ten_ketqua,
                                        MaCSKCB = s.ma_cskcb,
                                    }).ToList();

                                    // There is no catalog or PHR enrichment for these rows. The
                                    // finally block still runs before the list is returned.
                                    return kqclss;

                                }
                            }
                        }
                        catch (Exception E)
                        {
                            this.LogError(E);
                        }
                        finally
                        {
                            session.Disconnect();
                            try
                            {
                                // The tracking record follows the lab method's layout.
                                Spark.Models.Tracking tracking = new Spark.Models.Tracking
                                {
                                    Computer = getHost(),
                                    NoiDung = "GetPTTTByIDDotKhamChuaBenh of " + IDDotKhamChuaBenh,
                                    Ngay = DateTime.Now,
                                    Key = log
                                };
                                SaveTrackingAsync(tracking);
                            }
                            catch (Exception E)
                            { }
                            stopwatch.Stop();
                            this.Log("Stop GetPTTTByIDDotKhamChuaBenh: '" + log + "'. Total " + stopwatch.ElapsedMilliseconds + " ms");
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Errors from settings resolution inside this try, from the session or from the
                // query all end as a logged null.
                this.LogError(E);
                return null;
            }
            // This is reached when the query returns no rows or the session fails to connect.
            return null;
        }
    }
}
