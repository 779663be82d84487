/*
 * Reads, creates and deletes login sessions. Each controller instance owns one DatabaseContext and
 * releases it in Dispose, so an instance belongs in a using block. Sessions hang off a
 * machine-user link rather than off a user. For that reason, deleting by machine and user first
 * resolves the link through MachinesUsersController.
 */
using System.Linq;
using Step.Model.DatabaseModels;
using Step.Model;
using System.Collections.Generic;
using System;

namespace Step.Database.Controllers
{
    public class SessionsController : IDisposable
    {
        private DatabaseContext dbCtx;
        public SessionsController()
        {
            dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        public SessionModel FindSessionByToken(string token)
        {
            // Include loads each session's MachineUser together with it. The result is null when
            // no session carries the token.
            SessionModel session = dbCtx.Sessions.Include("MachineUser").Where(x => x.Token == token).FirstOrDefault();
            return session;
        }

        public List<MachineUserModel> FindMachineUserSession()
        {
            // Grouping runs in memory after AsEnumerable and keeps one entry per MachineUserId, so
            // a link with three sessions appears only once.
            List<MachineUserModel> machineUser = dbCtx.Sessions.Include("MachineUser").Select(x => x.MachineUser).AsEnumerable().GroupBy(x => x.MachineUserId).Select(x => x.FirstOrDefault()).ToList();
            return machineUser;
        }

        public void DeleteUserSessions(int machineUserId)
        {
            // When no session matches, RemoveRange removes nothing and SaveChanges has nothing to
            // write.
            dbCtx.Sessions.RemoveRange(dbCtx.Sessions.Where(x => x.MachineUserId == machineUserId));
            dbCtx.SaveChanges();
        }

        public void DeleteSessionsByUserAndMachineId(int machineId, int userId)
        {
            MachineUserModel machineUser = null;
            // The lookup uses its own controller, which is disposed before the sessions are
            // deleted through this one.
            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // Returns null when the user has no link to the machine, who then has no sessions.
                machineUser = machineController.FindByUserId(machineId, userId);
            }

            if (machineUser != null)
                DeleteUserSessions(machineUser.MachineUserId);
        }

        public void Create(int machineUserId, string token)
        {
            // FirstLogin records local server time.
            SessionModel session = new SessionModel() { MachineUserId = machineUserId, Token = token, FirstLogin = DateTime.Now };
            dbCtx.Sessions.Add(session);
            dbCtx.SaveChanges();
        }
    }
}
