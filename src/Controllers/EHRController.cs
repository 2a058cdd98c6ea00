/*
 * Works out which SQL Server database an EHR request should use, and builds Entity Framework
 * connection strings for it. Construction copies EHR, PHR and HPHR settings and, when the PHR
 * settings are complete, loads the province catalog (TINH) from the PHR database. Lookups by
 * health-record id, card or registration code, or clinic code read the locator table or clinic
 * list in the PHR database, match a province row, and open a context from that row's server,
 * database, user and decrypted password. ConnectionStringPHR and ListTinh are filled on first need
 * and reused. The GetDB overloads log failures and fall back to a default context, GetLocator
 * returns null, and GetConnectionString and GetDBFromMaCSKCB throw.
 */
using Cda2Fhir.Core.Extension;
using DevExpress.Xpo.DB;
using EHR.DataService;
using Hl7.Fhir.Rest;
using MDB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Web.Http;
using System.Web.Http.Cors;

namespace Spark.Controllers
{
    [EnableCorsAttribute("*", "*", "*")]
    public partial class EHRController : ApiController
    {
        /// <summary>
        /// Set only by the injection constructor; an instance built with the internal parameterless
        /// constructor keeps this null.
        /// </summary>
        private readonly Service.IFhirService _fhirService;
        
        private ObjectCache cache = MemoryCache.Default;

        /// <summary>
        /// Shared setup that the injection constructor runs first through this(), before the
        /// service field is assigned.
        /// </summary>
        internal EHRController()
        {
            #region Cấu hình
            // Configuration failures are swallowed, so the controller is still built when settings
            // or the province catalog cannot be read; later lookups then hit empty values and take
            // their fallback paths.
            try
            {
                LoadConfig();
            }
            catch { }
            // Ensures TokenList is a usable concurrent bag even if nothing has created it yet; an
            // existing bag is kept.
            if (TokenList == null)
            {
                TokenList = new System.Collections.Concurrent.ConcurrentBag<Inventec.Token.Core.TokenData>();
            }

            // These are static members of PublicVariables, so every construction overwrites the
            // shared web-mode flag and ACS/COS addresses and credentials with the same Settings
            // values.
            Common.Winforms.PublicVariables.IsDesktop = false;
            Common.Winforms.PublicVariables.TheWebServiceACS = Settings.THEDiaChiACS;
            Common.Winforms.PublicVariables.TheWebServiceCOS = Settings.THEDiaChiCOS;
            Common.Winforms.PublicVariables.TheUserName = Settings.THEUserName;
            Common.Winforms.PublicVariables.ThePassword = Settings.THEPassword;
            #endregion
        }

        /// <summary>
        /// Tells Unity to use this overload when it resolves the controller, so the IFhirService
        /// dependency is injected.
        /// </summary>
        [Microsoft.Practices.Unity.InjectionConstructor]
        public EHRController(Service.IFhirService fhirService)
            : this()
        {
            _fhirService = fhirService;
        }

        /// <summary>
        /// Copies the three settings groups, then tries to fill ListTinh from the PHR database;
        /// each failure is swallowed and leaves the fields as far as they got.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                EHRHost = Settings.EHRHost;
                EHRUserID = Settings.EHRUserID;
                EHRPassword = Settings.EHRPassword;
                EHRDatabase = Settings.EHRDatabase;

                PHRHost = Settings.PHRHost;
                PHRUserID = Settings.PHRUserID;
                PHRPassword = Settings.PHRPassword;
                PHRDatabase = Settings.PHRDatabase;

                HPHRHost = Settings.HPHRHost;
                HPHRUserID = Settings.HPHRUserID;
                HPHRPassword = Settings.HPHRPassword;
                HPHRDatabase = Settings.HPHRDatabase;

                // The catalog is loaded only when all four PHR values are non-empty; otherwise
                // ListTinh stays as it was and province lookups return nothing.
                if (!string.IsNullOrEmpty(PHRHost) && !string.IsNullOrEmpty(PHRUserID) && !string.IsNullOrEmpty(PHRPassword) && !string.IsNullOrEmpty(PHRDatabase))
                {
                    // Loads only when the list is null or empty, so a catalog that is already
                    // filled is kept rather than reread.
                    if (ListTinh == null || ListTinh.Count == 0)
                    {
                        try
                        {
                            // Provider-level SQL Server string; MultipleActiveResultSets lets one
                            // connection keep several readers open at once.
                            string connection = "data source=" + PHRHost + ";initial catalog=" + PHRDatabase + ";persist security info=True;user id=" + PHRUserID + ";password=" + PHRPassword + ";MultipleActiveResultSets=True;App=EntityFramework";
                            EntityConnectionStringBuilder connStr = new EntityConnectionStringBuilder();

                            connStr.Provider = "System.Data.SqlClient";
                            // Points Entity Framework at the EHRModel conceptual, storage and
                            // mapping resources embedded in the loaded assemblies.
                            connStr.Metadata = "res://*/EHRModel.csdl|res://*/EHRModel.ssdl|res://*/EHRModel.msl";
                            connStr.ProviderConnectionString = connection;

                            // The result wraps the provider string together with the metadata and
                            // provider name into one entity connection string that the EHREntities
                            // constructor accepts.
                            string connectionString = connStr.ConnectionString;
                            // The context exists only to read the catalog and is disposed right
                            // after; the list it returns stays in ListTinh.
                            using (EHREntities EHRData = new EHREntities(connectionString))
                            {
                                // The cast yields null if LoadDanhMuc returns something other than
                                // List<TINH>, which leaves the catalog empty.
                                ListTinh = LoadDanhMuc<TINH>(EHRData, null, "PHR") as List<TINH>;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            { }
        }


        /// <summary>
        /// Returns the connection parts stored on one province row, or null when the code is empty,
        /// the province is unknown, any of the four values is empty, or reading throws (for example
        /// in Decrypt).
        /// </summary>
        private DBEHR? LoadConfig(NguonEHR nguonEHR, string MaTinhThanh = null)
        {
            // Retries the catalog load on each call while ListTinh is empty, so a province lookup
            // can succeed once the PHR database becomes reachable.
            if (ListTinh == null || ListTinh.Count == 0)
            {
                LoadConfig();
            }
            try
            {
                if (!string.IsNullOrEmpty(MaTinhThanh) &&
                    ListTinh != null && ListTinh.Count > 0)
                {
                    TINH tinh = ListTinh.FirstOrDefault(s => s.MA_TINH == MaTinhThanh);
                    if (tinh != null)
                    {
                        // EHR, PHR and BHYT all use the province's main server columns; only
                        // PHR_CONFIG reads the phr* columns, and every other value (HPHR included)
                        // falls to the hphr* columns. Example: NguonEHR.PHR with code "01" returns
                        // servername/databasename of province "01", not phrservername.
                        if (nguonEHR == NguonEHR.EHR || nguonEHR == NguonEHR.PHR || nguonEHR == NguonEHR.BHYT)
                        {
                            string host = tinh.servername;
                            string database = tinh.databasename;
                            string UserID = tinh.username;
                            // Province rows store passwords encrypted; each branch decrypts before
                            // the empty check, so an empty decrypt result also makes the method
                            // return null.
                            string Password = Common.Winforms.Converter.Decrypt(tinh.password);
                            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(database) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(Password))
                            {
                                DBEHR ehrDB = new DBEHR()
                                {
                                    Host = host,
                                    Database = database,
                                    UserID = UserID,
                                    Password = Password
                                };
                                return ehrDB;
                            }
                        }
                        else if (nguonEHR == NguonEHR.PHR_CONFIG)
                        {
                            string host = tinh.phrservername;
                            string database = tinh.phrdatabasename;
                            string UserID = tinh.phrusername;
                            string Password = Common.Winforms.Converter.Decrypt(tinh.phrpassword);
                            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(database) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(Password))
                            {
                                DBEHR phrDB = new DBEHR()
                                {
                                    Host = host,
                                    Database = database,
                                    UserID = UserID,
                                    Password = Password
                                };
                                return phrDB;
                            }
                        }
                        else
                        {
                            string host = tinh.hphrservername;
                            string database = tinh.hphrdatabasename;
                            string UserID = tinh.hphrusername;
                            string Password = Common.Winforms.Converter.Decrypt(tinh.hphrpassword);
                            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(database) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(Password))
                            {
                                DBEHR hphrDB = new DBEHR()
                                {
                                    Host = host,
                                    Database = database,
                                    UserID = UserID,
                                    Password = Password
                                };
                                return hphrDB;
                            }
                        }
                    }
                }
            }
            catch { }

            // Reached for every miss and for exceptions; callers treat null as "no configuration
            // for this province".
            return null;
        }

        /// <summary>
        /// Builds the same entity connection string as LoadConfig from explicit parts, and never
        /// returns null or empty.
        /// </summary>
        internal string GetConnectionString(string host, string user, string password, string database)
        {
            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(database))
            {
                string connection = "data source=" + host + ";initial catalog=" + database + ";persist security info=True;user id=" + user + ";password=" + password + ";MultipleActiveResultSets=True;App=EntityFramework";
                EntityConnectionStringBuilder connStr = new EntityConnectionStringBuilder();

                connStr.Provider = "System.Data.SqlClient";
                connStr.Metadata = "res://*/EHRModel.csdl|res://*/EHRModel.ssdl|res://*/EHRModel.msl";
                connStr.ProviderConnectionString = connection;

                return connStr.ConnectionString;
            }
            else
            {
                // Any empty part is logged and thrown, with the database name in the message; when
                // the database itself is empty the message ends after the fixed text.
                Exception ex = new Exception("Chưa cấu hình " + database);
                this.LogError(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Kế thừa cấu hình theo mã tỉnh thành
        /// </summary>
        /// <param name="MaTinhThanhSoYTe"></param>
        /// <returns></returns>
        internal string GetConnectionStringEHR(string MaTinhThanhSoYTe = null)
        {
            // With a province code, a missing province configuration yields null without throwing;
            // without a code, the global EHR settings are used and incomplete settings throw from
            // GetConnectionString.
            try
            {
                if (!string.IsNullOrEmpty(MaTinhThanhSoYTe))
                {
                    DBEHR? dbEHR = LoadConfig(NguonEHR.EHR, MaTinhThanhSoYTe);
                    if (dbEHR.HasValue)
                    {
                        return GetConnectionString(dbEHR.Value.Host, dbEHR.Value.UserID, dbEHR.Value.Password, dbEHR.Value.Database);
                    }

                    return null;
                }
                else
                {
                    return GetConnectionString(EHRHost, EHRUserID, EHRPassword, EHRDatabase);
                }
            }
            catch (Exception ex)
            {
                // Passes errors from GetConnectionString on to the caller unchanged in type.
                throw ex;
            }
        }

        /// <summary>
        /// Kế thừa cấu hình theo mã tỉnh thành
        /// </summary>
        /// <param name="MaTinhThanhSoYTe"></param>
        /// <returns></returns>
        internal string GetConnectionStringPHR(string MaTinhThanhSoYTe = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(MaTinhThanhSoYTe))
                {
                    // Uses PHR_CONFIG, so a province code selects the phr* columns of the province
                    // row rather than its main server columns.
                    DBEHR? dbEHR = LoadConfig(NguonEHR.PHR_CONFIG, MaTinhThanhSoYTe);
                    if (dbEHR.HasValue)
                    {
                        return GetConnectionString(dbEHR.Value.Host, dbEHR.Value.UserID, dbEHR.Value.Password, dbEHR.Value.Database);
                    }

                    return null;
                }
                else
                {
                    return GetConnectionString(PHRHost, PHRUserID, PHRPassword, PHRDatabase);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Kế thừa cấu hình theo mã tỉnh thành
        /// </summary>
        /// <param name="MaTinhThanhSoYTe"></param>
        /// <returns></returns>
        internal string GetConnectionStringHPHR(string MaTinhThanhSoYTe = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(MaTinhThanhSoYTe))
                {
                    // NguonEHR.HPHR reaches the final else branch of LoadConfig and reads the
                    // hphr* columns.
                    DBEHR? dbEHR = LoadConfig(NguonEHR.HPHR, MaTinhThanhSoYTe);
                    if (dbEHR.HasValue)
                    {
                        return GetConnectionString(dbEHR.Value.Host, dbEHR.Value.UserID, dbEHR.Value.Password, dbEHR.Value.Database);
                    }

                    return null;
                }
                else
                {
                    return GetConnectionString(HPHRHost, HPHRUserID, HPHRPassword, HPHRDatabase);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lấy Cấu hình CSDL theo mã hồ sơ sức khỏe
        /// </summary>
        /// <param name="hssk_id"></param>
        /// <returns></returns>
        public EHREntities GetDB(Guid hssk_id)
        {
            // An empty or null id skips every lookup and goes straight to the default context
            // below.
            if (hssk_id.IsNotNullAndNotEmpty())
            {
                try
                {
                    // The PHR connection string is built once and reused by every later lookup.
                    if (string.IsNullOrEmpty(ConnectionStringPHR))
                    {
                        ConnectionStringPHR = GetConnectionStringPHR();
                    }

                    if (!string.IsNullOrEmpty(ConnectionStringPHR))
                    {
                        // The PHR context is only used to find the locator row and the catalog; it
                        // is disposed when the block ends.
                        using (EHREntities data = new EHREntities(ConnectionStringPHR))
                        {
                            // Locator rows store the record id as a string, so the Guid is
                            // compared in its default hyphenated text form.
                            var locate = data.locators.Where(s => s.hssk_id == hssk_id.ToString()).FirstOrDefault();
                            if (locate != null && !string.IsNullOrEmpty(locate.matinhthanh))
                            {
                                // This catalog is read through the current PHR context on each
                                // call, not taken from ListTinh.
                                var dmtt = LoadDanhMuc<TINH>(data) as List<TINH>;
                                if (dmtt != null && dmtt.Count > 0)
                                {
                                    var tt = dmtt.Where(s => s.MA_TINH == locate.matinhthanh).FirstOrDefault();
                                    if (tt != null)
                                    {
                                        // Uses the province's main server columns, the same group
                                        // LoadConfig picks for NguonEHR.EHR.
                                        string host = tt.servername;
                                        string database = tt.databasename;
                                        string UserID = tt.username;
                                        string Password = Common.Winforms.Converter.Decrypt(tt.password);
                                        if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(database) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(Password))
                                        {
                                            string connection = GetConnectionString(host, UserID, Password, database);

                                            if (!string.IsNullOrEmpty(connection))
                                            {
                                                // Created outside any using block and returned open;
                                                // the caller owns this context and must dispose it.
                                                EHREntities dataResult = new EHREntities(connection);
                                                return dataResult;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged only; the caller still gets the default context instead of
                    // an exception.
                    this.LogError(ex);
                }
            }
            // Fallback when the id is empty, no locator or province matches, the province config
            // is incomplete, or a lookup throws; it uses the parameterless EHREntities
            // constructor.
            return new EHREntities();
        }

        /// <summary>
        /// Maps a clinic code to its province's main database settings, throwing with a specific
        /// message at each step that fails instead of falling back.
        /// </summary>
        public DBEHR? GetDBFromMaCSKCB(string maCSKCB)
        {
            if (string.IsNullOrEmpty(maCSKCB))
            {
                throw new Exception("Mã CSKCB đang rỗng");
            }
            // GetConnectionStringPHR throws when the PHR settings are incomplete, so this method
            // does not return quietly in that case.
            if (string.IsNullOrEmpty(ConnectionStringPHR))
            {
                ConnectionStringPHR = GetConnectionStringPHR();
            }

            if (!string.IsNullOrEmpty(ConnectionStringPHR))
            {
                // The clinic list comes through LoadDMCSKCB, the province list from this context
                // through the token-free LoadDanhMuc.
                using (EHREntities data = new EHREntities(ConnectionStringPHR))
                {
                    var lstCSKCB = LoadDMCSKCB("", "");
                    if (lstCSKCB == null || lstCSKCB.Count == 0)
                    {
                        throw new Exception("Chưa khai báo danh mục cơ sở khám chữa bệnh");
                    }
                    var lstTinhThanh = LoadDanhMuc<TINH>(data) as List<TINH>;
                    if (lstTinhThanh == null || lstTinhThanh.Count == 0)
                    {
                        throw new Exception("Chưa khai báo danh mục tỉnh thành");
                    }

                    // A clinic whose code matches but whose MA_TINH is empty is treated as not
                    // declared.
                    var cskcb = lstCSKCB.Where(s => s.MA_CSKCB == maCSKCB && !string.IsNullOrEmpty(s.MA_TINH)).FirstOrDefault();
                    if (cskcb == null)
                    {
                        Exception ex = new Exception("Chưa khai báo danh mục cơ sở khám chữa bệnh: " + maCSKCB);
                        throw ex;
                    }
                    var tinhthanh = lstTinhThanh.Where(s => s.MA_TINH == cskcb.MA_TINH).FirstOrDefault();
                    if (tinhthanh == null)
                    {
                        Exception ex = new Exception("Chưa khai báo danh mục tỉnh cho cơ sở khám chữa bệnh: " + maCSKCB);
                        throw ex;
                    }
                    // Values are decrypted and copied before checking, and all four must be
                    // non-empty; any empty one leads to the single general exception below.
                    DBEHR dbEHR = new DBEHR()
                    {
                        Database = tinhthanh.databasename,
                        Host = tinhthanh.servername,
                        UserID = tinhthanh.username,
                        Password = Common.Winforms.Converter.Decrypt(tinhthanh.password)
                    };
                    if (!string.IsNullOrEmpty(dbEHR.Database))
                    {
                        if (!string.IsNullOrEmpty(dbEHR.Host))
                        {
                            if (!string.IsNullOrEmpty(dbEHR.UserID))
                            {
                                if (!string.IsNullOrEmpty(dbEHR.Password))
                                {
                                    return dbEHR;
                                }
                            }
                        }
                    }
                    Exception exx = new Exception("Chưa khai báo cấu hình db cho cskcb " + maCSKCB);
                    throw exx;
                }

            }

            // Reached only when no PHR connection string is available.
            return null;
        }

        /// <summary>
        /// Tạo câu truy vấn locator theo danh sách mã thẻ hoặc mã đăng ký
        /// </summary>
        private static string BuildLocatorQuery(string MaTheOrMaDangKy, out object[] parameters)
        {
            // Quotes are removed, leading and trailing commas trimmed, then the string split on
            // commas. Example: "'A1','B2'," becomes "A1,B2" and then ["A1","B2"]. Spaces are kept,
            // and "A,,B" gives an empty code in the middle. The input must be non-null; both
            // callers check this first.
            string[] codes = MaTheOrMaDangKy.Replace("'", "").Trim(new char[] { ',' }).Split(',');
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            for (int i = 0; i < codes.Length; i++)
            {
                // Each code becomes a SqlParameter named @ma0, @ma1 and so on, so the codes reach
                // the query as parameter values rather than as text in the SQL.
                string name = "@ma" + i;
                names.Add(name);
                values.Add(new SqlParameter(name, codes[i]));
            }
            string inList = string.Join(",", names);
            parameters = values.ToArray();
            // The same parameter names appear in both IN lists, so one value set matches either
            // the card column or the registration column. Example: two codes give "cos_mathe in
            // (@ma0,@ma1) or cos_mathe_dangky in (@ma0,@ma1)".
            return "select * from locator where (cos_mathe in (" + inList + ") or cos_mathe_dangky in (" + inList + "))";
        }

        /// <summary>
        /// Lấy Cấu hình CSDL theo mã thẻ hoặc Mã đăng ký
        /// </summary>
        /// <param name="MaTheOrMaDangKy"></param>
        /// <returns></returns>
        public List<EHREntities> GetDB(string MaTheOrMaDangKy)
        {
            // Returns one context per distinct province database found for the codes; a single
            // code can match several locator rows.
            if (!string.IsNullOrEmpty(MaTheOrMaDangKy))
            {
                try
                {
                    object[] parameters;
                    string query = BuildLocatorQuery(MaTheOrMaDangKy, out parameters);

                    if (string.IsNullOrEmpty(ConnectionStringPHR))
                    {
                        ConnectionStringPHR = GetConnectionStringPHR();
                    }

                    if (!string.IsNullOrEmpty(ConnectionStringPHR))
                    {
                        using (EHREntities data = new EHREntities(ConnectionStringPHR))
                        {
                            // Raw SQL mapped onto locator, with the parameters built above.
                            var locate = data.Database.SqlQuery<locator>(query, parameters).ToList();
                            if (locate != null)
                            {
                                // Read once per call through the PHR context and used to match
                                // every locator row.
                                var dmtt = LoadDanhMuc<TINH>(data) as List<TINH>;
                                if (dmtt != null && dmtt.Count > 0)
                                {
                                    List<EHREntities> ehrs = new List<EHREntities>();
                                    foreach (var loc in locate)
                                    {
                                        if (!string.IsNullOrEmpty(loc.matinhthanh))
                                        {
                                            var tt = dmtt.Where(s => s.MA_TINH == loc.matinhthanh).FirstOrDefault();
                                            if (tt != null)
                                            {
                                                string host = tt.servername;
                                                string database = tt.databasename;
                                                string UserID = tt.username;
                                                string Password = Common.Winforms.Converter.Decrypt(tt.password);
                                                if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(database) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(Password))
                                                {
                                                    string connection = GetConnectionString(host, UserID, Password, database);
                                                    if (!string.IsNullOrEmpty(connection))
                                                    {
                                                        // Skips provinces whose host and database equal
                                                        // those of a context already in the list. Example:
                                                        // two patients in provinces sharing one server and
                                                        // database give one context.
                                                        if (ehrs.Where(s => s.Database.Connection.DataSource == host && s.Database.Connection.Database == database).Count() == 0)
                                                        {
                                                            EHREntities dataResult = new EHREntities(connection);
                                                            ehrs.Add(dataResult);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // An empty list is not returned; it falls through to the
                                    // default below.
                                    if (ehrs.Count > 0)
                                    {
                                        return ehrs;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                }
            }
            // Fallback for empty input, no usable match, or a logged error. It sits outside the
            // try, so incomplete default EHR settings throw from here to the caller.
            return new List<EHREntities>() { new EHREntities(GetConnectionStringEHR()) };
        }

        /// <summary>
        /// Lấy danh sách kết nối theo mã tỉnh
        /// </summary>
        /// <param name="MaTheOrMaDangKy"></param>
        /// <returns></returns>
        public List<TINH> GetLocator(string MaTheOrMaDangKy)
        {
            // Returns province rows rather than contexts, drawing on both province fields of each
            // locator row.
            if (!string.IsNullOrEmpty(MaTheOrMaDangKy))
            {
                try
                {
                    object[] parameters;
                    string query = BuildLocatorQuery(MaTheOrMaDangKy, out parameters);

                    if (string.IsNullOrEmpty(ConnectionStringPHR))
                    {
                        ConnectionStringPHR = GetConnectionStringPHR();
                    }

                    if (!string.IsNullOrEmpty(ConnectionStringPHR))
                    {
                        using (EHREntities data = new EHREntities(ConnectionStringPHR))
                        {
                            var locate = data.Database.SqlQuery<locator>(query, parameters).ToList();
                            if (locate != null)
                            {
                                var dmtt = LoadDanhMuc<TINH>(data) as List<TINH>;
                                if (dmtt != null && dmtt.Count > 0)
                                {
                                    List<TINH> ehrs = new List<TINH>();
                                    foreach (var loc in locate)
                                    {
                                        string maTinh = null;
                                        maTinh = loc.matinhthanh;
                                        if (!string.IsNullOrEmpty(maTinh))
                                        {
                                            // Adds every catalog row with this code, not only the
                                            // first.
                                            var tt = dmtt.Where(s => s.MA_TINH == maTinh).ToList();
                                            ehrs.AddRange(tt);
                                        }
                                        // The second province field is matched the same way, so
                                        // one locator row can add rows for two provinces.
                                        maTinh = loc.matinhthanhhokhau;
                                        if (!string.IsNullOrEmpty(maTinh))
                                        {
                                            var tt = dmtt.Where(s => s.MA_TINH == maTinh).ToList();
                                            ehrs.AddRange(tt);
                                        }
                                    }

                                    // Keeps the first row for each servername and databasename
                                    // pair, in the order collected. Example: two locators in the
                                    // same province give one entry.
                                    List<TINH> ehrsResult = new List<TINH>();
                                    if (ehrs != null && ehrs.Count > 0)
                                    {
                                        foreach (var ser in ehrs)
                                        {
                                            var arr = ehrsResult.Where(s => s.servername == ser.servername && s.databasename == ser.databasename).ToList();
                                            if (arr == null || arr.Count == 0)
                                            {
                                                ehrsResult.Add(ser);
                                            }
                                        }
                                    }

                                    // May be empty when no locator or province matches, which
                                    // differs from the null returned on the failure paths.
                                    return ehrsResult;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LogError(ex);
                }
            }
            // Null for empty input, an empty catalog, a missing PHR connection string, or a logged
            // exception.
            return null;
        }
    }
}
