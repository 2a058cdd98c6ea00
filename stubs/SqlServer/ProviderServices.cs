// Stand-in for SQL Server's Entity Framework 6 provider for System.Data.SqlClient (Web.config names
// SqlServerConfiguration): EF's own SqlProviderServices gives the manifest and writes the SQL, and the
// commands run on SqlServerConnection.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;

namespace SqlServer
{
    public sealed class SqlServerConfiguration : DbConfiguration
    {
        public SqlServerConfiguration()
        {
            SqlServerFactory.Register();
            SetProviderServices("System.Data.SqlClient", SqlServerProviderServices.Instance);
        }
    }

    public sealed class SqlServerProviderServices : DbProviderServices
    {
        public static readonly SqlServerProviderServices Instance = new SqlServerProviderServices();

        private static DbProviderServices Sql => SqlProviderServices.Instance;

        protected override string GetDbProviderManifestToken(DbConnection connection) => "2008";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Sql.GetProviderManifest(manifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree) =>
            new Definition(Sql.CreateCommandDefinition(providerManifest, commandTree));

        // The file is made, with its schema, when the connection first opens.
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) => true;

        private sealed class Definition : DbCommandDefinition
        {
            private readonly DbCommandDefinition sql;

            public Definition(DbCommandDefinition sql) { this.sql = sql; }

            // SqlProviderServices builds a SqlCommand; its text and parameters (with the values that
            // insert and update commands carry) move to a command of the stand-in.
            public override DbCommand CreateCommand()
            {
                var source = sql.CreateCommand();
                var command = new SqlServerCommand { CommandText = source.CommandText };
                foreach (DbParameter parameter in source.Parameters)
                {
                    var copy = command.CreateParameter();
                    copy.ParameterName = parameter.ParameterName;
                    copy.Value = parameter.Value;
                    command.Parameters.Add(copy);
                }
                return command;
            }
        }
    }
}
