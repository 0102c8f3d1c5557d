/*
 * Converts VO2 mask sizes between enum values and display names, and lists the five selectable
 * sizes from Petite to Large. Both converters fall back to Small for anything they don't
 * recognize. A selectable size therefore survives a round trip, and unknown input maps to Small.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class VO2MaskSizeHelper
    {
        public const string MaskSizePetiteString = "Petite";
        public const string MaskSizeXSmallString = "X-Small";
        public const string MaskSizeSmallString = "Small";
        public const string MaskSizeMediumString = "Medium";
        public const string MaskSizeLargeString = "Large";

        /// <summary>
        /// Builds a new list on each call in this fixed order, which GetSelectableMaskSizeNames
        /// keeps.
        /// </summary>
        public static IEnumerable<VO2MaskSize> GetSelectableMaskSizes()
        {
            var list = new List<VO2MaskSize>();
            list.Add(VO2MaskSize.Petite);
            list.Add(VO2MaskSize.XSmall);
            list.Add(VO2MaskSize.Small);
            list.Add(VO2MaskSize.Medium);
            list.Add(VO2MaskSize.Large);
            return list;
        }

        public static IEnumerable<string> GetSelectableMaskSizeNames()
        {
            // Names are produced lazily through Select, one per size in the same order.
            return GetSelectableMaskSizes().Select(x => ConvertMaskToName(x));
        }

        public static VO2MaskSize ConvertMaskToEnum(string maskString)
        {
            // Matching is exact and case-sensitive, so null, "" or "medium" all give Small through
            // the default branch.
            switch (maskString)
            {
                default:
                    return VO2MaskSize.Small;
                case MaskSizePetiteString:
                    return VO2MaskSize.Petite;
                case MaskSizeXSmallString:
                    return VO2MaskSize.XSmall;
                case MaskSizeSmallString:
                    return VO2MaskSize.Small;
                case MaskSizeMediumString:
                    return VO2MaskSize.Medium;
                case MaskSizeLargeString:
                    return VO2MaskSize.Large;
            }
        }

        public static string ConvertMaskToName(VO2MaskSize maskSize)
        {
            switch (maskSize)
            {
                // Unlisted enum values print as Small, the same fallback that ConvertMaskToEnum
                // uses.
                default:
                    return MaskSizeSmallString;
                case VO2MaskSize.Petite:
                    return MaskSizePetiteString;
                case VO2MaskSize.XSmall:
                    return MaskSizeXSmallString;
                case VO2MaskSize.Small:
                    return MaskSizeSmallString;
                case VO2MaskSize.Medium:
                    return MaskSizeMediumString;
                case VO2MaskSize.Large:
                    return MaskSizeLargeString;
            }
        }
    }
}
