/*
 * Runs the engine's external update program as a hidden child process and reports its exit code
 * through UpdateFinished. An interlocked flag lets only one update run at a time; it is cleared on
 * a signature or start failure, on an exit code other than Success, when the library raises
 * EngineReloaded, or when no reload can follow. After a successful product update, if engine
 * reloads are accepted, a thread-pool work item asks the library to reload the engine. Before the
 * default program is started, its certificate chain, signer name and file signature are checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Utilizr.Windows;

namespace Dalrotia.SavapiNET
{
    public class UpdateFinishedEventArgs : EventArgs
    {
        public UpdateResult UpdateResult;
        /// <summary>
        /// Set only by the two-argument constructor; otherwise null.
        /// </summary>
        public string Message;

        public UpdateFinishedEventArgs(UpdateResult updateResult)
        {
            UpdateResult = updateResult;
        }

        public UpdateFinishedEventArgs(UpdateResult updateResult, string Message) : this(updateResult)
        {
            this.Message = Message;
        }
    }

    public class Updater
    {
        public event EventHandler<UpdateFinishedEventArgs> UpdateFinished;

        /// <summary>
        /// Id of the process whose reload is running, or 0; it keeps two reload work items from
        /// running at once.
        /// </summary>
        private int currentUpdateProcessId;
        /// <summary>
        /// 0 when idle, 1 while an update or its engine reload is pending.
        /// </summary>
        private int updateOnProgress;
        /// <summary>
        /// Replaced at the start of every run and filled with the child's standard-error lines.
        /// </summary>
        private StringBuilder stdErrorData;

        public Updater()
        {
            currentUpdateProcessId = 0;
            updateOnProgress = 0;
            stdErrorData = new StringBuilder();

            // Any EngineReloaded event, including the barrier's reload-done signal, ends the
            // pending state.
            Savapi.EngineReloaded += (sender, args) => 
                {
                    Interlocked.Exchange(ref updateOnProgress, 0);
                };
        }

        public void UpdateEngine()
        {
            // Moves the flag from 0 to 1 atomically; a call made while it is 1 returns without
            // starting anything and without raising UpdateFinished.
            if (Interlocked.CompareExchange(ref updateOnProgress, 1, 0) != 0)
            {
                return;
            }

            // Validate the program is signed by Dalrotia
            string programPath = Path.Combine(Savapi.SavapiSdkBinPath, "SavapiUpdate");
            if (!IsDalrotiaSignedFile(programPath))
            {
                Interlocked.Exchange(ref updateOnProgress, 0);
                throw new InvalidProgramException("The file does not have valid signature");
            }

            UpdateEngine(programPath, "--check-for-updates-online -noui");
        }

        /// <summary>
        /// This overload neither checks nor sets the flag; it clears the flag on a start failure
        /// and through the exit handler.
        /// </summary>
        public void UpdateEngine(string programPath, string parameters)
        {
            try
            {
                // The program always gets --ignore-sdk-version before the caller's parameters and
                // runs in the SDK bin directory; both output streams are redirected for
                // asynchronous reading.
                Process updateProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = programPath,
                        Arguments = "--ignore-sdk-version " + parameters,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        WorkingDirectory = Savapi.SavapiSdkBinPath,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                    }
                };

                stdErrorData = new StringBuilder();

                // The empty handler still lets BeginOutputReadLine drain standard output, so the
                // child does not block on a full pipe.
                updateProcess.OutputDataReceived += (sender, args) =>
                {
                };
                updateProcess.ErrorDataReceived += (sender, args) =>
                {
                    // Null data marks the end of the stream; lines are appended without
                    // separators.
                    if (args == null || args.Data == null)
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(args.Data))
                    {
                        stdErrorData.Append(args.Data);
                    }
                };
                // Required for Exited to be raised.
                updateProcess.EnableRaisingEvents = true;
                updateProcess.Exited += (sender, args) =>
                {
                    HandleUpddateFinished(sender as Process);
                }; 

                updateProcess.Start();

                updateProcess.BeginOutputReadLine();
                updateProcess.BeginErrorReadLine();
            }
            catch (Exception)
            {
                // Cleared so a later call can retry; the new exception carries the path and
                // parameters but not the original exception.
                Interlocked.Exchange(ref updateOnProgress, 0);
                throw new Exception("Failed to update the engine: " + programPath + " " + parameters);
            }
        }

        private void HandleUpddateFinished(Process updateProcess)
        {
            if (UpdateFinished != null)
            {
                // Only this exit code passes the collected standard-error text along; every other
                // code is cast to UpdateResult as it is.
                if (updateProcess.ExitCode == (int)UpdateResult.BackAgentUploadRequestFailed)
                {
                    Utilizr.Logging.Log.Error("Savapi", 
                                              $"Engine update failed {updateProcess.ExitCode} - {stdErrorData.ToString()}");
                    UpdateFinished(this, new UpdateFinishedEventArgs(UpdateResult.BackAgentUploadRequestFailed, stdErrorData.ToString()));
                }
                else
                {
                    UpdateFinished(this, new UpdateFinishedEventArgs((UpdateResult)updateProcess.ExitCode));
                }
            }

            // The reload runs on a pool thread so the Exited handler returns without waiting for
            // it.
            if (updateProcess.ExitCode == (int)UpdateResult.UpdatedProductsSuccessfully &&
                Savapi.EngineReloadHandling == EngineReloadHandling.AcceptEngineReload)
            {
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    // Claims the slot with this process's id only when no reload is running; a
                    // second work item arriving meanwhile returns.
                    if (Interlocked.CompareExchange(ref currentUpdateProcessId, updateProcess.Id, 0) != 0)
                    {
                        return;
                    }
                    if (Savapi.IsInitialized)
                    {
                        Savapi.ReloadEngine();
                    }
                    else
                    {
                        // With no initialized library no reload will raise EngineReloaded, so the
                        // flag is cleared here instead.
                        Interlocked.Exchange(ref updateOnProgress, 0);
                    }
                    Interlocked.Exchange(ref currentUpdateProcessId, 0);
                });
            }

            // Any exit code other than Success clears the flag at once.
            if (updateProcess.ExitCode != (int)UpdateResult.Success)
            {
                Interlocked.Exchange(ref updateOnProgress, 0);
            }
        }

        /// <summary>
        /// Returns false instead of throwing on any failure: no embedded certificate, a chain that
        /// does not build, or a CryptographicException.
        /// </summary>
        private static bool IsDalrotiaSignedFile(string filePath)
        {
            X509Certificate2 cert;
            try
            {
                cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
            }
            catch (Exception)
            {
                return false;
            }

            using (cert)
            using (X509Chain chain = new X509Chain())
            {
                // Revocation is checked online for every certificate except the root, and the
                // chain must also satisfy the added application policy OID.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                try
                {
                    if (!chain.Build(cert))
                    {
                        return false;
                    }
                }
                catch (CryptographicException)
                {
                    return false;
                }
                // The subject check is a substring match on the signer name; the file's own
                // signature must verify too, so a program altered after signing is refused.
                return cert.Subject.Contains("SAVAPI-SDK-UPDATE") && AuthenticodeTools.IsTrusted(filePath);
            }
        }
    }
}
