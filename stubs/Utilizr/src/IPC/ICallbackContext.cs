// Stand-in for Utilizr.IPC.ICallbackContext (the maker's IPC callback contract).
using System;
using System.Threading.Tasks;

namespace Utilizr.IPC
{
    public interface ICallbackContext
    {
        event EventHandler Disconnected;

        /// <summary>
        /// Called on the client's own callbacks object when the server it is connected to goes away.
        /// </summary>
        Task RaiseDisconnectEvent();
    }
}
