namespace JalleLix
{
    /// <summary>
    /// Publisher names of the maker's own products, as the safe-certificate check compares them
    /// (upper case, or made upper case where Filter calls ToUpperInvariant).
    /// </summary>
    internal static class GlobalConst
    {
        internal const string InvaliMinor = "INVALI MINOR";
        internal const string InvaliGreen = "INVALI GREEN";
        internal const string InvaliPink = "INVALI PINK";
        internal const string InvaliRed = "INVALI RED";
        internal const string InvaliYellow = "INVALI YELLOW";
        internal const string InvaliOrange = "INVALI ORANGE";
        internal const string InvaliBurgundy = "INVALI BURGUNDY";
        internal const string InvaliBlack = "INVALI BLACK";
        internal const string InvaliPurple = "InvaliPurple";
        internal const string InvaliPurpleSpaces = "Invali Purple";
        internal const string InvaliDarkGreen = "InvaliDarkGreen";
        internal const string InvaliDarkGreenSpaces = "Invali Dark Green";
        internal const string InvaliAqua = "InvaliAqua";
        internal const string InvaliAquaSpaces = "Invali Aqua";
        internal const string InvaliPink1 = "InvaliPink1";
        internal const string InvaliPink1Spaces = "Invali Pink 1";
        internal const string InvaliBurgundy1 = "InvaliBurgundy1";
        internal const string InvaliBurgundy1Spaces = "Invali Burgundy 1";
        internal const string InvaliBeaver = "InvaliBeaver";
        internal const string InvaliBeaverSpaces = "Invali Beaver";
        internal const string InvaliBrown = "InvaliBrown";
        internal const string InvaliBrownSpaces = "Invali Brown";
        internal const string InvaliGrass = "InvaliGrass";
        internal const string Dalrotia = "DALROTIA";
    }

    /// <summary>
    /// Pieces of the realtime exception paths: the wildcard appended to a folder, the folders
    /// always excepted, and the engine's context-menu launcher process.
    /// </summary>
    internal static class DalrotiaConst
    {
        internal const string All = @"\*";
        internal const string ProgramData = "%ProgramData%";
        internal const string WindowsApps = "WindowsApps";
        internal const string LaunchEeContextmanager = "LaunchEeContextmanager.exe";
        internal const string lec = @"\" + LaunchEeContextmanager;
    }

    /// <summary>
    /// Log category and texts of the exclusion changes.
    /// </summary>
    internal static class EnvConst
    {
        internal const string SPAV = "SPAV";
        internal const string AddFilePath = "Whitelisted file path: ";
        internal const string AddFolderPath = "Whitelisted by folder: ";
        internal const string SuccessAddFile = "Added file ";
        internal const string ToWL = " to the whitelist";
        internal const string RemovedFromWl = "Removed {0} (file: {1}) from the whitelist: {2}";
        internal const string AboutFile = "path";
        internal const string PathChReq = "{0} change requested (app domain {1})";
        internal const string ExceptPath = "Excepted path";
    }

    internal static class Globals
    {
        internal const string LogPrefix = "JalleLix: ";
    }

    internal static class ScanTimerEvents
    {
        internal const string SCAN = "SCAN";
    }

    namespace Common
    {
        internal static class Constants
        {
            /// <summary>
            /// A quarantine entry's header file, the one the item listing reads.
            /// </summary>
            internal const string QuarantineExtension = ".aquard";
        }
    }
}
