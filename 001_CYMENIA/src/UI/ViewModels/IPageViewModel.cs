/*
 * Requires a page view model to have a settable title and to react to its page appearing and
 * disappearing.
 */
namespace CYMENIA.UI.ViewModels
{
    public interface IPageViewModel
    {
        string Title { get; set; }

        void PageAppearing();
        void PageDisappearing();
    }
}
