/*
 * Holds one monitoring event for IMonitoringStorage and IMonitoringNotifier in public mutable
 * fields. The constructor copies its arguments without any checks.
 */
using System;

namespace ZalraVo.Server.Monitoring
{
    public class MonitoringEventRecord
    {
        public DateTime Timestamp;
        public string Component;
        public SeverityCodes Severity;
        public string Subject;
        public string Description;
        
        public MonitoringEventRecord(DateTime timestamp, string component, SeverityCodes severity, string subject, string description)
        {
            Timestamp = timestamp;
            Component = component;
            Severity = severity;
            Subject = subject;
            Description = description;
        }
    }
}
