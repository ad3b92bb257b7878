using System;
using System.Collections.Generic;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring storage
    /// </summary>
    public interface IMonitoringStorage
    {
        /// <summary>
        /// Reports whether the storage can be used. Check it before saving.
        /// </summary>
        bool IsValidStorage();

        void SaveMonitoringEvents(string machineName, string moduleName, List<MonitoringEventRecord> monitoringEvents);

        /// <summary>
        /// The states are stored as one XML snapshot per machine, module and timestamp.
        /// </summary>
        void SaveMonitoringStates(string machineName, string moduleName, DateTime timestamp, string XMLContent);

        void ReinitializeStorage();
    }
}
