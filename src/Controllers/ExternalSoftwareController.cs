/*
 * Keeps the list of external programs, each identified by a path and a flag that places it in the
 * main menu bar. Each instance owns one database context, released in Dispose. Add, Delete and
 * Move each save immediately. Delete and Move return null when the id is unknown.
 */
using Step.Database;
using Step.Model.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Step.Database.Controllers
{
    public class ExternalSoftwareController : IDisposable
    {
        private DatabaseContext dbCtx;

        public ExternalSoftwareController()
        {
            dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        public ExternalProgramModel FindById(int id)
        {
           // SingleOrDefault returns null for an unknown id and throws if more than one row shares
           // the id.
           return dbCtx.ExternalPrograms.Where(x => x.Id == id).SingleOrDefault();
        }

        public List<ExternalProgramModel> GetSoftware()
        {
            return dbCtx.ExternalPrograms.ToList();
        }

        /// <summary>
        /// New programs always start outside the main menu bar; Move is the way to put them there.
        /// </summary>
        public ExternalProgramModel Add(string path)
        {
            ExternalProgramModel p = new ExternalProgramModel()
            {
                Path = path,
                InMainMenuBar = false
            };

            dbCtx.ExternalPrograms.Add(p);
            dbCtx.SaveChanges();

            return p;
        }

        public ExternalProgramModel Delete(int id)
        {
            ExternalProgramModel p = FindById(id);

            if (p == null)
                return null;

            dbCtx.ExternalPrograms.Remove(p);
            dbCtx.SaveChanges();

            return p;
        }

        /// <summary>
        /// Only the menu-bar flag changes. The updated entity is returned so the caller sees the
        /// saved state.
        /// </summary>
        public ExternalProgramModel Move(int id, bool inMainMenuBar)
        {
            ExternalProgramModel p = FindById(id);

            if (p == null)
                return null;

            p.InMainMenuBar = inMainMenuBar;
            dbCtx.SaveChanges();

            return p;
        }
    }
}
