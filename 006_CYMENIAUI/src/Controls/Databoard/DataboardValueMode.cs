/*
 * Modes for a databoard value; None is zero, hence the default.
 */
namespace CYMENIA.UI.Controls.Databoard
{
    public enum DataboardValueMode
    {
        None,
        Received,
        Recorded
    }
}
