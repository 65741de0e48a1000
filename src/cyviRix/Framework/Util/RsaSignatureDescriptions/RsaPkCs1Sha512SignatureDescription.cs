/*
 * Describes an RSA PKCS#1 v1.5 signature with SHA-512 digests, so code that looks a signature
 * algorithm up by name gets a matching digest, signing formatter and verifying deformatter. The
 * constructor records the type names of these parts. CreateDeformatter wraps the given key
 * directly. CreateFormatter first reopens the signing key's container through explicit CSP
 * parameters and then wraps the new provider.
 */
using System;
using System.Security.Cryptography;

namespace cyviRix.Framework.Util.RsaSignatureDescriptions
{
    public class RsaPkCs1Sha512SignatureDescription : SignatureDescription
    {
        public RsaPkCs1Sha512SignatureDescription()
        {
            this.KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
            this.DigestAlgorithm = typeof(SHA512CryptoServiceProvider).FullName;
            this.FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            this.DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            var item = new RSAPKCS1SignatureDeformatter(key);
            // Specify the hash algorithm.
            item.SetHashAlgorithm(typeof(SHA512Managed).FullName);
            return item;
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // The cast throws InvalidCastException for any key that is not an
            // RSACryptoServiceProvider.
            var rsaKey = (RSACryptoServiceProvider)key;
            //CarefullyConsiderUsingMachineKeyStore
            var cspParams = new CspParameters
            {
                ProviderType = 24,
                KeyContainerName = rsaKey.CspKeyContainerInfo.KeyContainerName,
                KeyNumber = (int)rsaKey.CspKeyContainerInfo.KeyNumber
            };
            // The machine-store flag is carried over so that the container is looked up in the
            // same store the original key came from.
            if (rsaKey.CspKeyContainerInfo.MachineKeyStore)
            {
                cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            }

            // UseExistingKey makes the new provider open the key already stored under that
            // container name and key number instead of generating a fresh one.
            cspParams.Flags |= CspProviderFlags.UseExistingKey;
            rsaKey = new RSACryptoServiceProvider(cspParams);
            var item = new RSAPKCS1SignatureFormatter(rsaKey);
            // Specify the hash algorithm.
            item.SetHashAlgorithm(typeof(SHA512Managed).FullName);
            return item;
        }
    }
}
