/*
 * Describes a single-line metadata row of a session review: a label, placeholder text, a text
 * binding, an edit flag, a keyboard and an optional maximum length, all fixed at construction.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionMetaTextCellViewModel : ViewModel<Session>
    {
        public string Label { get; }
        public Binding TextBinding { get; }
        public bool CanEdit { get; }
        public Keyboard Keyboard { get; }
        public string Placeholder { get; }
        public int? MaxLength { get; }

        /// <summary>
        /// Note the argument order: placeholder comes before the binding, unlike the multiline
        /// rows.
        /// </summary>
        public ReviewSessionMetaTextCellViewModel(Session session, string label, string placeholder, Binding textBinding, bool canEdit, Keyboard keyboard, int? maxlength) : base(session)
        {
            Label = label;
            CanEdit = canEdit;
            TextBinding = textBinding;
            Keyboard = keyboard;
            MaxLength = maxlength;
            Placeholder = placeholder;
        }
    }
}
