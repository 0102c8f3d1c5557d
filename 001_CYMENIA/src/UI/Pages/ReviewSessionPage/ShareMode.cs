/*
 * Lists the three modes for sharing a reviewed session: email, share or view.
 */
namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public enum ShareMode
    {
        Email,
        Share,
        View
    }
}
