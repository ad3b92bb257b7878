/*
 * Event data carrying one AccountInfo, fixed at construction and exposed read-only.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class AccountInfoEventArgs : EventArgs
	{
		private readonly AccountInfo _account;

		public AccountInfoEventArgs(AccountInfo account)
		{
			_account = account;
		}

		public AccountInfo Account
		{
			get { return _account; }
		}
	}
}
