/*
 * A manager-level account report with no members beyond those it inherits.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountCreditReport : ManagerAccountReport
    {
    }
}
