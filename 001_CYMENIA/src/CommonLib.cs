/*
 * Checks the version reported by the common library against the version this app expects, and only
 * logs a warning on a mismatch.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Common;
using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices.DeviceServices;


namespace CYMENIA {
    public static class CommonLib {
        public static readonly BasicVersion ExpectedVersion = new BasicVersion("1.4.4");

        public static void Initialize()
        {
            BasicVersion commonVersion = Common.Constants.VO2CommonLibraryVersion;

            // perform this check here ... ensure app and library are compatible
            if (!ExpectedVersion.Equals(commonVersion))
                Log.Warning(string.Format("Expected Common Lib Version: {0} found {1}", ExpectedVersion, commonVersion));
        }
    }
}
