/*
 * Configures Entity Framework 6 code-first migrations for DatabaseContext and seeds fixed
 * reference data after each migration run. The constructor sets how schema changes are applied and
 * which history rows belong to this context. Seed then upserts five roles and a set of function
 * access entries and commits them together. Role levels run from 10 to 150, and the function
 * access entries carry minimum read and write levels.
 */
namespace Step.Database.Migrations
{
    using System.Data.Entity.Migrations;

    

    public sealed class Configuration : DbMigrationsConfiguration<DatabaseContext>
    {
        public Configuration()
        {
            // Model changes that no explicit migration covers are applied automatically, so the
            // schema can move without a new migration class.
            AutomaticMigrationsEnabled = true;
            // Lets those automatic changes drop columns or tables even when rows would be lost,
            // instead of stopping the update.
            AutomaticMigrationDataLossAllowed = true;
            // Tags this context's rows in the migration history table; if it changes, earlier
            // migrations are no longer matched to this configuration.
            ContextKey = "Step.Database.DatabaseContext";
        }

        /// <summary>
        /// AddOrUpdate without an identifier expression matches each entity to an existing row by
        /// its primary key, updating that row or inserting a new one.
        /// </summary>
        protected override void Seed(DatabaseContext context)
        {
            //  This method will be called after migrating to the latest version.
            context.Roles.AddOrUpdate(new Model.DatabaseModels.RoleModel[] {
                new Model.DatabaseModels.RoleModel() { RoleId = 1, Level = 100, Name = "TALDAREN Service department"},
                new Model.DatabaseModels.RoleModel() { RoleId = 2, Level = 150, Name = "TALDAREN Tecnical department"},
                new Model.DatabaseModels.RoleModel() { RoleId = 3, Level = 30, Name = "Admin"},
                new Model.DatabaseModels.RoleModel() { RoleId = 4, Level = 20, Name = "Operator"},
                new Model.DatabaseModels.RoleModel() { RoleId = 5, Level = 10, Name = "Maintainer"},
              });




            // PlcId runs from 1 to 9 with one value per function, while the first three general
            // functions and every area entry share PlcId 0. The area entries use a WriteLevelMin
            // of 20 or 30, the same values as the Operator and Admin role levels.
            context.FunctionsAccess.AddOrUpdate(new Model.DatabaseModels.FunctionAccessModel[] {

                new Model.DatabaseModels.FunctionAccessModel() { Name = "general", Area = "general",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "userFunctions", Area = "general",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "ncData", Area = "general",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "alarmCmd", Area = "general",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 1},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "startupIcons", Area = "general",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 2},

                //under hood area
                new Model.DatabaseModels.FunctionAccessModel() { Name = "processCmd", Area = "underHood",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 3},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "ncSoftkeys", Area = "underHood",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 4},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "userSoftkeys", Area = "underHood",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId= 5},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "headsCmd", Area = "underHood",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 6},
                new Model.DatabaseModels.FunctionAccessModel() { Name = "axesSoftkeys", Area = "underHood",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId= 7},

                //tooling area
                new Model.DatabaseModels.FunctionAccessModel() { Name = "toolManager", Area = "tooling",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId= 8},

                //maintenance area
                new Model.DatabaseModels.FunctionAccessModel() { Name = "maintenance", Area = "maintenance",  Enabled= true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId= 9},

                new Model.DatabaseModels.FunctionAccessModel() {Name = "productionArea", Area = "general", Enabled = true, WriteLevelMin = 20, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "toolingArea", Area = "general", Enabled = true, WriteLevelMin = 20, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "reportArea", Area = "general", Enabled = true, WriteLevelMin = 30, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "alarmsArea", Area = "general", Enabled = true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "maintenanceArea", Area = "general", Enabled = true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "scadaArea", Area = "general", Enabled = true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "usersArea", Area = "general", Enabled = true, WriteLevelMin = 30, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "jobeditorArea", Area = "general", Enabled = true, WriteLevelMin = 20, ReadLevelMin = 1, PlcId = 0 },
                new Model.DatabaseModels.FunctionAccessModel() {Name = "utilitiesArea", Area = "general", Enabled = true, WriteLevelMin = 1, ReadLevelMin = 1, PlcId = 0 },
              });

           

            // Writes the role and function access upserts together in a single SaveChanges call.
            context.SaveChanges();

        }
    }
}
