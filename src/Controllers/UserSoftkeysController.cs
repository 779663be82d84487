/*
 * Serves the softkey definitions held in ServerConfig and the per-user favorite softkeys stored in
 * the database. Favorites are stored only as softkey ids. GetUserFavoriteSoftkeys matches those
 * ids against the configured definitions, so a stored id with no configuration is never returned.
 */
using Step.Config;
using Step.Model.ConfigModels;
using Step.Model.Constants;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using System.Collections.Generic;
using System.Linq;

namespace Step.Database.Controllers
{
    public class UserSoftkeysController : System.IDisposable
    {

        #region Declarations

        private DatabaseContext dbCtx;

        #endregion

        #region Constructor - Destructor

        public UserSoftkeysController()
        {
            dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        #endregion

        public List<DTOUserSoftKeyConfigModel> GetUserSoftkeyConfig()
        {
            var softkeyconfigsList = new List<DTOUserSoftKeyConfigModel>();
            // Built fresh from configuration on every call, without touching the database.
            foreach (var softkeyConfig in ServerConfig.SoftKeysConfig)
            {
                var subkeys = new Dictionary<int, string>();
                // Only CustomFeedback keys carry subkeys. Other types, or a null SubKeys list, get
                // an empty dictionary rather than null, and a repeated subkey Id makes Add throw.
                if (softkeyConfig.Type == SOFTKEY_TYPE.CustomFeedback && softkeyConfig.SubKeys != null)
                {
                    foreach (SubKeysModel subkey in softkeyConfig.SubKeys)
                    {
                        subkeys.Add(subkey.Id, subkey.Text);
                    }
                }

                softkeyconfigsList.Add(new DTOUserSoftKeyConfigModel
                {
                    Id = softkeyConfig.Id,
                    Category = softkeyConfig.Category,
                    OperatorConfirmationNeeded = softkeyConfig.OperatorConfirmationNeeded,
                    Type = softkeyConfig.Type,
                    SubKeys = subkeys
                });
            }

            return softkeyconfigsList;
        }

        public List<FavoriteUserSoftkeyModel> FindUserFavoriteSoftkeys(int userId)
        {
            return dbCtx.FavoriteUserSoftkeys.Where(x => x.UserId == userId).ToList();
        }

        public List<DTOUserSoftKeyConfigModel> GetUserFavoriteSoftkeys(int userId)
        {
            var favoriteKey = FindUserFavoriteSoftkeys(userId);
            var allKeyConfigs = GetUserSoftkeyConfig();

            // The result follows configuration order, not storage order, and a key stored twice
            // appears once.
            return allKeyConfigs.Where(x => favoriteKey.Any(y => y.SoftkeyId == x.Id)).ToList();
        }


        public List<DTOUserSoftKeyConfigModel> InsertUserSoftkeyModel(List<uint> softKeyIds, int userId)
        {
            var keyList = new List<FavoriteUserSoftkeyModel>();
            foreach (uint key in softKeyIds)
            {
                // In the default unchecked context an id above int.MaxValue wraps to a negative
                // number, so 4294967295 becomes -1.
                int keyToInsert = (int)key;
                keyList.Add(new FavoriteUserSoftkeyModel
                {
                    UserId = userId,
                    SoftkeyId = keyToInsert
                });
            }

            // Adds to the user's existing favorites without removing or deduplicating them.
            dbCtx.FavoriteUserSoftkeys.AddRange(keyList);
            dbCtx.SaveChanges();

            // Re-reads the favorites so the caller gets configuration data rather than raw rows.
            return GetUserFavoriteSoftkeys(userId);
        }

        public void DeleteUserSoftkeyModel(int userId)
        {
            var userSoftkeys = FindUserFavoriteSoftkeys(userId);
            foreach (FavoriteUserSoftkeyModel key in userSoftkeys)
            {
                dbCtx.FavoriteUserSoftkeys.Remove(key);
            }

            // A single SaveChanges deletes all of the user's favorites. With none found, it saves
            // no changes.
            dbCtx.SaveChanges();
        }
    }
}
