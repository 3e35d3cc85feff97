/*
 * Turns a region or culture code into a display name. It tries RegionInfo first, then
 * CultureInfo's English name, and returns "Unknown" when both constructors throw, which includes
 * null input.
 */
using System;
using System.Globalization;

namespace CyleRia
{
    public static class CountryCodeConverter
    {
        public static string CodeToCountry(string code)
        {
            try
            {
                return (new RegionInfo(code)).DisplayName;
            }
            catch (Exception)
            {
                try
                {
                    return (new CultureInfo(code)).EnglishName;
                }
                catch (Exception)
                {
                }
            }

            return "Unknown";
        }
    }
}
