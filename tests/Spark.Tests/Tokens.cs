using System;
using System.Configuration;
using System.IO;
using AccessControl;

namespace Spark.Tests
{
    /// <summary>The access-control stand-in in this process, at Settings.THEDiaChiACS.</summary>
    public static class Tokens
    {
        private static readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationManager.AppSettings["DataFolder"] ?? "App_Data", "tokens.tsv");
        private static readonly TokenService service = new TokenService(Settings.THEDiaChiACS, file);

        /// <summary>Lists a new token of the application, valid for a day, and gives its code.</summary>
        public static string List(string applicationCode)
        {
            var tokenCode = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.AppendAllText(file, $"{applicationCode}\t{tokenCode}\t{DateTime.Now.AddDays(1):yyyy-MM-dd HH:mm:ss}\ttests\n");
            return tokenCode;
        }
    }
}
