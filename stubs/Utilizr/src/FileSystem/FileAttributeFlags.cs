// Stand-in for Utilizr.FileSystem.FileAttributeFlags (the maker's names of the Windows file attribute bits).
using System;

namespace Utilizr.FileSystem
{
    [Flags]
    public enum FileAttributeFlags : uint
    {
        FILE_ATTRIBUTE_REPARSE_POINT = 0x400,
        FILE_ATTRIBUTE_OFFLINE = 0x1000,
        FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = 0x400000
    }
}
