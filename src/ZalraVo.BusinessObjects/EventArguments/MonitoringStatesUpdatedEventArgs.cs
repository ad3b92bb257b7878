/*
 * Event data for a batch of monitoring states together with an integer timezone offset for the
 * model.
 */
using System;
using System.Collections.Generic;

namespace ZalraVo.BusinessObjects.EventArguments
{
    public class MonitoringStatesUpdatedEventArgs : EventArgs
    {
        private readonly List<MonitoringState> _monitoringStates;
        private readonly int _modelTimezoneOffset;

        public MonitoringStatesUpdatedEventArgs(List<MonitoringState> monitoringStates, int modelTimezoneOffset)
        {
            _monitoringStates = monitoringStates;
            _modelTimezoneOffset = modelTimezoneOffset;
        }

        /// <summary>
        /// Returns the caller's list itself, not a copy, so the raiser and the handlers see each
        /// other's changes to it.
        /// </summary>
        public List<MonitoringState> MonitoringStates
        {
            get { return _monitoringStates; }
        }

        public int ModelTimezoneOffset
        {
            get { return _modelTimezoneOffset; }
        }
    }
}
