// Stand-in for Utilizr.IPC.ClientContainer (the maker's factory of IPC clients).
namespace Utilizr.IPC
{
    public static class ClientContainer
    {
        /// <summary>
        /// A client of the service at address that serves callbacks to it.
        /// </summary>
        public static ClientContainer<TSvc, TCb> CreateDuplex<TSvc, TCb>(string address, TCb callbacks) where TSvc : class where TCb : class
        {
            return new ClientContainer<TSvc, TCb>(address, callbacks);
        }
    }
}
