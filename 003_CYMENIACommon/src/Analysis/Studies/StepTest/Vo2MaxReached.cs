/*
 * Declares a two-value No/Yes enum marked Obsolete, so any code using it gets a compiler warning.
 */
using System;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    [Obsolete("This type has been deprecated. leaving it in to avoid any deserialization errors")]
    public enum Vo2MaxReached
    {
        No,
        Yes
    }
}
