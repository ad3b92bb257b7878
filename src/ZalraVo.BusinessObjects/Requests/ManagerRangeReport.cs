/*
 * A range report whose Level is set to Manager when it is constructed.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerRangeReport : RangeScopeReport
    {
        public ManagerRangeReport()
            : base()
        {
            this.Level = TradeMessageLevels.Manager;
        }
    }
}
