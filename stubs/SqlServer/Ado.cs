// Stand-in for SQL Server's ADO.NET provider under the invariant name System.Data.SqlClient: each
// database is one SQLite file, chosen by the connection string's data source and initial catalog,
// under the appSettings folder DataFolder. A new file gets the schema script named by the appSettings
// key SqlSchema (an embedded resource of the program). Commands are T-SQL, rewritten by TSql.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Data.Sqlite;

[assembly: PreApplicationStartMethod(typeof(SqlServer.SqlServerFactory), nameof(SqlServer.SqlServerFactory.Register))]

namespace SqlServer
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        /// <summary>
        /// Puts this factory in DbProviderFactories' table under System.Data.SqlClient, which .NET
        /// always fills with its own SqlClientFactory whatever the configuration says. ASP.NET calls
        /// it before the application starts; the Entity Framework configuration calls it too.
        /// </summary>
        public static void Register()
        {
            DbProviderFactories.GetFactoryClasses();
            var table = (DataTable)typeof(DbProviderFactories).GetField("_providerTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (table)
            {
                var row = table.Rows.Find("System.Data.SqlClient");
                var values = row.ItemArray;
                values[table.Columns["AssemblyQualifiedName"].Ordinal] = typeof(SqlServerFactory).AssemblyQualifiedName;
                table.Rows.Remove(row);
                table.Rows.Add(values);
            }
        }

        public override DbConnection CreateConnection() => new SqlServerConnection();
        public override DbCommand CreateCommand() => new SqlServerCommand();
        /// <summary>
        /// Parameters are SqliteParameter here, where SqlClient's factory gives SqlParameter.
        /// </summary>
        public override DbParameter CreateParameter() => new SqliteParameter();
        /// <summary>
        /// A plain DbConnectionStringBuilder, where SqlClient's factory gives a
        /// SqlConnectionStringBuilder that knows the SQL Server keywords.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    }

    public sealed class SqlServerConnection : DbConnection
    {
        private static readonly object schemaLock = new object();
        private string connectionString = "";
        private string dataSource = "", database = "";
        private SqliteTransaction transaction;

        internal SqliteConnection Inner { get; private set; }

        static SqlServerConnection() => SQLitePCL.Batteries_V2.Init();

        public SqlServerConnection() { }
        public SqlServerConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                connectionString = value ?? "";
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                dataSource = Value(builder, "data source", "server", "address", "addr") ?? "";
                database = Value(builder, "initial catalog", "database") ?? "";
            }
        }

        private static string Value(DbConnectionStringBuilder builder, params string[] keys) =>
            keys.Where(builder.ContainsKey).Select(k => builder[k]?.ToString()).FirstOrDefault();

        public override string DataSource => dataSource;
        public override string Database => database;
        /// <summary>
        /// While the connection is closed this gives an empty text, where
        /// SqlConnection.ServerVersion throws InvalidOperationException.
        /// </summary>
        public override string ServerVersion => Inner?.ServerVersion ?? "";
        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;
        protected override DbProviderFactory DbProviderFactory => SqlServerFactory.Instance;

        /// <summary>The database file: DataFolder/datasource_catalog.db.</summary>
        public string FilePath
        {
            get
            {
                var folder = ConfigurationManager.AppSettings["DataFolder"];
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(folder) ? "App_Data" : folder);
                var name = Regex.Replace(dataSource + "_" + database, @"[^\w.-]", "_");
                return Path.Combine(folder, name + ".db");
            }
        }

        public override void Open()
        {
            // Opening a connection that is already open does nothing here, where
            // SqlConnection.Open throws InvalidOperationException.
            if (State == ConnectionState.Open) return;
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (Inner == null)
            {
                Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
                Inner.StateChange += (sender, e) => OnStateChange(e);
                // What EF writes for DateTime.Now in a query.
                Inner.CreateFunction("SysDateTime", () => DateTime.Now);
                // SQL Server's UPPER/LOWER and its default collation (case-insensitive, accent-sensitive)
                // know every Unicode letter; SQLite's own upper, lower and NOCASE only ASCII.
                Inner.CreateFunction("upper", (string text) => text?.ToUpperInvariant(), true);
                Inner.CreateFunction("lower", (string text) => text?.ToLowerInvariant(), true);
                Inner.CreateCollation("CI_AS", (x, y) => string.Compare(x, y, StringComparison.OrdinalIgnoreCase));
            }
            Inner.Open();
            lock (schemaLock)
            {
                using (var tx = Inner.BeginTransaction())
                using (var command = Inner.CreateCommand())
                {
                    command.Transaction = tx;
                    command.CommandText = "select count(*) from sqlite_master";
                    if ((long)command.ExecuteScalar() == 0)
                    {
                        foreach (var batch in Regex.Split(Schema(), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0))
                        {
                            command.CommandText = TSql.ToSqlite(batch);
                            command.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
            }
        }

        // The script named by SqlSchema, found among the resources of the loaded assemblies.
        private static string Schema()
        {
            var name = ConfigurationManager.AppSettings["SqlSchema"];
            if (string.IsNullOrEmpty(name)) return "";
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    if (stream != null) using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
                }
            }
            throw new InvalidOperationException("The schema script '" + name + "' is not a resource of a loaded assembly.");
        }

        public override void Close() => Inner?.Close();

        /// <summary>
        /// This stub always throws, where SqlConnection switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolationLevel argument is ignored here, unlike SqlConnection, which starts the
            // transaction at the level asked for.
            transaction = Inner.BeginTransaction();
            return new SqlServerTransaction(this, transaction);
        }

        // The transaction still open on this connection, which every command joins as under SQL Server.
        internal SqliteTransaction Transaction => transaction?.Connection != null ? transaction : null;

        protected override DbCommand CreateDbCommand() => new SqlServerCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner?.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection connection;
        private readonly SqliteTransaction inner;

        internal SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => inner.IsolationLevel;
        public override void Commit() => inner.Commit();
        public override void Rollback() => inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlServerCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlServerConnection connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => connection; set => connection = (SqlServerConnection)value; }
        protected override DbParameterCollection DbParameterCollection => new SqlServerParameterCollection(inner.Parameters);
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() => inner.Cancel();
        /// <summary>
        /// Prepare does nothing here, where SqlCommand prepares the command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        // Binds the command to the SQLite connection: the SQL rewritten, Guids as text, decimals as numbers.
        private SqliteCommand Ready()
        {
            // Stored procedures throw here, where SqlCommand runs them.
            if (CommandType != CommandType.Text) throw new NotSupportedException("Only text commands are supported.");
            inner.Connection = connection.Inner;
            // The command's own Transaction property is ignored and the connection's open
            // transaction is used, where SqlCommand throws if a local transaction is pending and
            // the command has none set.
            inner.Transaction = connection.Transaction;
            inner.CommandText = TSql.ToSqlite(CommandText);
            foreach (SqliteParameter parameter in inner.Parameters)
            {
                if (parameter.Value == null) parameter.Value = DBNull.Value;
                if (parameter.Value is Guid) parameter.SqliteType = SqliteType.Text;
                else if (parameter.Value is decimal) parameter.SqliteType = SqliteType.Real;
            }
            return inner;
        }

        /// <summary>
        /// KeyInfo is dropped before the SQLite reader runs, whereas SqlClient answers it with key
        /// column information.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqlServerDataReader(Ready().ExecuteReader(behavior & ~CommandBehavior.KeyInfo));
        public override int ExecuteNonQuery() => Ready().ExecuteNonQuery();
        public override object ExecuteScalar() => Ready().ExecuteScalar();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
