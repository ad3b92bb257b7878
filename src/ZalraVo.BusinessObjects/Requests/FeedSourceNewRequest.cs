/*
 * Manager request to create a feed source with a type, name, enabled flag and configuration text,
 * tagged with the caller's ConfigVersion.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class FeedSourceNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public FeedSourceType Type { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public string Configuration { get; set; }

        /// <summary>
        /// Type and IsEnabled are value types, so every request built here carries a definite value
        /// for both; Name and Configuration may still be null.
        /// </summary>
        public static FeedSourceNewRequest Create(
            int ConfigVersion,
            FeedSourceType Type,
            string Name,
            bool IsEnabled,
            string Configuration)
        {
            return new FeedSourceNewRequest()
            {
                ConfigVersion = ConfigVersion,
                Type = Type,
                Name = Name,
                IsEnabled = IsEnabled,
                Configuration = Configuration
            };
        }
    }
}
