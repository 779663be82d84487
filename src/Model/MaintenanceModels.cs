/*
 * Defines the request shapes for creating and updating maintenances, recording one as performed,
 * and adding notes, plus the cast that turns a stored maintenance note into its response shape. A
 * new maintenance carries every update field through inheritance.
 */
using System;
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels.MaintenanceModels
{
    public class DTOUpdateMaintenanceModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public double Interval { get; set; }
        public double Deadline { get; set; }
        /// <summary>
        /// Not nullable here, while MaintenanceModel.UnitOfMeasure may be null.
        /// </summary>
        public Step.Database.Constants.MAINTENANCE_UNIT_OF_MEASURE UnitOfMeasure { get; set; }
    }

    /// <summary>
    /// A new maintenance also chooses its type, which an update leaves as it is.
    /// </summary>
    public class DTONewMaintenanceModel : DTOUpdateMaintenanceModel
    {
        public Step.Database.Constants.MAINTENANCE_TYPE Type { get; set; }
    }

    public class DTOPerformModel
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// Counter in the maintenance's unit of measure.
        /// </summary>
        public uint Countervalue { get; set; }
        public int ControlWord { get; set; }
        /// <summary>
        /// A string here, while PerformedMaintenanceModel keeps the maintainer as an int id.
        /// </summary>
        public string User { get; set; }
    }

    public class DTONewMaintenanceNoteModel
    {
        public string Message { get; set; }
    }

    public class DTOMaintenanceNoteModel
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public DTOMessageUserModel User { get; set; }

        /// <summary>
        /// Unlike the alarm note's explicit cast, this one is implicit, so assigning a
        /// MaintenanceNoteModel converts it. A null User gives a null User, but a null note throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator DTOMaintenanceNoteModel(MaintenanceNoteModel note)
        {
            return new DTOMaintenanceNoteModel
            {
                Id = note.Id,
                DateTime = note.DateTime,
                Message = note.Message,
                User = (DTOMessageUserModel)note.User
            };
        }
    }
}
