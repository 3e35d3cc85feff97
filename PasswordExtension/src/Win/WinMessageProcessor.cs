/*
 * Adapts the shared message processor to Windows. The caller check walks the parent processes
 * looking for an allowed code-signing publisher. It also requires that the Chrome, Firefox and
 * Edge manifests list no extension beyond the allowed ones. Incoming JSON is deserialized and the
 * matching service call runs through PwdExtClient on a background thread. A failure there is sent
 * back to the browser as a CriticalError response and then raised as a fatal error. Outgoing
 * responses are serialized and passed to the write delegate given to the constructor.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using PasswordExtension.Model;
using PasswordExtension.Native;
using PasswordExtension.Native.Messages;
using PasswordExtension.Win.Ipc;
using Utilizr.Util;
using PasswordExtension.IPC;
using System.Text;
using Newtonsoft.Json;
using Utilizr.Windows;
using Utilizr.Logging;
using Utilizr;
using PasswordExtension.Service.IPC;
using Branding.Desktop;

namespace PasswordExtension.Win
{
    internal class WinMessageProcessor : AbstractMessageProcessor
    {
        /// <summary>
        /// Supplied by App; writes a raw JSON string to the native messaging port.
        /// </summary>
        private Action<string> _sendMessage;

        public static string LogCat => "nm-processor";

        public WinMessageProcessor(Action<string> sendMessage)
        {
            this._sendMessage = sendMessage;

            // FailedToStart is static, so failures from any PwdExtClient start attempt, not only
            // this instance's, become fatal errors here.
            PwdExtClient.FailedToStart += delegate (object s, ExceptionEventArgs e)
            {
                this.OnFatalError(e.Exception);
            };
        }

        public override bool IsAuthenticatedCaller()
        {
            // Starts false, so any exception below leaves the caller rejected.
            bool isAuthenticated = false;
            try
            {
                var procInfo = ProcessHelper.GetRunningParentProcess();

                bool parentAuthenticated = false;
                // Walks up the ancestors until one's signing publisher equals an allowed name,
                // compared case-insensitively. A process with no certificate or publisher is
                // skipped, not rejected.
                while (procInfo != null && procInfo.Process.Id > 0)
                // get the parent process until there arent any more, in the case a native host sits inbetween
                {
                    var parentCertificate = CertificateUtil.GetCertifacte(procInfo.ExecutablePath);
                    var parentCertPublisher = parentCertificate == null ? null : CertificateUtil.GetPublisher(parentCertificate);
                    if (parentCertPublisher != null && _allowedPublishers.Any(p => string.Equals(parentCertPublisher, p, StringComparison.OrdinalIgnoreCase)))
                    {
                        parentAuthenticated = true;
                        break;
                    }
                    // Moves one level up; the loop ends when there is no parent or the process ID
                    // is 0.
                    procInfo = ProcessHelper.GetRunningParentProcess(procInfo.Process.Id);
                }

                // Logging only; these records do not change the result computed here.
                foreach (var allowedRecord in Loadable<ManifestCheck>.Instance.Allowed)
                {
                    Log.Info(LogCat, "Allowed manifest record: Key=" + allowedRecord.Key + ", Values=" + string.Join(";", allowedRecord.Value));
                }

                // CheckNoExtraExtensions returns true when no unexpected extension is found, so
                // the negation is true when one is found.
                bool foundNewBadExt = !ManifestCheck.CheckNoExtraExtensions(new[] { Engine.Win.ipc.SSApp.SSAppService.ChromeManifest, Engine.Win.ipc.SSApp.SSAppService.FirefoxManifest, Engine.Win.ipc.SSApp.SSAppService.EdgeManifest });

                Log.Info("AUTH", $"Parent process authenticated: {parentAuthenticated} noUnknownManifestsFound: {!foundNewBadExt}");

                // Both conditions must hold: a signed ancestor alone is rejected if any manifest
                // lists an unknown extension.
                isAuthenticated = parentAuthenticated && !foundNewBadExt;
            }
            catch (Exception ex)
            {
                Log.Exception("NMH-AUTH", ex, "");
            }
            return isAuthenticated;
        }

        public override void SendJson(BaseMessageResponse responseObj)
        {
            try
            {
                // Serialization and write failures both land in the catch below and are logged
                // instead of thrown.
                var rawJson = JsonConvert.SerializeObject(responseObj);

                Log.Info(LogCat, "Sending json message: Type: {0} Browser: {1} TabID: {2}", responseObj.MsgType, responseObj.Browser, responseObj.TabID);

                _sendMessage(rawJson);
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "Failed attempting to send JSON to web extension response. MsgType: " + responseObj.MsgType);
            }
        }

        /// <summary>
        /// Deserialization happens on the calling thread, so malformed JSON throws to the caller
        /// before any service call; only the service work runs asynchronously.
        /// </summary>
        public override void HandleReceivedMessage<TMessage, TMessageReponse>(string rawJson, Action<IPwdExtService, TMessage> serviceWork)
        {
            var msg = JsonConvert.DeserializeObject<TMessage>(rawJson);
            PwdExtClient.Invoke(service =>
            {
                serviceWork(service, msg);
            }, ar =>
            {
                try
                {
                    PwdExtClient.EndInvoke(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "");
                    StringBuilder errorMessage = new StringBuilder();
                    errorMessage.Append(ex.Message);
                    // Collects the whole inner-exception chain: an outer "A" wrapping "B" wrapping
                    // "C" becomes "A :: B :: C".
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        errorMessage.Append(" :: " + inner.Message);
                    }
                    var resp = new CriticalErrorMessageResponse()
                    {
                        MsgType = MessageIDs.CriticalError,
                        Error = errorMessage.ToString(),
                        Browser = msg.Browser,
                        TabID = msg.TabID
                    };
                    // Sent before OnFatalError so the browser receives the error before the host
                    // is told to exit.
                    SendJson(resp);
                    OnFatalError(ex);
                }

            }, true);
        }
    }
}
