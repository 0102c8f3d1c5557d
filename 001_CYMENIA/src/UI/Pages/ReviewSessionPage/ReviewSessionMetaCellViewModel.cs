/*
 * Holds what one metadata row of the review page shows: a label, plus either a Binding to an
 * editable property or a fixed text for display.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionMetaCellViewModel : ViewModel<Session>
    {
        public string Label { get; }
        public Binding TextBinding { get; }
        public bool CanEdit { get; }

        public Keyboard Keyboard { get; }
        public string TextValue { get; }

        public ReviewSessionMetaCellViewModel(Session session, string label, Binding textBinding, bool canEdit, Keyboard keyboard)
            : base(session)
        {
            Label = label;
            CanEdit = canEdit;
            TextBinding = textBinding;
            Keyboard = keyboard;
        }

        /// <summary>
        /// Read-only form: CanEdit is false, TextBinding is null and Keyboard stays null, so a cell
        /// has to show TextValue instead.
        /// </summary>
        public ReviewSessionMetaCellViewModel(Session session, string label, string textValue)
           : base(session)
        {
            Label = label;
            CanEdit = false;
            TextBinding = null;
            TextValue = textValue;
        }
    }
}
