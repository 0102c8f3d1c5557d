/*
 * Requires a list view group view model to expose a read-only title.
 */
namespace CYMENIA.UI.ViewModels
{
    public interface IListViewGroupViewModel
    {
        string Title { get; }
    }
}
