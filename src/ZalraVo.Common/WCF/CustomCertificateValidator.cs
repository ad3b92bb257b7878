/*
 * Validates a certificate by delegating to the built-in chain-trust validator, which throws when
 * no chain to a trusted root can be built.
 */
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;

namespace ZalraVo.Common.WCF
{
    public class CustomCertificateValidator : X509CertificateValidator
    {
        public override void Validate(X509Certificate2 certificate)
        {
            X509CertificateValidator.ChainTrust.Validate(certificate);
        }
    }
}
