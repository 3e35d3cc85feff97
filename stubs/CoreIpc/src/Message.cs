// Stand-in for UiPath.CoreIpc.Message (the IPC library's call context): it carries the caller's callback address.
using Newtonsoft.Json;

namespace UiPath.CoreIpc
{
    public class Message
    {
        /// <summary>
        /// The pipe on which the caller serves its callbacks.
        /// </summary>
        public string CallbackAddress { get; set; }

        /// <summary>
        /// Set by the receiving server before the service sees the message: a proxy of the caller's callbacks.
        /// </summary>
        [JsonIgnore]
        public object Client { get; set; }

        public T GetCallback<T>() where T : class => Client as T;
    }
}
