/*
 * Request, report and notification for dropping sessions. The request's Type picks the scope, and
 * each of the three factories sets Type with only the field that scope needs: AccountLogin for
 * ByAccount, Group for ByGroup, neither for All. The notification wraps a whole request so its
 * recipients see the same scope and targets.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class DropSessionsRequest : ManagerAccountRequest
    {
        [DataMember]
        public DropSessionsRequestType Type { get; set; }
        [DataMember]
        public DropSessionsTargets Targets { get; set; }
        [DataMember]
        public int? AccountLogin { get; set; }
        [DataMember]
        public string Group { get; set; }

        public static DropSessionsRequest CreateForAccount(int AccountLogin, DropSessionsTargets targets)
        {
            return new DropSessionsRequest() { Type = DropSessionsRequestType.ByAccount, Targets = targets, AccountLogin = AccountLogin };
        }

        public static DropSessionsRequest CreateForGroup(string group, DropSessionsTargets targets)
        {
            return new DropSessionsRequest() { Type = DropSessionsRequestType.ByGroup, Targets = targets, Group = group };
        }

        public static DropSessionsRequest CreateFull(DropSessionsTargets targets)
        {
            return new DropSessionsRequest() { Type = DropSessionsRequestType.All, Targets = targets };
        }
        /// <summary>
        /// None of the factories sets ManagerSessionId; it stays null unless assigned afterwards.
        /// </summary>
        [DataMember]
        public string ManagerSessionId { get; set; }
    }

    [DataContract]
    public class DropSessionsReport : ManagerAccountReport
    {
    }

    [DataContract]
    public class DropSessionsNotification : Report
    {
        [DataMember]
        public DropSessionsRequest Request;
    }
}
