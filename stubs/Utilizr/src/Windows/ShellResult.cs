// Stand-in for Utilizr.Windows.ShellResult (the outcome of Shell.Exec).
namespace Utilizr.Windows
{
    public class ShellResult
    {
        public int ExitCode { get; set; }
        public string Output { get; set; }
        public string ErrorOutput { get; set; }
        public string CommandWithArgs { get; set; }
    }
}
