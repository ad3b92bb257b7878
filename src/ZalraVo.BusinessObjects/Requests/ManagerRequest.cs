/*
 * The base for manager requests. It sets Level to Manager when constructed.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects.Messaging;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerRequest : Request
    {
        public ManagerRequest()
            : base()
        {
            this.Level = TradeMessageLevels.Manager;
        }
    }
}
