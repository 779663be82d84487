/*
 * Data-access controller for maintenance records, their execution log, notes and file attachments,
 * all read and written through one DatabaseContext that the instance creates and owns until
 * Dispose. Most mutators call SaveChanges right away, so each call is its own unit of work.
 * Entities returned by the Find methods stay tracked by that context, so editing them and calling
 * Update, UpdateNote or UpdateLastExpirationDate on the same instance persists the edits.
 * CheckDifferencesFromDbAndXml reconciles the Maintenances table with
 * ServerConfig.MaintenancesConfig. CheckPassword decodes a maintenance password and checks it
 * against a machine number and a counter.
 */
using Step.Model;
using Step.Model.ConfigModels;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using Step.Model.DTOModels.MaintenanceModels;
using Step.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Step.Config;
using System.Data.Entity;
using System.IO;

namespace Step.Database.Controllers
{
    public class MaintenancesController : IDisposable
    {
        /// <summary>
        /// Owned context; every query and SaveChanges in this class goes through it, so instances
        /// should be disposed (for example with using) after use.
        /// </summary>
        private DatabaseContext dbCtx;
        public MaintenancesController()
        {
            this.dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        /// <summary>
        /// Returns the execution history of one maintenance, newest first, leaving out entries
        /// whose ControlWord is -2. The counter is converted by SupportFunctions.ConvertInUmeas
        /// using the maintenance's unit and then rounded up to a uint. Reading UnitOfMeasure.Value
        /// throws if the unit is null. User is null when no maintainer is linked.
        /// </summary>
        public List<DTOPerformModel> GetPerformedMaintenancesFromId(int maintenanceId)
        {
            List<DTOPerformModel> perfs = new List<DTOPerformModel>();
            List<PerformedMaintenanceModel> perfMaints = dbCtx.PerformedMaintenances.Where(maintenances => maintenances.MaintenanceId == maintenanceId)
                                                        .Include("Maintainer")
                                                        .OrderByDescending(x => x.Date).ToList();
            foreach (PerformedMaintenanceModel perfMaint in perfMaints)
                if (perfMaint.ControlWord != -2)
                    perfs.Add(new DTOPerformModel() { Date = perfMaint.Date, Countervalue = (uint)Math.Ceiling(SupportFunctions.ConvertInUmeas(perfMaint.CounterValue, perfMaint.Maintenance.UnitOfMeasure.Value)), ControlWord = perfMaint.ControlWord, User = (perfMaint.Maintainer != null ? perfMaint.Maintainer.Username : null) });
            return perfs;
        }

        public List<PerformedMaintenanceModel> FindLastPerformedMaintenances()
        {
            // Correlated subquery: for each maintenance, keeps the rows whose Date equals that
            // maintenance's latest Date. Two rows sharing the same latest timestamp are both
            // returned.
            List<PerformedMaintenanceModel> perfMaints = dbCtx.PerformedMaintenances.Where(maintenances => maintenances.Date == dbCtx.PerformedMaintenances.Where(m1 => m1.MaintenanceId == maintenances.MaintenanceId).Select(m1 => m1.Date).Max())
                                                    .Include("Maintainer")
                                                    .ToList();
            return perfMaints;
        }

        /// <summary>
        /// Records an execution stamped with local time, saves it at once and returns the entity
        /// with its generated key filled in.
        /// </summary>
        public PerformedMaintenanceModel PerformeMaintenance(uint counterValue, int maintenanceId, int userId, int controlWord)
        {
            PerformedMaintenanceModel perf = new PerformedMaintenanceModel
            {
                CounterValue = (int)counterValue,
                Date = DateTime.Now,
                MaintenanceId = maintenanceId,
                MaintainerId = userId,
                ControlWord = controlWord
            };
            dbCtx.PerformedMaintenances.Add(perf);
            dbCtx.SaveChanges();
            return perf;
        }

        public MaintenanceModel FindById(int id)
        {
            return dbCtx.Maintenances.Find(id);
        }

        public List<MaintenanceModel> FindAll()
        {
            return dbCtx.Maintenances.ToList();
        }

        /// <summary>
        /// Builds a user-owned maintenance with CounterId 0 and no last expiration, assigns the
        /// next free user ID and saves immediately.
        /// </summary>
        public MaintenanceModel Create(DTONewMaintenanceModel newMaint, int userId)
        {
            int alarmId = 0;
            if (newMaint.Type == Constants.MAINTENANCE_TYPE.INFORMATIVA)
                alarmId = 0;

            MaintenanceModel maint = new MaintenanceModel
            {
                MaintenanceId = GetUserMaintenanceId(dbCtx.Maintenances),
                CreationDate = DateTime.Now,
                CounterId = alarmId,
                Interval = newMaint.Interval,
                Deadline = newMaint.Deadline,
                Description = newMaint.Description,
                Title = newMaint.Title,
                Type = newMaint.Type,
                UnitOfMeasure = newMaint.UnitOfMeasure,
                UserId = userId,
                LastExpirationDate = null
            };
            dbCtx.Maintenances.Add(maint);
            dbCtx.SaveChanges();
            return maint;
        }

        /// <summary>
        /// dbCtx.Maintenances is passed as IEnumerable, so Select and Max run in memory over every
        /// loaded row. DefaultIfEmpty makes an empty table give 0. IDs below 100 are skipped: max 0
        /// or 57 gives 100, max 120 gives 121.
        /// </summary>
        private int GetUserMaintenanceId(IEnumerable<MaintenanceModel> maintenances)
        {
            int res = maintenances.Select(x => x.MaintenanceId).DefaultIfEmpty().Max();
            
            if (res < 100)
                return 100;
            
            return res + 1;
        }

        /// <summary>
        /// Copies only title, description, deadline, interval and unit. Type, counter and owner
        /// stay unchanged. Returns null and saves nothing when the ID does not exist.
        /// </summary>
        public MaintenanceModel Update(int maintenanceId, DTOUpdateMaintenanceModel newMaint)
        {
            MaintenanceModel editMainte = FindById(maintenanceId);
            if (editMainte != null)
            {
                editMainte.Title = newMaint.Title;
                editMainte.Description = newMaint.Description;
                editMainte.Deadline = newMaint.Deadline;
                editMainte.Interval = newMaint.Interval;
                editMainte.UnitOfMeasure = newMaint.UnitOfMeasure;
                
                dbCtx.SaveChanges();
            }
            return editMainte;
        }

        /// <summary>
        /// A missing ID is a no-op. The overload below removes a loaded entity and saves.
        /// </summary>
        public void Delete(int maintId)
        {
            MaintenanceModel maint = FindById(maintId);
            if (maint != null)
                Delete(maint);
        }

        public void Delete(MaintenanceModel maint)
        {
            dbCtx.Maintenances.Remove(maint);
            dbCtx.SaveChanges();
        }

        /// <summary>
        /// Runs in three saved phases. First it removes rows with no owner (UserId null) whose ID
        /// is absent from the configuration; user-created rows are never removed here. Next it
        /// overwrites every row whose ID is present in the configuration. Last it inserts
        /// configuration entries that had no row. Enum.Parse throws on a type or unit name that is
        /// not in the enums, which stops the run after the phases already saved.
        /// </summary>
        public void CheckDifferencesFromDbAndXml()
        {
            List<MaintenanceModel> currMaintenancesInDb = dbCtx.Maintenances.ToList();

            List<MaintenanceModel> toRemove = currMaintenancesInDb.Where(x => x.UserId == null && ServerConfig.MaintenancesConfig.Select(y => y.Id).Contains(x.MaintenanceId) == false).ToList();
            foreach (var item in toRemove)
                dbCtx.Maintenances.Remove(item);
            dbCtx.SaveChanges();

            // Taken from the snapshot read before the removals; removed rows cannot match here,
            // because they were absent from the configuration.
            List<MaintenanceModel> toUpdateMaint = currMaintenancesInDb.Where(x => ServerConfig.MaintenancesConfig.Select(y => y.Id).Contains(x.MaintenanceId)).ToList();
            if (toUpdateMaint != null)
            {
                foreach (var item in toUpdateMaint)
                {
                    var old = dbCtx.Maintenances.FirstOrDefault(x => x.MaintenanceId == item.MaintenanceId);
                    // The Select lambda assigns the configuration values onto the tracked entity
                    // as a side effect, and FirstOrDefault forces it to run once. Title,
                    // Description and CreationDate are left as stored.
                    if (old != null)
                        old = ServerConfig.MaintenancesConfig.Where(x => x.Id == item.MaintenanceId).Select(x => { old.MaintenanceId = x.Id; old.Deadline = x.Deadline; old.Interval = x.Intervall.TotalMinutes; old.Type = (Constants.MAINTENANCE_TYPE)Enum.Parse(typeof(Constants.MAINTENANCE_TYPE), x.Type); old.CounterId = x.CouterId; old.UnitOfMeasure = (Constants.MAINTENANCE_UNIT_OF_MEASURE)Enum.Parse(typeof(Constants.MAINTENANCE_UNIT_OF_MEASURE), x.UnitOfMeasure); return old; }).FirstOrDefault();
                }
            }
            dbCtx.SaveChanges();

            // New rows get CreationDate now and no owner, so a later reconciliation removes them
            // again once they leave the configuration.
            List<MaintenanceModel> toAddMaint = ServerConfig.MaintenancesConfig.Where(x => toUpdateMaint.Select(y => y.MaintenanceId).Contains(x.Id) == false)
                                                .Select(x => new MaintenanceModel
                                                {
                                                    MaintenanceId = x.Id,
                                                    Deadline = x.Deadline,
                                                    Interval = x.Intervall.TotalMinutes,
                                                    Type = (Constants.MAINTENANCE_TYPE)Enum.Parse(typeof(Constants.MAINTENANCE_TYPE), x.Type),
                                                    CounterId = x.CouterId,
                                                    CreationDate = DateTime.Now,
                                                    UnitOfMeasure = (Constants.MAINTENANCE_UNIT_OF_MEASURE)Enum.Parse(typeof(Constants.MAINTENANCE_UNIT_OF_MEASURE), x.UnitOfMeasure),
                                                    UserId = null,
                                                    LastExpirationDate = null
                                                }).ToList();
            if (toAddMaint != null)
            {
                dbCtx.Maintenances.AddRange(toAddMaint);
                dbCtx.SaveChanges();
            }
        }

        public void UpdateLastExpirationDate(int id, DateTime expDate)
        {
            MaintenanceModel toUpdate = FindById(id);
            if(toUpdate != null)
            {
                toUpdate.LastExpirationDate = expDate;
                dbCtx.SaveChanges();
            }
        }

        public MaintenanceNoteModel FindNoteById(int noteId)
        {
            // Includes User, so the returned note carries its author.
            return dbCtx.MaintenancesNotes.Where(x => x.Id == noteId).Include("User").FirstOrDefault();
        }
        public List<MaintenanceNoteModel> FindNotes()
        {
            return dbCtx.MaintenancesNotes.ToList();
        }
        public List<DTOMaintenanceNoteModel> GetNotesByMaintId(int maintenanceId)
        {
            // The projection runs in the query, so author fields come from the join and need no
            // lazy loading.
            return dbCtx.MaintenancesNotes.Where(x => x.MaintenanceId == maintenanceId).Select(x => new DTOMaintenanceNoteModel
            {
                Id = x.Id,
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
        }
        /// <summary>
        /// Saves the note first so it has an Id, then loads its User reference before returning.
        /// The return relies on a conversion from MaintenanceNoteModel to DTOMaintenanceNoteModel.
        /// </summary>
        public DTOMaintenanceNoteModel CreateNote(int userId, int maintenanceId, DTONewMaintenanceNoteModel newNote)
        {
            MaintenanceNoteModel note = new MaintenanceNoteModel
            {
                Message = newNote.Message,
                DateTime = DateTime.Now,
                MaintenanceId = maintenanceId,
                UserId = userId
            };
            dbCtx.MaintenancesNotes.Add(note);
            dbCtx.SaveChanges();
            // Attualmente il campo Note di ritorno ha user nullo. Importa e aggiunge l'oggetto User alla nota, 
            // altrimenti non posso restiturile perche' il mapping non funzionerebbe.
            dbCtx.Entry(note).Reference(x => x.User).Load();
            dbCtx.Users.Attach(note.User);
            return note;
        }
        /// <summary>
        /// The note must be tracked by this same instance (for example from FindNoteById);
        /// otherwise SaveChanges sees no change and the message is not stored.
        /// </summary>
        public DTOMaintenanceNoteModel UpdateNote(MaintenanceNoteModel note, DTONewMaintenanceNoteModel newNote)
        {
            note.Message = newNote.Message;
            dbCtx.SaveChanges();
            return note;
        }
        /// <summary>
        /// SaveChanges runs even when the note is not found, and then has nothing to write.
        /// </summary>
        public void DeleteNote(int noteId)
        {
            MaintenanceNoteModel note = FindNoteById(noteId);
            if (note != null)
                dbCtx.MaintenancesNotes.Remove(note);
            dbCtx.SaveChanges();
        }

        //ATTACHMENTS
        public List<MaintenanceFileModel> FindAttachmentByMaintenance(int maintenanceId)
        {
            return dbCtx.MaintenanceFiles.Where(x => x.MaintenanceId == maintenanceId).ToList();
        }

        public MaintenanceFileModel FindAttachmentById(int attachmentId)
        {
            return dbCtx.MaintenanceFiles.Where(x => x.AttachmentId == attachmentId).FirstOrDefault();
        }

        /// <summary>
        /// Stores only metadata: FileName as given and LocalFileName as the name on disk. The file
        /// itself is written elsewhere.
        /// </summary>
        public MaintenanceFileModel AddAttachment(string fileName, string localFileName, int maintenanceId, int userId)
        {
            MaintenanceFileModel attachment = new MaintenanceFileModel
            {
                FileName = fileName,
                LocalFileName = localFileName,
                MaintenanceId = maintenanceId,
                UserId = userId
            };
            dbCtx.MaintenanceFiles.Add(attachment);
            dbCtx.SaveChanges();
            return attachment;
        }

        /// <summary>
        /// Removes only the database row. The overload below also deletes the stored file.
        /// </summary>
        public void DeleteAttachment(int attachmentId)
        {
            MaintenanceFileModel attachment = dbCtx.MaintenanceFiles.Where(x => x.AttachmentId == attachmentId).FirstOrDefault();
            if (attachment != null)
            {
                dbCtx.MaintenanceFiles.Remove(attachment);
                dbCtx.SaveChanges();
            }
        }

        /// <summary>
        /// The row is deleted and saved before the file under the fixed attachment folder is
        /// removed. If saving throws, the file stays on disk.
        /// </summary>
        public void DeleteAttachment(MaintenanceFileModel attachment)
        {
            dbCtx.MaintenanceFiles.Remove(attachment);
            dbCtx.SaveChanges();
            if (File.Exists("C:\\TALDAREN\\Active\\attachment\\maintenance\\" + attachment.LocalFileName))
                File.Delete("C:\\TALDAREN\\Active\\attachment\\maintenance\\" + attachment.LocalFileName);
        }

        /// <summary>
        /// Succeeds only when the decoded number equals the numeric machine number and the counter
        /// is at most 50 hours past the decoded hours. plcCounter / 3600 is integer division on
        /// uint, and subtracting an int yields long, so a counter below the encoded hours gives a
        /// negative difference that passes. Example: 190000 / 3600 = 52, and 52 - 10 = 42, which is
        /// 50 or less, so it returns true. cw is -1 unless decoding succeeds.
        /// </summary>
        public bool CheckPassword(string password, string machineNumber, uint plcCounter, out int cw)
        {
            cw = -1;
            SupportFunctions.ConvertStringMachineNumberIntoNumber(machineNumber, out bool containsLetters, out int machineNumberToCheck);
            if (!GetDataFromMaintenancePassword(password, containsLetters, out int number, out int hours, out cw))
                return false;
            if (machineNumberToCheck == number)
            {
                if ((plcCounter / 3600) - hours <= 50)
                {
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Decodes a password into hours, number and cw. Mapped letters become digits, the last
        /// character is the numeric key, and the digits after the first are shifted back by the
        /// key. The result is then read as fixed-width hex fields. Returns false for an empty
        /// password or a non-digit last character. A non-hex character left in the text makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private bool GetDataFromMaintenancePassword(string password, bool containsLetters, out int number, out int hours, out int cw)
        {
            number = -1;
            hours = -1;
            cw = -1;

            if (String.IsNullOrEmpty(password))
                return false;

            string hex = "", str = "", key = "", stringToParse = "";
            Hashtable dictionaryToChangeCharacter = new Hashtable {
                    { 'K', "0" },
                    { 'M', "1" },
                    { 'X', "2" },
                    { 'N', "3" },
                    { 'G', "4" },
                    { 'V', "5" },
                    { 'P', "6" },
                    { 'Z', "7" },
                    { 'H', "8" },
                    { 'Q', "9" },
                };
            // Characters not in the table pass through unchanged, so hex letters survive into the
            // parsed string.
            foreach (Char c in password)
            {
                if (dictionaryToChangeCharacter.ContainsKey(c))
                    stringToParse += dictionaryToChangeCharacter[c];
                else
                    stringToParse += c;
            }
            key = Right(stringToParse, 1);

            if (int.TryParse(key, out int keyInInt) == false)
                return false;

            // Drops the key character. The first remaining character is copied unshifted.
            str = stringToParse.Remove(stringToParse.Length - 1);
            foreach (Char c in str)
            {
                if (hex.Length == 0)
                {
                    hex = c.ToString();
                }
                else
                {
                    if (char.IsNumber(c))
                        hex += Right((char.GetNumericValue(c) + 10 - (keyInInt)).ToString(), 1);
                    else
                        hex += c.ToString();
                }
            }
            // Left-padded to a fixed width so the field offsets hold for shorter codes. With
            // letters there are 15 characters: 5 for hours, 8 for number and 2 for cw. Without
            // letters there are 11 characters: 5, 4 and 2. Longer text keeps extra characters past
            // these offsets, and they are ignored.
            if (containsLetters)
            {
                hex = hex.PadLeft(15, '0');
                number = Convert.ToInt32(hex.Substring(5, 8), 16);
                cw = Convert.ToInt32(hex.Substring(13, 2), 16);
            }
            else
            {
                hex = hex.PadLeft(11, '0');
                number = Convert.ToInt32(hex.Substring(5, 4), 16);
                cw = Convert.ToInt32(hex.Substring(9, 2), 16);
            }

            hours = Convert.ToInt32(hex.Substring(0, 5), 16);
            return true;
        }

        /// <summary>
        /// Returns the last size characters, or the whole string when it is shorter than size.
        /// </summary>
        private static string Right(string value, int size)
        {
            size = value.Length < size ? value.Length : size;
            string result =value.Substring(value.Length - size);
            return result;
        }

    }
}
