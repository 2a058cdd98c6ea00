// Stand-in for the maker's logging library MDB.ExceptionExtend (not served by any registry):
// Log and LogError in the call forms the program uses. Each call appends one line (time, level,
// sender type, member, line, message) to <DataFolder>/Logs/yyyyMMdd.log; the appSettings key
// DataFolder (default App_Data) is resolved against the application's base directory.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;

namespace MDB
{
    public static class ExceptionExtend
    {
        private static readonly object Gate = new object();

        /// <summary>this.Log(message), this.Log(message, line, member).</summary>
        public static void Log(this object sender, string message, [CallerLineNumber] int line = 0, [CallerMemberName] string member = "")
            => Write("INFO", sender, member, line, message);

        /// <summary>ExceptionExtend.Log(this, message, member).</summary>
        public static void Log(this object sender, string message, string member)
            => Write("INFO", sender, member, 0, message);

        /// <summary>this.LogError(ex), this.LogError(ex, line), this.LogError(ex, line, member).</summary>
        public static void LogError(this object sender, Exception ex, [CallerLineNumber] int line = 0, [CallerMemberName] string member = "")
            => Write("ERROR", sender, member, line, ex?.ToString());

        /// <summary>ExceptionExtend.LogError(this, ex, member).</summary>
        public static void LogError(this object sender, Exception ex, string member)
            => Write("ERROR", sender, member, 0, ex?.ToString());

        /// <summary>this.LogError(message), ExceptionExtend.LogError(this, message, member).</summary>
        public static void LogError(this object sender, string message, [CallerMemberName] string member = "")
            => Write("ERROR", sender, member, 0, message);

        /// <summary>this.LogError(message, detail, line, member), LogError(ex, message, detail, line, member).</summary>
        public static void LogError(this object sender, string message, string detail, int line, string member)
            => Write("ERROR", sender, member, line, string.IsNullOrEmpty(detail) ? message : message + Environment.NewLine + detail);

        /// <summary>ex.LogError(this, line, member).</summary>
        public static void LogError(this Exception ex, object sender, int line, string member)
            => Write("ERROR", sender, member, line, ex?.ToString());

        /// <summary>ex.LogError(), ExceptionExtend.LogError(ex, line, member): no sender.</summary>
        public static void LogError(this Exception ex, [CallerLineNumber] int line = 0, [CallerMemberName] string member = "")
            => Write("ERROR", ex, member, line, ex?.ToString());

        private static void Write(string level, object sender, string member, int line, string message)
        {
            var type = sender as Type ?? sender?.GetType();
            var text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{level}\t{type?.FullName}\t{member}\t{line}\t{message}{Environment.NewLine}";
            try
            {
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "App_Data", "Logs");
                lock (Gate)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), text);
                }
            }
            catch (IOException)
            {
                // A log that can't be written must not fail the request that logs.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
