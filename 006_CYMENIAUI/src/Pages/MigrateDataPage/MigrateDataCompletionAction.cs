/*
 * Two choices for what happens once a data migration finishes.
 */
namespace CYMENIA.UI.Pages.MigrateDataPage
{
    public enum MigrateDataCompletionAction
    {
        UpdateRootPage,
        ShowComfirmationAndUpdateRootPage
    }
}
