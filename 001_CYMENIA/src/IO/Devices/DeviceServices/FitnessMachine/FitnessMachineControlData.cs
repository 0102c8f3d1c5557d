/*
 * Holds no data; its only member is an empty parameterless constructor.
 */
using CYMENIA.Common.Diagnostics;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    public class FitnessMachineControlData
    {
        public FitnessMachineControlData()
        {
        }
    }

}
