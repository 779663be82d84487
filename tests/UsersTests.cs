/*
 * Integration tests run the user, machine-link, session and machine controllers against a live
 * test database. Each test creates its own rows under random names, then checks what the
 * controllers return. Tests also rely on seeded accounts ("admin", "maintainer", "operator",
 * "taldaren.service") and on the configured machine id. Deleted users stay in the database and
 * still match plain lookups, so every name must be new on each run.
 */
using System;
using System.Globalization;
using System.Linq;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.DTOModels;
using Xunit;

namespace Step.Database.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public UsersTests()
        {
            TestDatabase.EnsureStarted();
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, and the first 8 are kept, so "user"
        /// becomes something like "user3f9a0c1b". This keeps rows from earlier runs from clashing,
        /// since deleted users can still be found by name.
        /// </summary>
        private static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void UserAccountsAreCreatedReadUpdatedAndDeleted()
        {
            using (var users = new UsersController())
            {
                string name = NewName("user");
                DTOUserModel created = users.Create(name, "secret", "Ada", "Lovelace", new CultureInfo("de"));
                // A plain Create is expected to give the administrator role, whatever language is
                // passed.
                Assert.Equal((int)Constants.ROLE_IDS.ADMINISTRATOR, created.Role.Id);
                Assert.Equal("de", created.Language.Name);
                Assert.Equal(created.Id, users.FindByUsernameAndPassword(name, "secret").UserId);
                Assert.Equal(created.Id, users.FindById(created.Id).UserId);
                Assert.Equal(created.Id, users.FindNotDeletedByUsername(name).UserId);
                Assert.Contains(users.GetUserList(), u => u.Id == created.Id);

                string renamed = NewName("renamed");
                DTOUserModel updated = users.UpdateUserData(created.Id, new DTONewUserModel { Username = renamed, FirstName = "Grace", LastName = "Hopper" });
                Assert.Equal(new[] { renamed, "Grace", "Hopper" }, new[] { updated.Username, updated.FirstName, updated.LastName });

                // After this, only the new password logs in, under the new username from the step
                // above.
                users.UpdateUserPassword(created.Id, new DTONewPasswordrModel { newPassword = "other" });
                Assert.NotNull(users.FindByUsernameAndPassword(renamed, "other"));
                Assert.Null(users.FindByUsernameAndPassword(renamed, "secret"));

                Assert.Equal((int)Constants.ROLE_IDS.OPERATOR, users.UpdateUserRole(created.Id, (int)Constants.ROLE_IDS.OPERATOR).Role.Id);
                users.ChangeUserLanguage(created.Id, new CultureInfo("fr"));
                Assert.Equal("fr", users.GetUserInfo(created.Id).Language.Name);
                // Only the service role counts as a CMS role here; operator does not.
                Assert.True(users.isCMSRole((int)Constants.ROLE_IDS.SERVICE));
                Assert.False(users.isCMSRole((int)Constants.ROLE_IDS.OPERATOR));

                // DeleteUser takes the entity returned by FindById, not an id. The next asserts
                // show the row stays in the database: it is hidden from the not-deleted lookup and
                // the list, but FindByUsername still finds it.
                users.DeleteUser(users.FindById(created.Id));
                Assert.Null(users.FindNotDeletedByUsername(renamed));
                Assert.NotNull(users.FindByUsername(renamed));
                Assert.DoesNotContain(users.GetUserList(), u => u.Id == created.Id);
            }
        }

        [Fact]
        public void LoginIsRefusedForDeletedUserWrongPasswordAndUnknownName()
        {
            using (var users = new UsersController())
            {
                string name = NewName("login");
                var created = users.Create(name, "secret", "A", "B", new CultureInfo("en"));
                // Login must fail in three ways: wrong password, a name that was never created,
                // and a deleted account with the right password.
                Assert.Null(users.FindByUsernameAndPassword(name, "wrong"));
                Assert.Null(users.FindByUsernameAndPassword(NewName("nobody"), "secret"));
                users.DeleteUser(users.FindById(created.Id));
                Assert.Null(users.FindByUsernameAndPassword(name, "secret"));
            }
        }

        [Fact]
        public void ListsLeaveOutLevel100RolesDeletedUsersAndRepeats()
        {
            using (var users = new UsersController())
            using (var links = new MachinesUsersController())
            {
                // The seeded service account has a level-100 role, so it is expected to be missing
                // from both user lists and from the roles list.
                var service = users.FindByUsername("taldaren.service");
                Assert.DoesNotContain(users.GetUserList(), u => u.Id == service.UserId);
                Assert.DoesNotContain(users.GetMessageUserList(), u => u.Id == service.UserId);
                Assert.All(links.GetRolesList(), r => Assert.NotEqual((int)Constants.ROLE_IDS.SERVICE, r.Id));
                Assert.Equal(3, links.GetRolesList().Count);

                var created = users.Create(NewName("twice"), "secret", "A", "B", new CultureInfo("en"));
                // Inserts a second machine row directly and returns its new id through
                // LAST_INSERT_ID. The new user is then linked on two machines.
                var otherMachine = TestDatabase.Execute("INSERT INTO @db.machine (name, unique_id) VALUES ('other', 'other'); SELECT LAST_INSERT_ID()");
                links.Create(Convert.ToInt32(otherMachine), created.Id, (int)Constants.ROLE_IDS.OPERATOR);
                string elsewhere = NewName("elsewhere");
                // A user linked only to the other machine must not show up in GetUserList, so the
                // list is limited to the configured machine.
                users.CreateTaldarenDefaultUserIfNotExists(Convert.ToInt32(otherMachine), elsewhere, "pw", "A", "B", new CultureInfo("en"), Constants.ROLE_IDS.OPERATOR);
                Assert.DoesNotContain(users.GetUserList(), u => u.Username == elsewhere);
                var messageUsers = users.GetMessageUserList();
                // The user is linked on two machines but must appear once. The next line checks
                // that no id repeats anywhere in the message list.
                Assert.Single(messageUsers, u => u.Id == created.Id);
                Assert.Equal(messageUsers.Count, messageUsers.Select(u => u.Id).Distinct().Count());

                users.DeleteUser(users.FindById(created.Id));
                Assert.DoesNotContain(users.GetMessageUserList(), u => u.Id == created.Id);
            }
        }

        [Fact]
        public void ExternalUserIsCreatedWithItsRoleOrOnlyUndeleted()
        {
            string adminName = NewName("extadmin"), operatorName = NewName("extop");
            using (var users = new UsersController())
            {
                // The last flag decides the role: true gives administrator and false gives
                // operator, as the asserts below check.
                Assert.True(users.CreateCMSConnectUser(adminName, "pw", "A", "B", new CultureInfo("en"), "a@b.c", "connect-1", true));
                Assert.True(users.CreateCMSConnectUser(operatorName, "pw", "C", "D", new CultureInfo("en"), "c@d.e", "connect-2", false));
                var admin = users.FindByUsername(adminName);
                Assert.False(admin.IsLocal);
                Assert.Equal("connect-1", admin.CmsConnectUserId);
                Assert.Equal((int)Constants.ROLE_IDS.ADMINISTRATOR, users.GetUserInfo(admin.UserId).Role.Id);
                Assert.Equal((int)Constants.ROLE_IDS.OPERATOR, users.GetUserInfo(users.FindByUsername(operatorName).UserId).Role.Id);
                Assert.Contains(users.GetCMSConnectUserList(), u => u.UserId == admin.UserId);
                Assert.DoesNotContain(users.GetCMSConnectUserList(), u => u.Username == "admin");

                users.DeleteUser(admin);
                // Calling this again for the deleted name still returns true. The checks that
                // follow show the old row is brought back with its first name, connect id,
                // password and role, and none of the new values are applied.
                Assert.True(users.CreateCMSConnectUser(adminName, "new", "X", "Y", new CultureInfo("en"), "x@y.z", "connect-3", false));
            }
            // A second controller instance is used for the reads after the re-create.
            using (var users = new UsersController())
            {
                var undeleted = users.FindNotDeletedByUsername(adminName);
                Assert.Equal(new[] { "A", "connect-1" }, new[] { undeleted.FirstName, undeleted.CmsConnectUserId });
                Assert.NotNull(users.FindByUsernameAndPassword(adminName, "pw"));
                Assert.Equal((int)Constants.ROLE_IDS.ADMINISTRATOR, users.GetUserInfo(undeleted.UserId).Role.Id);
            }
        }

        [Fact]
        public void RolesAndMachineLinksAreReadAndChanged()
        {
            int machineId = ServerConfig.MachineConfig.MachineId;
            using (var users = new UsersController())
            using (var links = new MachinesUsersController())
            {
                int service = users.FindByUsername("taldaren.service").UserId;
                int admin = users.FindByUsername("admin").UserId;
                int maintainer = users.FindByUsername("maintainer").UserId;
                var created = users.Create(NewName("link"), "pw", "A", "B", new CultureInfo("en"));

                // FindByIdWithData loads the link together with its role, machine and user, so the
                // nested names can be read.
                var link = links.FindByUserId(machineId, admin);
                var withData = links.FindByIdWithData(link.MachineUserId);
                Assert.Equal(new[] { "Admin", ServerConfig.MachineConfig.Model, "admin" }, new[] { withData.Role.Name, withData.Machine.Model, withData.User.Username });
                Assert.Equal(30, links.GetUserRoleData(machineId, admin).Level);
                // The service account is a CMS admin on this machine but admin is not. A machine
                // id with no link also gives false rather than failing.
                Assert.True(links.UserIsCmsAdmin(machineId, service));
                Assert.False(links.UserIsCmsAdmin(machineId, admin));
                Assert.False(links.UserIsCmsAdmin(machineId + 1000, admin));
                Assert.True(links.RoleIsAdminOrHigher((int)Constants.ROLE_IDS.ADMINISTRATOR));
                Assert.False(links.RoleIsAdminOrHigher((int)Constants.ROLE_IDS.OPERATOR));
                // An unknown role id gives false rather than an error.
                Assert.False(links.RoleIsAdminOrHigher(999));

                // This moves the new user to the maintainer role on the configured machine only.
                // On a machine with no link, both role lookups return null.
                links.UpdateUserRole(machineId, created.Id, (int)Constants.ROLE_IDS.MAINTAINER);
                Assert.Equal("Maintainer", links.GetUserRole(machineId, created.Id).Name);
                Assert.Null(links.GetUserRole(machineId + 1000, created.Id));
                Assert.Null(links.GetUserRoleData(machineId + 1000, created.Id));
                Assert.Equal(created.Id, links.Create(Convert.ToInt32(TestDatabase.Execute("INSERT INTO @db.machine (name, unique_id) VALUES ('m', 'm'); SELECT LAST_INSERT_ID()")), created.Id, 4).UserId);

                // The result works like a comparer. Admin over maintainer gives 1. Maintainer
                // against the user just set to maintainer gives 0. Maintainer against admin gives
                // -1.
                Assert.Equal(1, links.CompareUsersRole(admin, maintainer, machineId));
                Assert.Equal(0, links.CompareUsersRole(maintainer, created.Id, machineId));
                Assert.Equal(-1, links.CompareUsersRole(maintainer, admin, machineId));
            }
        }

        [Fact]
        public void SessionsAreCreatedFoundAndDeleted()
        {
            int machineId = ServerConfig.MachineConfig.MachineId;
            using (var users = new UsersController())
            using (var links = new MachinesUsersController())
            using (var sessions = new SessionsController())
            {
                var created = users.Create(NewName("session"), "pw", "A", "B", new CultureInfo("en"));
                // Create is expected to link the new user to the configured machine already, so
                // the link id is read back rather than made.
                int linkId = links.FindByUserId(machineId, created.Id).MachineUserId;
                int operatorLink = links.FindByUserId(machineId, users.FindByUsername("operator").UserId).MachineUserId;
                string token = Guid.NewGuid().ToString();
                sessions.Create(linkId, token);
                // Two sessions on the same link must still give that link only once in
                // FindMachineUserSession.
                sessions.Create(linkId, Guid.NewGuid().ToString());
                sessions.Create(operatorLink, Guid.NewGuid().ToString());

                var found = sessions.FindSessionByToken(token);
                Assert.Equal(created.Id, found.MachineUser.UserId);
                Assert.Null(sessions.FindSessionByToken("unknown"));
                var holders = sessions.FindMachineUserSession();
                Assert.Single(holders, m => m.MachineUserId == linkId);
                Assert.Contains(holders, m => m.MachineUserId == operatorLink);

                // Deleting by a machine id the user has no link on must leave the session in
                // place. Only the matching machine removes it.
                sessions.DeleteSessionsByUserAndMachineId(machineId + 1000, created.Id);
                Assert.NotNull(sessions.FindSessionByToken(token));
                sessions.DeleteSessionsByUserAndMachineId(machineId, created.Id);
                Assert.Null(sessions.FindSessionByToken(token));
                sessions.DeleteUserSessions(operatorLink);
                // After the operator's sessions go too, no session holders may remain at all. This
                // assumes no other sessions exist in the database at this point.
                Assert.Empty(sessions.FindMachineUserSession());
            }
        }

        [Fact]
        public void MachinesAreCreatedFoundAndRenamed()
        {
            using (var machines = new MachinesController())
            {
                string uniqueId = Guid.NewGuid().ToString();
                var machine = machines.Create(uniqueId);
                // A new machine takes its model from the configured NC name, and UpdateMachineName
                // later changes that same Model field.
                Assert.Equal(ServerConfig.NcConfig.NcName, machine.Model);
                Assert.Equal(machine.MachineId, machines.FindMachineByUniqueId(uniqueId).MachineId);
                machines.UpdateMachineName(machine.MachineId, "New name");
                Assert.Equal("New name", machines.FindById(machine.MachineId).Model);
                // An unknown unique id returns null rather than throwing.
                Assert.Null(machines.FindMachineByUniqueId("unknown"));
            }
        }
    }
}
