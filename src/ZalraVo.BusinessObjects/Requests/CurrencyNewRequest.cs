/*
 * Manager request to add a currency with a name and description, stamped with the caller's
 * ConfigVersion; Create fills the three data members straight from its arguments with no checks.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZalraVo.BusinessObjects.Requests
{
    [DataContract]
    public class CurrencyNewRequest : ManagerRequest
    {
        [DataMember]
        public int ConfigVersion { get; set; }
        [DataMember]
        public string CurrencyName { get; set; }
        [DataMember]
        public string Description { get; set; }

        public static CurrencyNewRequest Create(int ConfigVersion, string CurrencyName, string Description)
        {
            return new CurrencyNewRequest()
            {
                ConfigVersion = ConfigVersion,
                CurrencyName = CurrencyName,
                Description = Description,
            };
        }
    }
}
