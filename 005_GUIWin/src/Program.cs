namespace GUI.Win
{
    /// <summary>
    /// The GUI's entry point until its App (App.xaml, from which WPF makes the entry point) comes with the views; it
    /// goes then. There is no window to show yet, so it ends at once.
    /// </summary>
    internal static class Program
    {
        [System.STAThread]
        private static void Main()
        {
        }
    }
}
