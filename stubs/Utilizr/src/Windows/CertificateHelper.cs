// Stand-in for Utilizr.Windows.CertificateHelper (the maker's reader of a file's Authenticode signature).
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Utilizr.Windows
{
    public static class CertificateHelper
    {
        /// <summary>
        /// The signer's certificate, or null for an unsigned file; publisher is the company the file's version
        /// information names.
        /// </summary>
        public static X509Certificate2 GetDigitalCertificate(string path, out string publisher)
        {
            publisher = null;
            try
            {
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                publisher = FileVersionInfo.GetVersionInfo(path).CompanyName;
                return certificate;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
