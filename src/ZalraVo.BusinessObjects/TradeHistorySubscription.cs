/*
 * A trade-history subscription identified by a string Id that filters TradeReport objects by its
 * Mode. MatchesSubscription reads Mode on every call, so changing Mode changes which later reports
 * match.
 */
using System;
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Requests;

namespace ZalraVo.BusinessObjects
{
    [DataContract]
    public class TradeHistorySubscription : IExtensibleDataObject
    {
        [NonSerialized]
        ExtensionDataObject theData;

        [DataMember]
        public AccountHistoryModes Mode { get; set; }

        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// FillCapture matches only OrderFilled reports and Full matches all. Any other mode throws
        /// InvalidOperationException rather than returning false.
        /// </summary>
        public bool MatchesSubscription(TradeReport report)
        {
            // Only FillCapture and Full are handled. Any mode added to AccountHistoryModes will
            // throw here until it is given a branch.
            if (Mode == AccountHistoryModes.FillCapture)
                return report.TrType == TradeTransTypes.OrderFilled;
            else if (Mode == AccountHistoryModes.Full)
                return true;
            else
                throw new InvalidOperationException("Unknow mode: " + Mode);
        }

        public virtual ExtensionDataObject ExtensionData { get { return theData; } set { theData = value; } }
    }
}
