/*
 * Checks the service start path: StartNew drops the test database and runs
 * DatabaseContext.SetUpDbConnectionAndDbConfig. That run must migrate the schema, seed roles and
 * function access, create the machine from ServerConfig, and add the default accounts and
 * maintenances. The second test runs the setup again on the started database with a changed NC
 * name. It then counts rows to show that a repeat start only renames the machine.
 */
using System;
using System.Linq;
using Step.Config;
using Step.Database.Controllers;
using Xunit;

namespace Step.Database.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOnDroppedDatabaseMigratesSeedsAndCreatesMachineAndAccounts()
        {
            Assert.True(TestDatabase.StartNew());

            Assert.Equal(5L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.role"));
            Assert.Equal(21, ServerConfig.FunctionsAccessConfig.Count);
            Assert.Equal("Test machine", ServerConfig.MachineConfig.Model);
            // A start on an empty server leaves six rows in the migration history.
            Assert.Equal(6L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.__MigrationHistory"));
            using (var users = new UsersController())
            {
                // Every seeded account must resolve to user info, and the admin account must log
                // in and carry the Admin role.
                foreach (var name in new[] { "taldaren.service", "taldaren.ut", "admin", "operator", "maintainer" })
                    Assert.NotNull(users.GetUserInfo(users.FindByUsername(name).UserId));
                var admin = users.FindByUsernameAndPassword("admin", "admin");
                Assert.Equal("Admin", users.GetUserInfo(admin.UserId).Role.Name);
                Assert.Equal("it", users.FindByUsername("taldaren.ut").Language.Name);
            }
            // The two maintenances come from the MaintenancesConfig set in TestDatabase.Configure.
            Assert.Equal(2L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.maintenance"));
        }

        [Fact]
        public void SecondStartFindsTheSameMachineRenamesItAndCreatesNothingTwice()
        {
            Assert.True(TestDatabase.StartNew());
            int machineId = ServerConfig.MachineConfig.MachineId;
            // Changing NcName before the second setup is what should rename the existing machine
            // rather than add another.
            ServerConfig.NcConfig.NcName = "Renamed machine";

            Assert.True(DatabaseContext.SetUpDbConnectionAndDbConfig());

            Assert.Equal(machineId, ServerConfig.MachineConfig.MachineId);
            using (var machines = new MachinesController())
                Assert.Equal("Renamed machine", machines.FindById(machineId).Model);
            Assert.Equal(1L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.machine"));
            Assert.Equal(5L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.role"));
            Assert.Equal(21L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.function_access"));
            Assert.Equal(1L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.user WHERE username = 'admin'"));
            Assert.Equal(2L, TestDatabase.Execute("SELECT COUNT(*) FROM @db.maintenance"));
        }
    }
}
