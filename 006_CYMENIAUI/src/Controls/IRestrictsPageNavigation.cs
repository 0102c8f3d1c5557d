namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Marks a page (e.g. a running migration) while which the app must not navigate away to other
    /// pages; NavigationUtil and the profile pages check for it.
    /// </summary>
    public interface IRestrictsPageNavigation
    {
    }
}
