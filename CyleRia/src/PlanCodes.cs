/*
 * Central table of plan codes, held as get-only static strings so callers compare against one
 * shared value instead of repeating literals.
 */
namespace CyleRia
{
    /// <summary>
    /// None of these codes contains "trial" or equals "wtrial360" once lower-cased, so
    /// Account.IsPlanCodeTrial and Account.IsPlanCodeRealTrial both return false for each of them.
    /// </summary>
    public static class PlanCodes
    {
        public static string AdditionalDevices { get; } = "pptWADD137";

        public static string ThreeAdditionalDevices { get; } = "pptWADD437";

        public static string SmartPhoneProtection { get; } = "pptWMBLA125";

        public static string FamilyPack { get; } = "pptWBUSC1b1";

        public static string HomeProtection { get; } = "pptWBUSC1b2";

        public static string AvEbook { get; } = "pptWBUSC1b3";

        public static string Vpn { get; } = "pptWVPN189";

        public static string UnlimitedDevices { get; } = "pptWALLD752";

        public static string FileShredder { get; } = "pptWBUST124";

        public static string BrowserManager { get; } = "pptWBUST126";

        public static string RealtimeProtection { get; } = "pptWBUST1b4";

        public static string PrioritySupport { get; } = "pptWBUST129";

        public static string AdBlock { get; } = "pptWADBK114";

        public static string PwdVault { get; } = "pptWLOGM114";

        public static string IdProtect { get; } = "pptWIDPR114";

        public static string TotalPassword { get; } = "pptWPASN114";
    }
}
