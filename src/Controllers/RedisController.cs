/*
 * Writes machine state into Redis keys through redUtil.man. Each method takes a key template and
 * passes it to redHash. It then replaces the %NN% placeholder with a process, spindle or
 * maintenance number and stores the value with setRSV, setJson or redSaveHashDict. No state is
 * kept between calls, and every key is rebuilt from the constants each time. The four production
 * writers at the top discard the store result, while the other writers return it to the caller as
 * a bool.
 */
using Step.Config;
using Step.Database.Redis;
using Step.Model;
using Step.Model.DTOModels;
using System;
using System.Collections.Generic;

namespace Step.Database.Controllers
{
    public static class RedisController
    {
        /// <summary>
        /// Key templates in which %NN% is filled in by each writer with a process, maintenance or
        /// spindle number.
        /// </summary>
        private const string redisNotificationAddress = "Machine:ProductionProcesses:%NN%:Notification";
        private const string redisProdNameAddress = "Machine:ProductionProcesses:%NN%:Name";
        private const string redisRepsTargetAddress = "Machine:ProductionProcesses:%NN%:Programs:01:RepsTarget";
        private const string redisRepsDoneAddress = "Machine:ProductionProcesses:%NN%:Programs:01:RepsDone";

        /// <summary>
        /// Hash keys with no placeholder; each one receives a whole dictionary through
        /// redSaveHashDict.
        /// </summary>
        private const string redisAlmCurr = "AdpConf:Plc:Condition:Curr";
        private const string redisAlmIt = "AdpConf:Plc:Condition:It";
        private const string redisAlmEn = "AdpConf:Plc:Condition:En";

        private const string startTimestamp = "Machine:ProductionProcesses:%NN%:Programs:01:StartTime";
        private const string endTimestamp   = "Machine:ProductionProcesses:%NN%:Programs:01:EndTime";
        private const string notification   = "Machine:ProductionProcesses:%NN%:Notification";
        private const string partIdPath     = "Machine:ProductionProcesses:%NN%:Programs:01:PartId";

        private const string maintenanceTitlePath       = "Machine:Maintenences:%NN%:Title";
        private const string maintenanceCompletionPath  = "Machine:Maintenences:%NN%:Completion";
        private const string maintenanceDescriptionPath = "Machine:Maintenences:%NN%:Description";

        private const string currentUserPath     = "Machine:Hmi:User";
        private const string toolNamePath        = "Machine:OperatingGroups:%NN%:ToolName";
        private const string machineMessagePath  = "Machine:Messages";



        public static void WriteProductionNotification(uint ProductionProcess, string Notification)
        {
            // Replace runs on the result of redHash, so it only takes effect if that result still
            // contains %NN%. The "00" format pads to two digits: process 7 gives 07, process 12
            // stays 12 and process 123 stays 123.
            string Address = redUtil.man.redHash(redisNotificationAddress).Replace("%NN%", ProductionProcess.ToString("00"));
            // The bool returned by setRSV is dropped here, so the caller never learns whether the
            // write failed.
            redUtil.man.setRSV(Address, Notification);
        }
        public static void WriteProductionName(uint ProductionProcess, string Name)
        {
            string Address = redUtil.man.redHash(redisProdNameAddress).Replace("%NN%", ProductionProcess.ToString("00"));
            redUtil.man.setRSV(Address, Name);
        }
        public static void WriteProductionRepsTarget(uint ProductionProcess, string RepsTarget)
        {
            string Address = redUtil.man.redHash(redisRepsTargetAddress).Replace("%NN%", ProductionProcess.ToString("00"));
            redUtil.man.setRSV(Address, RepsTarget);
        }
        public static void WriteProductionRepsDone(uint ProductionProcess, string RepsDone)
        {
            string Address = redUtil.man.redHash(redisRepsDoneAddress).Replace("%NN%", ProductionProcess.ToString("00"));
            redUtil.man.setRSV(Address, RepsDone);
        }


        /// <summary>
        /// Stores the whole dictionary under one hash key and passes back whether redSaveHashDict
        /// reported success.
        /// </summary>
        public static bool WriteAlarmsConfigCurr(Dictionary<string, string> alarms)
        {
            string kAdd = redUtil.man.redHash(redisAlmCurr);
            return redUtil.man.redSaveHashDict(kAdd, alarms);
        }
        public static bool WriteAlarmsConfigEn(Dictionary<string, string> alarms)
        {
            string kAdd = redUtil.man.redHash(redisAlmEn);
            return redUtil.man.redSaveHashDict(kAdd, alarms);
        }
        public static bool WriteAlarmsConfigIt(Dictionary<string, string> alarms)
        {
            string kAdd = redUtil.man.redHash(redisAlmIt);
            return redUtil.man.redSaveHashDict(kAdd, alarms);
        }





        public static bool WriteStartProgram(uint process)
        {
            string fullpath = redUtil.man.redHash(startTimestamp).Replace("%NN%", process.ToString("00"));
            // DateTime.Now.ToString() gives local server time in the current culture's format, so
            // the stored text changes with the server's culture settings.
            return redUtil.man.setRSV(fullpath, DateTime.Now.ToString()); 
        }

        public static bool WriteEndProgram(uint process)
        {
            string fullpath = redUtil.man.redHash(endTimestamp).Replace("%NN%", process.ToString("00"));
            return redUtil.man.setRSV(fullpath, DateTime.Now.ToString());
        }

        public static bool WriteNotification(uint process, string textNotification)
        {
            // Writes to the same key as WriteProductionNotification but returns the store result.
            string fullpath = redUtil.man.redHash(redisNotificationAddress).Replace("%NN%", process.ToString("00"));
            return redUtil.man.setRSV( fullpath, textNotification);
        }

        public static bool WritePartId(uint process, string partId)
        {
            string fullpath = redUtil.man.redHash(partIdPath).Replace("%NN%", process.ToString("00"));
            return redUtil.man.setRSV( fullpath, partId);
        }

        public static bool WriteMaintenance(int maintenanceId, string maintenanceTitle, int maintenanceCompleition, string maintenanceDescription)
        {
            // The id is written without padding: id 3 gives the segment 3, not 03 as in the
            // process writers.
            string fullpath = redUtil.man.redHash(maintenanceTitlePath).Replace("%NN%", maintenanceId.ToString());
            bool done = redUtil.man.setRSV( fullpath, maintenanceTitle);
            // Stops at the first failed write. A failure on Completion leaves the Title already
            // written and skips the Description.
            if (!done) return done;
            fullpath = redUtil.man.redHash(maintenanceCompletionPath).Replace("%NN%", maintenanceId.ToString());
            done = redUtil.man.setRSV( fullpath, maintenanceCompleition.ToString());
            if (!done) return done;
            fullpath = redUtil.man.redHash(maintenanceDescriptionPath).Replace("%NN%", maintenanceId.ToString());
            return redUtil.man.setRSV( fullpath, maintenanceDescription);
        }
        public static bool WriteCurrentUser(int userId)
        {
            string fullpath = redUtil.man.redHash(currentUserPath);
            // The id is stored as plain decimal text, for example 42.
            return redUtil.man.setRSV( fullpath, userId.ToString());
        }


        public static bool WriteToolName(int spindleId, string toolName)
        {
            // The spindle number is padded like process numbers: spindle 5 gives
            // OperatingGroups:05.
            string fullpath = redUtil.man.redHash(toolNamePath).Replace("%NN%", spindleId.ToString("00"));
            return redUtil.man.setRSV(fullpath, toolName);
        }

        //Messages
        public static bool SendMessage(DTOMessageModel message)
        {
            string fullpath = redUtil.man.redHash(machineMessagePath);
            // The whole DTO goes to setJson under one fixed key that has no placeholder.
            return redUtil.man.setJson(fullpath, message);
        }
    }
}
