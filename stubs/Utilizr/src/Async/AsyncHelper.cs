// Stand-in for Utilizr.Async.AsyncHelper (the maker's async helpers): work run on the thread pool.
using System;
using System.Threading.Tasks;

namespace Utilizr.Async
{
    public static class AsyncHelper
    {
        public static IAsyncResult BeginExecute(Action action) => Task.Run(action);
    }
}
