// Stand-in for Utilizr.Windows.CertificateUtil (the maker's certificate helpers).
using System.Security.Cryptography.X509Certificates;

namespace Utilizr.Windows
{
    public static class CertificateUtil
    {
        /// <summary>
        /// The certificate the file is signed with, or null for an unsigned file.
        /// </summary>
        public static X509Certificate2 GetCertifacte(string path) => CertificateHelper.GetDigitalCertificate(path, out _);

        public static string GetPublisher(X509Certificate2 certificate) => certificate.GetNameInfo(X509NameType.SimpleName, false);
    }
}
