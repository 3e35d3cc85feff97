// Stand-in for the maker's "show in Explorer" extension (Utilizr.Windows): opens the folder in the desktop's file browser.
using System.Diagnostics;
using System.IO;

namespace Utilizr.Windows
{
    public static class Explorer
    {
        /// <summary>
        /// On Windows Explorer opens the folder with the named item selected; elsewhere the folder is opened.
        /// </summary>
        public static void ShowItemsInExplorer(this string folder, string itemName = null)
        {
            if (Path.DirectorySeparatorChar == '\\')
                Process.Start("explorer.exe", itemName == null ? $"\"{folder}\"" : $"/select,\"{Path.Combine(folder, itemName)}\"");
            else
                Process.Start("xdg-open", $"\"{folder}\"");
        }
    }
}
