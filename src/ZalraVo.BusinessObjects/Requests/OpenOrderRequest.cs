/*
 * Describes a request to open a trading order on one account and how it appears in logs and the
 * journal. The instrument comes from Symbol or SymbolAlias, and SymbolNameOrAlias picks between
 * them. Execution options are bit flags combined with SetOption and tested with IsOptionSet.
 * Create routes its single price argument to the field that matches the order type.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class OpenOrderRequest : TradeRequest
    {
        /// <summary>
        /// Login торгового счета
        /// </summary>
        [DataMember]
        public int AccountLogin { get; set; }


        [DataMember]
        public string CliendOrderId { get; set; }

        /// <summary>
        /// Символ
        /// </summary>
        [DataMember]
        public string Symbol { get; set; }
        
        [DataMember]
        public string SymbolAlias { get; set; }

        /// <summary>
        /// This property is not a data member, so it is computed on each read and is not
        /// serialized. A non-null Symbol wins even if SymbolAlias is set. With Symbol null the
        /// alias is returned, and with both null the result is null.
        /// </summary>
        public string SymbolNameOrAlias
        {
            get
            {
                if (Symbol != null)
                    return Symbol;
                return SymbolAlias;
            }
        }

        /// <summary>
        /// Цена
        /// </summary>
        [DataMember]
        public decimal? Price { get; set; }

        /// <summary>
        /// Стоп цена
        /// </summary>
        [DataMember]
        public decimal? StopPrice { get; set; }

        /// <summary>
        /// Направления
        /// </summary>
        [DataMember]
        public OrderSides Side { get; set; }

        /// <summary>
        /// Тип заявки
        /// </summary>
        [DataMember]
        public OrderTypes Type { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        [DataMember]
        public decimal Amount { get; set; }

        /// <summary>
        /// Цена stop-loss
        /// </summary>
        [DataMember]
        public decimal? StopLoss { get; set; }

        /// <summary>
        /// Цена take-profit
        /// </summary>
        [DataMember]
        public decimal? TakeProfit { get; set; }

        /// <summary>
        /// Коментарий
        /// </summary>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Magic-числа
        /// </summary>
        [DataMember]
        public int Magic { get; set; }

        /// <summary>
        /// Время действия заявки
        /// </summary>
        [DataMember]
        public DateTime? Expiration { get; set; }

        [DataMember]
        public string OrderUserTag { get; set; }

        [DataMember]
        public string OrderManagerTag { get; set; }

        [DataMember]
        public OrderExecutionOptions Options { get; set; }

        /// <summary>
        /// OR-ing adds the given flags and keeps any that are already set, so repeating a flag
        /// changes nothing. Clearing a flag needs a direct assignment to Options.
        /// </summary>
        public void SetOption(OrderExecutionOptions option)
        {
            Options |= option;
        }

        /// <summary>
        /// Returns true when at least one bit of option is set in Options, so a two-flag mask
        /// passes if either flag is present. An option of 0 always yields false.
        /// </summary>
        public bool IsOptionSet(OrderExecutionOptions option)
        {
            return (Options & option) != 0;
        }

        public override string ToString()
        {
            var b = new BriefToStringBuilder(this);
            b.Append("Symbol", Symbol);
            b.Append("SymbolAlias", SymbolAlias);
            b.Append("Side", Side);
            b.Append("Type", Type);
            b.Append("Amount", Amount);
            b.Append("Magic", Magic);
            b.AppendNotNull("ClOrdId", CliendOrderId);
            b.AppendNotNull("Price", Price);
            b.AppendNotNull("StopPrice", StopPrice);
            b.AppendNotNull("SL", StopLoss);
            b.AppendNotNull("TP", TakeProfit);
            b.AppendNotNull("Expiration", Expiration);
            b.AppendNotNull("Comment", Comment);
            b.AppendNotNull("OrderUserTag", OrderUserTag);
            b.AppendNotNull("OrderManagerTag", OrderManagerTag);
            b.Append("Options", Options);
            return b.GetResult();
        }

        public override string JournalTrHeader
        {
            // The header is rebuilt from Type, Symbol and Amount on every read. A Stop order of 2
            // on EURUSD reads Open Stop Order EURUSD 2. A null Symbol concatenates as empty text,
            // and SymbolAlias is not used.
            get { return "Open " + Type + " Order " +  Symbol + " " + Amount + ""; }
        }

        public override JournalTransactionTypes JournalTrType
        {
            get { return JournalTransactionTypes.NewOrder; }
        }

        /// <summary>
        /// CliendOrderId, SymbolAlias, both tags and Options stay at their defaults.
        /// </summary>
        public static OpenOrderRequest Create(int login, OrderTypes OrderType, OrderSides OrderSide, string Symbol, decimal Amount, decimal Price, decimal? SL, decimal? TP, string Comment, int Magic, DateTime? Expiration, bool SkipDealing)
        {
            var result = new OpenOrderRequest();
            result.AccountLogin = login;
            result.Type = OrderType;
            result.Side = OrderSide;
            result.Symbol = Symbol;
            result.Amount = Amount;
            // For a Stop order the price goes to StopPrice and Price stays null. For every other
            // type it goes to Price and StopPrice stays null.
            if (OrderType == OrderTypes.Stop)
                result.StopPrice = Price;
            else
                result.Price = Price;
            result.StopLoss = SL;
            result.TakeProfit = TP;
            result.Comment = Comment;
            result.Magic = Magic;
            result.Expiration = Expiration;
            // This assigns rather than ORs, so ManagerOptions holds just SkipDealing when it is
            // requested and keeps its default otherwise.
            if (SkipDealing)
                result.ManagerOptions = TradeRequestOptions.SkipDealing;
            return result;
        }
    }
}
