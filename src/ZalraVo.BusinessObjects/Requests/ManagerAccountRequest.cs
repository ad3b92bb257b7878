/*
 * A request base that sets Level to Manager on construction, so every subclass gets it through the
 * constructor chain.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerAccountRequest : AccountScopeRequest
    {
        public ManagerAccountRequest()
        {
            Level = TradeMessageLevels.Manager;
        }
    }
}
