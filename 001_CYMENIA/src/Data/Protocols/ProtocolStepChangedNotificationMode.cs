/*
 * Step-change alert channels; only Both carries a String attribute with a spaced label.
 */
using CYMENIA.Util;

namespace CYMENIA.Data.Protocols
{
    public enum ProtocolStepChangedNotificationMode
    {
        [String("Vibrate And Sound")]
        Both,

        Vibrate,

        Sound,

        Disabled
    }
}
