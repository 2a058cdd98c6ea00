// Stand-in for the access-control service (THEDiaChiACS) that issues and checks sign-in tokens: it
// answers GET api/Token/GetAuthenticated (headers ApplicationCode, TokenCode) from a file of issued
// tokens, one a line, tab-separated: application code, token code, expiry (yyyy-MM-dd HH:mm:ss),
// user. A token that the file does not list for that application, or that has expired, gets Data null.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Inventec.Core;
using Inventec.Token.Core;
using Newtonsoft.Json;

namespace AccessControl
{
    public class TokenService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string tokensFile;

        public TokenService(string address, string tokensFile)
        {
            this.tokensFile = tokensFile;
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var response = context.Response;
                if (context.Request.Url.AbsolutePath.EndsWith("/api/Token/GetAuthenticated", StringComparison.OrdinalIgnoreCase))
                {
                    var result = new ApiResultObject<TokenData> { Data = Find(context.Request.Headers["ApplicationCode"], context.Request.Headers["TokenCode"]) };
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }

        public TokenData Find(string applicationCode, string tokenCode)
        {
            if (!File.Exists(tokensFile))
                return null;
            foreach (var line in File.ReadAllLines(tokensFile))
            {
                var fields = line.Split('\t');
                if (fields.Length == 4 && fields[0] == applicationCode && fields[1] == tokenCode
                    && DateTime.TryParseExact(fields[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expireTime)
                    && expireTime >= DateTime.Now)
                    return new TokenData { TokenCode = tokenCode, ExpireTime = expireTime, LoginName = fields[3] };
            }
            return null;
        }

        public void Dispose() => listener.Close();

        /// <summary>
        /// Serves at the THEDiaChiACS of the web application's Web.config (the argument), from the
        /// file tokens.tsv in its DataFolder, until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = args[0] }, ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), settings["DataFolder"]?.Value ?? "App_Data");
            var address = settings["THEDiaChiACS"].Value;
            using (new TokenService(address, Path.Combine(folder, "tokens.tsv")))
            {
                Console.WriteLine("access-control stand-in on " + address + ", tokens from " + Path.Combine(folder, "tokens.tsv"));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
