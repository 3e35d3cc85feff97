using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Windows;

namespace SystemToolsWindows.Certificate
{
    [Serializable()]
    [DataContract()]
    public class CertificateInfo
    {
        [DataMember()]
        public bool IsSigned { get; set; }

        [DataMember()]
        public string Publisher { get; set; }

        [JsonConstructor()]
        public CertificateInfo()
        {
        }

        /// <summary>
        /// Builds the signature info for a file. Any failure while reading the signature leaves
        /// IsSigned false and sets Publisher to "(Unsigned)".
        /// </summary>
        public CertificateInfo(string file)
        {
            // If we still have .lnk in our path dig out our root target path
            // otherwise the certificate class will fail
            if (file.ToLower().EndsWith(".lnk"))
                file = ShortcutHelper.GetTargetPath(file);

            try
            {
                var cert = X509Certificate.CreateFromSignedFile(file);

                // A signature that does not verify counts as none.
                if (!AuthenticodeTools.IsTrusted(file))
                {
                    SetDefaults();
                    return;
                }

                // Use 2
                var cert2 = new X509Certificate2(cert);

                SetInfo(cert2);
            }
            catch (Exception)
            {
                // Publisher will be set to default
                SetDefaults();
            }
        }

        private void SetDefaults()
        {
            Publisher = GetText.L._m($"(Unsigned)");
        }

        private void SetInfo(X509Certificate2 X509)
        {
            IsSigned = true;

            // A plain comma split breaks quoted subject values that contain commas, so the CN part
            // can come out cut short.
            var list = X509.Subject.Split(',');
            foreach (var value in list)
            {
                if (value.StartsWith("CN="))
                {
                    Publisher = IsSigned ? value.Replace("CN=", String.Empty) : $"(Unsigned)";
                    return;
                }
            }

            // A signed certificate with no CN keeps IsSigned true but still gets the "(Unsigned)"
            // publisher text.
            SetDefaults();
        }
    }
}
