// Part of the stand-in for the MySQL Entity Framework 6 provider (see MySqlEFConfiguration.cs).
// Entity Framework's own SQL Server generator writes the SQL of each command tree; TSql turns it
// into SQL that MySQL and MariaDB run.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using MySqlConnector;

namespace MySql.Data.Entity
{
    /// <summary>
    /// Builds each command by having Entity Framework's SQL Server provider write T-SQL, rewriting
    /// it with TSql.ToMySql and copying the parameters onto MySqlConnector ones, with DateTime2
    /// changed to DateTime. The database checks, creates and drops run through OnServer on a
    /// connection with no database chosen.
    /// </summary>
    public class MySqlProviderServices : DbProviderServices
    {
        public static readonly MySqlProviderServices Instance = new MySqlProviderServices();

        /// <summary>
        /// The manifest of the SQL Server generator: its store types stand for the MySQL ones.
        /// </summary>
        internal const string ManifestToken = "2008";

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // A fixed token whatever the connection, where the MySQL provider derives its token
            // from the server's version.
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(ManifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(CreateCommand(providerManifest, commandTree));
        }

        internal static MySqlCommand CreateCommand(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand sqlCommand = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new MySqlCommand(TSql.ToMySql(sqlCommand.CommandText));
            foreach (DbParameter sqlParameter in sqlCommand.Parameters)
            {
                command.Parameters.Add(new MySqlParameter
                {
                    ParameterName = sqlParameter.ParameterName,
                    DbType = sqlParameter.DbType == DbType.DateTime2 ? DbType.DateTime : sqlParameter.DbType,
                    Direction = sqlParameter.Direction,
                    IsNullable = sqlParameter.IsNullable,
                    Value = sqlParameter.Value
                });
            }
            return command;
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return Convert.ToInt64(OnServer(connection, "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name")) > 0;
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            OnServer(connection, "CREATE DATABASE " + TSql.Quote(new MySqlConnectionStringBuilder(connection.ConnectionString).Database));
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            OnServer(connection, "DROP DATABASE IF EXISTS " + TSql.Quote(new MySqlConnectionStringBuilder(connection.ConnectionString).Database));
        }

        /// <summary>
        /// Runs sql on the connection's server with no database chosen; @name is the database.
        /// </summary>
        private static object OnServer(DbConnection connection, string sql)
        {
            var builder = new MySqlConnectionStringBuilder(connection.ConnectionString);
            string database = builder.Database;
            builder.Database = "";
            using (var serverConnection = new MySqlConnection(builder.ConnectionString))
            using (var command = new MySqlCommand(sql, serverConnection))
            {
                serverConnection.Open();
                command.Parameters.AddWithValue("@name", database);
                return command.ExecuteScalar();
            }
        }
    }
}
