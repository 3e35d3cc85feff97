/*
 * Serializable event data naming a file with its creation and modification timestamps, held as
 * integers and fixed at construction because the properties have only getters.
 */
using System;

namespace JalleLix
{
    [Serializable]
    public class SafeFileNotificationArgs : EventArgs
    {
        public string FileName { get; }
        public int CreationTimestamp { get; }
        public int ModifiedTimestamp { get; }
        public SafeFileNotificationArgs(string fileName, int creationTimestamp, int modifiedTimestamp)
        {
            FileName = fileName;
            CreationTimestamp = creationTimestamp;
            ModifiedTimestamp = modifiedTimestamp;
        }
    }
}
