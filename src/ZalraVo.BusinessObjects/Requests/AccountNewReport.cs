/*
 * A manager-level account report that carries an AccountInfo.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountNewReport : ManagerAccountReport
    {
        [DataMember]
        public AccountInfo Account { get; set; }
    }
}
