/*
 * Names the eight states a firmware update can be in, including the terminal Complete, Cancel and
 * Error.
 */
namespace CYMENIA.UI.Pages.FirmwareUpdatePage
{
    public enum FirmwareUpdateState
    {
        FindPeldeTixDevice,
        FindUpdate,
        ConfirmUpdate,
        FindDFUDevice,
        Update,
        Complete,
        Cancel,
        Error
    }
}
