// Stand-in for Utilizr.IPC.IDuplexService (the maker's IPC service contract with callbacks).
using System.Threading.Tasks;
using UiPath.CoreIpc;

namespace Utilizr.IPC
{
    public interface IDuplexService
    {
        Task Ping();

        /// <summary>
        /// Called by a duplex client when it connects; message.GetCallback gives a proxy of its callbacks.
        /// </summary>
        Task RegisterForCallbacks(Message message);
    }
}
