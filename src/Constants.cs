namespace Step.Database
{
    public static class Constants
    {
        /// <summary>
        /// Seconds the start waits for the database service.
        /// </summary>
        public const int DATABASE_PROCESS_TIMEOUT = 60;

        public enum ERROR_LEVEL
        {
            ERROR
        }

        /// <summary>
        /// Ids of the roles that Migrations.Configuration seeds.
        /// </summary>
        public enum ROLE_IDS
        {
            SERVICE = 1,
            UT = 2,
            ADMINISTRATOR = 3,
            OPERATOR = 4,
            MAINTAINER = 5
        }

        public enum MAINTENANCE_TYPE
        {
            INFORMATIVA,
            ALLARME
        }

        /// <summary>
        /// Unit of a maintenance's interval; the counters are kept in seconds.
        /// </summary>
        public enum MAINTENANCE_UNIT_OF_MEASURE
        {
            SECONDS,
            MINUTES,
            HOURS
        }
    }
}
