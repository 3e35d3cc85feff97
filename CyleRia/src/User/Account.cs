using Microsoft.Win32;
using Newtonsoft.Json;
using CyleRia.Api.Requests;
using System;
using System.IO;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Crypto;
using Utilizr.Info;
using Utilizr.Logging;

namespace CyleRia.User
{
    /// <summary>
    /// Persisted subscription state. Most flags are set from account info; the derived properties
    /// combine them into plan, trial, expiry and add-on status.
    /// </summary>
    public class Account : Loadable<Account>
    {
        /// <summary>
        /// Together with characters 0, 3 and 2 of yek_, this forms the passphrase for ApcKey;
        /// changing either string makes stored keys undecryptable.
        /// </summary>
        string _key = "9ikddfgmf;dm0-534t/*&Y^g";
        string yek_ = "2EI3hd";

        private DateTime _planExpires;

        /// <summary>
        /// This is the subroute to SOFTWARE\\
        /// </summary>
        [JsonIgnore]
        public static string AppRegistrySubkeyPath { get; } = "REGISTRY_SUBKEY_PLACEHOLDER";

        /// <summary>
        /// This is the full registry path to the key for the app.
        /// SOFTWARE\\ precedes the value of AppRegistrySubkeyPath
        /// </summary>
        [JsonIgnore]
        public static string AppRegistryFullKeyPath { get; } = "SOFTWARE\\" + AppRegistrySubkeyPath;

        public bool IsPaidAndNotExpired => IsPaid && !IsExpired;

        /// <summary>
        /// An active antivirus upsell overrides the expiry date, so such accounts never count as
        /// expired.
        /// </summary>
        public bool IsExpired => !AntivirusUpsellActive && PlanExpires < DateTime.UtcNow;

        public bool IsExpiredPaidUser => IsPaid && IsExpired;

        public bool HasAnyExpiredAddon => VpnUpsellExpired || AdBlockUpsellExpired || IdProtectUpsellExpired || PwdVaultUpsellExpired;

        public bool IsPaidAndHasAnyExpiredAddon => IsPaid && HasAnyExpiredAddon;

        /// <summary>
        /// A null PlanCode counts as a free-scan trial, so a user who is not yet logged in is
        /// treated as free.
        /// </summary>
        public bool IsFreeScanTrial => IsPlanCodeTrial(PlanCode);

        [JsonIgnore]
        public bool IsFreeOrEvaluation => IsFreeScanTrial || IsEvaluationTrial;

        [JsonIgnore]
        public bool IsFreeAccountOver30days
        {
            get
            {
                if (IsFreeScanTrial)
                {
                    // Uses local time against a UTC-based creation date, so the span can be off by
                    // the UTC offset.
                    return (DateTime.Now - AccountCreatedDate).TotalDays > 30;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsFreeAccountOver60Days
        {
            get
            {
                if (IsFreeScanTrial)
                {
                    // The threshold is 61 days, one more than the property name suggests.
                    return (DateTime.Now - AccountCreatedDate).TotalDays > 61;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsExpiredEvaluationOver60Days
        {
            get
            {
                if (IsExpiredEvaluation)
                {
                    return (DateTime.Now - AccountCreatedDate).TotalDays > 61;
                }
                return false;
            }
        }

        public bool IsEvaluationTrial => IsPlanCodeRealTrial(PlanCode);

        public bool IsEvaluationTrialAndNotExpired => IsEvaluationTrial && !IsExpired;

        public bool IsActivePaidOrTrial => IsPaidAndNotExpired || IsEvaluationTrialAndNotExpired;

        public bool IsPaidAndNotExpiredOrEvaluationTrialAndNotExpired => IsPaidAndNotExpired || IsEvaluationTrialAndNotExpired;

        /// <summary>
        /// Rounds up, so 0.2 days left reports 1; an already expired plan gives zero or a negative
        /// value.
        /// </summary>
        public int DaysUntilExpiry => (int)Math.Ceiling((PlanExpires - DateTime.UtcNow).TotalDays);

        public DateTime PlanExpires
        {
            get
            {
                // For an evaluation trial with the antivirus upsell, expiry comes from the upsell
                // timestamp instead of the stored value.
                if (IsEvaluationTrial && AntivirusUpsellActive)
                {
                    return AntivirusUpsellExpiryTimestamp.ToDateTime(DateTimeKind.Utc);
                }

                return _planExpires;
            }

            set => _planExpires = value;
        }

        public int DiscountPercentage
        {
            get;
            set;
        }

        public string PlanCode
        {
            get;
            set;
        }

        public string PlanName
        {
            get;
            set;
        }

        public bool IsSuspendedSubscription
        {
            get
            {
                if (!IsPaid)
                {
                    return false;
                }
                // MinValue means no suspension date was ever set.
                return (SubscriptionExpiredDate != DateTime.MinValue) && (SubscriptionExpiredDate < DateTime.UtcNow);
            }
        }

        public bool IsExpiredEvaluation => IsEvaluationTrial && IsExpired; 

        public bool IsExpiredAndNotFreeScan => IsExpired && !IsFreeScanTrial; 

        public int EvaluationLength
        {
            get;
            set;
        }

        [JsonIgnore]
        public bool EvaluationTrialGracePeriodExpired
        {
            get
            {
                if (!IsExpiredEvaluation)
                {
                    return false;
                }
                // Evaluations stay in grace for 90 days after expiry; for example, expiry on day 0
                // ends grace after day 90.
                return PlanExpires.AddDays(90) < DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Deprectated. Use less ambiguous name
        /// </summary>
        [JsonIgnore]
        [Obsolete("Depreciated, use less ambiguous FreeScanGracePeriodDays")]
        public int FreeScanGracePeriodLength => FreeScanGracePeriodDays;

        [JsonIgnore]
        public int FreeScanGracePeriodDays => 2;

        [JsonIgnore]
        public int FreeScanGracePeriodHours => FreeScanGracePeriodDays * 24;

        [JsonIgnore]
        public bool IsFreeScanEvaluationOrTrialEvaluationFirst24Hours
        {
            get
            {
                if(IsEvaluationTrial || IsFreeScanTrial)
                {
                    return Installed.AddDays(1) > DateTime.UtcNow;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool FreeScanGracePeriodExpired
        {
            get
            {
                // Grace lasts while either the install date or the recorded grace start is within
                // 2 days.
                if (Installed.AddDays(FreeScanGracePeriodDays) > DateTime.UtcNow)
                    return false;

                if (FreeScanGracePeriodStartUtc.ToDateTime(DateTimeKind.Utc).AddDays(FreeScanGracePeriodDays) > DateTime.UtcNow)
                    return false;

                return true;
            }
        }

        [JsonProperty(PropertyName = "StartGP")]
        public long FreeScanGracePeriodStartUtc
        { get; set; }

        private int _registryinstalled = 0;

        [JsonIgnore]
        public DateTime Installed
        {
            get
            {
                // A zero value triggers the registry lookup; if the key is missing the value stays
                // 0 and the lookup repeats on every read.
                if (_registryinstalled == 0)
                    CheckRegistryForInstall();

                return _registryinstalled.ToDateTime(DateTimeKind.Utc);
            }
        }

        private void CheckRegistryForInstall()
        {
            try
            {
                //wrap in a block to ensure key gets closed.
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AppRegistrySubkeyPath))
                {
                    if (key != null)
                    {
                        // Throws if the value is absent or not a DWORD; the catch then leaves the
                        // value at 0.
                        _registryinstalled = (int)key.GetValue("firstrundate");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public int GotUserTrialTimestamp
        {
            get; set;
        }

        public DateTime SubscriptionExpiredDate
        {
            get; set;
        }

        public GiftResponse GiftDetails
        {
            get; set;
        }

        public bool IsTemporary
        {
            get
            {
                if (!IsPlanNameTemporary(PlanName))
                    return false;

                return true;
            }
        }

        public bool IsSuperCharged
        {
            get; set;
        }

        /// <summary>
        /// True if the device has been authorized by the computer. Instead of the account user programmatically.
        /// </summary>
        public bool DeviceIsLicenced
        {
            get; set;
        }

        /// <summary>
        /// True if the device has been authorized by the computer and/or the user is on active evaluation. Instead of the account user programmatically.
        /// </summary>
        public bool DeviceIsLicencedOrEvaluationActive => DeviceIsLicenced || (IsEvaluationTrial && !IsExpiredEvaluation);

        public static bool IsPlanCodeTrial(string planCode)
        {
            if (planCode == null) // means logged in nothing yet i.e not null until not logged in.
                return true;

            // The "trial" check already covers "wtrial", so any plan code containing "trial"
            // counts as trial.
            return planCode.ToLower().Contains("wtrial") || planCode.ToLower().Contains("trial");
        }

        public static bool IsPlanCodeRealTrial(string plancode)
        {
            if (plancode == null) // means logged in nothing yet i.e not null until not logged in.
                return false;

            // Only this exact plan code counts as an evaluation trial, and it also matches
            // IsPlanCodeTrial.
            return plancode.ToLowerInvariant() == "wtrial360";
        }

        public static bool IsPlanNameTemporary(string planName)
        {
            if (planName == null)
                return false;

            return planName.ToLower().Contains("temp");
        }

        public bool IsPaid
        {
            // && binds tighter than ||, so this means (not free scan and not evaluation) or an
            // active antivirus upsell.
            get => !IsFreeScanTrial && !IsEvaluationTrial || AntivirusUpsellActive;
        }

        public bool PreRenewalEligible
        {
            get; set;
        }

        public int PreRenewalDiscount
        {
            get; set;
        }

        #region AccountCreatedDate

        /// <summary>
        /// Actual Json property called AccountCreatedTimestamp, deserialized/serialized as an int which we then parse into DateTime object
        /// </summary>
        [JsonProperty("AccountCreatedTimestamp")]
        public int AccountCreatedTimestamp
        {
            get; set;
        }

        [JsonIgnore]
        public DateTime AccountCreatedDate => AccountCreatedTimestamp.ToDateTime(DateTimeKind.Utc);

        #endregion

        #region Signup

        [JsonIgnore]
        public static string AutoSignupEmailDomain => "windscribe.com";

        #endregion

        /// <summary>
        /// Returns true / false according to the AntivirusUpsellActive value from account info to determine if
        /// Antivirus provider upsell should be active
        /// </summary>
        public bool AntivirusUpsellActive
        {
            get; set;
        }

        /// <summary>
        /// Returns true / false according to the AvUpsellExpired value from account info to determine if
        /// Antivirus provider upsell has expired
        /// </summary>
        public bool AntivirusUpsellExpired
        {
            get; set;
        }

        /// <summary>
        /// Return expiry timestamp as set in the account info value from account info to determine when 
        /// Antivirus provider upsell will expire
        /// </summary>
        public long AntivirusUpsellExpiryTimestamp
        {
            get; set;
        }

        /// <summary>
        /// Returns true / false according to the Apc/AucUpsellActive value from account info to determine if
        /// Password extension upsell should be active
        /// </summary>
        public bool PasswordExtensionUpsellActive
        {
            get; set;
        }

        /// <summary>
        /// Returns true / false according to the Apc/AucUpsellExpired value from account info to determine if
        /// Password extension upsell has expired
        /// </summary>
        public bool PasswordExtensionUpsellExpired
        {
            get; set;
        } 

        /// <summary>
        /// Each add-on is granted either by its own upsell or by any paid plan, unless it is sold
        /// separately for the brand. The same pattern is used for AdBlock, PwdVault and IdProtect.
        /// </summary>
        public bool HasVpn => VpnUpsellActive || (IsPaid && !VpnIsUpsellForBrand);

        [JsonProperty("LegacyWVpnTimestamp")]
        public long? VpnWindscribeExpiry
        {
            get; set;
        }

        [JsonIgnore]
        public bool HasLegacyWindscribeVpn 
        {
            get
            {
                if (VpnWindscribeExpiry.HasValue)
                {
                    // Compares Unix seconds; a past or null expiry means no legacy VPN.
                    return VpnWindscribeExpiry > DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool HasVpnAndNotExpired => HasVpn && !VpnUpsellExpired;

        public bool VpnIsUpsellForBrand
        {
            get; set;
        }

        public bool VpnUpsellActive
        {
            get; set;
        }

        public bool VpnUpsellExpired
        {
            get; set;
        }

        public int VpnDiscountPercentage
        {
            get; set;
        }

        // AdBlock

        public bool HasAdBlock => AdBlockUpsellActive || (IsPaid && !AdBlockIsUpsellForBrand);

        public bool HasAdBlockAndNotExpired => HasAdBlock && !AdBlockUpsellExpired;

        public bool AdBlockIsUpsellForBrand
        {
            get; set;
        }

        public bool AdBlockUpsellActive
        {
            get; set;
        }

        public bool AdBlockUpsellExpired
        {
            get; set;
        }

        public int AdBlockDiscountPercentage
        {
            get; set;
        }

        // PwdVault

        public bool HasPwdVault => PwdVaultUpsellActive || (IsPaid && !PwdVaultIsUpsellForBrand);

        public bool HasPwdVaultAndNotExpired => HasPwdVault && !PwdVaultUpsellExpired;

        public bool PwdVaultIsUpsellForBrand
        {
            get; set;
        }

        public bool PwdVaultUpsellActive
        {
            get; set;
        }

        public bool PwdVaultUpsellExpired
        {
            get; set;
        }

        public int PwdVaultDiscountPercentage
        {
            get; set;
        }

        // IdProtect

        public bool HasIdProtect => IdProtectUpsellActive || (IsPaid && !IdProtectIsUpsellForBrand);

        public bool HasIdProtectAndNotExpired => HasIdProtect && !IdProtectUpsellExpired;

        public bool IdProtectIsUpsellForBrand
        {
            get; set;
        }

        public bool IdProtectUpsellActive
        {
            get; set;
        }

        public bool IdProtectUpsellExpired
        {
            get; set;
        }

        /// <summary>
        /// Returns the discount percentage to be applied to an IdProtect product (if active) 
        /// </summary>
        /// <returns>calculated percentage as int</returns>
        public int IdProtectDiscountPercentage
        {
            get; set;
        }

        // Hardware user notifications

        public long NotificationId
        {
            get; set;
        }


        #region APC

        public bool CanUseApc
        {
            get; set;
        }

        /// <summary>
        /// Whether or not to show the install button and launch button 
        /// </summary>
        public bool CanUseAuc
        {
            get; set;
        }

        /// <summary>
        /// Determines how many times the hardware auto detection has to return a negative on hardware before the test mode notification appears
        /// </summary>
        public int TestModeDetectionThreshold
        {
            get; set;
        }

        public bool ApcMax
        {
            get; set;
        }

        private string _apcKeyEncrypted;

        /// <summary>
        /// Exposes the ciphertext only; use ApcKey() for the plain key.
        /// </summary>
        public string ApcKeySecure
        {
            get => _apcKeyEncrypted;
            set => _apcKeyEncrypted = value;
        }

        #endregion APC

        #region Parent/Child
        public bool IsChildAccount
        {
            get; set;
        }

        public long NumChildAccounts
        {
            get; set;
        }
        #endregion Parent/Child


        public bool? TotalPasswordConfigured
        {
            get; set;
        }

        public long TotalPasswordPurchased { get; set; } = 0;

        public string MobileDownloadQrCode
        {
            get; set;
        }

        public int MobileDownloadQrCodeUpdatedUtc
        {
            get; set;
        }

        string encrypt(string source)
        {
            return StringEncrypter.EncryptString(source, _key + yek_[0].ToString() + yek_[3].ToString() + yek_[2].ToString());
        }

        string decrypt(string source)
        {
            return StringEncrypter.DecryptString(source, _key + yek_[0].ToString() + yek_[3].ToString() + yek_[2].ToString());
        }

        public void ApcKey(string key)
        {
            _apcKeyEncrypted = encrypt(key);
        }

        public string ApcKey()
        {
            // Null or empty ciphertext returns null rather than trying to decrypt.
            if (string.IsNullOrEmpty(_apcKeyEncrypted))
                return null;

            return decrypt(_apcKeyEncrypted);
        }

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "ACCOUNT_INFO_FILE_PLACEHOLDER");
        }
    }
}
