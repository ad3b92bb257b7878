/*
 * Wraps an Order so that views bound to it are told about changes. Each settable property reads
 * and writes the wrapped order and then raises PropertyChanged for its own name. Update swaps in a
 * whole new Order but raises events only for a fixed set of fields whose values differ.
 * CalculationError and IsCalculated share one backing field, so setting the error raises events
 * for both. AccountData is set once in the constructor and has no public setter.
 */
using System;
using ZalraVo.Common.ComponentModel;

namespace ZalraVo.BusinessObjects
{
    public class ObservableOrder : ObservableObject, IOrderModel
    {
        /// <summary>
        /// The current order. Every property getter and setter dereferences it, so it must be
        /// non-null before any property is read.
        /// </summary>
        private Order _orderCopy;
        /// <summary>
        /// Null or empty means the order counts as calculated; any other text makes IsCalculated
        /// false.
        /// </summary>
        private string _calcError;

        /// <summary>
        /// AccountData is assigned before Update runs. _orderCopy is still null at that point, so
        /// Update only stores the order and raises no events.
        /// </summary>
        public ObservableOrder(Order orderCopy, IAccountInfo account)
        {
            AccountData = account;
            Update(orderCopy);
        }

        /// <summary>
        /// Gives the same wrapped order through the read-only IOrder view. Clone is the way to get
        /// a separate Order.
        /// </summary>
        public IOrder Properties { get { return _orderCopy; } }

        public IAccountInfo AccountData { get; private set; }

        /// <summary>
        /// Derived from CalculationError only. For example, null or "" gives true, and "margin"
        /// gives false.
        /// </summary>
        public bool IsCalculated
        {
            get { return string.IsNullOrEmpty(CalculationError); }
        }

        public string CalculationError
        {
            get { return _calcError; }
            // Raises events for both properties because IsCalculated has no setter of its own to
            // notify with. It raises them even when the new text equals the old.
            set
            {
                _calcError = value;
                OnPropertyChanged(() => CalculationError);
                OnPropertyChanged(() => IsCalculated);
            }
        }

        /// <summary>
        /// Only ten fields are compared here: Price, StopPrice, Status, Type, Amount,
        /// RemainingAmount, Comment, Swap, Commission and AgentCommision. A new value in any other
        /// field, such as Symbol, Profit, Margin or Modified, raises no event from this method. A
        /// field added to this list needs its own comparison below.
        /// </summary>
        public void Update(Order newOrder)
        {
            var old = _orderCopy;
            // The new order is stored before the comparisons, so handlers called by the events
            // below already read the new values.
            _orderCopy = newOrder;

            // With no previous order there is nothing to compare against, so the method returns
            // before raising any change event.
            if (old == null)
                return;

            // The nullable decimals compare with lifted operators. Null against 1.5 counts as a
            // change, while null against null does not. Comment is compared as a string by value.
            if (old.Price != newOrder.Price)
                OnPropertyChanged(() => Price);
            if (old.StopPrice != newOrder.StopPrice)
                OnPropertyChanged(() => StopPrice);
            if (old.Status != newOrder.Status)
                OnPropertyChanged(() => Status);
            if (old.Type != newOrder.Type)
                OnPropertyChanged(() => Type);
            if (old.Amount != newOrder.Amount)
                OnPropertyChanged(() => Amount);
            if (old.RemainingAmount != newOrder.RemainingAmount)
                OnPropertyChanged(() => RemainingAmount);
            if (old.Comment != newOrder.Comment)
                OnPropertyChanged(() => Comment);
            if (old.Swap != newOrder.Swap)
                OnPropertyChanged(() => Swap);
            if (old.Commission != newOrder.Commission)
                OnPropertyChanged(() => Commission);
            if (old.AgentCommision != newOrder.AgentCommision)
                OnPropertyChanged(() => AgentCommision);
        }

        /// <summary>
        /// Delegates to the wrapped order's Clone, so the returned Order is not the instance this
        /// wrapper reads and writes.
        /// </summary>
        public Order Clone()
        {
            return _orderCopy.Clone();
        }

        /// <summary>
        /// Like every setter below, this one writes straight into the wrapped order and raises
        /// PropertyChanged without checking whether the value really changed.
        /// </summary>
        public int RangeId
        {
            get { return _orderCopy.RangeId; }
            set { _orderCopy.RangeId = value; OnPropertyChanged(() => RangeId); }
        }

        public int AccountLogin
        {
            get { return _orderCopy.AccountLogin; }
            set { _orderCopy.AccountLogin = value; OnPropertyChanged(() => AccountLogin); }
        }
        public string Symbol
        {
            get { return _orderCopy.Symbol; }
            set { _orderCopy.Symbol = value; OnPropertyChanged(() => Symbol); }
        }
        public string SymbolAlias
        {
            get { return _orderCopy.SymbolAlias; }
            set { _orderCopy.SymbolAlias = value; OnPropertyChanged(() => SymbolAlias); }
        }
        public long OrderId
        {
            get { return _orderCopy.OrderId; }
            set { _orderCopy.OrderId = value; OnPropertyChanged(() => OrderId); }
        }
        public string ClientOrderId
        {
            get { return _orderCopy.ClientOrderId; }
            set { _orderCopy.ClientOrderId = value; OnPropertyChanged(() => ClientOrderId); }
        }
        public long? ParentOrderId
        {
            get { return _orderCopy.ParentOrderId; }
            set { _orderCopy.ParentOrderId = value; OnPropertyChanged(() => ParentOrderId); }
        }
        public decimal? Price
        {
            get { return _orderCopy.Price; }
            set { _orderCopy.Price = value; OnPropertyChanged(() => Price); }
        }
        public decimal? StopPrice
        {
            get { return _orderCopy.StopPrice; }
            set { _orderCopy.StopPrice = value; OnPropertyChanged(() => StopPrice); }
        }
        public OrderSides Side
        {
            get { return _orderCopy.Side; }
            set { _orderCopy.Side = value; OnPropertyChanged(() => Side); }
        }
        public OrderTypes Type
        {
            get { return _orderCopy.Type; }
            set { _orderCopy.Type = value; OnPropertyChanged(() => Type); }
        }
        public OrderTypes InitialType
        {
            get { return _orderCopy.InitialType; }
            set { _orderCopy.InitialType = value; OnPropertyChanged(() => InitialType); }
        }
        public OrderStatuses Status
        {
            get { return _orderCopy.Status; }
            set { _orderCopy.Status = value; OnPropertyChanged(() => Status); }
        }
        public decimal Amount
        {
            get { return _orderCopy.Amount; }
            set { _orderCopy.Amount = value; OnPropertyChanged(() => Amount); }
        }
        public decimal RemainingAmount
        {
            get { return _orderCopy.RemainingAmount; }
            set { _orderCopy.RemainingAmount = value; OnPropertyChanged(() => RemainingAmount); }
        }
        public DateTime Created
        {
            get { return _orderCopy.Created; }
            set { _orderCopy.Created = value; OnPropertyChanged(() => Created); }
        }
        public DateTime? Modified
        {
            get { return _orderCopy.Modified; }
            set { _orderCopy.Modified = value; OnPropertyChanged(() => Modified); }
        }
        public DateTime? Filled
        {
            get { return _orderCopy.Filled; }
            set { _orderCopy.Filled = value; OnPropertyChanged(() => Filled); }
        }
        public decimal? StopLoss
        {
            get { return _orderCopy.StopLoss; }
            set { _orderCopy.StopLoss = value; OnPropertyChanged(() => StopLoss); }
        }
        public decimal? TakeProfit
        {
            get { return _orderCopy.TakeProfit; }
            set { _orderCopy.TakeProfit = value; OnPropertyChanged(() => TakeProfit); }
        }
        public decimal? Profit
        {
            get { return _orderCopy.Profit; }
            set { _orderCopy.Profit = value; OnPropertyChanged(() => Profit); }
        }
        public decimal? Margin
        {
            get { return _orderCopy.Margin; }
            set { _orderCopy.Margin = value; OnPropertyChanged(() => Margin); }
        }
        public decimal AggrFillPrice
        {
            get { return _orderCopy.AggrFillPrice; }
            set { _orderCopy.AggrFillPrice = value; OnPropertyChanged(() => AggrFillPrice); }
        }
        public decimal AverageFillPrice
        {
            get { return _orderCopy.AverageFillPrice; }
            set { _orderCopy.AverageFillPrice = value; OnPropertyChanged(() => AverageFillPrice); }
        }
        public string Comment
        {
            get { return _orderCopy.Comment; }
            set { _orderCopy.Comment = value; OnPropertyChanged(() => Comment); }
        }
        public int Magic
        {
            get { return _orderCopy.Magic; }
            set { _orderCopy.Magic = value; OnPropertyChanged(() => Magic); }
        }
        public decimal? Commission
        {
            get { return _orderCopy.Commission; }
            set { _orderCopy.Commission = value; OnPropertyChanged(() => Commission); }
        }
        public decimal? AgentCommision
        {
            get { return _orderCopy.AgentCommision; }
            set { _orderCopy.AgentCommision = value; OnPropertyChanged(() => AgentCommision); }
        }
        public decimal? Swap
        {
            get { return _orderCopy.Swap; }
            set { _orderCopy.Swap = value; OnPropertyChanged(() => Swap); }
        }
        public DateTime? Expired
        {
            get { return _orderCopy.Expired; }
            set { _orderCopy.Expired = value; OnPropertyChanged(() => Expired); }
        }
        public decimal? ClosePrice
        {
            get { return _orderCopy.ClosePrice; }
            set { _orderCopy.ClosePrice = value; OnPropertyChanged(() => ClosePrice); }
        }
        public decimal? MarginRate
        {
            get { return _orderCopy.MarginRate; }
            set { _orderCopy.MarginRate = value; OnPropertyChanged(() => MarginRate); }
        }
        public string OrderUserTag
        {
            get { return _orderCopy.OrderUserTag; }
            set { _orderCopy.OrderUserTag = value; OnPropertyChanged(() => OrderUserTag); }
        }
        public string OrderManagerTag
        {
            get { return _orderCopy.OrderManagerTag; }
            set { _orderCopy.OrderManagerTag = value; OnPropertyChanged(() => OrderManagerTag); }
        }

        /// <summary>
        /// Read-only. Update does not compare this value, so a new Version raises no event.
        /// </summary>
        public int Version
        {
            get { return _orderCopy.Version; }
        }

        /// <summary>
        /// Read-only, and Update does not compare it either.
        /// </summary>
        public OrderExecutionOptions Options
        {
            get { return _orderCopy.Options; }
        }
    }
}
