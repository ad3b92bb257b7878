/*
 * Manager request to add groups text and a rights set for the manager with the given short
 * ManagerId, stamped with ConfigVersion; Create copies its four arguments straight into the data
 * members with no checks.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerGroupsNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }

        [DataMember]
        public short ManagerId { get; set; }
        [DataMember]
        public string Groups { get; set; }
        [DataMember]
        public ManagerRightsGroup Rights { get; set; }

        public static ManagerGroupsNewRequest Create(int ConfigVersion, short ManagerId, string Groups, ManagerRightsGroup Rights)
        {
            return new ManagerGroupsNewRequest()
            {
                ConfigVersion = ConfigVersion,
                ManagerId = ManagerId,
                Groups = Groups,
                Rights = Rights,
            };
        }
    }
}
