/*
 * Turns the outcome of each service request into a typed browser-extension response and raises it
 * as a .NET event. Each On* method copies Browser and TabID from the message that started the
 * request, so a relay can route the response back to the same browser tab. It then adds the result
 * values and invokes the matching event on the calling thread. The methods are virtual, so a
 * subclass can change how results are delivered. They contain no await, so each returned Task has
 * completed by the time the handlers return. A Disconnected event, raised by RaiseDisconnectEvent,
 * reports loss of the service connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PasswordExtension.IPC;
using PasswordExtension.Model;
using PasswordExtension.Native.Messages;
using Utilizr.IPC;

namespace PasswordExtension.Service.IPC
{
    /// <summary>
    /// Implements the service callback contract purely by raising events and keeps no state besides
    /// its handlers, so one instance can serve every request; a handler subscribed to one event
    /// sees only that response type.
    /// </summary>
    public class AbstractPwdExtServiceCallbacks : IPwdExtServiceCallbacks, ICallbackContext, IPwdExtServiceCallbackEventRaiser
    {
        /// <summary>
        /// One event per response kind; when an event has no subscribers the ?. checks below skip
        /// it, so a result nobody listens for is dropped without error.
        /// </summary>
        public event EventHandler<ServiceResultEventArgs<CriticalErrorMessageResponse>> CriticalError;
        public event EventHandler<ServiceResultEventArgs<LoginMessageResponse>> LoginNeeded;
        public event EventHandler<ServiceResultEventArgs<CrcMessageResponse>> CrcNeeded;
        public event EventHandler<ServiceResultEventArgs<DomainListMessageResponse>> MatchedDomains;
        public event EventHandler<ServiceResultEventArgs<PasswordMessageResponse>> Password;
        public event EventHandler<ServiceResultEventArgs<LockStateCheckMessageResponse>> LockStateCheck;
        public event EventHandler<ServiceResultEventArgs<UnlockRequiredMessageResponse>> UnlockRequired;
        public event EventHandler<ServiceResultEventArgs<UnlockAttemptMessageResponse>> UnlockAttempted;
        public event EventHandler<ServiceResultEventArgs<CreateEntryMessageResponse>> CreatedEntry;
        public event EventHandler<ServiceResultEventArgs<HasEntryMessageResponse>> HasEntry;
        public event EventHandler<ServiceResultEventArgs<SaveDiscoveredEntryMessageResponse>> SaveDiscoveredEntry;
        public event EventHandler<ServiceResultEventArgs<UpdateDiscoveredEntryMessageResponse>> UpdateDicoveredEntry;

        /// <summary>
        /// Because the method is async, an exception from a handler, or a NullReferenceException
        /// when srcMsg is null, is stored in the returned Task instead of being thrown to the
        /// caller; the same holds for the other On* methods here.
        /// </summary>
        public virtual async Task OnCriticalError(BaseMessage srcMsg, string error)
        {
            // FailedMsgType records the type of the request that failed, letting the extension
            // tell which of its pending requests the error belongs to.
            this.CriticalError?.Invoke(this, new ServiceResultEventArgs<CriticalErrorMessageResponse>()
            {
                Result = new CriticalErrorMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    FailedMsgType = srcMsg.MsgType,
                    TabID = srcMsg.TabID,
                    Error = error
                }
            });
        }

        /// <summary>
        /// Same shape as OnCriticalError but without error text; the response type itself signals
        /// that a login is needed before srcMsg's request can proceed.
        /// </summary>
        public virtual async Task OnLoginNeeded(BaseMessage srcMsg)
        {
            this.LoginNeeded?.Invoke(this, new ServiceResultEventArgs<LoginMessageResponse>()
            {
                Result = new LoginMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    FailedMsgType = srcMsg.MsgType,
                    TabID = srcMsg.TabID
                }
            });
        }

        /// <summary>
        /// Like OnLoginNeeded, it echoes the failed request type so the extension can retry that
        /// request once the condition is met.
        /// </summary>
        public virtual async Task OnCrcNeeded(BaseMessage srcMsg)
        {
            this.CrcNeeded?.Invoke(this, new ServiceResultEventArgs<CrcMessageResponse>()
            {
                Result = new CrcMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    FailedMsgType = srcMsg.MsgType,
                    TabID = srcMsg.TabID
                }
            });
        }

        /// <summary>
        /// Unlike the three methods above, the request type goes into SourceMsgType rather than
        /// FailedMsgType.
        /// </summary>
        public virtual async Task OnUnlockRequired(BaseMessage srcMsg)
        {
            this.UnlockRequired?.Invoke(this, new ServiceResultEventArgs<UnlockRequiredMessageResponse>()
            {
                Result = new UnlockRequiredMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    SourceMsgType = srcMsg.MsgType,
                    TabID = srcMsg.TabID
                }
            });
        }

        /// <summary>
        /// Unlike the failure responses, no message type is echoed; only browser and tab identify
        /// where the list of matches goes.
        /// </summary>
        public virtual async Task OnMatchedDomains(PasswordExtension.Native.Messages.DomainListMessage srcMsg, List<DomainListItem> items)
        {
            this.MatchedDomains?.Invoke(this, new ServiceResultEventArgs<DomainListMessageResponse>()
            {
                Result = new DomainListMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    Matches = items
                }
            });
        }

        /// <summary>
        /// No message type is echoed here either; the response type alone tells the extension it
        /// carries the stored credentials.
        /// </summary>
        public virtual async Task OnPassword(PasswordMessage srcMsg, string password, string username)
        {
            this.Password?.Invoke(this, new ServiceResultEventArgs<PasswordMessageResponse>()
            {
                Result = new PasswordMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    Password = password,
                    Username = username
                }
            });
        }

        /// <summary>
        /// IsVaultLocked is set from pwdVaultLocked as it stands, so true here means the vault
        /// is still locked.
        /// </summary>
        public virtual async Task OnUnlockAttempted(UnlockAttemptMessage srcMsg, bool pwdVaultLocked, string password = null, string username = null)
        {
            // SourceMsgType comes from srcMsg.SourceMsgType, the type carried inside the unlock
            // message, not from srcMsg.MsgType, so the response names the request that led to the
            // unlock rather than the unlock attempt itself.
            this.UnlockAttempted?.Invoke(this, new ServiceResultEventArgs<UnlockAttemptMessageResponse>()
            {
                Result = new UnlockAttemptMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    SourceMsgType = srcMsg.SourceMsgType,
                    IsVaultLocked = pwdVaultLocked,
                    Password = password,
                    Username = username
                }
            });
        }

        /// <summary>
        /// The only method here that accepts a null srcMsg; the response is then addressed to
        /// BrowserIDs.All with TabID -1. Example: OnLockStateCheck(null, true) yields Browser =
        /// All, TabID = -1, IsVaultLocked = true.
        /// </summary>
        public virtual async Task OnLockStateCheck(LockStateCheckMessage srcMsg, bool isLocked)
        {
            this.LockStateCheck?.Invoke(this, new ServiceResultEventArgs<LockStateCheckMessageResponse>()
            {
                Result = new LockStateCheckMessageResponse
                {
                    Browser = srcMsg?.Browser ?? BrowserIDs.All,
                    TabID = srcMsg?.TabID ?? -1,
                    IsVaultLocked = isLocked 
                }
            });
        }

        /// <summary>
        /// Only the password is returned; none of the entry's other fields are echoed back.
        /// </summary>
        public virtual async Task OnCreatedEntry(CreateEntryMessage srcMsg, string password)
        {
            this.CreatedEntry?.Invoke(this, new ServiceResultEventArgs<CreateEntryMessageResponse>()
            {
                Result = new CreateEntryMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    Password = password
                }
            });
        }

        /// <summary>
        /// HasEntryWithDifferentPassword is true whenever the ID array is non-null, even if empty:
        /// new string[0] gives true with an empty PwdIds, while the default null gives false.
        /// Domain, Password and User are copied from the request so the extension can match the
        /// answer to the credentials it asked about.
        /// </summary>
        public virtual async Task OnHasEntry(HasEntryMessage srcMsg, bool existsInVault, string[] existsInVaultWithDifferentPasswordIDs = null)
        {
            this.HasEntry?.Invoke(this, new ServiceResultEventArgs<HasEntryMessageResponse>()
            {
                Result = new HasEntryMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    HasEntry = existsInVault,
                    Domain = srcMsg.Domain,
                    Password = srcMsg.Password,
                    User = srcMsg.User,
                    HasEntryWithDifferentPassword = existsInVaultWithDifferentPasswordIDs != null,
                    PwdIds = existsInVaultWithDifferentPasswordIDs
                }
            });
        }

        /// <summary>
        /// Error stays null unless the caller passes one; AddedSuccessfully alone is the success
        /// flag.
        /// </summary>
        public virtual async Task OnSaveDiscoveredEntry(SaveDiscoveredEntryMessage srcMsg, bool savedSuccessfully, string errorMessage = null)
        {
            this.SaveDiscoveredEntry?.Invoke(this, new ServiceResultEventArgs<SaveDiscoveredEntryMessageResponse>()
            {
                Result = new SaveDiscoveredEntryMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    AddedSuccessfully = savedSuccessfully,
                    Error = errorMessage
                }
            });
        }

        /// <summary>
        /// Mirrors OnSaveDiscoveredEntry; the event it raises is named UpdateDicoveredEntry.
        /// </summary>
        public virtual async Task OnUpdateDiscoveredEntry(UpdateDiscoveredEntryMessage srcMsg, bool updatedSuccessfully, string errorMessage = null)
        {
            this.UpdateDicoveredEntry?.Invoke(this, new ServiceResultEventArgs<UpdateDiscoveredEntryMessageResponse>()
            {
                Result = new UpdateDiscoveredEntryMessageResponse()
                {
                    Browser = srcMsg.Browser,
                    TabID = srcMsg.TabID,
                    UpdatedSuccessfully = updatedSuccessfully,
                    Error = errorMessage
                }
            });
        }

        /// <summary>
        /// PwdExtServiceCallbacks declares an event of the same name that hides this one, so
        /// subscribers reached through that type attach to the subclass event.
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Raises with EventArgs.Empty; with no await, the handlers run before the returned Task
        /// completes.
        /// </summary>
        public async Task RaiseDisconnectEvent()
        {
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
