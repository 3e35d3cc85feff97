// Stand-in for Utilizr.Async.Sleeper (the maker's sleep helper).
using System.Threading;

namespace Utilizr.Async
{
    public static class Sleeper
    {
        /// <summary>
        /// Blocks the calling thread; zero or less returns at once.
        /// </summary>
        public static void Sleep(int milliseconds)
        {
            if (milliseconds > 0)
                Thread.Sleep(milliseconds);
        }
    }
}
