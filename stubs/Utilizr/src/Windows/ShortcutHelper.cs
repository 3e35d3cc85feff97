// Stand-in for Utilizr.Windows.ShortcutHelper (the maker's .lnk shortcut reader).
using System;

namespace Utilizr.Windows
{
    public static class ShortcutHelper
    {
        public static string GetTargetPath(string shortcutPath)
        {
            throw new NotImplementedException();
        }
    }
}
