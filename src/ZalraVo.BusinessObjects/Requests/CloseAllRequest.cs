using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    /// <summary>
    /// Client's request to close all opened positions
    /// </summary>
    [DataContract]
    public class CloseAllRequest : AccountScopeRequest
    {
    }

    /// <summary>
    /// Reply sent to the manager for a close-all request; it holds no data of its own.
    /// </summary>
    [DataContract]
    public class CloseAllReport : ManagerAccountReport
    {
    }
}
