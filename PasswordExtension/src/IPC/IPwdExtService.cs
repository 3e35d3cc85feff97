/*
 * Gives callers a blocking way to use the asynchronous IPwdExtService. The Wrapper extension wraps
 * a service in IPwdExtServiceWrapper, whose methods start the matching call and wait for its task
 * to finish. None of these methods returns request data: the service answers through its callback
 * methods instead. Info.ADDRESS builds the endpoint name from a UIStrings value followed by the
 * configured brand name.
 */
using System.ServiceModel;
using Branding.Desktop;
using IStringShuffleProtect;
using PasswordExtension.Native.Messages;
using UiPath.CoreIpc;
using Utilizr;
using Utilizr.Network;

namespace PasswordExtension.IPC
{
  public static class Info
  {
    public static string ADDRESS => UIStrings.Instance().gfUsyFQYjxxgPru() + Loadable<Config>.Instance.BrandName;
  }

  public class IPwdExtServiceWrapper
  {
    private IPwdExtService _svc;

    public IPwdExtServiceWrapper(IPwdExtService svc)
    {
      this._svc = svc;
    }

    /// <summary>
    /// Reading Result blocks the calling thread until the call finishes. A failed task surfaces as
    /// an AggregateException here and from each Wait below.
    /// </summary>
    public bool IsAlive() => this._svc.IsAlive().Result;

    public void GetMatchedDomains(DomainListMessage domainMessage) => this._svc.GetMatchedDomains(domainMessage).Wait();

    public void GetPassword(PasswordMessage passwordMessage) => this._svc.GetPassword(passwordMessage).Wait();

    public void AttemptPasswordVaultUnlock(UnlockAttemptMessage unlockMessage) => this._svc.AttemptPasswordVaultUnlock(unlockMessage).Wait();

    public void CreateEntry(CreateEntryMessage createMessage) => this._svc.CreateEntry(createMessage).Wait();

    public void PasswordVaultLockCheck(LockStateCheckMessage lockMessage = null) => this._svc.PasswordVaultLockCheck(lockMessage).Wait();

    public void HasEntry(HasEntryMessage hasEntryMessage) => this._svc.HasEntry(hasEntryMessage).Wait();
    
    public void SaveDiscoveredEntry(SaveDiscoveredEntryMessage discoveredMessage) => this._svc.SaveDiscoveredEntry(discoveredMessage).Wait();

    public void UpdateDiscoveredEntries(UpdateDiscoveredEntryMessage updateMessage) => this._svc.UpdateDiscoveredEntries(updateMessage).Wait();
  }

  public static class PwdExtServiceExtensions
  {
    public static IPwdExtServiceWrapper Wrapper(this IPwdExtService service)
    {
      return new IPwdExtServiceWrapper(service);
    }
  }
}
