/*
 * Manages user accounts and their link to the configured machine, using a DatabaseContext and
 * MachinesUsersController. Passwords are stored only as Crypto.HashPassword hashes and are checked
 * with VerifyHashedPassword. Deletion only sets a Deleted flag. Deleted users stay in the table
 * and are skipped by GetUserList, GetMessageUserList, FindNotDeletedByUsername and the password
 * check. CreateCMSConnectUser can revive them. Roles come from the machine-user link for
 * ServerConfig.MachineConfig.MachineId, and the user lists drop any role whose Level is 100 or
 * more.
 */
using Step.Config;
using Step.Model;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using System.Collections.Generic;
using System.Linq;
using System.Web.Helpers;
using System;
using System.Globalization;

namespace Step.Database.Controllers
{
    public class UsersController : IDisposable
    {
        private DatabaseContext dbCtx;
        public UsersController()
        {
            dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        public DTOUserModel Create(string username, string password, string firstName, string lastName, CultureInfo language)
        {
            UserModel newUser = CreateUserModel(username, password, firstName, lastName, language);
            dbCtx.Users.Add(newUser);
            // SaveChanges runs before the link is created because the link uses newUser.UserId,
            // which is read from the saved entity.
            dbCtx.SaveChanges();

            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // Every user created through this method gets the ADMINISTRATOR role on the
                // configured machine.
                machineController.Create(ServerConfig.MachineConfig.MachineId, newUser.UserId, (int)Constants.ROLE_IDS.ADMINISTRATOR);
            }

            // Can return null if the role link cannot be read back; see GetUserInfo.
            return GetUserInfo(newUser.UserId);
        }

        public static UserModel CreateUserModel(int id, string username, string password, string firstName, string lastName, CultureInfo language)
        {
            // SecurityStamp gets a fresh GUID on every call. Email and CmsConnectUserId start
            // empty and IsLocal starts true, and CreateCMSConnectUser overrides all three.
            return new UserModel()
            {
                UserId = id,
                Username = username,
                Password = Crypto.HashPassword(password),
                FirstName = firstName,
                LastName = lastName,
                SecurityStamp = Guid.NewGuid().ToString(),
                Language = language,
                Email = "",
                IsLocal = true,
                CmsConnectUserId = ""
            };
        }

        public static UserModel CreateUserModel(string username, string password, string firstName, string lastName, CultureInfo language)
        {
            // Passes id 0 for rows that are new to the context.
            return CreateUserModel(0, username, password, firstName, lastName, language);
        }

        public bool CreateCMSConnectUser(string username, string password, string firstName, string lastName, CultureInfo language, string email, string connectUserId, bool isAdmin)
        {
            // First check if user already exists
            UserModel newUser = FindByUsername(username);
            // An existing username, whether deleted or not, is only revived. Its name, password,
            // email and role stay as they are, and true is returned without creating a machine
            // link.
            if (newUser != null) // found
            {
                // Unmark deleted flag
                newUser.Deleted = false;
                dbCtx.SaveChanges();
                return true;
            }
            newUser = CreateUserModel(username, password, firstName, lastName, language);
            newUser.Email = email;
            newUser.IsLocal = false;
            newUser.CmsConnectUserId = connectUserId;
            dbCtx.Users.Add(newUser);
            dbCtx.SaveChanges();

            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                Constants.ROLE_IDS roleId;
                if (isAdmin)
                    roleId = Constants.ROLE_IDS.ADMINISTRATOR;
                else
                    roleId = Constants.ROLE_IDS.OPERATOR;
                // isAdmin chooses ADMINISTRATOR, otherwise OPERATOR; both branches of the method
                // return true.
                machineController.Create(ServerConfig.MachineConfig.MachineId, newUser.UserId, (int)roleId);
            }
            return true;
        }

        public DTOUserModel GetUserInfo(int userId)
        {
            // Returns null when no user has the id.
            UserModel user = dbCtx.Users.Where(u => u.UserId == userId).FirstOrDefault();
            if (user == null)
                return null;

            DTORoleModel roleData = null;
            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                roleData = machineController.GetUserRoleData(ServerConfig.MachineConfig.MachineId, userId);
                // A user with no role link on the configured machine also gives null, exactly like
                // a missing user.
                if (roleData == null)
                    return null;
            }

            DTOUserModel ans = new DTOUserModel()
            {
                Id = user.UserId,
                Username = user.Username,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Language  = user.Language,
                Role = roleData
            };

            return ans;
        }

        public UserModel FindById(int id)
        {
            return dbCtx.Users.Where(u => u.UserId == id).FirstOrDefault();
        }

        public UserModel FindByUsername(string username)
        {
            return dbCtx.Users.Where(u => u.Username == username).FirstOrDefault();
        }

        public UserModel FindNotDeletedByUsername(string username)
        {
            return dbCtx.Users.Where(u => u.Username == username && !u.Deleted).FirstOrDefault();
        }

        public UserModel FindByUsernameAndPassword(string username, string password)
        {
            UserModel user = FindByUsername(username);
            // A deleted user or a wrong password gives null. When no user has the name, the null
            // from FindByUsername is returned unchanged.
            if (user != null)
            {
                if(user.Deleted) // Users cannot login if the have been deleted
                    return null;

                if (!Crypto.VerifyHashedPassword(user.Password, password))
                {
                    return null;
                }
            }
            return user;
        }


        public void CreateTaldarenDefaultUserIfNotExists(int machineId, string username, string password, string name, string lastname, CultureInfo info, Constants.ROLE_IDS roleId)
        {
            // FindByUsername also matches deleted users, so a deleted default user is neither
            // recreated nor revived here.
            UserModel user = FindByUsername(username);
            if (user == null)
            {
                // DbSet.Add returns the entity it added, and its UserId is read after SaveChanges.
                user = dbCtx.Users.Add(CreateUserModel(username, password, name, lastname, info));
                dbCtx.SaveChanges();
            }

            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // The link is created only when it is missing; an existing link keeps its role
                // even if roleId is different.
                MachineUserModel machineUser = machineController.FindByUserId(machineId, user.UserId);
                if (machineUser == null)
                    machineController.Create(machineId, user.UserId, (int)roleId);
            }
        }

        public void ChangeUserLanguage(int userId, CultureInfo newLanguage)
        {
            UserModel user = FindById(userId);
            if (user != null)
            {
                user.Language = newLanguage;
                dbCtx.SaveChanges();
            }
        }

        public List<DTOMessageUserModel> GetMessageUserList()
        {
            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // The join covers links on every machine, not only the configured one. A user
                // linked to two machines therefore yields two rows, and the in-memory GroupBy on
                // Id keeps only the first.
                return dbCtx.Users.Where(x=>x.Deleted==false).Join(dbCtx.MachinesUsers,
                    u => u.UserId,
                    m => m.UserId,
                    (Users, MachinesUsers) => new { Users, MachinesUsers })
                    .Where(x => x.MachinesUsers.Role.Level < 100)
                    .Select(x => new DTOMessageUserModel()
                    {
                        Id = x.Users.UserId,
                        FirstName = x.Users.FirstName,
                        LastName = x.Users.LastName,
                        Username = x.Users.Username
                    })
                    .AsEnumerable().GroupBy(elem => elem.Id)
                    .Select(group => group.First())
                    .ToList();
            }
        }

        public List<DTOUserModel> GetUserList()
        {
            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // All non-deleted users are loaded first, and then Select runs one role query per
                // user.
                List<UserModel> users = dbCtx.Users.Where(x=>x.Deleted==false).ToList();
                return users.Select(x =>
                {
                    DTOUserModel dtoUser = new DTOUserModel()
                    {
                        Id = x.UserId,
                        Username = x.Username,
                        FirstName = x.FirstName,
                        LastName = x.LastName,
                        Language = x.Language,
                        IsLocal = x.IsLocal,
                        Email = x.Email,
                        CmsConnectUserId = x.CmsConnectUserId,
                        Role = machineController.GetUserRoleData(ServerConfig.MachineConfig.MachineId, x.UserId)
                    };

                    // Role?.Level is null when the user has no link on this machine, and comparing
                    // null with 100 gives false. Such users are dropped together with roles of
                    // Level 100 and above.
                    return dtoUser;
                }).Where(x => x.Role?.Level < 100) // Remove CMS Connect users and users not on this machine
                .ToList();
            }
        }

        public List<UserModel> GetCMSConnectUserList()
        {
            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // Includes deleted users, since only IsLocal is tested.
                return dbCtx.Users.Where(x => x.IsLocal == false).ToList();
            }
        }

        public DTOUserModel UpdateUserData(int userId, DTONewUserModel userData)
        {
            UserModel user = FindById(userId);
            if (user != null)
            {
                user.FirstName = userData.FirstName;
                user.LastName = userData.LastName;
                user.Username = userData.Username; 
                dbCtx.SaveChanges();
            }
            // Returns null when the user does not exist or has no role on this machine.
            return GetUserInfo(userId);
        }


        public DTOUserModel UpdateUserPassword(int userId, DTONewPasswordrModel userData)
        {
            UserModel user = FindById(userId);
            if (user != null)
            {
                // The new password is hashed the same way as in CreateUserModel.
                user.Password = Crypto.HashPassword(userData.newPassword);
                dbCtx.SaveChanges();
            }
            return GetUserInfo(userId);
        }

        /// <summary>
        /// Loads every role into memory before filtering. An unknown roleId returns true. Level 100
        /// returns true and Level 99 returns false, which matches the &lt; 100 filters in the list
        /// methods.
        /// </summary>
        public bool isCMSRole(int roleId)
        {
            // Is Role CMS?
            RoleModel roleInfo = dbCtx.Roles.ToList().Where(X => X.RoleId == roleId).FirstOrDefault();
            if (roleInfo == null)
                return true;
            return (roleInfo.Level >= 100);
        }
        public DTOUserModel UpdateUserRole(int userId, int roleId)
        {
            using (MachinesUsersController machineController = new MachinesUsersController())
            {
                // The role change applies only to the configured machine's link.
                machineController.UpdateUserRole(ServerConfig.MachineConfig.MachineId, userId, roleId);
            }
            return GetUserInfo(userId);
        }

        public void DeleteUser(UserModel user)
        {
            // The row stays and only the flag changes. SaveChanges persists the change only if
            // user is tracked by this controller's context, such as an entity returned by its Find
            // methods.
            user.Deleted = true;
            dbCtx.SaveChanges();
        }
    }
}
