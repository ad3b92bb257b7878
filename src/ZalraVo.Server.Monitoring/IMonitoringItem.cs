using System;
using System.Collections.Generic;

namespace ZalraVo.Server.Monitoring
{
    /// <summary>
    /// Part of monitoring interface
    /// This class defines monitoring element (like IO call, thread check point, ets.)
    /// </summary>
    public interface IMonitoringItem
    {
        #region public properties

        string MachineName { get; }

        string ModuleName { get; }

        string ComponentName { get; }

        DateTime Timestamp { get; }

        IMonitoringItem Parent { get; }

        /// <summary>
        /// The shown null implementations return null here, so consumers must not assume a list.
        /// </summary>
        List<IMonitoringItem> Children { get; }

        #endregion

        #region public methods

        void CheckReadLock();

        void CheckWriteLock();

        /// <summary>
        /// The read and write lock methods come in pairs: each Lock call should be matched by the
        /// Unlock call of the same kind.
        /// </summary>
        void LockRead();

        void LockWrite();

        void UnlockRead();

        void UnlockWrite();

        /// <summary>
        /// Passes the current time in, so all items in one pass use the same clock value.
        /// </summary>
        void Update(DateTime now);

        #endregion
    }
}
