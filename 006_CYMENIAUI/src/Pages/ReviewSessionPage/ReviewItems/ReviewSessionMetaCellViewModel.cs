/*
 * Describes one metadata row of a session review: a label plus either a binding for editable text
 * with its keyboard, or a fixed read-only text value.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionMetaCellViewModel : ViewModel<Session>
    {
        public string Label { get; }
        public Binding TextBinding { get; }
        public bool CanEdit { get; }
        public Keyboard Keyboard { get; }
        public string TextValue { get; }

        public ReviewSessionMetaCellViewModel(Session session, string label, Binding textBinding, bool canEdit, Keyboard keyboard) : base(session)
        {
            Label = label;
            CanEdit = canEdit;
            TextBinding = textBinding;
            Keyboard = keyboard;
        }

        /// <summary>
        /// This read-only form sets no binding and leaves Keyboard unset, so the row's text comes
        /// from TextValue alone.
        /// </summary>
        public ReviewSessionMetaCellViewModel(Session session, string label, string textValue) : base(session)
        {
            Label = label;
            CanEdit = false;
            TextBinding = null;
            TextValue = textValue;
        }
    }
}
