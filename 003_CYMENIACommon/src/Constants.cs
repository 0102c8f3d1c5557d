using CYMENIA.Common.Util;

namespace CYMENIA.Common
{
    public static class Constants
    {
        /// <summary>
        /// The version of this library, shown in reports and written into FIT files.
        /// </summary>
        public static readonly BasicVersion VO2CommonLibraryVersion = new BasicVersion("1.4.4");
    }
}
