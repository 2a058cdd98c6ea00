// Stand-in for the maker's Oracle access classes MDB.MDBConnection, MDBDataAdapter and MDBCommand
// (not served; Oracle can't be had here): the HIS database is one SQLite file, found as the SQL
// Server stand-in finds its files (the connection string's data source and initial catalog under
// DataFolder), run by the same engine. A new file gets the schema script named by the appSettings
// key DatabaseSchemaScript (an embedded resource of the program). The Oracle forms the HIS SQL uses
// are served: the schema prefix Database.Schema, to_date(text, format) and `delete <table> <alias>`.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace MDB
{
    public class MDBConnection : IDisposable
    {
        internal SqliteConnection Inner { get; }

        public MDBConnection(string connectionString)
        {
            var path = new SqlServer.SqlServerConnection(connectionString).FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
        }

        public ConnectionState State => Inner.State;

        public void Open()
        {
            Inner.Open();
            Inner.CreateFunction("to_date", (string text, string format) => DateTime.ParseExact(text,
                format.ToLowerInvariant().Replace("hh24", "HH").Replace("mm", "MM").Replace("mi", "mm"),
                CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"));
            lock (typeof(MDBConnection))
            using (var command = Inner.CreateCommand())
            {
                command.CommandText = "select count(*) from sqlite_master";
                if ((long)command.ExecuteScalar() > 0) return;
                command.CommandText = Script();
                command.ExecuteNonQuery();
            }
        }

        private static string Script()
        {
            var name = ConfigurationManager.AppSettings["DatabaseSchemaScript"];
            var stream = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.GetManifestResourceStream(name)).FirstOrDefault(s => s != null)
                ?? throw new InvalidOperationException("The schema script '" + name + "' is not a resource of a loaded assembly.");
            using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }

        public void Dispose() => Inner.Dispose();

        /// <summary>The SQLite form of the HIS SQL: no schema prefix, `delete from <table> as <alias>`.</summary>
        internal SqliteCommand Command(string sql)
        {
            var schema = FendavexDatabases.Database.Schema;
            if (schema.Length > 0) sql = Regex.Replace(sql, @"\b" + Regex.Escape(schema) + @"\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*delete\s+(?!from\b)([\w.]+)(\s+(?!where\b)(\w+))?", m => "delete from " + m.Groups[1].Value + (m.Groups[3].Success ? " as " + m.Groups[3].Value : ""), RegexOptions.IgnoreCase);
            var command = Inner.CreateCommand();
            command.CommandText = sql;
            return command;
        }
    }

    public class MDBDataAdapter
    {
        private readonly string sql;
        private readonly MDBConnection connection;

        public MDBDataAdapter(string sql, MDBConnection connection)
        {
            this.sql = sql;
            this.connection = connection;
        }

        public int Fill(DataTable table)
        {
            using (var command = connection.Command(sql))
            using (var reader = command.ExecuteReader())
            {
                table.Load(reader);
                return table.Rows.Count;
            }
        }
    }

    public class MDBCommand
    {
        private readonly string sql;
        private readonly MDBConnection connection;

        public MDBCommand(string sql, MDBConnection connection)
        {
            this.sql = sql;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            using (var command = connection.Command(sql)) return command.ExecuteNonQuery();
        }
    }
}
