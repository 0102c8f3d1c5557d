/*
 * Tank calibration steps, matching the flow steps, numbered 0 through 3.
 */
namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public enum TankCalibrationStates
    {
        Settings,
        BeginCalibration,
        Calibrating,
        CompleteCalibration
    }
}
