namespace JalleLix
{
    using Dalrotia.SavapiNET;

    /// <summary>
    /// Pairs an opened archive's path with the engine data returned when opening it.
    /// </summary>
    internal class ArchiveInfo
    {
        public string RootPath { get; }
        public OpenArchiveData ArchiveData { get; }

        /// <summary>
        /// Arguments are stored as given, without null checks or copying.
        /// </summary>
        public ArchiveInfo(string rootPath, OpenArchiveData archiveData)
        {
            RootPath = rootPath;
            ArchiveData = archiveData;
        }
    }
}
