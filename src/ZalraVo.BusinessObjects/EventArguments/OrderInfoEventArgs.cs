/*
 * Event data holding one IOrder, set at construction and read through Order.
 */
using System;

namespace ZalraVo.BusinessObjects.EventArguments
{
	public class OrderInfoEventArgs : EventArgs
    {
        private readonly IOrder _order;

        public OrderInfoEventArgs(IOrder order)
        {
            _order = order;
        }

        public IOrder Order
        {
            get { return _order; }
        }
    }
}
