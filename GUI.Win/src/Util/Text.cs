/*
 * Builds localized account-status text that names the brand, from the shared Account and Config
 * instances. Each property re-reads that state on every get and picks a message by checking the
 * account's trial and expiry state in order.
 */
namespace GUI.Win.Util
{
    using GetText;
    using Branding.Desktop;
    using CyleRia.User;
    using Utilizr;

    public static class Text
    {
        public static ITranslatable SafeBrandedEvaulationTrialMessage
        {
            get
            {
                if (Loadable<Account>.Instance.IsExpired)
                {
                    return L._i(@"Your {0} Evaluation Trial has expired", () => L.args(Loadable<Config>.Instance.BrandDisplayName));
                }
                // Reached only when the account is not flagged expired but its day count has
                // already gone negative.
                if (Loadable<Account>.Instance.DaysUntilExpiry < 0)
                {
                    return L._i(@"Your {0} Evaluation Trial has expired on {1}", () => L.args(Loadable<Config>.Instance.BrandDisplayName));
                }
                // The count lambda picks the singular or plural form, e.g. 1 gives "expires in 1
                // day" and 5 gives "5 days".
                return L._ip(@"Your {0} Evaluation Trial expires in {1} day", @"Your {0} Evaluation Trial expires in {1} days", () => Loadable<Account>.Instance.DaysUntilExpiry, () => L.args(Loadable<Config>.Instance.BrandDisplayName, Loadable<Account>.Instance.DaysUntilExpiry));
            }
        }

        public static ITranslatable BrandDisplayNameEdition
        {
            get
            {
                string brandName = Loadable<Config>.Instance.BrandDisplayName;
                // Scan-only is checked first, so it wins if both trial flags are set.
                if (Loadable<Account>.Instance.IsFreeScanTrial)
                {
                    return L._i(@"{0} Scan Only Trial", () => L.args(brandName));
                }
                if (Loadable<Account>.Instance.IsEvaluationTrial)
                {
                    return L._i(@"{0} Evaluation Trial", () => L.args(brandName));
                }
                // A paid plan gives brand, a space and plan name, wrapped rather than translated.
                return (brandName + " " + Loadable<Account>.Instance.PlanName).WrapAsTranslatable();
            }
        }

        public static ITranslatable ExpiresInDays
        {
            get
            {
                int days = Loadable<Account>.Instance.DaysUntilExpiry;
                // Zero or a negative count both read "today"; 1 gives "tomorrow", 3 gives "in 3
                // days".
                if (days < 1)
                {
                    return L._i("today", null);
                }
                return L._ip("tomorrow", "in {0} days", () => days, () => L.args(days));
            }
        }
    }
}
