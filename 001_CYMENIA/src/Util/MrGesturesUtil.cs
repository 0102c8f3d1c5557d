/*
 * Holds one compile-time string constant in a static class so other code can reference it by name.
 */
namespace CYMENIA.Util
{
    public static class MrGesturesUtil
    {
        public const string MrGesturesId = "YOUR-MRGESTURES-LICENSE-KEY";
    }
}
