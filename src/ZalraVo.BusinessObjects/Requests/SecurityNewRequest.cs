/*
 * Manager request carrying the name and description for a new security, stamped with a
 * configuration version.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class SecurityNewRequest : ManagerRequest
    {
        [DataMember]
        public Int32 ConfigVersion { get; set; }

        [DataMember]
        public String SecurityName { get; set; }

        [DataMember]
        public String Description { get; set; }

        /// <summary>
        /// Copies the arguments without checking them, so null values pass through unchanged.
        /// </summary>
        public static SecurityNewRequest Create(Int32 ConfigVersion, String SecurityName, String Description)
        {
            return new SecurityNewRequest
            {
                ConfigVersion = ConfigVersion,
                SecurityName = SecurityName,
                Description = Description,
            };
        }
    }
}
