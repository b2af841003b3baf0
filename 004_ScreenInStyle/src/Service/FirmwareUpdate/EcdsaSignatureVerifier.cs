using System;
using System.IO;
using System.Security.Cryptography;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Verifies a package signature: base64 of an ECDSA (SHA-256) signature in DER form over the
    /// payload of SignaturePayloadBuilder, checked against a PEM public key.
    /// </summary>
    internal class EcdsaSignatureVerifier : ISignatureVerifier
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(EcdsaSignatureVerifier));

        private readonly string _publicKeyPem;

        public EcdsaSignatureVerifier() : this(GetDefaultPublicKeyPath())
        {
        }

        /// <summary>
        /// A missing or unreadable key file leaves the verifier without a key, so every signature
        /// fails.
        /// </summary>
        public EcdsaSignatureVerifier(string publicKeyPath)
        {
            try
            {
                _publicKeyPem = File.ReadAllText(publicKeyPath);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Firmware update public key could not be read: {publicKeyPath}", ex);
            }
        }

        public bool Verify(ManifestJson manifest, PackageEntry package)
        {
            if (_publicKeyPem is null)
            {
                return false;
            }

            try
            {
                var signature = Convert.FromBase64String(package.Signature);
                using var ecdsa = ECDsa.Create();
                ecdsa.ImportFromPem(_publicKeyPem);
                return ecdsa.VerifyData(
                    SignaturePayloadBuilder.BuildUtf8Bytes(manifest, package),
                    signature,
                    HashAlgorithmName.SHA256,
                    DSASignatureFormat.Rfc3279DerSequence);
            }
            catch (Exception ex) when (ex is FormatException or ArgumentException or CryptographicException)
            {
                Logger.Warn($"Signature could not be checked: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The key file ships next to the program.
        /// </summary>
        private static string GetDefaultPublicKeyPath()
        {
            return Path.Combine(AppContext.BaseDirectory, "FirmwareUpdatePublicKey.pem");
        }
    }
}
