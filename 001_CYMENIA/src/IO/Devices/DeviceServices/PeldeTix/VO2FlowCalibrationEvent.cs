/*
 * Message holding whether flow calibration has finished and its progress, both in public fields
 * that stay mutable after construction.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public class VO2FlowCalibrationEvent
    {
        public bool IsCalibrated = false;
        public float Progress = 0;

        public VO2FlowCalibrationEvent(bool isCalibrated, float progress)
        {
            IsCalibrated = isCalibrated;
            Progress = progress;
        }
    }
}
