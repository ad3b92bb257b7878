/*
 * A manager-level account report with no members beyond those it inherits.
 */
using System.Runtime.Serialization;
using ZalraVo.BusinessObjects;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class AccountModifyReport : ManagerAccountReport
    {
    }
}
