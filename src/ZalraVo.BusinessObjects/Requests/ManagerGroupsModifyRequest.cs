/*
 * Manager request to change the groups text and rights of the entry named by the string
 * ManagerGroupsId, along with ConfigVersion; Create copies its four arguments into the members
 * unchanged.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ManagerGroupsModifyRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }

        /// <summary>
        /// A string here, where ManagerGroupsNewRequest identifies its target by a short ManagerId.
        /// </summary>
        [DataMember]
        public string ManagerGroupsId { get; set; }
        [DataMember]
        public string Groups { get; set; }
        [DataMember]
        public ManagerRightsGroup Rights { get; set; }

        public static ManagerGroupsModifyRequest Create(int ConfigVersion, string ManagerGroupsId,  string Groups, ManagerRightsGroup Rights)
        {
            return new ManagerGroupsModifyRequest()
            {
                ConfigVersion = ConfigVersion,
                ManagerGroupsId = ManagerGroupsId,
                Groups = Groups,
                Rights = Rights,
            };
        }
    }
}
