/*
 * Each appSettings key is exposed as a static property that is read afresh on every access, so
 * nothing is cached and calls need no order. Password keys and every DWH key pass through
 * Database.DeCode; the others return the raw text.
 */
using System.Configuration;

namespace Spark
{
    /// <summary>
    /// The program's settings: the appSettings keys of Web.config, read on each use so that what
    /// HomeController.SaveCauHinh writes is seen at once.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// A missing key yields an empty string rather than null, so neither callers nor DeCode
        /// ever receive null.
        /// </summary>
        private static string Get(string key) => ConfigurationManager.AppSettings[key] ?? "";

        // SaveCauHinh stores these in the form Database.EnCode gives.
        private static string Encoded(string key) => FendavexDatabases.Database.DeCode(Get(key));

        public static string MongoUrl => Get("MongoUrl");

        public static string EHRHost => Get("EHRHost");
        public static string EHRUserID => Get("EHRUserID");
        public static string EHRPassword => Encoded("EHRPassword");
        public static string EHRDatabase => Get("EHRDatabase");

        public static string PHRHost => Get("PHRHost");
        public static string PHRUserID => Get("PHRUserID");
        public static string PHRPassword => Encoded("PHRPassword");
        public static string PHRDatabase => Get("PHRDatabase");

        public static string HPHRHost => Get("HPHRHost");
        public static string HPHRUserID => Get("HPHRUserID");
        public static string HPHRPassword => Encoded("HPHRPassword");
        public static string HPHRDatabase => Get("HPHRDatabase");

        public static string THEDiaChiACS => Get("THEDiaChiACS");
        public static string THEDiaChiCOS => Get("THEDiaChiCOS");
        public static string THEUserName => Get("THEUserName");
        public static string THEPassword => Encoded("THEPassword");

        // The key that signs the bearer tokens of POST /token (Provider.TokenProviderMiddleware).
        public static string TokenSigningKey => Get("TokenSigningKey");

        public static string DWHHost => Encoded("DWHHost");
        /// <summary>
        /// The port is stored encoded like the other DWH values, so it is decoded before parsing;
        /// an empty or non-numeric value gives 0.
        /// </summary>
        public static int DWHPort => int.TryParse(Encoded("DWHPort"), out var port) ? port : 0;
        public static string DWHUser => Encoded("DWHUser");
        public static string DWHDatabase => Encoded("DWHDatabase");
        public static string DWHPassword => Encoded("DWHPassword");

        public static string SERVERPACSIQWL_IPListener => Get("SERVERPACSIQWL_IPListener");
        /// <summary>
        /// Unlike DWHPort, this value is parsed as plain text; a missing or non-numeric value gives
        /// 0.
        /// </summary>
        public static int SERVERPACSIQWL_PortListener => int.TryParse(Get("SERVERPACSIQWL_PortListener"), out var port) ? port : 0;
    }
}
