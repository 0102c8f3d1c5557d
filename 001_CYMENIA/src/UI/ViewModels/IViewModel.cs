/*
 * Extends the non-generic IViewModel with a settable model of the given type.
 */
namespace CYMENIA.UI.ViewModels
{
    public interface IViewModel<TModel> : IViewModel
    {
        TModel Model { get; set; }
    }
}
