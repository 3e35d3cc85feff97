/*
 * Holds the values that Initialize and ReloadEngine copy into the native init structure. Each path
 * default is read from Savapi.SavapiSdkBinPath when an instance is created, so changing that path
 * later does not affect existing instances.
 */
using System.IO;

namespace Dalrotia.SavapiNET
{
    public class SavapiGlobalInitProperties
    {
        /// <summary>
        /// Default API version 5.3 goes to native initialize; ReloadEngine sends 0.0 instead.
        /// </summary>
        private uint apiMajorVersion = 5;
        private uint apiMinorVersion = 3;
        private string engineDirectoryPath = Savapi.SavapiSdkBinPath;
        private string vdfsDirectoryPath = Savapi.SavapiSdkBinPath;
        private string avllDirectoryPath = Savapi.SavapiSdkBinPath;
        private string keyFile = Path.Combine(Savapi.SavapiSdkBinPath, "torveza.key");

        public uint ProductId { get; set; }

        public string KeyFileName
        {
            get { return keyFile; }
            set { keyFile = value; }
        }

        public uint ApiMajorVersion
        {
            get { return apiMajorVersion; }
            set { apiMajorVersion = value; }
        }

        public uint ApiMinorVersion
        {
            get { return apiMinorVersion; }
            set { apiMinorVersion = value; }
        }

        public string EngineDirectoryPath
        {
            get { return engineDirectoryPath; }
            set { engineDirectoryPath = value; }
        }

        public string VdfsDirectoryPath
        {
            get { return vdfsDirectoryPath; }
            set { vdfsDirectoryPath = value; }
        }

        public string AvDllDirectoryPath
        {
            get { return avllDirectoryPath; }
            set { avllDirectoryPath = value; }
        }

        public SavapiGlobalInitProperties Clone()
        {
            // Shallow copy, but every field is a uint or an immutable string, so the copy shares
            // no mutable state.
            return (SavapiGlobalInitProperties)this.MemberwiseClone();
        }
    }
}
