/*
 * Reads and writes the machine-user links, each of which carries a role, through a DatabaseContext
 * that each instance creates and releases in Dispose. Most lookups go through FindByUserId, which
 * eager-loads Role so that callers can read it without another query. Role checks use either fixed
 * role ids or the numeric role Level.
 */
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using System.Data.Entity;
using System.Linq;

namespace Step.Database.Controllers
{
    public class MachinesUsersController : System.IDisposable
    {

        private DatabaseContext dbCtx;
        public MachinesUsersController()
        {
            dbCtx = new DatabaseContext();
        }
        public void Dispose()
        {
            dbCtx.Dispose();
        }

        // MachineUser Methods
        public MachineUserModel FindByUserId(int machineId, int userId)
        {
            // Returns the first link that matches both ids, or null if the user is not linked to
            // the machine. Role is eager-loaded because callers read it directly.
            return dbCtx.MachinesUsers.Include(nameof(MachineUserModel.Role)).Where(x => x.MachineId == machineId && x.UserId == userId).FirstOrDefault();
        }

        public MachineUserModel FindByIdWithData(int id)
        {
            return dbCtx.MachinesUsers.Include(nameof(MachineUserModel.Role)).Include(nameof(MachineUserModel.Machine)).Include(nameof(MachineUserModel.User)).Where(x => x.MachineUserId == id).FirstOrDefault();
        }

        /// <summary>
        /// Inserts without checking for an existing link, so two calls for the same machine and
        /// user add two rows.
        /// </summary>
        public MachineUserModel Create(int machineId, int userId, int roleId)
        {
            var machineUser = new MachineUserModel()
            {
                MachineId = machineId,
                UserId = userId,
                RoleId = roleId
            };
            dbCtx.MachinesUsers.Add(machineUser);
            dbCtx.SaveChanges();
            return machineUser;
        }

        // Role methods

        public DTORoleModel GetUserRoleData(int machineId, int userId)
        {
            MachineUserModel user = dbCtx.MachinesUsers.Include(nameof(MachineUserModel.Role)).Where(x => x.MachineId == machineId && x.UserId == userId).FirstOrDefault();
            if (user is null)
            {
                return null;
            }

            RoleModel role = user.Role;

            return new  DTORoleModel
            {
                Id = role.RoleId,
                Name = role.Name,
                Level = role.Level
            };
        }

        public bool UserIsCmsAdmin(int machineId, int userId)
        {
            MachineUserModel muser = FindByUserId(machineId, userId);
            // A user who is not linked to the machine is not an admin.
            if (muser?.Role.RoleId == (int)Constants.ROLE_IDS.SERVICE || muser?.Role.RoleId == (int)Constants.ROLE_IDS.UT)
                return true;
            return false;
        }

        public bool RoleIsAdminOrHigher(int roleId)
        {
            // Loads every role into memory before filtering. An unknown id reaches the null check
            // and counts as not admin.
            var role = dbCtx.Roles.ToList().Where(X => X.RoleId == roleId).FirstOrDefault() ;
            if(role is null)
                return false;
            // The threshold is inclusive: a role at level 30 passes and one at level 29 does not.
            return role.Level >= 30;
        }

        public int CompareUsersRole(int firstUserId, int secondUserId , int machineId)
        {
            // Both users must be linked to the machine, because a null from FindByUserId is
            // dereferenced below.
            MachineUserModel firstUser = FindByUserId(machineId , firstUserId);
            MachineUserModel secondUser = FindByUserId(machineId , secondUserId);
            // Returns 1, 0 or -1 like a comparer: a first-user level of 50 against a second-user
            // level of 20 gives 1.
            if(firstUser.Role.Level == secondUser.Role.Level)
            {
                return 0;
            }
            else if (firstUser.Role.Level > secondUser.Role.Level)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Level is left out of the DTOs. A role at level 99 is listed and one at level 100 is not.
        /// </summary>
        public System.Collections.Generic.List<DTORoleModel> GetRolesList()
        {
                // do not send the cms admin role to operator
                    var roles = dbCtx.Roles.Where(X => X.Level < 100).Select(x => new DTORoleModel
                    {
                        Id = x.RoleId,
                        Name = x.Name
                    }).ToList();

            return roles;
        }

        public void UpdateUserRole(int machineId, int userId, int roleId)
        {
            MachineUserModel user = FindByUserId(machineId, userId);
            // A user with no link is ignored silently and no row is created.
            if (user is null)
            {
                return;
            }

            user.RoleId = roleId;
            // Saves the change because the link was loaded through this same context and is still
            // tracked.
            dbCtx.SaveChanges();
        }

        public RoleModel GetUserRole(int machineId, int userId)
        {
            MachineUserModel user = FindByUserId(machineId, userId);
            if (user != null)
            {
                return user.Role;
            }
            return null;
        }
    }
}
