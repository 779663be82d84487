using Step.Config;
using Step.Database.Controllers;
using System;
using System.Data.Entity;
using System.Timers;
using Step.Database.Migrations;
using System.Data.Entity.Migrations;
using System.Data;
using MySql.Data.Entity;
using Step.Model.DatabaseModels;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using Step.Utils;
using Step.Model;
using System.Net.NetworkInformation;
using System.Globalization;
using System.ServiceProcess;

namespace Step.Database
{
    // Set the connection to use in this project


    [DbConfigurationType(typeof(MySqlEFConfiguration))]
    public class DatabaseContext : DbContext
    {
        public static string CONNECTION_STRING = "Server = localhost; Database=step;Uid=root;Pwd=<db-password>;";

        public DbSet<UserModel> Users { get; set; }
        public DbSet<MachineModel> Machines { get; set; }
        public DbSet<MachineUserModel> MachinesUsers { get; set; }
        public DbSet<RoleModel> Roles { get; set; }
        public DbSet<FunctionAccessModel> FunctionsAccess { get; set; }
        public DbSet<SessionModel> Sessions { get; set; }
        public DbSet<FavoriteUserSoftkeyModel> FavoriteUserSoftkeys { get; set; }
        public DbSet<MaintenanceModel> Maintenances { get; set; }
        public DbSet<PerformedMaintenanceModel> PerformedMaintenances { get; set; }
        public DbSet<MaintenanceNoteModel> MaintenancesNotes { get; set; }
        public DbSet<MaintenanceFileModel> MaintenanceFiles { get; set; }

        public DbSet<DbNcFamilyModel> Families { get; set; }
        public DbSet<DbNcShankModel> Shanks { get; set; }
        public DbSet<DbNcToolModel> Tools { get; set; }
        public DbSet<DbNcMagazinePositionModel> MagazinePositions { get; set; }
        public DbSet<QueueItemsModel> Queue { get; set; }

        public DbSet<AlarmDescriptionsModel> AlarmDescriptions { get; set; }
        public DbSet<AlarmOccurrencesModel> AlarmOccurrences { get; set; }
        public DbSet<AlarmUserModel> AlarmUsers { get; set; }
        public DbSet<AlarmNoteModel> AlarmsNotes { get; set; }
        public DbSet<AlarmFileModel> AlarmFiles { get; set; }

        public DbSet<ExternalProgramModel> ExternalPrograms { get; set; }

        public DatabaseContext() : base(CONNECTION_STRING) { }

        public static DatabaseContext Create()
        {
            return new DatabaseContext();
        }

        /// <summary>
        /// Creazione / aggiornamento del database
        /// FindOrCreateMachineUniqueId va chiamato dopo che lo ServerConfig.NcConfig è stato inizializzato (da ServerConfig.LoadServerConfigFileIni)
        /// </summary>
        /// <returns></returns>
        public static bool SetUpDbConnectionAndDbConfig()
        {
            try
            {
                ServiceController databaseService = new ServiceController("MySQL");
                try
                {
                    TimeSpan timeout = TimeSpan.FromSeconds(Constants.DATABASE_PROCESS_TIMEOUT);
                    // Startup blocks here until the MySQL service reports Running or the timeout
                    // passes; a timeout is logged as "Database not started" and startup returns
                    // false before any migration is tried.
                    databaseService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                catch
                {
                    ExceptionManager.ManageError(Constants.ERROR_LEVEL.ERROR, "Database not started", false);
                    return false;
                }
                finally
                {
                    databaseService.Dispose();
                }

                // The initializer is switched off so Entity Framework never creates or alters the
                // schema by itself; schema changes come only from the migrator on the next line.
                System.Data.Entity.Database.SetInitializer<DatabaseContext>(null);
                DbMigrator dbMigrator = new DbMigrator(new Configuration());
                // Update runs only when pending migrations exist, so an up-to-date database costs
                // one history query and nothing else.
                // Entity Framework skips Seed when an automatic migration follows the explicit ones;
                // the second Update finds the model up to date and runs it.
                if (dbMigrator.GetPendingMigrations().Any())
                { dbMigrator.Update(); dbMigrator.Update(); }

                // This call must come after the database is migrated, because it reads and writes
                // the machines and users tables, and after the server ini file has been loaded,
                // because it reads ServerConfig.NcConfig.
                FindOrCreateMachineUniqueId(); //lascio l'inizializzazione della macchina qui perchè prima bisogna aver letto i dati di TaldarenConfigFile.ini

                using (MaintenancesController maintenancesController = new MaintenancesController())
                {
                    maintenancesController.CheckDifferencesFromDbAndXml();
                }
                using (FunctionsAccessController fnAccessController = new FunctionsAccessController())
                {
                    // Access rights are loaded only after the machine is identified and migrations
                    // are applied, so they are read from the current schema.
                    ServerConfig.FunctionsAccessConfig = fnAccessController.FindAll();
                    ServerConfig.AllFunctionalityDisabled = fnAccessController.FindAllFunctionsAndDisableAll();
                }
                using (QueueController queueController = new QueueController())
                {
                    queueController.ReadAndPopulateQueue();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ManageException(Constants.ERROR_LEVEL.ERROR, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Identifica (e crea se non esiste) il macchinario
        /// Le informazioni del macchinario vengono salvate in locale
        /// ServerConfig.NcConfig va inizializzato (da ServerConfig.LoadServerConfigFileIni)
        /// </summary>
        public static void FindOrCreateMachineUniqueId()
        {
            //Per sapere se una nuova installazione della macchina viene fatta sullo stesso hardware
            //bisogna controllare il machineUniqueId
            string machineUniqueId = ReadUniqueIdFromRegister(); //registro con chiave macchina (SOFTWARE/Taldaren/Active) del campo MachineUniqueId
            // The registry value is the first source of the id; a null or empty value falls back
            // to the local uniqueid.txt file so a reinstall on the same hardware keeps its id.
            if (machineUniqueId == null || machineUniqueId == "")
            {
                // The file path is relative, so it resolves against the process working directory.
                if (!File.Exists("uniqueid.txt"))
                {
                    machineUniqueId = Guid.NewGuid().ToString();
                    File.WriteAllText("uniqueid.txt", machineUniqueId);
                }
                else
                {
                    machineUniqueId = File.ReadAllText("uniqueid.txt"); /* FONDAMENTALE - mantieni stesso machine unique se presente */;
                    // An empty file is deleted and the method recurses once; on that second pass
                    // the file is absent, so a new GUID is generated and written, which ends the
                    // recursion.
                    if (machineUniqueId == null || machineUniqueId == "")
                    {
                        File.Delete("uniqueid.txt");
                        FindOrCreateMachineUniqueId();
                        return;
                    }
                }
                //se questo punto viene raggiunto dalla seconda condizione if il machineUniqueId è stato letto dal file di testo
                //questo punto viene raggiunto anche dalla prima condizione if -> non avendo trovato un machineUniqueId salvato nel registro sistema
                //ne viene creato uno nuovo
                WriteUniqueIdIntoRegister(machineUniqueId);
            }
            //si interrogando il db con il machineUniqueId si vede se è mai stato inserito un record per quello specifico macchinario
            //in caso positivo (001554) si leggono le informazioni
            //in caso negativo si crea un nuovo record
            //001555
            using (MachinesController machinesController = new MachinesController())
            {
                // A null result means this unique id has never been registered, so a new machine
                // row is created and the default accounts are seeded for it.
                ServerConfig.MachineConfig = machinesController.FindMachineByUniqueId(machineUniqueId);
                if (ServerConfig.MachineConfig == null)
                {
                    ServerConfig.MachineConfig = machinesController.Create(machineUniqueId);
                    using (UsersController usersController = new UsersController())
                    {
                        // The service and UT accounts always use the Italian culture, while the
                        // customer accounts further down use the language from the startup config.
                        usersController.CreateTaldarenDefaultUserIfNotExists(
                            ServerConfig.MachineConfig.MachineId, "taldaren.service", "<service-password>", "taldaren", "service", new CultureInfo(TaldarenLanguageCodeString.it.ToString()), Constants.ROLE_IDS.SERVICE
                        );
                        usersController.CreateTaldarenDefaultUserIfNotExists(
                            ServerConfig.MachineConfig.MachineId, "taldaren.ut", "<ut-password>", "taldaren", "ut", new CultureInfo(TaldarenLanguageCodeString.it.ToString()), Constants.ROLE_IDS.UT
                        );
                        usersController.CreateTaldarenDefaultUserIfNotExists(
                            ServerConfig.MachineConfig.MachineId, "admin", "admin", "customer", "admin", ServerConfig.ServerStartupConfig.Language, Constants.ROLE_IDS.ADMINISTRATOR
                        );
                        usersController.CreateTaldarenDefaultUserIfNotExists(
                            ServerConfig.MachineConfig.MachineId, "operator", "operator", "customer", "operator", ServerConfig.ServerStartupConfig.Language, Constants.ROLE_IDS.OPERATOR
                        );
                        usersController.CreateTaldarenDefaultUserIfNotExists(
                            ServerConfig.MachineConfig.MachineId, "maintainer", "maintainer", "customer", "maintainer", ServerConfig.ServerStartupConfig.Language, Constants.ROLE_IDS.MAINTAINER
                        );
                    }
                }
                else
                {
                    //001615
                    if (ServerConfig.MachineConfig.Model != ServerConfig.NcConfig.NcName) machinesController.UpdateMachineName(ServerConfig.MachineConfig.MachineId, ServerConfig.NcConfig.NcName);
                }
            }
        }

        private static void WriteUniqueIdIntoRegister(string uniqueId)
        {
            // Opening SOFTWARE with write access and using CreateSubKey needs rights to write
            // under HKEY_LOCAL_MACHINE; without them this throws and startup reports the error.
            using (RegistryKey rKeySoftware = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey rKeyTaldaren = rKeySoftware.CreateSubKey("Taldaren"))
            using (RegistryKey rKeyLocalMachine = rKeyTaldaren.CreateSubKey("Active"))
                rKeyLocalMachine.SetValue("MachineUniqueId", uniqueId);
        }

        private static string ReadUniqueIdFromRegister()
        {
            // CreateSubKey is used even for reading, so the Taldaren\Active key is created if
            // missing and the read then returns null instead of throwing.
            using (RegistryKey rKeySoftware = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey rKeyTaldaren = rKeySoftware.CreateSubKey("Taldaren"))
            using (RegistryKey rKeyLocalMachine = rKeyTaldaren.CreateSubKey("Active"))
                return (string)rKeyLocalMachine.GetValue("MachineUniqueId");
        }
    }
}
