namespace GUI.Win.Controls
{
    /// <summary>
    /// Selects what a path selector lets the user pick; Files is the default (0) value.
    /// </summary>
    public enum PathSelectorMode
    {
        Files, Folders, ExecutableFiles, SingleFolder
    }
}
