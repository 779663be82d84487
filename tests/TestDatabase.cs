/*
 * Sets up and reaches the MySQL test database shared by the other test classes. Configure points
 * DatabaseContext.CONNECTION_STRING at the named database and fills the ServerConfig values the
 * start path reads. StartNew drops that database and runs the real setup, and EnsureStarted calls
 * StartNew only when no good start of step_test is recorded. Execute runs raw SQL for checks and
 * cleanup. The assembly attribute turns off parallel tests because all tests share static
 * configuration, the database and Redis.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MySqlConnector;
using Step.Config;
using Step.Database;
using Step.Model.ConfigModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Step.Database.Tests
{
    /// <summary>
    /// The test database on the local server, started as the calling service starts it.
    /// </summary>
    public static class TestDatabase
    {
        public const string Name = "step_test";
        private static bool started;

        public static void Configure(string name = Name)
        {
            // The database name is swapped in by replacing the text "Database=step;", so only a
            // connection string holding that exact segment is redirected.
            DatabaseContext.CONNECTION_STRING = (Environment.GetEnvironmentVariable("STEP_CONNECTION_STRING")
                ?? "Server=localhost;Database=step;Uid=root;Pwd=root;").Replace("Database=step;", "Database=" + name + ";");
            ServerConfig.NcConfig.NcName = "Test machine";
            ServerConfig.ServerStartupConfig.Language = new CultureInfo("en");
            ServerConfig.ServerStartupConfig.MaxAlarmsRows = 10000;
            ServerConfig.ServerStartupConfig.AlarmToDelete = 1000;
            ServerConfig.MaintenancesConfig = new List<MaintenanceConfigModel>
            {
                new MaintenanceConfigModel { Id = 1, Deadline = 10, Intervall = TimeSpan.FromHours(500), Type = "ALLARME", CouterId = 1, UnitOfMeasure = "HOURS" },
                new MaintenanceConfigModel { Id = 2, Deadline = 5, Intervall = TimeSpan.FromHours(100), Type = "INFORMATIVA", CouterId = 2, UnitOfMeasure = "MINUTES" }
            };
        }

        /// <summary>
        /// Drops the test database and starts on the empty server; a test that starts another
        /// database leaves the test database to be started anew.
        /// </summary>
        public static bool StartNew(string name = Name)
        {
            Configure(name);
            Execute("DROP DATABASE IF EXISTS " + name);
            bool done = DatabaseContext.SetUpDbConnectionAndDbConfig();
            // started records only a successful start of the default name. A failed start, or one
            // of another name such as step_test_import, leaves it false, so the next EnsureStarted
            // rebuilds step_test.
            started = done && name == Name;
            return done;
        }

        public static void EnsureStarted()
        {
            if (!started)
                Assert.True(StartNew());
        }

        public static object Execute(string sql)
        {
            // With no default database the connection works before the target exists, which DROP
            // DATABASE and the first start need. @db is always replaced with Name, not with the
            // name given to StartNew.
            var builder = new MySqlConnectionStringBuilder(DatabaseContext.CONNECTION_STRING) { Database = "" };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            using (var command = new MySqlCommand(sql.Replace("@db", Name), connection))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row, so a COUNT comes back
                // as a long, hence comparisons such as 5L.
                return command.ExecuteScalar();
            }
        }
    }
}
