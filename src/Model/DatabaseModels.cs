/*
 * Defines the Entity Framework entities mapped to database tables by attributes: each class names
 * its table and each property its column, along with length limits, required flags, keys and
 * foreign keys. Users reach machines through machine_user, which carries the role, and sessions
 * hang off that link. Maintenances collect performed runs, notes and files. Tools belong to
 * families and optionally to shanks, and shanks sit in magazine positions. Alarm occurrences link
 * to descriptions and to users. Where DatabaseGeneratedOption.None appears, the key values come
 * from the code, not from the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using Newtonsoft.Json;
using Step.Model.Constants;

namespace Step.Model.DatabaseModels
{
    /// <summary>
    /// Password and SecurityStamp live only here; DTOUserModel leaves both out.
    /// </summary>
    [Table("user")]
    public class UserModel
    {
        [Key, Column("id")]
        public int UserId { get; set; }
        [Column("username"), MaxLength(128)]
        public string Username { get; set; }
        [Column("password"), MaxLength(128)]
        public string Password { get; set; }
        [Column("first_name"), MaxLength(128)]
        public string FirstName { get; set; }
        /// <summary>
        /// LastName is the only required name column; username and first name may be null.
        /// </summary>
        [Column("surname"), MaxLength(128), Required]
        public string LastName { get; set; }
        [Column("security_stamp"), MaxLength(128)]
        public string SecurityStamp { get; set; }
        [Column("email")]
        public string Email { get; set; }
        [Column("is_local")]
        public bool IsLocal { get; set; }
        [Column("connect_user_id")]
        public string CmsConnectUserId { get; set; }
        [Column("deleted")]
        public bool Deleted { get; set; }
        /// <summary>
        /// The database keeps the culture's name; Language is the culture the code works with.
        /// </summary>
        [Column("language"), MaxLength(16)]
        public string LanguageName { get; set; }
        /// <summary>
        /// NotMapped keeps this property out of the table, so only LanguageName is stored. For
        /// example, assigning new CultureInfo("en") stores "en".
        /// </summary>
        [NotMapped]
        public CultureInfo Language
        {
            // Each read builds a new CultureInfo. A null or empty name gives null, and a name that
            // is not a known culture makes the constructor throw CultureNotFoundException.
            get { return string.IsNullOrEmpty(LanguageName) ? null : new CultureInfo(LanguageName); }
            set { LanguageName = value?.Name; }
        }
    }

    [Table("machine")]
    public class MachineModel
    {
        [Key, Column("id")]
        public int MachineId { get; set; }
        /// <summary>
        /// The property Model is stored in the column named name.
        /// </summary>
        [Column("name"), MaxLength(128), Required]
        public string Model { get; set; }
        [Column("unique_id"), MaxLength(128)]
        public string UniqueId { get; set; }
    }

    [Table("role")]
    public class RoleModel
    {
        [Key, Column("id")]
        public int RoleId { get; set; }
        [Column("name"), MaxLength(128), Required]
        public string Name { get; set; }
        [Column("level")]
        public int Level { get; set; }
    }

    /// <summary>
    /// Links one user to one machine and records the user's role there.
    /// </summary>
    [Table("machine_user")]
    public class MachineUserModel
    {
        [Key, Column("id")]
        public int MachineUserId { get; set; }
        /// <summary>
        /// The unique index unique_machine_user covers machine_id then user_id, so a user has at
        /// most one row, and therefore one role, per machine.
        /// </summary>
        [Column("machine_id"), Index("unique_machine_user", 1, IsUnique = true)]
        public int MachineId { get; set; }
        [Column("user_id"), Index("unique_machine_user", 2, IsUnique = true)]
        public int UserId { get; set; }
        [Column("role_id")]
        public int RoleId { get; set; }
        /// <summary>
        /// The navigations are virtual, which lets EF6 load them lazily through proxies when lazy
        /// loading is enabled.
        /// </summary>
        [ForeignKey(nameof(MachineId))]
        public virtual MachineModel Machine { get; set; }
        [ForeignKey(nameof(UserId))]
        public virtual UserModel User { get; set; }
        [ForeignKey(nameof(RoleId))]
        public virtual RoleModel Role { get; set; }
    }

    [Table("function_access")]
    public class FunctionAccessModel
    {
        [Key, Column("id")]
        public int FunctionAccessId { get; set; }
        [Column("name"), MaxLength(128), Required]
        public string Name { get; set; }
        [Column("area"), MaxLength(128)]
        public string Area { get; set; }
        [Column("enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// The minimum levels are kept as two separate ints, one for reading and one for writing.
        /// </summary>
        [Column("read_level_min")]
        public int ReadLevelMin { get; set; }
        [Column("write_level_min")]
        public int WriteLevelMin { get; set; }
        /// <summary>
        /// Entry of the function on the machine controller: 0 while not configured, -1 for none.
        /// </summary>
        [Column("plc_id")]
        public int PlcId { get; set; }
    }

    /// <summary>
    /// A login session belongs to a machine-user link, not directly to a user.
    /// </summary>
    [Table("session")]
    public class SessionModel
    {
        [Key, Column("id")]
        public int SessionId { get; set; }
        [Column("machine_user_id")]
        public int MachineUserId { get; set; }
        [Column("token"), MaxLength(512)]
        public string Token { get; set; }
        /// <summary>
        /// FirstLogin is stored in the column created_at.
        /// </summary>
        [Column("created_at")]
        public DateTime FirstLogin { get; set; }
        [ForeignKey(nameof(MachineUserId))]
        public virtual MachineUserModel MachineUser { get; set; }
    }

    /// <summary>
    /// The composite key of softkey and user, both supplied by the code, lets a user mark a given
    /// softkey only once.
    /// </summary>
    [Table("favorite_user_softkey")]
    public class FavoriteUserSoftkeyModel
    {
        [Key, Column("user_softkey_id", Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SoftkeyId { get; set; }
        [Key, Column("user_id", Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int UserId { get; set; }
    }

    [Table("maintenance")]
    public class MaintenanceModel
    {
        /// <summary>
        /// The id is not generated by the database, so the caller supplies it.
        /// </summary>
        [Key, Column("id"), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int MaintenanceId { get; set; }
        [Column("title"), MaxLength(128)]
        public string Title { get; set; }
        [Column("description"), MaxLength(1024)]
        public string Description { get; set; }
        [Column("created_at")]
        public DateTime CreationDate { get; set; }
        [Column("counter_id")]
        public int CounterId { get; set; }
        /// <summary>
        /// Minutes between two maintenances.
        /// </summary>
        [Column("maintainance_time")]
        public double Interval { get; set; }
        [Column("deadline")]
        public double Deadline { get; set; }
        [Column("type")]
        public Step.Database.Constants.MAINTENANCE_TYPE Type { get; set; }
        /// <summary>
        /// This is nullable, unlike the unit in DTOUpdateMaintenanceModel, so stored rows may lack
        /// a unit.
        /// </summary>
        [Column("unit_of_measure")]
        public Step.Database.Constants.MAINTENANCE_UNIT_OF_MEASURE? UnitOfMeasure { get; set; }
        /// <summary>
        /// Null for the maintenances of the configuration, the creator for the users' own.
        /// </summary>
        [Column("user_id")]
        public int? UserId { get; set; }
        /// <summary>
        /// Null until a first expiration has been recorded.
        /// </summary>
        [Column("last_expiration_date")]
        public DateTime? LastExpirationDate { get; set; }
    }

    /// <summary>
    /// Records one execution of a maintenance by a maintainer.
    /// </summary>
    [Table("performed_maintenance")]
    public class PerformedMaintenanceModel
    {
        [Key, Column("id")]
        public int Id { get; set; }
        [Column("time")]
        public DateTime Date { get; set; }
        /// <summary>
        /// Counter reading in seconds.
        /// </summary>
        [Column("counter_value")]
        public int CounterValue { get; set; }
        [Column("control_word")]
        public int ControlWord { get; set; }
        [Column("maintainers_id")]
        public int MaintainerId { get; set; }
        /// <summary>
        /// The column for the maintenance's id is named maintenance.
        /// </summary>
        [Column("maintenance")]
        public int MaintenanceId { get; set; }
        [ForeignKey(nameof(MaintainerId))]
        public virtual UserModel Maintainer { get; set; }
        [ForeignKey(nameof(MaintenanceId))]
        public virtual MaintenanceModel Maintenance { get; set; }
    }

    [Table("maintenance_note")]
    public class MaintenanceNoteModel
    {
        [Key, Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// A note is required and holds at most 128 characters.
        /// </summary>
        [Column("note"), MaxLength(128), Required]
        public string Message { get; set; }
        [Column("created_at")]
        public DateTime DateTime { get; set; }
        [Column("maintenance_id")]
        public int MaintenanceId { get; set; }
        [Column("user_id")]
        public int UserId { get; set; }
        [ForeignKey(nameof(MaintenanceId))]
        public virtual MaintenanceModel Maintenance { get; set; }
        [ForeignKey(nameof(UserId))]
        public virtual UserModel User { get; set; }
    }

    [Table("maintenance_file")]
    public class MaintenanceFileModel
    {
        [Key, Column("id")]
        public int AttachmentId { get; set; }
        /// <summary>
        /// FileName is the name shown to users; LocalFileName, stored as physical_path, is where
        /// the file is kept. Both are limited to 128 characters.
        /// </summary>
        [Column("file_name"), MaxLength(128), Required]
        public string FileName { get; set; }
        [Column("physical_path"), MaxLength(128), Required]
        public string LocalFileName { get; set; }
        [Column("maintenance_id")]
        public int MaintenanceId { get; set; }
        [Column("user_id")]
        public int UserId { get; set; }
        [ForeignKey(nameof(MaintenanceId))]
        public virtual MaintenanceModel Maintenance { get; set; }
        [ForeignKey(nameof(UserId))]
        public virtual UserModel User { get; set; }
    }

    /// <summary>
    /// The tool table travels between machines as JSON of flat lists (DTOExportToolTableModel),
    /// so its navigations stay out of it.
    /// </summary>
    [Table("family")]
    public class DbNcFamilyModel
    {
        /// <summary>
        /// FamilyId is a short supplied by the caller.
        /// </summary>
        [Key, Column("id"), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short FamilyId { get; set; }
        [Column("name"), MaxLength(128), Required]
        public string Name { get; set; }
        [Column("right_size")]
        public int RightSize { get; set; }
        [Column("left_size")]
        public int LeftSize { get; set; }
        /// <summary>
        /// Holds eight cooling flags packed by Bits.ToInt, where flag i is bit i. For example,
        /// flags true, false, true are stored as 5.
        /// </summary>
        [Column("cooling")]
        public byte CoolingByte { get; set; }
        [JsonIgnore]
        public virtual ICollection<DbNcToolModel> Tools { get; set; }
    }

    [Table("tool")]
    public class DbNcToolModel
    {
        /// <summary>
        /// ToolId is a short supplied by the caller.
        /// </summary>
        [Key, Column("id"), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ToolId { get; set; }
        [Column("family_id")]
        public short FamilyId { get; set; }
        /// <summary>
        /// Null when the tool is not mounted on any shank.
        /// </summary>
        [Column("shank_id")]
        public short? ShankId { get; set; }
        /// <summary>
        /// Holds up to 16 status flags packed as bits by Bits.ToInt; DTONcToolModel unpacks only
        /// those 16.
        /// </summary>
        [Column("status")]
        public int Status { get; set; }
        [Column("offset_id1")]
        public short OffsetId1 { get; set; }
        [Column("offset_id2")]
        public short OffsetId2 { get; set; }
        [Column("offset_id3")]
        public short OffsetId3 { get; set; }
        [JsonIgnore]
        [ForeignKey(nameof(FamilyId))]
        public virtual DbNcFamilyModel Family { get; set; }
        [JsonIgnore]
        [ForeignKey(nameof(ShankId))]
        public virtual DbNcShankModel Shank { get; set; }
    }

    [Table("shank")]
    public class DbNcShankModel
    {
        [Key, Column("id"), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ShankId { get; set; }
        /// <summary>
        /// Current place: null while the shank is in no magazine.
        /// </summary>
        [Column("magazine_id")]
        public byte? MagazineId { get; set; }
        [Column("position_id")]
        public int? PositionId { get; set; }
        /// <summary>
        /// Home place, kept while the shank is away from it.
        /// </summary>
        [Column("origin_magazine_id")]
        public byte? OriginMagazineId { get; set; }
        [Column("origin_position_id")]
        public int? OriginPositionId { get; set; }
        /// <summary>
        /// Stored as a signed int, while the client shapes use uint?.
        /// </summary>
        [Column("balluf")]
        public int? Balluf { get; set; }
        [Column("magazine_position_type")]
        public int MagazinePositionType { get; set; }
        /// <summary>
        /// The two names joined by a comma form a composite key that must follow
        /// DbNcMagazinePositionModel's key order: magazine_id first, then position_id. If either
        /// part is null, the shank has no position.
        /// </summary>
        [JsonIgnore]
        [ForeignKey(nameof(MagazineId) + "," + nameof(PositionId))]
        public virtual DbNcMagazinePositionModel MagazinePosition { get; set; }
        /// <summary>
        /// This is the other side of DbNcToolModel.Shank: the tools whose ShankId points here.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<DbNcToolModel> Tools { get; set; }
    }

    [Table("magazine_position")]
    public class DbNcMagazinePositionModel
    {
        /// <summary>
        /// Magazine and position together identify a place, so position numbers repeat across
        /// magazines.
        /// </summary>
        [Key, Column("magazine_id", Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public byte MagazineId { get; set; }
        [Key, Column("position_id", Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int PositionId { get; set; }
        [Column("type")]
        public int Type { get; set; }
        [Column("disabled")]
        public bool Disabled { get; set; }
    }

    [Table("queue")]
    public class QueueItemsModel
    {
        /// <summary>
        /// The key is the id and the process together, both set by the code, so the same id may
        /// appear once per process.
        /// </summary>
        [Key, Column("id", Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        [Key, Column("process", Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Process { get; set; }
        [Column("absolute_path"), MaxLength(512)]
        public string AbsolutePath { get; set; }
        [Column("part_program_name"), MaxLength(256)]
        public string PartProgramName { get; set; }
        [Column("reps")]
        public int Reps { get; set; }
        [Column("remaining_reps")]
        public int RemainingReps { get; set; }
        /// <summary>
        /// A QUEUE_ITEM_STATUS value.
        /// </summary>
        [Column("status")]
        public int Status { get; set; }
    }

    [Table("alarm_description")]
    public class AlarmDescriptionsModel
    {
        [Key, Column("id"), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int AlarmId { get; set; }
        /// <summary>
        /// The property Title maps to the column description and is limited to 1024 characters.
        /// </summary>
        [Column("description"), MaxLength(1024), Required]
        public string Title { get; set; }
    }

    [Table("alarm_occurrence")]
    public class AlarmOccurrencesModel
    {
        [Key, Column("id")]
        public int AlarmOccurrenceId { get; set; }
        [Column("alarm_id")]
        public int AlarmId { get; set; }
        /// <summary>
        /// Set for NC alarms only; PLC alarms are described by the caller's messages.
        /// </summary>
        [Column("alarm_description_id")]
        public int? AlarmDescriptionId { get; set; }
        [Column("source")]
        public ALARM_SOURCE Source { get; set; }
        [Column("created_at")]
        public DateTime TimeStamp { get; set; }
        [ForeignKey(nameof(AlarmDescriptionId))]
        public virtual AlarmDescriptionsModel AlarmDescription { get; set; }
        /// <summary>
        /// This collection has no foreign key attribute of its own; it is filled from
        /// AlarmUserModel rows through their AlarmOccurrence navigation.
        /// </summary>
        public virtual ICollection<AlarmUserModel> Users { get; set; }
    }

    [Table("alarm_user")]
    public class AlarmUserModel
    {
        /// <summary>
        /// One row per user and occurrence. The column name alarm_occurence_id is spelled as it is
        /// in the table.
        /// </summary>
        [Key, Column("user_id", Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int UserId { get; set; }
        [Key, Column("alarm_occurence_id", Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int AlarmOccurrenceId { get; set; }
        [ForeignKey(nameof(AlarmOccurrenceId))]
        public virtual AlarmOccurrencesModel AlarmOccurrence { get; set; }
        [ForeignKey(nameof(UserId))]
        public virtual UserModel User { get; set; }
    }

    /// <summary>
    /// A note attaches to an alarm number and its source, not to a single occurrence, so it applies
    /// to every occurrence of that alarm.
    /// </summary>
    [Table("alarm_note")]
    public class AlarmNoteModel
    {
        [Key, Column("id")]
        public int NoteId { get; set; }
        /// <summary>
        /// The limit for a note here is 156 characters, not the 128 used for maintenance notes.
        /// </summary>
        [Column("note"), MaxLength(156), Required]
        public string Message { get; set; }
        [Column("alarm_id")]
        public int AlarmId { get; set; }
        [Column("source")]
        public ALARM_SOURCE Source { get; set; }
        [Column("created_at")]
        public DateTime DateTime { get; set; }
        [Column("user_id")]
        public int UserId { get; set; }
        [ForeignKey(nameof(UserId))]
        public virtual UserModel User { get; set; }
    }

    /// <summary>
    /// Like notes, files are keyed by alarm number and source rather than by occurrence.
    /// </summary>
    [Table("alarm_file")]
    public class AlarmFileModel
    {
        [Key, Column("id")]
        public int AttachmentId { get; set; }
        [Column("file_name"), MaxLength(128), Required]
        public string FileName { get; set; }
        [Column("physical_path"), MaxLength(128), Required]
        public string LocalFileName { get; set; }
        [Column("alarm_id")]
        public int AlarmId { get; set; }
        [Column("source")]
        public ALARM_SOURCE Source { get; set; }
        [Column("user_id")]
        public int UserId { get; set; }
        [ForeignKey(nameof(UserId))]
        public virtual UserModel User { get; set; }
    }

    [Table("external_program")]
    public class ExternalProgramModel
    {
        [Key, Column("id")]
        public int Id { get; set; }
        [Column("path")]
        public string Path { get; set; }
        [Column("in_main_menu_bar")]
        public bool InMainMenuBar { get; set; }
    }

    /// <summary>
    /// A slim view of a user, shared by alarm and maintenance notes, that never carries the
    /// password.
    /// </summary>
    public class DTOMessageUserModel
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }

        public static explicit operator DTOMessageUserModel(UserModel user)
        {
            // A null user gives a null result instead of throwing, so notes whose User is absent
            // still convert.
            return user == null ? null : new DTOMessageUserModel { Id = user.UserId, FirstName = user.FirstName, LastName = user.LastName, Username = user.Username };
        }
    }
}
