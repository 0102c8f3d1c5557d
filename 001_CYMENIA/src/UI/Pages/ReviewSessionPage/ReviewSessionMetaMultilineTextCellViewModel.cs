/*
 * Holds the settings of a multiline text row: its label, the Binding for its text, whether it may
 * be edited, the keyboard to use and an optional maximum length, all fixed at construction.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionMetaMultilineTextCellViewModel : ViewModel<Session>
    {
        public string Label { get; }

        public Binding TextBinding { get; }

        public bool CanEdit { get; }

        public Keyboard Keyboard { get; }

        public int? MaxLength { get; }

        public ReviewSessionMetaMultilineTextCellViewModel(Session session, string label, Binding textBinding, bool canEdit, Keyboard keyboard, int? maxlength)
            : base(session)
        {
            Label = label;
            CanEdit = canEdit;
            TextBinding = textBinding;
            Keyboard = keyboard;
            MaxLength = maxlength;
        }
    }

}
