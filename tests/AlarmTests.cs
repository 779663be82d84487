/*
 * Integration tests of AlarmsController against the test database, covering stored alarm history,
 * history filters and paging, size-based cleanup, notes and attachments. xUnit builds a new
 * AlarmTests for every test, so the constructor empties the alarms and reseeds the same four
 * occurrences before each one: NC 10 and 11 on Day and Day+1, and PLC 500 and 501 on Day+2 and
 * Day+3. Only 10 and 500 are linked to the operator. A test that changes the static ServerConfig
 * puts the old values back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.Constants;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.AlarmModels;
using Xunit;

namespace Step.Database.Tests
{
    public class AlarmTests
    {
        /// <summary>
        /// Base time of the seeded occurrences; Page's default range from Day-1 to Day+10 holds all
        /// four.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 1, 8, 0, 0);
        private readonly int userId;
        private readonly List<ALARM_SOURCE> both = new List<ALARM_SOURCE> { ALARM_SOURCE.NC, ALARM_SOURCE.PLC };
        /// <summary>
        /// Texts for PLC alarm ids, passed to the history query; the "door open" filter below finds
        /// 500 through this text, whatever the case.
        /// </summary>
        private readonly Dictionary<int, string> plcMessages = new Dictionary<int, string> { { 500, "Door OPEN" }, { 501, "Air pressure low" } };

        public AlarmTests()
        {
            TestDatabase.EnsureStarted();
            using (var users = new UsersController())
                userId = users.FindByUsername("operator").UserId;
            using (var alarms = new AlarmsController())
            {
                alarms.EmptyAlarms();
                alarms.InsertNewNcAlarmDescriptions(new List<AlarmDescriptionsModel>
                {
                    new AlarmDescriptionsModel { AlarmId = 10, Title = "Spindle overload" },
                    new AlarmDescriptionsModel { AlarmId = 11, Title = "Axis X limit" }
                });
                // The PLC occurrences have no AlarmDescriptionId; only the NC ones point at the
                // descriptions inserted above.
                alarms.InsertNewOccurrences(new List<AlarmOccurrencesModel>
                {
                    new AlarmOccurrencesModel { AlarmId = 10, AlarmDescriptionId = 10, Source = ALARM_SOURCE.NC, TimeStamp = Day },
                    new AlarmOccurrencesModel { AlarmId = 11, AlarmDescriptionId = 11, Source = ALARM_SOURCE.NC, TimeStamp = Day.AddDays(1) },
                    new AlarmOccurrencesModel { AlarmId = 500, Source = ALARM_SOURCE.PLC, TimeStamp = Day.AddDays(2) },
                    new AlarmOccurrencesModel { AlarmId = 501, Source = ALARM_SOURCE.PLC, TimeStamp = Day.AddDays(3) }
                });
            }
            // A second controller reads the stored occurrences back to get the AlarmOccurrenceId
            // that each user link refers to.
            using (var alarms = new AlarmsController())
            {
                int spindle = alarms.FindById(10, ALARM_SOURCE.NC).AlarmOccurrenceId;
                int door = alarms.FindById(500, ALARM_SOURCE.PLC).AlarmOccurrenceId;
                alarms.InsertNewAlarmUser(new List<AlarmUserModel>
                {
                    new AlarmUserModel { UserId = userId, AlarmOccurrenceId = spindle },
                    new AlarmUserModel { UserId = userId, AlarmOccurrenceId = door }
                });
            }
        }

        /// <summary>
        /// Returns one page of history, newest first. Page is zero-based, as the paging asserts
        /// show, and a -1 in users selects occurrences linked to no user.
        /// </summary>
        private List<DTOAlarmHistoricModel> Page(string title, List<ALARM_SOURCE> sources, List<int?> users, int page, int pageSize, out int pages, DateTime? from = null)
        {
            using (var alarms = new AlarmsController())
                return alarms.GetPaginatedWithFilter(title, sources, page, pageSize, from ?? Day.AddDays(-1), Day.AddDays(10), users, plcMessages, out pages);
        }

        [Fact]
        public void AlarmHistoryIsStoredAndRead()
        {
            using (var alarms = new AlarmsController())
            {
                // Sending id 10 again does not replace its title, since the history below still
                // shows "Spindle overload", and new descriptions add no occurrence rows.
                alarms.InsertNewNcAlarmDescriptions(new List<AlarmDescriptionsModel> { new AlarmDescriptionsModel { AlarmId = 10, Title = "Other text" }, new AlarmDescriptionsModel { AlarmId = 12, Title = "New" } });
                Assert.Equal(4, alarms.CountRows());
                // Both give 2 for four rows, as a page count rounded up does: 4/2 = 2 and 4/3 =
                // 1.33, which rounds up to 2. FirstDate is the oldest occurrence, on Day.
                Assert.Equal(2, alarms.GetAlarmsData(2).Pages);
                Assert.Equal(2, alarms.GetAlarmsData(3).Pages);
                Assert.Equal(Day, alarms.GetAlarmsData(3).FirstDate);
                Assert.Equal(ALARM_SOURCE.PLC, alarms.FindById(501, ALARM_SOURCE.PLC).Source);
                // The lookup needs the source to match; 501 exists only as a PLC alarm.
                Assert.Null(alarms.FindById(501, ALARM_SOURCE.NC));
            }
            // -1 together with the operator's id takes linked and unlinked occurrences, so all
            // four fit on one page of ten, newest first.
            var all = Page("", both, new List<int?> { -1, userId }, 0, 10, out int pages);
            Assert.Equal(new[] { 501, 500, 11, 10 }, all.Select(a => a.AlarmId).ToArray());
            Assert.Equal("Spindle overload", all.Last().Description);
            Assert.Equal(1, pages);
            using (var alarms = new AlarmsController())
            {
                alarms.EmptyAlarms();
                Assert.Equal(0, alarms.CountRows());
            }
        }

        [Fact]
        public void HistoryFiltersByTitleSourceDateAndUserAndPages()
        {
            var everyone = new List<int?> { -1, userId };
            // Matches the NC description text, so only occurrence 10 is returned.
            Assert.Equal(new[] { 10 }, Page("Spindle", both, everyone, 0, 10, out _).Select(a => a.AlarmId).ToArray());
            // The PLC occurrence is found through its plcMessages text "Door OPEN", though the
            // case differs.
            Assert.Equal(new[] { 500 }, Page("door open", both, everyone, 0, 10, out _).Select(a => a.AlarmId).ToArray());
            Assert.Equal(new[] { 501, 500 }, Page("", new List<ALARM_SOURCE> { ALARM_SOURCE.PLC }, everyone, 0, 10, out _).Select(a => a.AlarmId).ToArray());
            // The from date is inclusive: 500, at exactly Day+2, is kept.
            Assert.Equal(new[] { 501, 500 }, Page("", both, everyone, 0, 10, out _, Day.AddDays(2)).Select(a => a.AlarmId).ToArray());
            // Only the user's id keeps the linked 10 and 500; -1 alone keeps the unlinked 11 and
            // 501.
            Assert.Equal(new[] { 500, 10 }, Page("", both, new List<int?> { userId }, 0, 10, out _).Select(a => a.AlarmId).ToArray());
            Assert.Equal(new[] { 501, 11 }, Page("", both, new List<int?> { -1 }, 0, 10, out _).Select(a => a.AlarmId).ToArray());

            // The full list, newest first, is 501, 500, 11, 10. Page 2 of size 1 is its third
            // item, 11, out of 4 pages. Page 1 of size 3 holds only the fourth item, 10, out of 2
            // pages.
            Assert.Equal(new[] { 11 }, Page("", both, everyone, 2, 1, out int pages).Select(a => a.AlarmId).ToArray());
            Assert.Equal(4, pages);
            Assert.Equal(new[] { 10 }, Page("", both, everyone, 1, 3, out pages).Select(a => a.AlarmId).ToArray());
            Assert.Equal(2, pages);
        }

        [Fact]
        public void CleanTableDeletesOnlyOnceTheMaximumIsReached()
        {
            // CleanTable reads these static settings; they are restored in finally so that a
            // failed assert doesn't leave other tests with 5 and 3.
            var saved = (ServerConfig.ServerStartupConfig.MaxAlarmsRows, ServerConfig.ServerStartupConfig.AlarmToDelete);
            try
            {
                ServerConfig.ServerStartupConfig.MaxAlarmsRows = 5;
                ServerConfig.ServerStartupConfig.AlarmToDelete = 3;
                using (var alarms = new AlarmsController())
                {
                    // With 4 rows and a maximum of 5, nothing is deleted. Once the maximum drops
                    // to 4, the count has reached it, so AlarmToDelete = 3 rows go and 1 is left.
                    alarms.CleanTable();
                    Assert.Equal(4, alarms.CountRows());
                    ServerConfig.ServerStartupConfig.MaxAlarmsRows = 4;
                    alarms.CleanTable();
                    Assert.Equal(1, alarms.CountRows());
                }
            }
            finally
            {
                (ServerConfig.ServerStartupConfig.MaxAlarmsRows, ServerConfig.ServerStartupConfig.AlarmToDelete) = saved;
            }
        }

        [Fact]
        public void AlarmNotesAndAttachmentsAreKept()
        {
            using (var alarms = new AlarmsController())
            {
                // The note comes back with its User loaded. Notes are kept by id and source, so id
                // 500 under NC has none.
                var note = alarms.CreateNote(userId, 500, ALARM_SOURCE.PLC, new DTONewAlarmNoteModel { Message = "Closed the door" });
                Assert.Equal("operator", note.User.Username);
                Assert.Empty(alarms.GetNotesByAlarmDescId(500, ALARM_SOURCE.NC));
                Assert.Equal("Closed the door", alarms.FindNoteById(note.Id).Message);
                // UpdateNote takes the note as read by FindNoteById and returns it with the new
                // message.
                Assert.Equal("Again", alarms.UpdateNote(alarms.FindNoteById(note.Id), new DTONewAlarmNoteModel { Message = "Again" }).Message);
                var listed = Assert.Single(alarms.GetNotesByAlarmDescId(500, ALARM_SOURCE.PLC));
                Assert.Equal(new[] { "Again", "operator" }, new[] { listed.Message, listed.User.Username });
                alarms.DeleteNote(note.Id);
                Assert.Empty(alarms.GetNotesByAlarmDescId(500, ALARM_SOURCE.PLC));

                var first = alarms.AddAttachment("photo.jpg", "local-photo.jpg", 10, userId, ALARM_SOURCE.NC);
                var second = alarms.AddAttachment("log.txt", "local-log.txt", 10, userId, ALARM_SOURCE.NC);
                Assert.Equal("local-photo.jpg", alarms.FindAttachmentById(first.AttachmentId).LocalFileName);
                Assert.Equal(2, alarms.FindAttachmentByAlarmDescId(10, ALARM_SOURCE.NC).Count);
                Assert.Empty(alarms.FindAttachmentByAlarmDescId(10, ALARM_SOURCE.PLC));
                // DeleteAttachment takes an id or the attachment itself; -1 matches nothing and
                // must not throw.
                alarms.DeleteAttachment(first.AttachmentId);
                alarms.DeleteAttachment(-1);
                alarms.DeleteAttachment(second);
                Assert.Empty(alarms.FindAttachmentByAlarmDescId(10, ALARM_SOURCE.NC));
            }
        }
    }
}
