using System;
using System.Collections.Generic;
using System.Globalization;
using Step.Model.Constants;

namespace Step.Model.ConfigModels
{
    public class NcConfigModel
    {
        public string NcName { get; set; }
    }

    public class ServerStartupConfigModel
    {
        /// <summary>
        /// Language of the customer's default accounts.
        /// </summary>
        public CultureInfo Language { get; set; }
        /// <summary>
        /// Once the alarm history holds this many rows, CleanTable deletes AlarmToDelete of them.
        /// </summary>
        public int MaxAlarmsRows { get; set; }
        public int AlarmToDelete { get; set; }
    }

    /// <summary>
    /// A maintenance of the machine's configuration.
    /// </summary>
    public class MaintenanceConfigModel
    {
        public int Id { get; set; }
        public double Deadline { get; set; }
        public TimeSpan Intervall { get; set; }
        /// <summary>
        /// Name of a Constants.MAINTENANCE_TYPE value.
        /// </summary>
        public string Type { get; set; }
        public int CouterId { get; set; }
        /// <summary>
        /// Name of a Constants.MAINTENANCE_UNIT_OF_MEASURE value.
        /// </summary>
        public string UnitOfMeasure { get; set; }
    }

    public class SoftKeyConfigModel
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public bool OperatorConfirmationNeeded { get; set; }
        public SOFTKEY_TYPE Type { get; set; }
        public List<SubKeysModel> SubKeys { get; set; }
    }

    public class SubKeysModel
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }
}
