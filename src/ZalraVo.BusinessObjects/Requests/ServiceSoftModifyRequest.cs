/*
 * A manager-level request that updates one ServiceSoft entry by id. IsActive is nullable so the
 * request can leave it out.
 */
using System.Runtime.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class ServiceSoftModifyRequest : ManagerRequest
    {
        [DataMember]
        public int Id;

        [DataMember]
        public bool? IsActive;

        [DataMember]
        public string Comment;

        /// <summary>
        /// Fills the three public data fields in one call. Level is already Manager from the base
        /// constructor.
        /// </summary>
        public static ServiceSoftModifyRequest Create(int id, bool? isActive, string comment)
        {
            return new ServiceSoftModifyRequest()
            {
                Id = id,
                IsActive = isActive,
                Comment = comment
            };
        }
    }
}
