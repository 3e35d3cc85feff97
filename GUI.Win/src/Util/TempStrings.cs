/*
 * Holds two private lists of localized strings that are looked up through GetText's L._m and L._p
 * each time an instance is constructed. Nothing in this class reads the lists after that, and it
 * has no methods.
 */
using GetText;
using System.Collections.Generic;

namespace GUI.Win.Util
{
    public class TempStrings
    {
        /// <summary>
        /// The _p entries pass an empty string and two zeros as their extra arguments. Every entry
        /// is translated when the instance is created, not when it is read.
        /// </summary>
        private List<string> _scanCompleteLightboxString = new List<string>
        {

            GetText.L._m(Sign.TestSignGen_TestSign_00SLIP39EC51),
            GetText.L._m(Sign.TestSignGen_Ringtone_47596B0CB8),
            GetText.L._m(Sign.TestSignGen_Another_F3EE6DC803),
            GetText.L._m(Sign.TestSignGen_Split_A3245B3813),
            GetText.L._m(Sign.TestSignGen_Another_Client_E0DA5256D4),
            GetText.L._m(Sign.TestSignGen_Internet_19F14D59FD),
            GetText.L._p(Sign.TestSignGen_Expect_Grazing_5D48DD12D3, "", 0, 0),
            GetText.L._p(Sign.TestSignGen_Expect_Backup_FD7FF126DC, "", 0, 0),
            GetText.L._p(Sign.TestSignGen_Expect_NotFull_F1E59F4774, "", 0, 0),
            GetText.L._p(Sign.TestSignGen_Expect_Aired_168C4A5733, "", 0, 0),
            GetText.L._p(Sign.TestSignGen_Expect_More_E7D5FA3CA7, "", 0, 0),
            GetText.L._p(Sign.TestSignGen_Expect_Heavy_E6C731197C, "", 0, 0),
            GetText.L._m(Sign.TestSignGen_The_5A3EEC1AEF),
            GetText.L._m(Sign.TestSignGen_Then_3804F9D1CF),
            GetText.L._m(Sign.TestSignGen_And_55A275F537),
            GetText.L._m(Sign.TestSignGen_What_94ADFD564E),
            GetText.L._m(Sign.TestSignGen_Unusual_148D11617E),
            GetText.L._m(Sign.TestSignGen_Wait_Seconds_D45A27E2AA),
            GetText.L._m(string.Empty),
            GetText.L._m(string.Empty),
            GetText.L._m(string.Empty),
            GetText.L._m(string.Empty),
            GetText.L._m(string.Empty)
        };


        /// <summary>
        /// A second private list, built the same way as the first.
        /// </summary>
        private List<string> _realtimeRecommendationString = new List<string>
        {
            GetText.L._m(Sign.TestSignGen_Ruby_29E9FC74DF),
            GetText.L._m(Sign.TestSignGen_Found_7D23764EF0),
        };
    }
}
