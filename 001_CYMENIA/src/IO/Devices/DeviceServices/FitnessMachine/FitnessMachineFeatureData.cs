/*
 * Reads two consecutive 32-bit fields from a feature payload, the first as the machine feature
 * bits and the second as the target setting feature bits. The optional context string is prefixed
 * to the label passed with each read.
 */
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    internal class FitnessMachineFeatureData
    {
        public static FitnessMachineFeatureData Parse(byte[] bytes, string context = "") => new FitnessMachineFeatureData(bytes, context);

        FitnessMachineFeatureData(byte[] bytes, string context = "")
        {
            var data = new BitConverterBuffer(bytes, 0, "FitnessMachineFeatureData");

            MachineFeatures = (MachineFeatures)data.ToUInt32(0, context + " machine");
            TargetFeatures = (TargetFeatures)data.ToUInt32(0, context + " target");
        }

        public MachineFeatures MachineFeatures { get; private set; }
        public TargetFeatures TargetFeatures { get; private set; }
    }
}
