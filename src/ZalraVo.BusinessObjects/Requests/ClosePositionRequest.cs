/*
 * One serializable request type covers three ways to close positions, chosen by OperationType:
 * closing a single position fully or partly, closing one position by another, and closing all
 * positions of an account, optionally for one symbol. Each factory sets only the fields its mode
 * uses and leaves the rest null, and JournalTrHeader and ToString read those fields back to
 * describe the request.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    /// <summary>
    /// Client's request to close an opened position
    /// </summary>
    [DataContract]
    public class ClosePositionRequest : TradeRequest
    {
        [DataMember]
        public int? AccountLogin { get; set; }
        [DataMember]
        public string ClientRequestId { get; set; }
        [DataMember]
        public PositionCloseTypes OperationType { get; set; }
        [DataMember]
        public long? PositionId { get; set; }
        [DataMember]
        public long? ByPositionId { get; set; }
        [DataMember]
        public CloseByTypes? CloseByType { get; set; }
        [DataMember]
        public decimal? Amount { get; set; }
        [DataMember]
        public string Symbol { get; set; }
        [DataMember]
        public decimal? Price { get; set; }
        [DataMember]
        public decimal? Slippage { get; set; }

        public override string JournalTrHeader
        {
            get
            {
                // Any value other than Close or CloseAll, CloseBy included, falls to the default
                // branch; PositionId 7 by ByPositionId 9 reads "Close Position #7 by 9".
                switch (OperationType)
                {
                    // Amount is optional: PositionId 7 with Amount 1.5 reads "Close Position #7
                    // for 1.5", and with no Amount just "Close Position #7".
                    case PositionCloseTypes.Close: return "Close Position #" + PositionId + (Amount != null ? " for " + Amount.Value : "");
                    case PositionCloseTypes.CloseAll: return "Close All Positions";
                    default: return "Close Position #" + PositionId + " by " + ByPositionId;
                }
            }
        }
        /// <summary>
        /// The journal type is ClosePosition for every OperationType, CloseAll included.
        /// </summary>
        public override JournalTransactionTypes JournalTrType { get { return JournalTransactionTypes.ClosePosition; } }

        public override string ToString()
        {
            BriefToStringBuilder bldr = new BriefToStringBuilder(this);
            bldr.AppendNotNull("ClReqId", ClientRequestId);
            bldr.Append("OpType", OperationType);
            bldr.AppendNotNull("PositionId", PositionId, "#{0}");
            bldr.AppendNotNull("ByPositionId", ByPositionId, "#{0}");
            bldr.AppendNotNull("CloseByType", CloseByType);
            bldr.AppendNotNull("Amount", Amount);
            bldr.AppendNotNull("Symbol", Symbol);
            bldr.AppendNotNull("Price", Price);
            bldr.AppendNotNull("Slippage", Slippage);
            return bldr.GetResult();
        }

        /// <summary>
        /// Close mode; Amount and Price stay nullable and pass through unchanged, so a call with
        /// both null leaves them unset.
        /// </summary>
        public static ClosePositionRequest CreateClosePositionById(long PositionId, decimal? Amount, decimal? Price, bool SkipDealing)
        {
            return new ClosePositionRequest
            {
                OperationType = PositionCloseTypes.Close,
                PositionId = PositionId,
                Amount = Amount,
                Price = Price,
                SkipDealing = SkipDealing
            };
        }

        /// <summary>
        /// CloseBy mode needs both ids and a CloseByType; Amount and Price stay null.
        /// </summary>
        public static ClosePositionRequest CreateCloseByPositions(long PositionId, long ByPositionId, CloseByTypes closeByType, bool SkipDealing)
        {
            return new ClosePositionRequest
            {
                OperationType = PositionCloseTypes.CloseBy,
                PositionId = PositionId,
                ByPositionId = ByPositionId,
                CloseByType = closeByType,
                SkipDealing = SkipDealing
            };
        }

        /// <summary>
        /// CloseAll with only the account login set; Symbol stays null.
        /// </summary>
        public static ClosePositionRequest CreateCloseAllPositionsForAccount(int AccountLogin, bool SkipDealing)
        {
            return new ClosePositionRequest
            {
                OperationType = PositionCloseTypes.CloseAll,
                AccountLogin = AccountLogin,
                SkipDealing = SkipDealing
            };
        }

        /// <summary>
        /// Also CloseAll, so its journal header is "Close All Positions" even though Symbol narrows
        /// it to one symbol.
        /// </summary>
        public static ClosePositionRequest CreateCloseAllPositionsForSymbol(int AccountLogin, string Symbol, decimal? Price, bool SkipDealing)
        {
            return new ClosePositionRequest
            {
                OperationType = PositionCloseTypes.CloseAll,
                AccountLogin = AccountLogin,
                Symbol = Symbol,
                Price = Price,
                SkipDealing = SkipDealing
            };
        }
    }
}
