// Stand-in for Utilizr.Windows.CertificateHelper (the maker's reader of a file's Authenticode signature).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Utilizr.Windows
{
    public static class CertificateHelper
    {
        /// <summary>
        /// The signer's certificate, or null for an unsigned file or one that can't be read; thumbprint is that certificate's (null when unsigned).
        /// </summary>
        public static X509Certificate2 GetDigitalCertificate(string path, out string thumbprint)
        {
            thumbprint = null;
            try
            {
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                thumbprint = certificate.Thumbprint;
                return certificate;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
