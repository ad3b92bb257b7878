/*
 * Event data wrapping one DealerResponse. The reference is fixed, but the response's own
 * properties stay settable.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class DealerResponseEventArgs : EventArgs
	{
		private readonly DealerResponse _dealerResponse;

		public DealerResponseEventArgs(DealerResponse dealerResponse)
		{
			_dealerResponse = dealerResponse;
		}

		public DealerResponse Response
		{
			get { return _dealerResponse; }
		}
	}
}
