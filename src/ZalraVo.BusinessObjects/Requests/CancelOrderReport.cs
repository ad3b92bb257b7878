using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    /// <summary>
    /// Server's report on cancelling order to Client
    /// </summary>
    [DataContract]
    public class CancelOrderReport : AccountScopeReport
    {
        public CancelOrderReport() { }
    }
}
