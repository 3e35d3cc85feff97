// Stand-in for Utilizr.Windows.AuthenticodeTools (the maker's WinVerifyTrust calls), over the certificate classes.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Utilizr.Windows
{
    public static class AuthenticodeTools
    {
        /// <summary>
        /// Whether the file is signed by a certificate whose chain this machine trusts.
        /// </summary>
        public static bool IsTrusted(string path)
        {
            try
            {
                using (var chain = new X509Chain())
                    return chain.Build(new X509Certificate2(X509Certificate.CreateFromSignedFile(path)));
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Windows security catalogs are opened by the Windows catalog store, which this host lacks.
        /// </summary>
        public static bool IsCatalogFile(string path) => false;
    }
}
