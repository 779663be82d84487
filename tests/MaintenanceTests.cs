/*
 * Integration tests of MaintenancesController against the test database, run as the "maintainer"
 * user. They cover user maintenances and their ids, syncing with the configured maintenances in
 * ServerConfig.MaintenancesConfig, the performed-maintenance history, notes, attachments and
 * password checks. Nothing is emptied before each test, so rows left by one test may still be
 * there in another. Tests therefore find their own rows by id or title. Tests that delete
 * configured maintenances or swap the configuration call CheckDifferencesFromDbAndXml in finally
 * to restore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.ConfigModels;
using Step.Model.DTOModels.MaintenanceModels;
using Xunit;

namespace Step.Database.Tests
{
    public class MaintenanceTests
    {
        private readonly int userId;

        public MaintenanceTests()
        {
            TestDatabase.EnsureStarted();
            using (var users = new UsersController())
                userId = users.FindByUsername("maintainer").UserId;
        }

        private static DTONewMaintenanceModel NewMaintenance(string title)
        {
            // Template with interval 60 and deadline 5 in HOURS; the history test's counter values
            // are converted to hours because of this unit.
            return new DTONewMaintenanceModel { Title = title, Description = "Check " + title, Interval = 60, Deadline = 5, Type = Constants.MAINTENANCE_TYPE.INFORMATIVA, UnitOfMeasure = Constants.MAINTENANCE_UNIT_OF_MEASURE.HOURS };
        }

        [Fact]
        public void MaintenancesAreCreatedReadUpdatedAndDeleted()
        {
            using (var maintenances = new MaintenancesController())
            {
                var created = maintenances.Create(NewMaintenance("Oil"), userId);
                // Maintenances created by a user get ids from 100 up; the next test pins the rule.
                Assert.True(created.MaintenanceId >= 100);
                Assert.Equal("Oil", maintenances.FindById(created.MaintenanceId).Title);
                Assert.Contains(maintenances.FindAll(), m => m.MaintenanceId == created.MaintenanceId);

                var updated = maintenances.Update(created.MaintenanceId, new DTOUpdateMaintenanceModel { Title = "Grease", Description = "d", Interval = 30, Deadline = 3, UnitOfMeasure = Constants.MAINTENANCE_UNIT_OF_MEASURE.MINUTES });
                Assert.Equal(Constants.MAINTENANCE_UNIT_OF_MEASURE.MINUTES, updated.UnitOfMeasure);
                var expiration = new DateTime(2026, 1, 2, 3, 4, 5);
                maintenances.UpdateLastExpirationDate(created.MaintenanceId, expiration);
            }
            // A new controller reads the rows again, so the update and the expiration date are
            // checked as stored.
            using (var maintenances = new MaintenancesController())
            {
                // Single needs exactly one "Grease" maintenance; the Delete below removes it
                // again.
                var read = maintenances.FindAll().Single(m => m.Title == "Grease");
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), read.LastExpirationDate);
                Assert.Equal(30, read.Interval);
                maintenances.Delete(read.MaintenanceId);
                Assert.Null(maintenances.FindById(read.MaintenanceId));
            }
        }

        [Fact]
        public void UserMaintenanceIdIsHundredThenOneAboveTheHighest()
        {
            using (var maintenances = new MaintenancesController())
            {
                // Once every maintenance with a user is gone, the next id is 100, even though
                // configured ones remain. The one after is 101, one above the highest.
                foreach (var own in maintenances.FindAll().Where(m => m.UserId != null).ToList())
                    maintenances.Delete(own);
                Assert.Equal(100, maintenances.Create(NewMaintenance("First"), userId).MaintenanceId);
                Assert.Equal(101, maintenances.Create(NewMaintenance("Second"), userId).MaintenanceId);
                try
                {
                    // With every maintenance gone, configured ones included, the id is 100 again.
                    // The finally call brings the configured ones back from
                    // ServerConfig.MaintenancesConfig, while "Alone" stays.
                    foreach (var any in maintenances.FindAll().ToList())
                        maintenances.Delete(any);
                    Assert.Equal(100, maintenances.Create(NewMaintenance("Alone"), userId).MaintenanceId);
                }
                finally
                {
                    maintenances.CheckDifferencesFromDbAndXml();
                }
            }
        }

        [Fact]
        public void CheckDifferencesAddsUpdatesAndRemovesConfiguredMaintenancesAndKeepsUsersOwn()
        {
            // CheckDifferencesFromDbAndXml reads this static list, so it is restored and synced
            // again in finally, undoing the changes and removals below.
            var saved = ServerConfig.MaintenancesConfig;
            try
            {
                int own;
                using (var maintenances = new MaintenancesController())
                    own = maintenances.Create(NewMaintenance("Own"), userId).MaintenanceId;
                // Only ids 1 and 3 are configured. The sync removes a maintenance with id 2 and
                // keeps "Own", which has a user.
                ServerConfig.MaintenancesConfig = new List<MaintenanceConfigModel>
                {
                    new MaintenanceConfigModel { Id = 1, Deadline = 20, Intervall = TimeSpan.FromHours(2), Type = "INFORMATIVA", CouterId = 7, UnitOfMeasure = "SECONDS" },
                    new MaintenanceConfigModel { Id = 3, Deadline = 1, Intervall = TimeSpan.FromMinutes(30), Type = "ALLARME", CouterId = 3, UnitOfMeasure = "HOURS" }
                };
                using (var maintenances = new MaintenancesController())
                    maintenances.CheckDifferencesFromDbAndXml();
                using (var maintenances = new MaintenancesController())
                {
                    var changed = maintenances.FindById(1);
                    // The expected values are boxed, so each must have the model's type: doubles
                    // for Deadline and Interval, and int for CounterId. Interval is in minutes, so
                    // 2 hours gives 120.0 here and 30 minutes gives 30 for id 3.
                    Assert.Equal(new object[] { 20.0, 120.0, Constants.MAINTENANCE_TYPE.INFORMATIVA, 7, Constants.MAINTENANCE_UNIT_OF_MEASURE.SECONDS },
                        new object[] { changed.Deadline, changed.Interval, changed.Type, changed.CounterId, changed.UnitOfMeasure });
                    Assert.Null(maintenances.FindById(2));
                    Assert.Equal(30, maintenances.FindById(3).Interval);
                    Assert.NotNull(maintenances.FindById(own));
                }
            }
            finally
            {
                ServerConfig.MaintenancesConfig = saved;
                using (var maintenances = new MaintenancesController())
                    maintenances.CheckDifferencesFromDbAndXml();
            }
        }

        [Fact]
        public void PerformedMaintenancesAreListedNewestFirstInTheUnitWithoutControlWordMinusTwo()
        {
            using (var maintenances = new MaintenancesController())
            {
                int id = maintenances.Create(NewMaintenance("History"), userId).MaintenanceId;
                // Control words 1, -2 and 3 are used, with more than a second between calls so
                // that the records are newest-first in a fixed order.
                maintenances.PerformeMaintenance(7200, id, userId, 1);
                System.Threading.Thread.Sleep(1100);
                maintenances.PerformeMaintenance(9000, id, userId, -2);
                System.Threading.Thread.Sleep(1100);
                maintenances.PerformeMaintenance(7201, id, userId, 3);

                var history = maintenances.GetPerformedMaintenancesFromId(id);
                // The history leaves out the -2 record and shows counters in hours, rounded up:
                // 7201 s gives 3, while 7200 s gives exactly 2.
                Assert.Equal(new uint[] { 3, 2 }, history.Select(h => h.Countervalue).ToArray());
                Assert.Equal(new[] { 3, 1 }, history.Select(h => h.ControlWord).ToArray());
                Assert.All(history, h => Assert.Equal("maintainer", h.User));

                // One entry for this maintenance, the newest, with the raw counter 7201 and its
                // Maintainer loaded.
                var last = maintenances.FindLastPerformedMaintenances().Where(p => p.MaintenanceId == id).ToList();
                Assert.Equal(7201, Assert.Single(last).CounterValue);
                Assert.Equal("maintainer", last[0].Maintainer.Username);
            }
        }

        [Fact]
        public void MaintenanceNotesAndAttachmentsAreKept()
        {
            using (var maintenances = new MaintenancesController())
            {
                int id = maintenances.Create(NewMaintenance("Notes"), userId).MaintenanceId;
                // The note comes back with its User loaded.
                var note = maintenances.CreateNote(userId, id, new DTONewMaintenanceNoteModel { Message = "Done" });
                Assert.Equal("maintainer", note.User.Username);
                Assert.Equal("Done", maintenances.FindNoteById(note.Id).Message);
                Assert.Contains(maintenances.FindNotes(), n => n.Id == note.Id);
                Assert.Equal("Changed", maintenances.UpdateNote(maintenances.FindNoteById(note.Id), new DTONewMaintenanceNoteModel { Message = "Changed" }).Message);
                var listed = Assert.Single(maintenances.GetNotesByMaintId(id));
                Assert.Equal(new[] { "Changed", "maintainer" }, new[] { listed.Message, listed.User.Username });
                maintenances.DeleteNote(note.Id);
                Assert.Empty(maintenances.GetNotesByMaintId(id));

                var first = maintenances.AddAttachment("a.pdf", "local-a.pdf", id, userId);
                var second = maintenances.AddAttachment("b.pdf", "local-b.pdf", id, userId);
                Assert.Equal("local-a.pdf", maintenances.FindAttachmentById(first.AttachmentId).LocalFileName);
                Assert.Equal(2, maintenances.FindAttachmentByMaintenance(id).Count);
                // Deleting works by id or by object; -1 matches nothing and must not throw.
                maintenances.DeleteAttachment(first.AttachmentId);
                maintenances.DeleteAttachment(-1);
                maintenances.DeleteAttachment(second);
                Assert.Empty(maintenances.FindAttachmentByMaintenance(id));
            }
        }

        [Fact]
        public void MaintenancePasswordRefusesEmptyAndMalformedCodes()
        {
            using (var maintenances = new MaintenancesController())
            {
                // An empty code or the malformed "1234567890A" is refused with control word -1. A
                // null code is refused too, and its control word is not checked.
                Assert.False(maintenances.CheckPassword("", "1234", 3600, out int cw));
                Assert.Equal(-1, cw);
                Assert.False(maintenances.CheckPassword(null, "AB1234", 3600, out cw));
                Assert.False(maintenances.CheckPassword("1234567890A", "1234", 3600, out cw));
                Assert.Equal(-1, cw);
            }
        }
    }
}
