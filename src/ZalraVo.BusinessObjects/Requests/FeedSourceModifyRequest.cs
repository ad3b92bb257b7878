/*
 * Manager request to change a feed source found by FeedSourceName; NewType and IsEnabled are
 * nullable, unlike in FeedSourceNewRequest, so a request can carry no value for them, and Create
 * copies all six arguments unchanged.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class FeedSourceModifyRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public string FeedSourceName { get; set; }
        [DataMember]
        public FeedSourceType? NewType { get; set; }
        [DataMember]
        public string NewName { get; set; }
        [DataMember]
        public bool? IsEnabled { get; set; }
        [DataMember]
        public string Configuration { get; set; }

        /// <summary>
        /// Nulls in NewType, NewName, IsEnabled or Configuration pass straight into the request;
        /// nothing here checks or fills them.
        /// </summary>
        public static FeedSourceModifyRequest Create(int ConfigVersion, string FeedSourceName, FeedSourceType? NewType, string NewName, bool? IsEnabled, string Configuration)
        {
            return new FeedSourceModifyRequest()
            {
                ConfigVersion = ConfigVersion,
                FeedSourceName = FeedSourceName,
                NewType = NewType,
                NewName = NewName,
                IsEnabled = IsEnabled,
                Configuration = Configuration,
            };
        }
    }
}
