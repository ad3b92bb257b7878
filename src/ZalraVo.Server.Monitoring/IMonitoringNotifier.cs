namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring event SMS and Email notifier
    /// </summary>
    public interface IMonitoringNotifier
    {
        /// <summary>
        /// Sends one event to the monitoring notification channel, by e-mail or by SMS, tagged with
        /// the machine and module names.
        /// </summary>
        void SendEmail(string machineName, string moduleName, MonitoringEventRecord monitoringEvent);
        void SendSms(string machineName, string moduleName, MonitoringEventRecord monitoringEvent);
    }
}
