/*
 * Manager request carrying a ServerTimeConfig together with the configuration version it is
 * stamped with.
 */
namespace ZalraVo.BusinessObjects.Requests
{
    using System.Runtime.Serialization;
    using ZalraVo.Common.Business;
    using ZalraVo.Common;

    [DataContract]
    public class SetServerTimeRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }

        [DataMember]
        public ServerTimeConfig ServerTime { get; set; }

        /// <summary>
        /// Builds the request field by field and produces the same result as the object
        /// initializers used by the other factories.
        /// </summary>
        public static SetServerTimeRequest Create(int ConfigVersion, ServerTimeConfig ServerTime)
        {
            SetServerTimeRequest Result = new SetServerTimeRequest();
            Result.ConfigVersion = ConfigVersion;
            Result.ServerTime = ServerTime;
            return Result;
        }
    }
}
