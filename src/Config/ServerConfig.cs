using System.Collections.Generic;
using Step.Model.ConfigModels;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;

namespace Step.Config
{
    /// <summary>
    /// The server's configuration: the calling service fills it before the start, and the start
    /// adds the machine and the function access.
    /// </summary>
    public static class ServerConfig
    {
        public static NcConfigModel NcConfig = new NcConfigModel();
        public static ServerStartupConfigModel ServerStartupConfig = new ServerStartupConfigModel();
        public static List<MaintenanceConfigModel> MaintenancesConfig = new List<MaintenanceConfigModel>();
        public static List<SoftKeyConfigModel> SoftKeysConfig = new List<SoftKeyConfigModel>();
        public static MachineModel MachineConfig;
        public static List<FunctionAccessModel> FunctionsAccessConfig = new List<FunctionAccessModel>();
        public static List<DTORuntimeFunctionalityModel> AllFunctionalityDisabled = new List<DTORuntimeFunctionalityModel>();
    }
}
