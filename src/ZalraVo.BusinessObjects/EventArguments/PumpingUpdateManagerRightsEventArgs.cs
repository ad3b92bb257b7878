/*
 * Event data for a manager rights change, holding only the ManagerInfo.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class PumpingUpdateManagerRightsEventArgs : EventArgs
    {
		private readonly ManagerInfo _managerInfo;

		public PumpingUpdateManagerRightsEventArgs(ManagerInfo managerInfo)
        {
			_managerInfo = managerInfo;
        }
        
		public ManagerInfo ManagerInfo
        {
			get { return _managerInfo; }
        }

		/// <summary>
		/// Reads Rights through the stored ManagerInfo on each access, so later changes show up,
		/// and a null managerInfo throws here.
		/// </summary>
		public ManagerRights ManagerRights
		{
			get { return _managerInfo.Rights; }
		}
    }
}
