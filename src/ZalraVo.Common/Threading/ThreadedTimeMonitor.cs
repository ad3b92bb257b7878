/*
 * Raises Elapsed about every monitorPeriodInMilliseconds from one low-priority background thread,
 * sleeping before each raise, so the first raise comes one period after Start. Stop sets a flag
 * that the loop checks only after waking and raising, so Stop can block for up to one period plus
 * handler time.
 */
using System;
using System.Threading;

namespace ZalraVo.Common.Threading
{
    public class ThreadedTimeMonitor
    {
        bool _ForceStop;
        int _MonitorPeriodInMilliseconds;
        Thread _MonitoringThread;

        public event EventHandler Elapsed;

        public ThreadedTimeMonitor()
        {}

        public void Start(int monitorPeriodInMilliseconds)
        {
            _MonitoringThread = new Thread(MonitoringThread) { Name = "ThreadedTimeMonitor", Priority = ThreadPriority.Lowest, IsBackground = true };
            _ForceStop = false;
            _MonitorPeriodInMilliseconds = monitorPeriodInMilliseconds;
            _MonitoringThread.Start();
        }

        public void Stop()
        {
            _ForceStop = true;
            _MonitoringThread.Join();
        }

        private void MonitoringThread()
        {
            while (!_ForceStop)
            {
                Thread.Sleep(_MonitorPeriodInMilliseconds);
                if (Elapsed != null)
                    Elapsed(this, new EventArgs());
            }
        }
    }
}
