/*
 * Fills the static connection string and server configuration, runs the database setup, and only
 * if setup reports success looks up the admin by username and password and prints that user's
 * profile. It returns 0 when everything works and 1 when setup or login fails.
 */
using System;
using System.Globalization;
using Step.Config;
using Step.Database;
using Step.Database.Controllers;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;

namespace Example
{
    /// <summary>
    /// Plays the service that calls the library: fills the configuration, starts the database and
    /// logs the seeded admin in.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // The environment variable takes precedence; without it, a local default connection
            // string is used.
            DatabaseContext.CONNECTION_STRING = Environment.GetEnvironmentVariable("STEP_CONNECTION_STRING")
                ?? "Server=localhost;Database=step;Uid=root;Pwd=root;";
            ServerConfig.NcConfig.NcName = "Example machine";
            ServerConfig.ServerStartupConfig.Language = new CultureInfo("en");
            ServerConfig.ServerStartupConfig.MaxAlarmsRows = 10000;
            ServerConfig.ServerStartupConfig.AlarmToDelete = 1000;

            // All the settings above are assigned before this call. A false result ends the
            // program with exit code 1 before any controller is created.
            if (!DatabaseContext.SetUpDbConnectionAndDbConfig())
            {
                Console.WriteLine("The start failed");
                return 1;
            }
            // The using block disposes the controller on every path out of it, including the early
            // return.
            using (UsersController users = new UsersController())
            {
                UserModel admin = users.FindByUsernameAndPassword("admin", "admin");
                // A null user means no account matched the username and password; the program then
                // exits with 1.
                if (admin == null)
                {
                    Console.WriteLine("The admin cannot log in");
                    return 1;
                }
                // GetUserInfo takes the numeric id of the matched row, not the username.
                DTOUserModel info = users.GetUserInfo(admin.UserId);
                Console.WriteLine("Machine {0}: {1} ({2} {3}), role {4} (level {5}), language {6}",
                    ServerConfig.MachineConfig.Model, info.Username, info.FirstName, info.LastName, info.Role.Name, info.Role.Level, info.Language);
            }
            return 0;
        }
    }
}
