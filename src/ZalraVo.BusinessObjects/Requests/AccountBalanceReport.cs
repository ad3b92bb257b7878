/*
 * A manager-level account report that also carries an Int64 order id.
 */
using System;
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountBalanceReport : ManagerAccountReport
    {
        [DataMember]
        public Int64 OrderId { get; set; }
    }
}
