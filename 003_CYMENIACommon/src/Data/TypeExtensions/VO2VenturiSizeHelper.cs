/*
 * Converts VO2 venturi sizes between enum values and display names, and lists the sizes offered
 * for selection. Only Medium, Large and Resting are selectable, yet Small and Extra Large still
 * convert both ways, so values of those sizes keep their names. Unknown names or values fall back
 * to Medium.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class VO2VenturiSizeHelper
    {
        public const string VenturiSizeSmallString = "Small";
        public const string VenturiSizeMediumString = "Medium";
        public const string VenturiSizeLargeString = "Large";
        public const string VenturiSizeExtraLargeString = "Extra Large";
        public const string VenturiSizeRestingString = "Resting";

        /// <summary>
        /// Small and ExtraLarge are left out, so the selectable names come out as "Medium",
        /// "Large", "Resting".
        /// </summary>
        public static IEnumerable<VO2VenturiSize> GetSelectableVenturiSizes()
        {
            var list = new List<VO2VenturiSize>();
            list.Add(VO2VenturiSize.Medium);
            list.Add(VO2VenturiSize.Large);
            list.Add(VO2VenturiSize.Resting);
            return list;
        }

        public static IEnumerable<string> GetSelectableVenturiSizeNames()
        {
            return GetSelectableVenturiSizes().Select(x => ConvertVenturiToName(x));
        }

        public static VO2VenturiSize ConvertVenturiToEnum(string venturiString)
        {
            // Matching is exact and case-sensitive. "Medium" has no case of its own and reaches
            // Medium through the default branch, as do null, "" or "medium".
            switch (venturiString)
            {
                default:
                    return VO2VenturiSize.Medium;
                case VenturiSizeLargeString:
                    return VO2VenturiSize.Large;
                case VenturiSizeExtraLargeString:
                    return VO2VenturiSize.ExtraLarge;
                case VenturiSizeRestingString:
                    return VO2VenturiSize.Resting;
                case VenturiSizeSmallString:
                    return VO2VenturiSize.Small;
            }
        }

        public static string ConvertVenturiToName(VO2VenturiSize venturiSize)
        {
            switch (venturiSize)
            {
                // Medium has no case of its own and is returned through default, along with any
                // unlisted value.
                default:
                    return VenturiSizeMediumString;
                case VO2VenturiSize.Large:
                    return VenturiSizeLargeString;
                case VO2VenturiSize.ExtraLarge:
                    return VenturiSizeExtraLargeString;
                case VO2VenturiSize.Resting:
                    return VenturiSizeRestingString;
                case VO2VenturiSize.Small:
                    return VenturiSizeSmallString;
            }
        }
    }
}
