// Stand-in for Utilizr.Windows.CertificateUtil (the maker's certificate helpers).
using System.Security.Cryptography.X509Certificates;

namespace Utilizr.Windows
{
    public static class CertificateUtil
    {
        public static string GetPublisher(X509Certificate2 certificate) => certificate.GetNameInfo(X509NameType.SimpleName, false);
    }
}
