/*
 * Reads function-access entries through a DatabaseContext that each controller creates on
 * construction and releases in Dispose, so instances should be disposed after use. Queries return
 * raw entities or DTOs whose flags are derived from a caller's role level or from a list of PLC
 * functionalities. The PLC mapping takes its entries from server configuration rather than from
 * the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CMS_CORE_Library.Models.DataStructures;
using Step.Config;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;

namespace Step.Database.Controllers
{
    public class FunctionsAccessController : IDisposable
    {
        public FunctionsAccessController()
        {
            _dbCtx = new DatabaseContext();
        }
        
        public void Dispose()
        {
            _dbCtx.Dispose();
        }

        public FunctionAccessModel FindEnabledFunctionByName(string functionName)
        {
            return _dbCtx.FunctionsAccess
                .Where(x => x.Name == functionName && x.Enabled == true)
                .FirstOrDefault();
        }

        /// <summary>
        /// A permission is granted when the caller's level reaches the stored minimum: with
        /// roleLevel 3, ReadLevelMin 2 gives CanRead true and WriteLevelMin 5 gives CanWrite false.
        /// </summary>
        public List<DTOFunctionAccessModel> GetFunctionsAccess(int roleLevel)
        {
            return _dbCtx.FunctionsAccess
                .Select(f => new DTOFunctionAccessModel()
                {
                    Id = f.FunctionAccessId,
                    Name = f.Name,
                    Area = f.Area,
                    Enabled = f.Enabled,
                    CanRead = f.ReadLevelMin <= roleLevel,
                    CanWrite = f.WriteLevelMin <= roleLevel,
                })
                .ToList();
        }

        public List<FunctionAccessModel> FindAll()
        {
            return _dbCtx.FunctionsAccess.ToList();
        }

        /// <summary>
        /// Entries with any PlcId other than -1 are reported disabled; only entries with PlcId -1
        /// keep their stored Enabled value.
        /// </summary>
        public List<DTORuntimeFunctionalityModel> FindAllFunctionsAndDisableAll()
        {
            return _dbCtx.FunctionsAccess.Select(x => new DTORuntimeFunctionalityModel()
            {
                Id = x.FunctionAccessId,
                Area = x.Area,
                Name = x.Name,
                Enabled = x.PlcId != -1 ? false : x.Enabled,
            }).ToList();
        }

        /// <summary>
        /// Each configured function is resolved against the supplied PLC list, so its enabled state
        /// reflects the PLC's reported activity rather than the configuration alone.
        /// </summary>
        public List<DTORuntimeFunctionalityModel> GetFunctionsMappedWithPlc(List<FunctionalityModel> functionalityList)
        {
            return  ServerConfig.FunctionsAccessConfig.Select(f => new DTORuntimeFunctionalityModel()
            {
                Id = f.FunctionAccessId,
                Name = f.Name,
                Area = f.Area,
                Enabled = GetIfFunctionalityIsActive(functionalityList, f.PlcId, f.Enabled)
            }).ToList();
        }

        private bool GetIfFunctionalityIsActive(List<FunctionalityModel> functionalityList, int id, bool functionAccessIsEnabled)
        {
            // id is equals 0 when the function still is not configured, so return database value
            if (id == 0 || !functionAccessIsEnabled) return functionAccessIsEnabled;

            // If several functionalities share the id, only the first one decides the result.
            FunctionalityModel f = functionalityList.Where(x => x.Id == id).FirstOrDefault();
            //if function is not in function list then we know that the function doesn't exist so return that it is not enabled
            if (f == null) return false;
            return f.IsActive;
        }

        private DatabaseContext _dbCtx;
    }
}
