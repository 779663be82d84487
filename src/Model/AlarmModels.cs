/*
 * Defines the request and response shapes for alarm history and alarm notes, with explicit casts
 * that build them from the stored entities. The alarm's description text and the note author come
 * from navigation properties, so those fields depend on the related row being present when the
 * cast runs.
 */
using System;
using Step.Model.Constants;
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels.AlarmModels
{
    public class DTOAlarmHistoricModel
    {
        public int Id { get; set; }
        public int AlarmId { get; set; }
        public ALARM_SOURCE Source { get; set; }
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// The stored description of an NC alarm, null for a PLC one.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Id is the key of this one occurrence; AlarmId is the alarm's own number, which many
        /// occurrences can share.
        /// </summary>
        public static explicit operator DTOAlarmHistoricModel(AlarmOccurrencesModel alarm)
        {
            return new DTOAlarmHistoricModel
            {
                Id = alarm.AlarmOccurrenceId,
                AlarmId = alarm.AlarmId,
                Source = alarm.Source,
                TimeStamp = alarm.TimeStamp,
                Description = alarm.AlarmDescription?.Title
            };
        }
    }

    public class DTOAlarmsData
    {
        public int Pages { get; set; }
        public DateTime FirstDate { get; set; }
    }

    public class DTONewAlarmNoteModel
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Has the same shape as DTOMaintenanceNoteModel, but it is built from AlarmNoteModel through
    /// an explicit cast.
    /// </summary>
    public class DTOAlarmNoteModel
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public DTOMessageUserModel User { get; set; }

        /// <summary>
        /// The user goes through DTOMessageUserModel's cast, which maps a null User to null. A note
        /// whose user is absent still converts.
        /// </summary>
        public static explicit operator DTOAlarmNoteModel(AlarmNoteModel note)
        {
            return new DTOAlarmNoteModel
            {
                Id = note.NoteId,
                DateTime = note.DateTime,
                Message = note.Message,
                User = (DTOMessageUserModel)note.User
            };
        }
    }
}
