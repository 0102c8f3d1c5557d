/*
 * Holds the settings of a single-line text row: its label, text Binding, edit flag, keyboard and
 * an optional maximum length, all fixed at construction; its members match those of the multiline
 * row.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionMetaTextCellViewModel : ViewModel<Session>
    {
        public string Label { get; }

        public Binding TextBinding { get; }

        public bool CanEdit { get; }

        public Keyboard Keyboard { get; }

        public int? MaxLength { get; }

        public ReviewSessionMetaTextCellViewModel(Session session, string label, Binding textBinding, bool canEdit, Keyboard keyboard, int? maxlength)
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
