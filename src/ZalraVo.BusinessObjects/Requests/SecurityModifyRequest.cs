/*
 * Manager request carrying a security's current name, a new name and a description, stamped with a
 * configuration version.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class SecurityModifyRequest : ManagerRequest
    {
        [DataMember]
        public Int32 ConfigVersion { get; set; }

        [DataMember]
        public String SecurityName { get; set; }

        [DataMember]
        public String NewSecurityName { get; set; }

        [DataMember]
        public String Description { get; set; }

        /// <summary>
        /// Copies all four arguments without checking them, so a null NewSecurityName or
        /// Description is stored as null.
        /// </summary>
        public static SecurityModifyRequest Create(Int32 ConfigVersion, String SecurityName, String NewSecurityName, String Description)
        {
            return new SecurityModifyRequest
            {
                ConfigVersion = ConfigVersion,
                SecurityName = SecurityName,
                NewSecurityName = NewSecurityName,
                Description = Description,
            };
        }
    }
}
