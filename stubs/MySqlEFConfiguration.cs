// Stand-in for the MySQL Entity Framework 6 provider (MySql.Data.Entity), which no registry
// serves. It registers MySqlConnector as the ADO.NET client and provider services that run
// Entity Framework's queries, saves and migrations on MySQL and MariaDB.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using MySqlConnector;

namespace MySql.Data.Entity
{
    public class MySqlEFConfiguration : DbConfiguration
    {
        public const string ProviderName = "MySql.Data.MySqlClient";

        public MySqlEFConfiguration()
        {
            SetProviderFactory(ProviderName, MySqlConnectorFactory.Instance);
            SetProviderServices(ProviderName, MySqlProviderServices.Instance);
            SetDefaultConnectionFactory(new MySqlConnectionFactory());
            SetMigrationSqlGenerator(ProviderName, () => new MySqlMigrationSqlGenerator());
        }
    }

    /// <summary>
    /// Makes the connection for a context built on a connection string. The password is kept in
    /// the connection string after opening, since the provider services connect again to the
    /// server alone to check and create the database.
    /// </summary>
    public class MySqlConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var builder = new MySqlConnectionStringBuilder(nameOrConnectionString) { PersistSecurityInfo = true };
            return new MySqlConnection(builder.ConnectionString);
        }
    }
}
