using System;
using System.Collections.Generic;
using System.Linq;
using Step.Database;

namespace Step.Utils
{
    public static class SupportFunctions
    {
        /// <summary>
        /// Converts a counter in seconds into the given unit.
        /// </summary>
        public static double ConvertInUmeas(int seconds, Constants.MAINTENANCE_UNIT_OF_MEASURE unit)
        {
            switch (unit)
            {
                case Constants.MAINTENANCE_UNIT_OF_MEASURE.MINUTES: return seconds / 60.0;
                case Constants.MAINTENANCE_UNIT_OF_MEASURE.HOURS: return seconds / 3600.0;
                default: return seconds;
            }
        }

        /// <summary>
        /// The number of a machine number such as "1234" or "AB1234": its digits, and whether
        /// letters stand beside them.
        /// </summary>
        public static void ConvertStringMachineNumberIntoNumber(string machineNumber, out bool containsLetters, out int number)
        {
            machineNumber = machineNumber ?? "";
            containsLetters = machineNumber.Any(char.IsLetter);
            int.TryParse(new string(machineNumber.Where(char.IsDigit).ToArray()), out number);
        }

        /// <summary>
        /// Copies the public properties of source onto the properties of target that have the
        /// same name and type; the others are left as they are.
        /// </summary>
        public static void CopyProperties(this object source, object target)
        {
            foreach (var sourceProperty in source.GetType().GetProperties().Where(p => p.CanRead))
            {
                var targetProperty = target.GetType().GetProperty(sourceProperty.Name);
                if (targetProperty != null && targetProperty.CanWrite && targetProperty.PropertyType == sourceProperty.PropertyType)
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
            }
        }

        /// <summary>
        /// The lowest id from 1 up that is not in ids.
        /// </summary>
        public static short GetFirstFreeId(this List<short> ids)
        {
            short id = 1;
            while (ids.Contains(id))
                id++;
            return id;
        }
    }
}
