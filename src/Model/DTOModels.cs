/*
 * Holds plain data shapes exchanged with the service's clients, plus enums that are stored as
 * numbers. The enum values are written out explicitly because entities persist them: ALARM_SOURCE
 * in the alarm tables' source columns, and QUEUE_ITEM_STATUS as the int in QueueItemsModel.Status.
 * Renumbering any of them would change the meaning of rows already saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Step.Model.Constants;

namespace Step.Model.DTOModels
{
    public class DTORoleModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
    }

    /// <summary>
    /// This is the user profile without the password or security stamp. Language is a CultureInfo
    /// here, while UserModel stores only its name.
    /// </summary>
    public class DTOUserModel
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public CultureInfo Language { get; set; }
        public bool IsLocal { get; set; }
        public string Email { get; set; }
        public string CmsConnectUserId { get; set; }
        /// <summary>
        /// The role is nested with its level, so a caller reads both from one object.
        /// </summary>
        public DTORoleModel Role { get; set; }
    }

    public class DTONewUserModel
    {
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class DTONewPasswordrModel
    {
        public string newPassword { get; set; }
    }

    /// <summary>
    /// FunctionAccessModel stores minimum read and write levels; this shape carries plain true or
    /// false flags instead.
    /// </summary>
    public class DTOFunctionAccessModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public bool Enabled { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
    }

    /// <summary>
    /// This is the same entry as DTOFunctionAccessModel, without the read and write flags.
    /// </summary>
    public class DTORuntimeFunctionalityModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public bool Enabled { get; set; }
    }

    public class DTOUserSoftKeyConfigModel
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public bool OperatorConfirmationNeeded { get; set; }
        public SOFTKEY_TYPE Type { get; set; }
        public Dictionary<int, string> SubKeys { get; set; }
    }

    /// <summary>
    /// Status is typed as the enum here, while QueueItemsModel stores it as an int.
    /// </summary>
    public class DTOQueueModel
    {
        public int Id { get; set; }
        public string AbsolutePath { get; set; }
        public string PartProgramName { get; set; }
        public int Reps { get; set; }
        public int RemainingReps { get; set; }
        public QUEUE_ITEM_STATUS Status { get; set; }
    }

    /// <summary>
    /// A message shown on the machine's panel.
    /// </summary>
    public class DTOMessageModel
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }
}

namespace Step.Model.Constants
{
    /// <summary>
    /// These numbers are stored in the source columns of the alarm occurrence, note and file
    /// tables.
    /// </summary>
    public enum ALARM_SOURCE
    {
        NC = 0,
        PLC = 1
    }

    public enum SOFTKEY_TYPE
    {
        Standard = 0,
        CustomFeedback = 1
    }

    /// <summary>
    /// These numbers are what QueueItemsModel.Status holds, so existing values must keep their
    /// numbers.
    /// </summary>
    public enum QUEUE_ITEM_STATUS
    {
        WAITING = 0,
        RUNNING = 1,
        DONE = 2,
        SETUP = 3
    }
}
