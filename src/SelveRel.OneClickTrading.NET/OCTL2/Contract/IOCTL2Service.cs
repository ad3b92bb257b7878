/*
 * Declares a WCF service contract that a client proxy can call. It fetches connection settings,
 * version settings, an account type and the configuration version, with results returned as out
 * parameters.
 */
using OCTL2.BusinessObjects;
using System.ServiceModel;

namespace OCTL2.Contract
{
    [ServiceContract]
    public interface IOCTL2Service
    {
        [OperationContract]
        void GetConnection(string companyName, string ecnOrStp, bool isDemo, out FixConnectionStringBuilderContainer connection,
            out string symbolPostfix, out int maxMarketDepth, out int marketDepth);

        [OperationContract]
        void GetVersionSettings(string companyName, out string address, out string versionFileURI);

        [OperationContract]
        long GetAccountType(int metaCompany, int accountNumber, string accountServer, bool isDemo);

        [OperationContract]
        string GetConfigVersion();
    }
}
