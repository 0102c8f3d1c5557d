/*
 * Session-name text cell: the binding to Model.Name is two-way only when canEdit is true,
 * otherwise one-way, and input length is capped by the meta's NameMaxLength.
 */
using CYMENIA.Data;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class SessionNameReviewItemViewModel : ReviewSessionMetaTextCellViewModel
    {
        public SessionNameReviewItemViewModel( Session session, bool canEdit ) : base( session, "Session Name",
            "Enter session name", new Binding( "Model.Name",
                canEdit ? BindingMode.TwoWay : BindingMode.OneWay ), canEdit, Keyboard.Default,
            session.Meta.NameMaxLength )
        {
        }
    }
}
