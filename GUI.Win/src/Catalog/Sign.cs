namespace GUI.Win
{
    /// <summary>
    /// Translation keys of the generated test texts that TempStrings looks up.
    /// </summary>
    public static class Sign
    {
        /// <summary>
        /// The suffix after the words is part of each name, and the values are the source text.
        /// </summary>
        public const string TestSignGen_TestSign_00SLIP39EC51 = "Test sign";
        public const string TestSignGen_Ringtone_47596B0CB8 = "Ringtone";
        public const string TestSignGen_Another_F3EE6DC803 = "Another";
        public const string TestSignGen_Split_A3245B3813 = "Split";
        public const string TestSignGen_Another_Client_E0DA5256D4 = "Another client";
        public const string TestSignGen_Internet_19F14D59FD = "Internet";
        public const string TestSignGen_Expect_Grazing_5D48DD12D3 = "Expect grazing";
        public const string TestSignGen_Expect_Backup_FD7FF126DC = "Expect backup";
        public const string TestSignGen_Expect_NotFull_F1E59F4774 = "Expect not full";
        public const string TestSignGen_Expect_Aired_168C4A5733 = "Expect aired";
        public const string TestSignGen_Expect_More_E7D5FA3CA7 = "Expect more";
        public const string TestSignGen_Expect_Heavy_E6C731197C = "Expect heavy";
        /// <summary>
        /// These one-word entries are separate keys, each translated on its own.
        /// </summary>
        public const string TestSignGen_The_5A3EEC1AEF = "The";
        public const string TestSignGen_Then_3804F9D1CF = "Then";
        public const string TestSignGen_And_55A275F537 = "And";
        public const string TestSignGen_What_94ADFD564E = "What";
        public const string TestSignGen_Unusual_148D11617E = "Unusual";
        public const string TestSignGen_Wait_Seconds_D45A27E2AA = "Wait seconds";
        public const string TestSignGen_Ruby_29E9FC74DF = "Ruby";
        public const string TestSignGen_Found_7D23764EF0 = "Found";
    }
}
