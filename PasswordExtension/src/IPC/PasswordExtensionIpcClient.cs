/*
 * Declares the duplex WCF contract between the password extension and the service that holds the
 * vault. The client sends request messages through IPwdExtService, and the service answers by
 * calling back into IPwdExtServiceCallbacks instead of returning values. Apart from IsAlive, every
 * request returns a bare Task, so its result arrives only as a callback. Each callback carries the
 * request as srcMsg, so the receiver can match answers to requests.
 * IPwdExtServiceCallbackEventRaiser pairs each callback with an event whose arguments wrap the
 * matching response message type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading.Tasks;

using PasswordExtension.Native.Messages;

using Utilizr.Logging;
namespace PasswordExtension.IPC
{
    /// <summary>
    /// CallbackContract ties this contract to IPwdExtServiceCallbacks, so a duplex channel opened
    /// on it must be given an object that implements those callbacks.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IPwdExtServiceCallbacks))]
    public interface IPwdExtService : Utilizr.IPC.IDuplexService
    {
		Task<bool> IsAlive();
		Task GetMatchedDomains(DomainListMessage domainMessage);
		Task GetPassword(PasswordMessage passwordMessage);
		Task AttemptPasswordVaultUnlock(UnlockAttemptMessage unlockMessage);
		Task CreateEntry(CreateEntryMessage createMessage);
		/// <summary>
		/// The message defaults to null, so callers may ask for the lock state without building a
		/// request; OnLockStateCheck still answers with a LockStateCheckMessage as srcMsg.
		/// </summary>
		Task PasswordVaultLockCheck(LockStateCheckMessage lockMessage = null);
		Task HasEntry(HasEntryMessage hasEntryMessage);
		Task SaveDiscoveredEntry(SaveDiscoveredEntryMessage discoveredMessage);
		Task UpdateDiscoveredEntries(UpdateDiscoveredEntryMessage updateMessage);
	}

	/// <summary>
	/// Each event here mirrors one callback below and carries that callback's response type, so UI
	/// code can subscribe to events instead of implementing the callback interface.
	/// </summary>
	public interface IPwdExtServiceCallbackEventRaiser
    {
		event EventHandler<ServiceResultEventArgs<CriticalErrorMessageResponse>> CriticalError;
		event EventHandler<ServiceResultEventArgs<LoginMessageResponse>> LoginNeeded;
		event EventHandler<ServiceResultEventArgs<CrcMessageResponse>> CrcNeeded;
		event EventHandler<ServiceResultEventArgs<DomainListMessageResponse>> MatchedDomains;
		event EventHandler<ServiceResultEventArgs<PasswordMessageResponse>> Password;
		event EventHandler<ServiceResultEventArgs<LockStateCheckMessageResponse>> LockStateCheck;
		event EventHandler<ServiceResultEventArgs<UnlockRequiredMessageResponse>> UnlockRequired;
		event EventHandler<ServiceResultEventArgs<UnlockAttemptMessageResponse>> UnlockAttempted;
		event EventHandler<ServiceResultEventArgs<CreateEntryMessageResponse>> CreatedEntry;
		event EventHandler<ServiceResultEventArgs<HasEntryMessageResponse>> HasEntry;
		event EventHandler<ServiceResultEventArgs<SaveDiscoveredEntryMessageResponse>> SaveDiscoveredEntry;
		event EventHandler<ServiceResultEventArgs<UpdateDiscoveredEntryMessageResponse>> UpdateDicoveredEntry;
	}

	[ServiceContract]
	public interface IPwdExtServiceCallbacks : Utilizr.IPC.ICallbackContext
    {
		/// <summary>
		/// Every callback is one-way, so the service does not wait for the client to handle it and
		/// gets nothing back from it.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		Task OnCriticalError(BaseMessage srcMsg, string error);
		[OperationContract(IsOneWay = true)]
		Task OnCrcNeeded(BaseMessage srcMsg);
		[OperationContract(IsOneWay = true)]
		Task OnLoginNeeded(BaseMessage srcMsg);
		[OperationContract(IsOneWay = true)]
		Task OnMatchedDomains(DomainListMessage srcMsg, List<Model.DomainListItem> items);
		[OperationContract(IsOneWay = true)]
		Task OnPassword(PasswordMessage srcMsg, string password, string username);
		[OperationContract(IsOneWay = true)]
		Task OnUnlockRequired(BaseMessage srcMsg);
		[OperationContract(IsOneWay = true)]
		Task OnUnlockAttempted(UnlockAttemptMessage srcMsg, bool pwdVaultLocked, string password = null, string username = null);
		[OperationContract(IsOneWay = true)]
		Task OnLockStateCheck(LockStateCheckMessage srcMsg, bool isLocked);
		[OperationContract(IsOneWay = true)]
		Task OnCreatedEntry(CreateEntryMessage srcMsg, string password);
		[OperationContract(IsOneWay = true)]
		Task OnHasEntry(HasEntryMessage srcMsg, bool existsInVault, string[] existsInVaultWithDifferentPasswordIDs = null);
		[OperationContract(IsOneWay = true)]
		Task OnSaveDiscoveredEntry(SaveDiscoveredEntryMessage srcMsg, bool savedSuccessfully, string errorMessage = null);
		[OperationContract(IsOneWay = true)]
		Task OnUpdateDiscoveredEntry(UpdateDiscoveredEntryMessage srcMsg, bool updatedSuccessfully, string errorMessage = null);
	}
}
