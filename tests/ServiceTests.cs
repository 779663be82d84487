/*
 * Exercises the database-backed controllers on the MySQL test database: function access by role
 * and name, mapping functions onto the PLC functionality flags, favourite softkeys, the
 * part-program queue and the list of external programs. The constructor calls
 * TestDatabase.EnsureStarted, so the seeded database is built once and then shared by every test
 * here. Tests that change rows or the static ServerConfig put them back so that later tests see
 * the seed again. The queue tests fill the static QueueController dictionaries and save them
 * through a controller. They then clear the dictionaries and reload them from the database with
 * Restore, so the assertions see only what was persisted.
 */
using System.Collections.Generic;
using System.Linq;
using CMS_CORE_Library.Models.DataStructures;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.ConfigModels;
using Step.Model.Constants;
using Step.Model.DTOModels;
using Xunit;

namespace Step.Database.Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            TestDatabase.EnsureStarted();
        }

        [Fact]
        public void FunctionAccessIsReadByRoleLevelAndName()
        {
            using (var functions = new FunctionsAccessController())
            {
                // Role level 20 may write the production area but only read reports, while level
                // 10 may not write production; 21 functions are seeded in all.
                var operatorAccess = functions.GetFunctionsAccess(20).ToDictionary(f => f.Name);
                Assert.True(operatorAccess["productionArea"].CanWrite);
                Assert.False(operatorAccess["reportArea"].CanWrite);
                Assert.True(operatorAccess["reportArea"].CanRead);
                Assert.False(functions.GetFunctionsAccess(10).Single(f => f.Name == "productionArea").CanWrite);
                Assert.Equal(21, functions.FindAll().Count);
                // FindEnabledFunctionByName yields the function with its area, or null for an
                // unknown name.
                Assert.Equal("tooling", functions.FindEnabledFunctionByName("toolManager").Area);
                Assert.Null(functions.FindEnabledFunctionByName("unknown"));

                // Inside Execute, @db becomes the test database name. With ncData disabled the
                // lookup misses it. userFunctions, given plc_id -1, is the one row
                // FindAllFunctionsAndDisableAll leaves enabled, so 20 of the 21 rows come back
                // disabled.
                TestDatabase.Execute("UPDATE @db.function_access SET enabled = 0 WHERE name = 'ncData'; UPDATE @db.function_access SET plc_id = -1 WHERE name = 'userFunctions'");
                Assert.Null(functions.FindEnabledFunctionByName("ncData"));
                var runtime = functions.FindAllFunctionsAndDisableAll();
                Assert.True(runtime.Single(f => f.Name == "userFunctions").Enabled);
                Assert.Equal(20, runtime.Count(f => !f.Enabled));
                // Puts both rows back to their seeded values because every test of the class
                // shares this database.
                TestDatabase.Execute("UPDATE @db.function_access SET enabled = 1 WHERE name = 'ncData'; UPDATE @db.function_access SET plc_id = 0 WHERE name = 'userFunctions'");
            }
        }

        [Fact]
        public void FunctionsFollowTheControllerUnlessUnconfiguredOrDisabled()
        {
            // ServerConfig is static and shared, so the previous list is kept and restored in
            // finally even when an assertion fails.
            var saved = ServerConfig.FunctionsAccessConfig;
            try
            {
                using (var functions = new FunctionsAccessController())
                {
                    ServerConfig.FunctionsAccessConfig = functions.FindAll();
                    // Turning headsCmd off in the configuration is expected to keep it disabled
                    // whatever the PLC says.
                    ServerConfig.FunctionsAccessConfig.Single(f => f.Name == "headsCmd").Enabled = false;
                    // Entry 1 is inactive and entries 2 and 6 are active. Each function follows
                    // the entry matching its seeded plc_id: alarmCmd and toolManager are expected
                    // off, and general and startupIcons on.
                    var plc = new List<FunctionalityModel>
                    {
                        new FunctionalityModel { Id = 1, IsActive = false },
                        new FunctionalityModel { Id = 2, IsActive = true },
                        new FunctionalityModel { Id = 6, IsActive = true }
                    };
                    var mapped = functions.GetFunctionsMappedWithPlc(plc).ToDictionary(f => f.Name, f => f.Enabled);
                    Assert.True(mapped["general"]);
                    Assert.False(mapped["alarmCmd"]);
                    Assert.True(mapped["startupIcons"]);
                    Assert.False(mapped["headsCmd"]);
                    Assert.False(mapped["toolManager"]);
                }
            }
            finally
            {
                ServerConfig.FunctionsAccessConfig = saved;
            }
        }

        [Fact]
        public void FavouriteSoftkeysFollowTheConfiguration()
        {
            // SoftKeysConfig is static and replaced for this test. The result keeps configuration
            // order, and sub-keys are expected only for the first key: the Standard key and the
            // key without sub-keys both come back empty.
            ServerConfig.SoftKeysConfig = new List<SoftKeyConfigModel>
            {
                new SoftKeyConfigModel { Id = 3, Category = "cycle", Type = SOFTKEY_TYPE.CustomFeedback, SubKeys = new List<SubKeysModel> { new SubKeysModel { Id = 1, Text = "On" }, new SubKeysModel { Id = 2, Text = "Off" } } },
                new SoftKeyConfigModel { Id = 1, Category = "light", Type = SOFTKEY_TYPE.Standard, OperatorConfirmationNeeded = true, SubKeys = new List<SubKeysModel> { new SubKeysModel { Id = 1, Text = "x" } } },
                new SoftKeyConfigModel { Id = 2, Category = "door", Type = SOFTKEY_TYPE.CustomFeedback }
            };
            using (var users = new UsersController())
            using (var softkeys = new UserSoftkeysController())
            {
                int userId = users.FindByUsername("operator").UserId;
                var config = softkeys.GetUserSoftkeyConfig();
                Assert.Equal(new[] { "On", "Off" }, config[0].SubKeys.Values.ToArray());
                Assert.Empty(config[1].SubKeys);
                Assert.Empty(config[2].SubKeys);

                // Clears any favourites already stored for the user, since the database outlives
                // single tests.
                softkeys.DeleteUserSoftkeyModel(userId);
                // Id 9 has no configured softkey, so it is left out of the returned list, which
                // follows configuration order 3, 1 rather than the given order 1, 9, 3. The stored
                // rows still number three.
                var favourites = softkeys.InsertUserSoftkeyModel(new List<uint> { 1, 9, 3 }, userId);
                Assert.Equal(new[] { 3, 1 }, favourites.Select(k => k.Id).ToArray());
                Assert.Equal(3, softkeys.FindUserFavoriteSoftkeys(userId).Count);
                Assert.Equal(new[] { 3, 1 }, softkeys.GetUserFavoriteSoftkeys(userId).Select(k => k.Id).ToArray());
                softkeys.DeleteUserSoftkeyModel(userId);
                Assert.Empty(softkeys.FindUserFavoriteSoftkeys(userId));
            }
        }

        /// <summary>
        /// Builds an item whose path and name come from its id, with 2 reps of which 1 remains.
        /// </summary>
        private static DTOQueueModel Item(int id, QUEUE_ITEM_STATUS status)
        {
            return new DTOQueueModel { Id = id, AbsolutePath = "/programs/p" + id, PartProgramName = "p" + id, Reps = 2, RemainingReps = 1, Status = status };
        }

        private static void Restore()
        {
            // Both static collections are emptied before the reload so that nothing from memory
            // survives into the assertions.
            QueueController.PartProgramQueue.Clear();
            QueueController.QueueRunningIndexes.Clear();
            using (var queue = new QueueController())
                queue.ReadAndPopulateQueue();
        }

        [Fact]
        public void PartProgramQueueIsSavedEditedAndRestored()
        {
            QueueController.PartProgramQueue.Clear();
            QueueController.PartProgramQueue[1] = new List<DTOQueueModel> { Item(1, QUEUE_ITEM_STATUS.SETUP), Item(2, QUEUE_ITEM_STATUS.WAITING), Item(3, QUEUE_ITEM_STATUS.WAITING) };
            QueueController.PartProgramQueue[2] = new List<DTOQueueModel> { Item(1, QUEUE_ITEM_STATUS.RUNNING) };
            using (var queue = new QueueController())
            {
                // UpdateQueue saves the in-memory queues. UpdateReps then sets both the reps and
                // the remaining reps of item 2 in queue 1 to 5, DeleteItem removes item 3, and the
                // unknown id 99 changes nothing.
                queue.UpdateQueue();
                queue.UpdateReps(1, 2, 5);
                queue.DeleteItem(1, 3);
                queue.DeleteItem(1, 99);
            }
            Restore();
            var first = QueueController.PartProgramQueue[1];
            Assert.Equal(new[] { 1, 2 }, first.Select(i => i.Id).ToArray());
            Assert.Equal(new[] { 5, 5 }, new[] { first[1].Reps, first[1].RemainingReps });
            Assert.Equal(QUEUE_ITEM_STATUS.RUNNING, QueueController.PartProgramQueue[2][0].Status);
            Assert.Equal("/programs/p1", first[0].AbsolutePath);
        }

        [Fact]
        public void RunningIndexesAreRestoredAfterARenumbering()
        {
            QueueController.PartProgramQueue.Clear();
            // UpdateQueueIdsAndSave renumbers ids 5, 7, 9 as 1, 2, 3. After reload, queue 1's
            // running index is the position 2 of its RUNNING item, and queue 2, which has no
            // RUNNING item, is expected to have index 1.
            QueueController.PartProgramQueue[1] = new List<DTOQueueModel> { Item(5, QUEUE_ITEM_STATUS.SETUP), Item(7, QUEUE_ITEM_STATUS.WAITING), Item(9, QUEUE_ITEM_STATUS.RUNNING) };
            QueueController.PartProgramQueue[2] = new List<DTOQueueModel> { Item(4, QUEUE_ITEM_STATUS.SETUP), Item(6, QUEUE_ITEM_STATUS.WAITING), Item(8, QUEUE_ITEM_STATUS.WAITING) };
            using (var queue = new QueueController())
            {
                queue.UpdateQueueIdsAndSave(1);
                queue.UpdateQueueIdsAndSave(2);
            }
            Restore();
            Assert.Equal(new[] { 1, 2, 3 }, QueueController.PartProgramQueue[1].Select(i => i.Id).ToArray());
            Assert.Equal(2, QueueController.QueueRunningIndexes[1]);
            Assert.Equal(1, QueueController.QueueRunningIndexes[2]);
        }

        [Fact]
        public void ExternalProgramsAreAddedMovedAndDeleted()
        {
            using (var programs = new ExternalSoftwareController())
            {
                // A new program starts outside the main menu bar. Move sets that flag and returns
                // null for an unknown id, and Delete returns the removed row once, then null.
                var added = programs.Add("/opt/cam/cam.exe");
                Assert.False(added.InMainMenuBar);
                Assert.Equal("/opt/cam/cam.exe", programs.FindById(added.Id).Path);
                Assert.Contains(programs.GetSoftware(), p => p.Id == added.Id);
                Assert.True(programs.Move(added.Id, true).InMainMenuBar);
                Assert.Null(programs.Move(-1, true));
                Assert.Equal(added.Id, programs.Delete(added.Id).Id);
                Assert.Null(programs.Delete(added.Id));
                Assert.Null(programs.FindById(added.Id));
            }
        }
    }
}
