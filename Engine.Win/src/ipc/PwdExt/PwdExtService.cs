using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Engine.Win.ipc.ProtectedProcess;
using PasswordExtension.IPC;
using PasswordExtension.Service.IPC;
using UiPath.CoreIpc;
using Utilizr.Logging;

namespace Engine.Win.ipc.PwdExt
{
    /// <summary>
    /// The vault service that the browser extension's host (PasswordExtension) calls. It runs in the GUI, beside the vault, and is
    /// started there by Start.
    /// </summary>
    public class PwdExtService : AbstractPwdExtService
    {
        private readonly Clients _clients = new Clients();

        /// <summary>
        /// Serves the service at the address the extension's host connects to.
        /// </summary>
        public static void Start() => SingletonServiceHelper<PwdExtService, IPwdExtService, IPwdExtServiceCallbacks>.StartServer(Info.ADDRESS);

        protected override bool IsLoggedIn => Engine.Win.SSApp.AppState.IsLoggedIn;

        public override Task RegisterForCallbacks(Message message) => _clients.RegisterForCallbacks(message);

        protected override void InvokeAll(Action<IPwdExtServiceCallbacks> action) => _clients.All(action);

        /// <summary>
        /// Starts the GUI program with the arguments; a GUI already running is handed them by the one started.
        /// </summary>
        protected override void ShowPasswordVaultOnApp(params string[] extraArgs)
        {
            try
            {
                Process.Start(new ProcessStartInfo(ProtectedProcessService.GuiPath, string.Join(" ", extraArgs.Select(a => "\"" + a + "\""))) { UseShellExecute = false }).Dispose();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, ProtectedProcessService.GuiPath);
            }
        }

        private class Clients : DuplexService<IPwdExtServiceCallbacks>
        {
            /// <summary>
            /// The action gets a stand-in of each client's callbacks that keeps the task of the call made on it, so a
            /// client that can no longer be reached is dropped.
            /// </summary>
            public void All(Action<IPwdExtServiceCallbacks> action) => InvokeAll(client =>
            {
                var call = new CallRecorder(client);
                action((IPwdExtServiceCallbacks)call.GetTransparentProxy());
                return call.Task;
            });
        }

        private class CallRecorder : RealProxy
        {
            private readonly IPwdExtServiceCallbacks _client;

            public CallRecorder(IPwdExtServiceCallbacks client) : base(typeof(IPwdExtServiceCallbacks))
            {
                _client = client;
            }

            public Task Task { get; private set; } = Task.CompletedTask;

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var result = call.MethodBase.Invoke(_client, call.Args);
                Task = result as Task ?? Task;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
