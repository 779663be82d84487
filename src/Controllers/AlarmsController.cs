/*
 * Stores and queries alarm history through one Entity Framework context that each instance creates
 * in its constructor and releases in Dispose, so one instance serves a unit of work and should be
 * disposed afterwards. Alarm occurrences are inserted, paged and filtered, and trimmed with raw
 * SQL deletes. NC alarm descriptions are added only when their AlarmId is new. Notes and file
 * attachments are kept per alarm id and source. Deleting an attachment model also removes its
 * stored file from disk.
 */
using Step.Database;
using Step.Model.Constants;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.AlarmModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace Step.Database.Controllers
{
    public class AlarmsController : IDisposable
    {
        private DatabaseContext dbCtx;

        public AlarmsController()
        {
            dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        /// <summary>
        /// Pages are zero-based, because Skip uses page * pageSize. With 45 matches and pageSize
        /// 20, pages comes out as 3 and page 2 returns the last 5 rows. Rows come back newest
        /// first, since the later OrderByDescending replaces the first ordering.
        /// </summary>
        public List<DTOAlarmHistoricModel> GetPaginatedWithFilter(
            string title, 
            List<ALARM_SOURCE> sources,
            int page, 
            int pageSize, 
            DateTime startDate, 
            DateTime endDate, 
            List<int?> userIds, 
            Dictionary<int, string> plcMessages, 
            out int pages)
        {
            pages = 0;

            bool ifNoUser = false;
            // A -1 in userIds asks for occurrences that have no users attached, alongside those
            // linked to any listed user.
            if (userIds.IndexOf(-1) != -1)
                ifNoUser = true;

            // The title is matched in two places. For NC alarms it is matched against stored
            // description titles in the database. For PLC alarms it is matched against the
            // in-memory plcMessages text, ignoring case, and the message key is used as the alarm
            // id.
            List<int> ncAlarmDescIds = dbCtx.AlarmDescriptions.Where(x => x.Title.Contains(title)).Select(x => x.AlarmId).ToList();
            List<int> plcAlarmDescIds = plcMessages
                                            .Where(x => x.Value.IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0)
                                            .Select(x => x.Key).ToList();

            var alarms = dbCtx.AlarmOccurrences.OrderBy(x => x.AlarmOccurrenceId)
                                                .Include("Users")
                                                .Where(x => 
                                                        (x.TimeStamp >= startDate && x.TimeStamp <= endDate) && 
                                                        (sources.Contains(x.Source)) &&
                                                        ((ifNoUser && x.Users.Count() == 0) || (x.Users.Any(y => userIds.Contains(y.UserId)))) &&
                                                            (
                                                                (x.Source == ALARM_SOURCE.NC && ncAlarmDescIds.Contains((int)x.AlarmDescriptionId)) ||
                                                                (x.Source == ALARM_SOURCE.PLC && plcAlarmDescIds.Contains(x.AlarmId))
                                                            ) 
                                                        ).OrderByDescending(t => t.AlarmOccurrenceId);

            // The count covers every filtered row before Skip and Take, so pages reflects the
            // whole result, not the current page.
            double totalPages = (double)alarms.Count() / pageSize;
            pages = (int)Math.Ceiling(totalPages);

            // AlarmDescription is included only on the page actually loaded, so the DTO conversion
            // can read it without loading it for every match.
            List<AlarmOccurrencesModel> result = alarms.Skip(page * pageSize).Take(pageSize).Include("AlarmDescription").ToList();
            return result.Select(x => (DTOAlarmHistoricModel)x).ToList();
        }

        public void InsertNewOccurrences(List<AlarmOccurrencesModel> alarms)
        {
            dbCtx.AlarmOccurrences.AddRange(alarms);
            dbCtx.SaveChanges();
        }

        /// <summary>
        /// Descriptions whose AlarmId already exists in the table are skipped. All new ones are
        /// saved together by the single SaveChanges after the loop.
        /// </summary>
        public void InsertNewNcAlarmDescriptions(List<AlarmDescriptionsModel> descriptions)
        {
            foreach(var desc in descriptions)
            {
                var newDesc = dbCtx.AlarmDescriptions.Where(x => x.AlarmId == desc.AlarmId).FirstOrDefault();
                if (newDesc == null)
                    dbCtx.AlarmDescriptions.Add(desc);
            }
            dbCtx.SaveChanges();
        }


        public void InsertNewAlarmUser(List<AlarmUserModel> loggedUser)
        {
            dbCtx.AlarmUsers.AddRange(loggedUser);
            dbCtx.SaveChanges();
        }

        public DTOAlarmsData GetAlarmsData(int pageSize)
        {
            // A partial last page counts, as in GetPaginatedWithFilter: 45 rows with pageSize 20
            // gives 3. A pageSize of zero throws.
            int totalPages = (dbCtx.AlarmOccurrences.Count() + pageSize - 1) / pageSize;
            // With an empty table FirstDate falls back to the current time instead of a stored
            // timestamp.
            AlarmOccurrencesModel firstAlarm = dbCtx.AlarmOccurrences.FirstOrDefault();

            return new DTOAlarmsData()
            {
                Pages = totalPages,
                FirstDate = firstAlarm == null ? DateTime.Now : firstAlarm.TimeStamp
            };
        }

        /// <summary>
        /// Matches on AlarmId and source rather than on the occurrence key, so it returns one of
        /// possibly many occurrences of that alarm, or null.
        /// </summary>
        public AlarmOccurrencesModel FindById(int id, ALARM_SOURCE source)
        {
            var result = dbCtx.AlarmOccurrences
                .Where(x => x.AlarmId == id && x.Source == source)
                .FirstOrDefault();

            return result;
        }


        /// <summary>
        /// Nothing happens until the row count reaches MaxAlarmsRows. Then AlarmToDelete rows are
        /// removed by raw SQL, which runs outside the context's change tracking.
        /// </summary>
        public void CleanTable()
        {
            int count = CountRows();
            if (count < Config.ServerConfig.ServerStartupConfig.MaxAlarmsRows)
                return;
            
            dbCtx.Database.ExecuteSqlCommand("DELETE FROM alarm_occurrence LIMIT {0}", Config.ServerConfig.ServerStartupConfig.AlarmToDelete);

        }

        public int CountRows()
        {
            return dbCtx.AlarmOccurrences.Count();
        }

        /// <summary>
        /// The LIMIT is the row count read just before, so every row present at that moment is
        /// deleted.
        /// </summary>
        public void EmptyAlarms()
        {
            int count = CountRows();

            dbCtx.Database.ExecuteSqlCommand("DELETE FROM alarm_occurrence LIMIT {0}", count);
        }


        /// <summary>
        /// The query projects straight into DTOs, so user fields come through the User navigation
        /// in SQL rather than from loaded entities.
        /// </summary>
        public List<DTOAlarmNoteModel> GetNotesByAlarmDescId(int alarmDescriptionId, ALARM_SOURCE source)
        {
            var result = dbCtx.AlarmsNotes
                .Where(x => x.AlarmId == alarmDescriptionId && x.Source == source)
                .Select(x => new DTOAlarmNoteModel { 
                    Id = x.NoteId,
                    DateTime = x.DateTime,
                    Message = x.Message,
                    User = new DTOMessageUserModel
                    {
                        Id = x.User.UserId,
                        FirstName = x.User.FirstName, 
                        LastName = x.User.LastName, 
                        Username = x.User.Username
                    }
                }).ToList();

            return result;
        }


        public AlarmNoteModel FindNoteById(int noteId)
        {
            var result = dbCtx.AlarmsNotes.Where(x => x.NoteId == noteId).Include("User").FirstOrDefault();

            return result;
        }

        public DTOAlarmNoteModel CreateNote(int userId, int alarmId, ALARM_SOURCE source, DTONewAlarmNoteModel newNote)
        {
            // The timestamp is taken from the server clock here, not from the incoming DTO.
            AlarmNoteModel note = new AlarmNoteModel()
            {
                Message = newNote.Message,
                DateTime = DateTime.Now,
                AlarmId = alarmId,
                UserId = userId,
                Source = source
            };


            dbCtx.AlarmsNotes.Add(note);
            // Saving first gives the note its key. The User reference is then loaded so the DTO
            // conversion can carry the author.
            dbCtx.SaveChanges();

            // Load a user from note
            dbCtx.Entry(note)
            .Reference(x => x.User)
            .Load();

            // Attach user to db context
            dbCtx.Users.Attach(note.User);

            return (DTOAlarmNoteModel)note;
        }

        /// <summary>
        /// The note must be tracked by this same context, for example one returned by FindNoteById,
        /// or SaveChanges has no change to write.
        /// </summary>
        public DTOAlarmNoteModel UpdateNote(AlarmNoteModel note, DTONewAlarmNoteModel newNote)
        {
            note.Message = newNote.Message;
            dbCtx.SaveChanges();

            return (DTOAlarmNoteModel)note;
        }

        public void DeleteNote(int noteId)
        {
            // If no note has this id, nothing is removed.
            var note = FindNoteById(noteId);

            if (note != null)
                dbCtx.AlarmsNotes.Remove(note);
            dbCtx.SaveChanges();
        }

        public List<AlarmFileModel> FindAttachmentByAlarmDescId(int alarmId, ALARM_SOURCE source)
        {
            List<AlarmFileModel> result = dbCtx.AlarmFiles.Where(x => x.AlarmId == alarmId && x.Source == source).ToList();

            return result;
        }

        public AlarmFileModel FindAttachmentById(int attachmentId)
        {
            var result = dbCtx.AlarmFiles.Where(x => x.AttachmentId == attachmentId).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// The entity is returned after SaveChanges, so any key the database assigns is available
        /// to the caller.
        /// </summary>
        public AlarmFileModel AddAttachment(string fileName, string localFileName, int alarmId, int userId, ALARM_SOURCE source)
        {
            AlarmFileModel attachment = new AlarmFileModel() 
            {
                FileName = fileName,
                LocalFileName = localFileName,
                AlarmId = alarmId,
                UserId = userId,
                Source = source
            };

            dbCtx.AlarmFiles.Add(attachment);
            dbCtx.SaveChanges();

            return attachment;
        }

        /// <summary>
        /// This overload removes only the database record and leaves any stored file in place. A
        /// missing id is ignored.
        /// </summary>
        public void DeleteAttachment(int attachmentId)
        {
            var attachment = dbCtx.AlarmFiles.Where(x => x.AttachmentId == attachmentId).FirstOrDefault();
            if(attachment != null)
            {
                dbCtx.AlarmFiles.Remove(attachment);
                dbCtx.SaveChanges();
            }
        }

        /// <summary>
        /// The attachment must be tracked by this context for Remove to succeed. The file named by
        /// LocalFileName is deleted only after the row is saved, and only if it exists.
        /// </summary>
        public void DeleteAttachment(AlarmFileModel attachment)
        {
            dbCtx.AlarmFiles.Remove(attachment);
            dbCtx.SaveChanges();

            if (File.Exists("C:\\CMS\\Active\\attachment\\alarm\\" + attachment.LocalFileName))
                File.Delete("C:\\CMS\\Active\\attachment\\alarm\\" + attachment.LocalFileName);
        }
    }
}
