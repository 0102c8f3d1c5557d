/*
 * Orders activity levels for RMR studies, from Sedentary (0) through Extra (4).
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    public enum RmrActivityLevels
    {
        Sedentary,
        Light,
        Moderate,
        Very,
        Extra
    }
}
