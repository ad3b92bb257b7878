/*
 * Event data wrapping one DealerRequest. The reference is fixed, but the request's own properties
 * stay settable.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class DealerRequestEventArgs : EventArgs
	{
		private readonly DealerRequest _dealerRequest;

		public DealerRequestEventArgs(DealerRequest dealerRequest)
		{
			_dealerRequest = dealerRequest;
		}

		public DealerRequest Request
		{
			get { return _dealerRequest; }
		}
	}
}
