// Stand-in for Utilizr.Logging.Loggers.Logger (the maker's logging library): a logger object handed to a component.
namespace Utilizr.Logging.Loggers
{
    /// <summary>
    /// Writes to the program's log (see Log).
    /// </summary>
    public class Logger
    {
        public void Info(string message) => Log.Info(message);
    }
}
