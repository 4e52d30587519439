/*
 * Converts full US state names to their two-letter postal codes through a fixed lookup table.
 * Names not in the table pass through untouched, so already-abbreviated input like "TX" stays
 * "TX".
 */
namespace TalviBex.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keys compare without regard to case, so "new york" finds "NY".
        /// </summary>
        private static readonly Dictionary<string, string> States = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Alabama"] = "AL", ["Alaska"] = "AK", ["Arizona"] = "AZ", ["Arkansas"] = "AR", ["California"] = "CA",
            ["Colorado"] = "CO", ["Connecticut"] = "CT", ["Delaware"] = "DE", ["District of Columbia"] = "DC",
            ["Florida"] = "FL", ["Georgia"] = "GA", ["Hawaii"] = "HI", ["Idaho"] = "ID", ["Illinois"] = "IL",
            ["Indiana"] = "IN", ["Iowa"] = "IA", ["Kansas"] = "KS", ["Kentucky"] = "KY", ["Louisiana"] = "LA",
            ["Maine"] = "ME", ["Maryland"] = "MD", ["Massachusetts"] = "MA", ["Michigan"] = "MI", ["Minnesota"] = "MN",
            ["Mississippi"] = "MS", ["Missouri"] = "MO", ["Montana"] = "MT", ["Nebraska"] = "NE", ["Nevada"] = "NV",
            ["New Hampshire"] = "NH", ["New Jersey"] = "NJ", ["New Mexico"] = "NM", ["New York"] = "NY",
            ["North Carolina"] = "NC", ["North Dakota"] = "ND", ["Ohio"] = "OH", ["Oklahoma"] = "OK", ["Oregon"] = "OR",
            ["Pennsylvania"] = "PA", ["Rhode Island"] = "RI", ["South Carolina"] = "SC", ["South Dakota"] = "SD",
            ["Tennessee"] = "TN", ["Texas"] = "TX", ["Utah"] = "UT", ["Vermont"] = "VT", ["Virginia"] = "VA",
            ["Washington"] = "WA", ["West Virginia"] = "WV", ["Wisconsin"] = "WI", ["Wyoming"] = "WY",
        };

        /// <summary>
        /// Two-letter code of a US state's full name; a name that is not a state comes back as it is.
        /// </summary>
        public static string ToStateAbbreviation(this string stateName)
        {
            // The lookup trims but a miss returns the untrimmed input: "Texas " gives "TX", while
            // " Ontario " stays " Ontario ". Null input throws at Trim.
            return States.TryGetValue(stateName.Trim(), out var abbreviation) ? abbreviation : stateName;
        }
    }
}
