using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using System;

namespace TalviBex.Model
{
    /// <summary>
    /// One street address or apartment, with every subject living there and the most advanced knock
    /// status among them.
    /// </summary>
    public class DistinctAddress
    {
        public DistinctAddress(string address, string apartment, KnockStatus highestStatus, List<Subject> sameAddressSubjects, string isQuickSurveyEnabled, string quickSurveyButtonTitle)
        {
            Address = address;
            Apartment = apartment;
            HighestStatus = highestStatus;
            Subjects = sameAddressSubjects;
            IsQuickSurveyEnabled = isQuickSurveyEnabled;
            QuickSurveyButtonTitle = quickSurveyButtonTitle;
        }

        public string Address { get; set; }

        public string Apartment { get; set; }

        public KnockStatus HighestStatus { get; set; }

        public List<Subject> Subjects { get; set; }

        /// <summary>
        /// Returns a boolean value if the address is even number or not
        /// </summary>
        /// <returns>True or False. True if the address is an even number</returns>
        public bool IsEvenNumbered()
        {
            // An address whose first token is not a number also returns false, the same as an odd
            // one.
            if (Address is null)
                return false;

            // The first space-separated token is taken as the house number; hyphens and slashes
            // are dropped, so "12-14" parses as 1214.
            string streetNumber = Address.Split(' ')[0];
            streetNumber = streetNumber.Replace("-", "");
            streetNumber = streetNumber.Replace("/", "");
            try
            {
                // A failed parse is logged on every call, so a non-numeric address logs each time
                // the list is filtered.
                int number = Int32.Parse(streetNumber);
                if (number % 2 == 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Utils.Logger.CaptureException(e, "Street Number parsing failed.");
                return false;
            }
        }

        /// <summary>
        /// Returns the hue value for a pin to use when displaying on map
        /// </summary>
        public float SubjectPinColor
        {
            get
            {
                // Throws when HighestStatus is null, unlike ColorBar.
                if (HighestStatus.LocalId == 0)
                {
                    // The pin shows only red or green; any status other than 0 counts as visited
                    // for the map.
                    return Color.Red.GetHue();
                }
                return Color.DarkGreen.GetHue();
            }
        }

        /// <summary>
        /// Returns a color hex code for an address to use where an address is shown
        /// </summary>
        public string ColorBar
        {
            get
            {
                if (HighestStatus is not null)
                {
                    // A colour from the server takes priority over the fixed mapping below.
                    if (HighestStatus.Color != null && !HighestStatus.Color.Equals(string.Empty))
                    {
                        return HighestStatus.Color;
                    }
                    else if (HighestStatus.LocalId == 14)
                    {
                        return "#008000";
                    }
                    else if  (HighestStatus.LocalId == 0)
                    {
                        return "#FFFFFF";
                    }
                    else
                    {
                        return "#FF0000";
                    }
                }
                return "#FF0000";
            }
        }

        /// <summary>
        /// Returns the name of an highest status for an address group
        /// </summary>
        public string HighestStatusName
        {
            get
            {
                // Throws when HighestStatus is null.
                return HighestStatus.Name;
            }
        }

        /// <summary>
        /// Returned as "true"/"false" strings for XAML binding; status 14 alone counts as
        /// canvassed.
        /// </summary>
        public string IsNotCanvassedAddress
        {
            get
            {
                if (HighestStatus.LocalId == 14) return "false";
                else return "true";
            }
        }

        /// <summary>
        /// String flag rather than bool, like IsNotCanvassedAddress.
        /// </summary>
        public string IsQuickSurveyEnabled { get; set; } = "false";

        public string QuickSurveyButtonTitle { get; set; } = "Lit Drop";
    }
}
