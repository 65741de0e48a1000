/*
 * Registers the three RSA signature descriptions with CryptoConfig under their XML signature
 * algorithm identifiers, so name-based lookups of those identifiers create these classes. It must
 * run before anything asks for them by name.
 */
using System.Security.Cryptography;

namespace cyviRix.Framework.Util.RsaSignatureDescriptions
{
    public static class SignatureDescriptionUtil
    {
        public static void AddSignatureDescriptions()
        {
            CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha512SignatureDescription),
                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512");
            CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha384SignatureDescription), 
                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha384");
            CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription), 
                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
        }
    }
}
