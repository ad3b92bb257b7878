/*
 * Manager request carrying a whole ServerConfig together with the configuration version it is
 * stamped with.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System;
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class SetServerConfigRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }

        [DataMember]
        public ServerConfig ServerConfig { get; set; }

        /// <summary>
        /// Stores the ServerConfig reference it is given and does not copy it.
        /// </summary>
        public static SetServerConfigRequest Create(Int32 ConfigVersion, ServerConfig ServerConfig)
        {
            return new SetServerConfigRequest
            {
                ConfigVersion = ConfigVersion,
                ServerConfig = ServerConfig,
            };
        }
    }
}
