/*
 * Looks up, creates and renames machine records through a DatabaseContext that each controller
 * instance owns and releases in Dispose.
 */
using System;
using System.Linq;
using Step.Config;
using Step.Database;

using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using NLog;
using Step.Utils;

namespace Step.Database.Controllers
{
    public class MachinesController : IDisposable
    {
        public MachinesController()
        {
            _dbCtx = new DatabaseContext();
        }

        public void Dispose()
        {
            _dbCtx.Dispose();
        }

        public MachineModel FindById(int id)
        {
            // SingleOrDefault throws if more than one row has the id, and returns null when none
            // does.
            return _dbCtx.Machines.Where(x => x.MachineId == id).SingleOrDefault();
        }

        public MachineModel FindMachineByUniqueId(string uniqueId)
        {
            // Unlike FindById, duplicate unique ids do not throw; the first match is returned.
            return _dbCtx.Machines.Where(x => x.UniqueId == uniqueId).FirstOrDefault();
        }

        /// <summary>
        /// The new machine's Model comes from the configured NC name, and the record is saved
        /// before it is returned.
        /// </summary>
        public MachineModel Create(string uniqueId)
        {
            MachineModel machine = new MachineModel()
            {
                Model = ServerConfig.NcConfig.NcName,
                UniqueId = uniqueId
            };

            _dbCtx.Machines.Add(machine);
            _dbCtx.SaveChanges();

            return machine;
        }

        /// <summary>
        /// An unknown id does nothing; the name is stored in the Model field.
        /// </summary>
        public void UpdateMachineName(int id, string name)
        {
            MachineModel machine = FindById(id);
            if(machine != null)
            {
                machine.Model = name;
                _dbCtx.SaveChanges();
            }
        }

        private DatabaseContext _dbCtx;
    }
}
