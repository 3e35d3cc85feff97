using System;

namespace SharedDesktop
{
    /// <summary>
    /// Facts about the machine the program's parts size their work by.
    /// </summary>
    public static class SSEnvironment
    {
        /// <summary>
        /// One scan thread per processor.
        /// </summary>
        public static int ScanThreadCount => Environment.ProcessorCount;
    }
}
