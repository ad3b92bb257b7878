/*
 * Manager request to change an existing currency, named by CurrencyName, to a NewCurrencyName and
 * Description, carrying the ConfigVersion passed by the caller; Create copies its four arguments
 * one to one into the matching members.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ZalraVo.Common;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class CurrencyModifyRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public string CurrencyName { get; set; }
        [DataMember]
        public string NewCurrencyName { get; set; }
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// No argument is checked, so null names pass into the request unchanged.
        /// </summary>
        public static CurrencyModifyRequest Create(int ConfigVersion, string CurrencyName, string NewCurrencyName, string Description)
        {
            return new CurrencyModifyRequest()
            {
                ConfigVersion = ConfigVersion,
                CurrencyName = CurrencyName,
                NewCurrencyName = NewCurrencyName,
                Description = Description,
            };
        }
    }
}
