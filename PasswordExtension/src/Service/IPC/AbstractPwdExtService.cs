/*
 * Serves the browser extension's requests against the vault held by PwdManager, and answers each
 * one by pushing a callback through InvokeAll rather than returning data. Subclasses supply how
 * callbacks reach clients, how the app window is shown and whether the user is logged in. Listing
 * matches and creating entries first pass IsMasterPasswordSetup, which may report that login or
 * setup is needed and then open the app. An AuthenticationException from the vault is turned into
 * an unlock-required callback. Most other failures are logged and reported as a critical error or
 * as a failed result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using System.Text;
using IStringShuffleProtect;
using Newtonsoft.Json;
using PasswordExtension.IPC;
using PasswordExtension.Model;
using PasswordExtension.Native.Messages;
using PWM;
using UiPath.CoreIpc;
using Utilizr;
using Utilizr.Async;
using Utilizr.IPC;
using Utilizr.Logging;
using Utilizr.Network;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;
using SharedDesktop;
using Branding.Desktop;

namespace PasswordExtension.Service.IPC
{
  public abstract class AbstractPwdExtService : PasswordExtension.IPC.IPwdExtService, IDuplexService
  {
    /// <summary>
    /// Size cap of 1,048,576 bytes, applied to each Base64 icon and to the total icon text of one
    /// match list.
    /// </summary>
    public const int MAX_MSG_BYTES = (1024 * 1024); // 1 MiB

    /// <summary>
    /// Log category used for every log entry in this class.
    /// </summary>
    public static string LogCat => HVsty.OhlIWY();

    /// <summary>
    /// Delivers a callback action to clients; which clients receive it, and how, is up to the
    /// subclass.
    /// </summary>
    protected abstract void InvokeAll(Action<PasswordExtension.IPC.IPwdExtServiceCallbacks> action);

    /// <summary>
    /// Brings up the password vault in the desktop app, passing any extra arguments such as a
    /// lock-screen target.
    /// </summary>
    protected abstract void ShowPasswordVaultOnApp(params string[] extraArgs);

    /// <summary>
    /// Checked first by IsMasterPasswordSetup; false makes it request login and open the app.
    /// </summary>
    protected abstract bool IsLoggedIn { get; }

    public AbstractPwdExtService() : base()
    {
      // Both vault events push the current lock state with no source message, so clients learn of
      // locking or unlocking without asking.
      PwdManager.Locked += (s, e) => PasswordVaultLockCheck(null);
      PwdManager.Unlocked += (s, e) => PasswordVaultLockCheck();
    }

    /// <summary>
    /// Completes at once with true, so a finished call only shows that the service can be reached.
    /// </summary>
    public async Task<bool> IsAlive() => true;

    public async Task Ping() { }

    public async Task GetMatchedDomains(DomainListMessage domainMessage)
    {
      try
      {
        // Stops here when login or master password setup is still needed; IsMasterPasswordSetup
        // has already sent the matching callback.
        if (!IsMasterPasswordSetup(domainMessage))
          return;

        List<DomainListItem> result = new List<DomainListItem>();
        // Matches are ordered by title, then by user name with null sorted as empty, so two
        // entries titled Mail are ordered by their users.
        foreach (var p in PwdManager.SearchDomain(domainMessage.Domain, true).OrderBy(p => p.Title).ThenBy(p => p.Username ?? string.Empty))
        {
          DomainListItem item = new DomainListItem()
          {
            Title = p.Title,
            Username = p.Username,
            URL = p.Url,
            ID = p.Id,
            FavIcon = string.Empty
          };

          // Icon errors are ignored: the item is still added, keeping whatever FavIcon was set
          // before the failure.
          try
          {
            // Asks for icons in three sizes. Each icon that fits the cap replaces the previous
            // one, so the item keeps the last fitting icon in the order returned.
            var favs = Favicon.GetFavicons(p.Url, FavIcoSize.Size128, FavIcoSize.Size32, FavIcoSize.Size16);

            foreach (var icon in favs)
            {
              var bytes = File.ReadAllBytes(icon.FilePath);
              var base64 = Convert.ToBase64String(bytes);
              // Base64 text is ASCII, so its UTF-8 byte count equals its length. For example, a
              // 900,000-byte file becomes 1,200,000 characters and is logged and skipped.
              if (Encoding.UTF8.GetByteCount(base64) > MAX_MSG_BYTES)
              {
                Log.Warning(LogCat, String.Format(HVsty.OkzAVZcTSPWnHooV(), icon.FavIcoSize, domainMessage.Domain));
              }
              else
              {
                item.FavIcon = base64;
              }
            }
          }
          catch (Exception) { }

          result.Add(item);
        }

        // The per-icon check does not bound the whole list. For example, three 400,000-character
        // icons total 1,200,000, which is above 1,048,576, so every icon is set to null and the
        // entries are sent without them.
        if (result.Sum(p => p.FavIcon?.Length ?? 0) > MAX_MSG_BYTES)
        {
          Log.Warning(LogCat, HVsty.EfmEHhwToBR() + domainMessage.Domain + HVsty.EEPSNIdajA());
          result.ForEach(p => p.FavIcon = null);
        }

        // The whole list goes out in one callback, empty when nothing matched.
        InvokeAll((p) => p.OnMatchedDomains(domainMessage, result));
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        // Any failure, including one from the domain search, becomes a critical-error callback
        // carrying the exception text.
        InvokeAll((p) => p.OnCriticalError(domainMessage, ex.Message));
      }
    }

    public async Task GetPassword(PasswordMessage passwordMessage)
    {
      try
      {
        // Unlike GetMatchedDomains, this skips IsMasterPasswordSetup and goes straight to the
        // entry lookup.
        var entry = PwdManager.Single(passwordMessage.ID);
        var pwd = PwdManager.GetPasswordForEntry(entry);

        // The password leaves SecureString here as a plain string in the callback, together with
        // the entry's user name.
        InvokeAll((p) => p.OnPassword(passwordMessage, pwd.ToUnsecureString(), entry.Username));
      }
      catch (AuthenticationException)
      {
        // An AuthenticationException from the lookup or the password read becomes an
        // unlock-required callback instead of an error.
        InvokeAll((p) => p.OnUnlockRequired(passwordMessage));
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        InvokeAll((p) => p.OnCriticalError(passwordMessage, ex.Message));
      }
    }

    public async Task AttemptPasswordVaultUnlock(UnlockAttemptMessage unlockMessage)
    {
      try
      {
        string username = null;
        System.Security.SecureString pwd = null;
        try
        {
          // Uses the auto-lock time from Settings. An InvalidCredentialException is absorbed by
          // the empty catch below, so the reply reports PwdManager.IsLocked with no password or
          // user.
          PwdManager.Unlock(unlockMessage.MasterPassword.ToSecureString(), Loadable<Settings>.Instance.PwdVaultAutoLockMilliseconds);
          // The entry's password and user are fetched only when an entry ID came with the request,
          // so one call can both unlock the vault and fill in the credentials.
          if (!string.IsNullOrEmpty(unlockMessage.PasswordID))
          {
            var ent = PwdManager.Single(unlockMessage.PasswordID);
            pwd = PwdManager.GetPasswordForEntry(ent);
            username = ent.Username;
          }
        }
        catch (InvalidCredentialException)
        {
        }

        // Lock state is read after the attempt, so it shows whether unlocking took effect. pwd and
        // username stay null when no ID was given or when unlocking threw.
        InvokeAll((p) => p.OnUnlockAttempted(unlockMessage, PwdManager.IsLocked, pwd?.ToUnsecureString(), username));
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        InvokeAll((p) => p.OnCriticalError(unlockMessage, ex.Message));
      }
    }

    public async Task CreateEntry(CreateEntryMessage createMessage)
    {
      try
      {
        // Returns without a reply of its own when login or setup is needed, since
        // IsMasterPasswordSetup has already sent one.
        if (!IsMasterPasswordSetup(createMessage))
          return;

        // A false return means AddNewPwdEntry already sent an unlock-required callback, so no
        // created-entry callback follows.
        if (AddNewPwdEntry(createMessage, createMessage.Domain, createMessage.Username, createMessage.DisplayName, createMessage.Password))
          InvokeAll((p) => p.OnCreatedEntry(createMessage, createMessage.Password));
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        InvokeAll((p) => p.OnCriticalError(createMessage, ex.Message));
      }
    }

    /// <summary>
    /// Also called with a null message by the vault's Locked and Unlocked events.
    /// </summary>
    public async Task PasswordVaultLockCheck(LockStateCheckMessage lockMessage = null)
    {
      try
      {
        InvokeAll((p) => p.OnLockStateCheck(lockMessage, PwdManager.IsLocked));
      }
      catch (Exception ex)
      {
        // Failures are only logged; no error callback follows.
        Log.Exception(LogCat, ex, HVsty.VbWic());
      }
    }

    public async Task HasEntry(HasEntryMessage hasEntryMessage)
    {
      try
      {
        // Without a master password, the answer is no match and no differing IDs, and no setup
        // prompt is shown.
        if (!PwdManager.IsMasterPasswordConfigured)
        {
          InvokeAll((p) => p.OnHasEntry(hasEntryMessage, false, null));
          return;
        }

        var possible = PwdManager.SearchDomain(hasEntryMessage.Domain, true);
        string[] hasEntryWithDifferentPwdIds = null;

        // An empty user name keeps every entry for the domain; otherwise user names must match,
        // ignoring case. Where builds deferred queries, so these filters run only when Any or
        // ToArray enumerates them.
        if (!string.IsNullOrEmpty(hasEntryMessage.User))
          possible = possible.Where(p => hasEntryMessage.User.Equals(p.Username, StringComparison.OrdinalIgnoreCase));

        // Passwords are compared only while the vault is unlocked. When it is locked, a domain and
        // user match alone counts as having the entry.
        if (!PwdManager.IsLocked)
        {
          var tempPossible = possible;
          // Each enumeration of this query reads every candidate's stored password again, and Any
          // runs it once below and once more in the reply.
          possible = possible.Where(p => hasEntryMessage.Password == PwdManager.GetPasswordForEntry(p).ToUnsecureString());

          // Example: two entries exist for the user, but neither holds the sent password.
          // tempPossible then has two entries and possible none, so the reply says there is no
          // entry and lists both IDs.
          if (tempPossible.Any() && !possible.Any())
          {
            hasEntryWithDifferentPwdIds = tempPossible.Select(p => p.Id).ToArray();
          }
        }

        InvokeAll((p) => p.OnHasEntry(hasEntryMessage, possible.Any(), hasEntryWithDifferentPwdIds));
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        InvokeAll((p) => p.OnCriticalError(hasEntryMessage, ex.Message));
      }
    }

    public async Task SaveDiscoveredEntry(SaveDiscoveredEntryMessage saveMessage)
    {
      try
      {
        // Unlike CreateEntry, this does not go through IsMasterPasswordSetup. A false return means
        // an unlock-required callback was sent, and nothing else follows.
        if (AddNewPwdEntry(saveMessage, saveMessage.Domain, saveMessage.Username, saveMessage.DisplayName, saveMessage.Password))
        {
          InvokeAll((p) => p.OnSaveDiscoveredEntry(saveMessage, true, null));
        }
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        // Failures come back as an unsuccessful save with the exception text, not as a critical
        // error.
        InvokeAll((p) => p.OnSaveDiscoveredEntry(saveMessage, false, ex.Message));
      }
    }

    public async Task UpdateDiscoveredEntries(UpdateDiscoveredEntryMessage updateMessage)
    {
      try
      {
        // IDs are updated one by one. A null PwdIDs throws here and is reported as a failed update
        // by the outer catch.
        foreach (var pwdId in updateMessage.PwdIDs)
        {
          try
          {
            var entry = PwdManager.Single(pwdId);
            PwdManager.SetPasswordForEntry(entry, updateMessage.Password.ToSecureString());
            entry.Save();
          }
          catch(AuthenticationException)
          {
            // On a locked vault, the loop stops after sending unlock-required. Entries already
            // saved keep the new password, and neither the invalidation nor a result callback
            // follows.
            InvokeAll((p) => p.OnUnlockRequired(updateMessage));
            return;
          }
        }
        
        // Called once after every listed entry is saved, not once per entry.
        PwdManager.OnBrowserExtensionInvalidated();

        InvokeAll((p) => p.OnUpdateDiscoveredEntry(updateMessage, true, null));
      }
      catch (Exception ex)
      {
        Log.Exception(LogCat, ex, HVsty.VbWic());
        InvokeAll((p) => p.OnUpdateDiscoveredEntry(updateMessage, false, ex.Message));
      }
    }

    public abstract Task RegisterForCallbacks(Message message);

    /// <summary>
    /// Returns true only when the user is logged in and a master password exists; otherwise it
    /// sends login-needed or CrcNeeded and opens the app. While the vault is not configured, it can
    /// block for about timeoutSeconds, and a null timeout waits with no limit.
    /// </summary>
    private bool IsMasterPasswordSetup(BaseMessage srcMsg, int? timeoutSeconds = 20)
    {
      //if the user is in the applicaiton see if we can do anything
      if (!this.IsLoggedIn)
      {
        InvokeAll((p) => p.OnLoginNeeded(srcMsg));
        //Launch the app so that user can logon
        ShowPasswordVaultOnApp();
        return false;
      }

      // A null timeout uses DateTime.MaxValue, so the loop below ends only once the vault is
      // configured. The default of 20 sets a deadline 20 seconds from now.
      DateTime timeout = (!timeoutSeconds.HasValue) ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(timeoutSeconds.Value);

      //if its not been configured wait until app shows lockscreen
      while (!PwdManager.IsConfigured)
      {
        // Sleeps one second before each deadline check, so with 20 seconds it gives up after
        // roughly 20 waits.
        Sleeper.Sleep(1000);
        if (DateTime.UtcNow > timeout)
        {
          Log.Info(LogCat, HVsty.YLsvFmnlsZJt());
          // Timing out does not fail the call; the master-password check below still decides the
          // result.
          break;
        }
      }

      //user is logged in but theres no master password setup, prompt setup and show lockscreen
      if (!PwdManager.IsMasterPasswordConfigured)
      {
        InvokeAll((p) => p.OnCrcNeeded(srcMsg));
        //Launch the app so that user can setup
        ShowPasswordVaultOnApp(PasswordExtension.IPC.Strings.LockScreenOpenTarget_CreateRecoveryCodes);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Creates and saves one entry and returns true on success. An AuthenticationException yields
    /// an unlock-required callback and false, while any other exception reaches the caller's catch.
    /// </summary>
    private bool AddNewPwdEntry(BaseMessage extMsg, string domain, string username, string title, string password)
    {
      try
      {
        var entry = PwdManager.CreateNewEntry();
        // A null or empty title falls back to the domain, so example.com with no title is stored
        // as both title and URL.
        entry.Title = (string.IsNullOrEmpty(title)) ? domain : title;
        entry.Url = domain;
        // A null user name is stored as an empty string.
        entry.Username = username ?? string.Empty;

        PwdManager.SetPasswordForEntry(entry, password.ToSecureString());

        entry.Save();

        // Runs only after a successful save.
        PwdManager.OnBrowserExtensionInvalidated();
      }
      catch (AuthenticationException)
      {
        InvokeAll((p) => p.OnUnlockRequired(extMsg));
        return false;
      }

      return true;
    }
  }
}
