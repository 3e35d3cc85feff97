// Stand-in for Utilizr.FileSystem.FileExtensions (the maker's lists of file extensions by kind, without dots).
namespace Utilizr.FileSystem
{
    public static class FileExtensions
    {
        public static readonly string[] Executables = { "exe", "dll", "com", "scr", "sys", "cpl", "ocx", "drv", "msi", "bat", "cmd", "ps1", "vbs", "js", "jar", "lnk", "pif", "hta" };
        public static readonly string[] Documents = { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "odt", "ods", "odp", "pdf", "rtf", "txt", "csv" };

        public static readonly string[] Music = { "mp3", "wav", "wma", "aac", "flac", "ogg", "m4a", "aiff" };

        public static readonly string[] Photos = { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "heic", "raw", "psd" };

        public static readonly string[] Videos = { "mp4", "avi", "mkv", "mov", "wmv", "flv", "mpg", "mpeg", "m4v", "webm" };

        public static readonly string[] Archives = { "zip", "rar", "7z", "tar", "gz", "bz2", "cab" };

        public static readonly string[] DiskImages = { "iso", "img", "vhd", "vhdx", "vmdk", "dmg" };
    }
}
