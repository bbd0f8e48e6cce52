// STAND-IN for SQL Server, which cannot be had on this machine. EF6 keeps its own SQL Server
// provider for the SQL it writes (queries, updates and the migrations that create the tables);
// the statements run on MariaDB (started with --sql-mode=MSSQL, see start-mariadb.sh) through
// MySqlConnector, after MariaDbCommandInterceptor has rewritten what MariaDB lacks. The project's
// SqlClient connection string (Data Source "host,port", Initial Catalog, User ID, Password) is read
// by MariaDbConnectionFactory. It is registered by configuration only: app.config beside this file
// names it for the service, and the tests set it with DbConfiguration.SetConfiguration.
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using MySqlConnector;

namespace Pegasus.Stubs.SqlServerOnMariaDb
{
    public class MariaDbConfiguration : DbConfiguration
    {
        public const string InvariantName = "MySqlConnector";

        public MariaDbConfiguration()
        {
            SetProviderFactory(InvariantName, MySqlConnectorFactory.Instance);
            SetProviderServices(InvariantName, new MariaDbProviderServices());
            SetMigrationSqlGenerator(InvariantName, () => new SqlServerMigrationSqlGenerator());
            SetDefaultConnectionFactory(new MariaDbConnectionFactory());
            AddInterceptor(new MariaDbCommandInterceptor());
        }
    }

    /// <summary>
    /// Reads a SqlClient connection string and connects to MariaDB with it.
    /// </summary>
    public class MariaDbConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var sql = new SqlConnectionStringBuilder(nameOrConnectionString);
            var hostAndPort = sql.DataSource.Split(',');
            var maria = new MySqlConnectionStringBuilder
            {
                Server = hostAndPort[0],
                Database = sql.InitialCatalog,
                UserID = sql.UserID,
                Password = sql.Password,
                PersistSecurityInfo = true,
                AutoEnlist = false,
            };
            if (hostAndPort.Length > 1)
                maria.Port = uint.Parse(hostAndPort[1]);
            return new MySqlConnection(maria.ConnectionString);
        }
    }

    /// <summary>
    /// SQL Server's manifest and command trees, with the commands copied into MySqlConnector
    /// commands; the database itself is created and dropped on MariaDB.
    /// </summary>
    public class MariaDbProviderServices : DbProviderServices
    {
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "2008";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new MariaDbCommandDefinition(SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree));
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return Convert.ToInt32(OnServer(connection, "SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = @name", true)) > 0;
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            OnServer(connection, "CREATE DATABASE `" + connection.Database + "`", false);
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            OnServer(connection, "DROP DATABASE `" + connection.Database + "`", false);
        }

        /// <summary>
        /// Runs a statement on the server without choosing the database, with @name its name.
        /// </summary>
        static object OnServer(DbConnection connection, string sql, bool scalar)
        {
            var builder = new MySqlConnectionStringBuilder(connection.ConnectionString) { Database = string.Empty };
            using (var server = new MySqlConnection(builder.ConnectionString))
            using (var command = new MySqlCommand(sql, server))
            {
                command.Parameters.AddWithValue("@name", connection.Database);
                server.Open();
                return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
            }
        }
    }

    public class MariaDbCommandDefinition : DbCommandDefinition
    {
        readonly DbCommandDefinition sqlServer;

        public MariaDbCommandDefinition(DbCommandDefinition sqlServer)
        {
            this.sqlServer = sqlServer;
        }

        public override DbCommand CreateCommand()
        {
            var source = sqlServer.CreateCommand();
            var command = new MySqlCommand(source.CommandText);
            foreach (DbParameter p in source.Parameters)
            {
                command.Parameters.Add(new MySqlParameter
                {
                    ParameterName = p.ParameterName,
                    DbType = p.DbType,
                    Direction = p.Direction,
                    Size = p.Size,
                    IsNullable = p.IsNullable,
                    Value = p.Value,
                });
            }
            return command;
        }
    }
}
