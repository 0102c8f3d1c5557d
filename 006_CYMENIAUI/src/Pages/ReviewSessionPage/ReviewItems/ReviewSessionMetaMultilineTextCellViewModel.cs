/*
 * Two multiline metadata row models with the same members and constructor: a label, a text
 * binding, an edit flag, a keyboard and an optional maximum length, all fixed at construction.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionMetaMultilineTextCellViewModel : ViewModel<Session>
    {
        public string Label { get; }
        public Binding TextBinding { get; }
        public bool CanEdit { get; }
        public Keyboard Keyboard { get; }
        public int? MaxLength { get; }

        /// <summary>
        /// A null maxlength leaves MaxLength null, so this model sets no length limit.
        /// </summary>
        public ReviewSessionMetaMultilineTextCellViewModel(Session session, string label, Binding textBinding, bool canEdit, Keyboard keyboard, int? maxlength) : base(session)
        {
            Label = label;
            CanEdit = canEdit;
            TextBinding = textBinding;
            Keyboard = keyboard;
            MaxLength = maxlength;
        }
    }

    /// <summary>
    /// Same members and constructor as the class above; the only difference between the two is that
    /// they are separate types.
    /// </summary>
    public class ReviewActiveSessionMetaMultilineTextCellViewModel : ViewModel<Session>
    {
        public string Label { get; }
        public Binding TextBinding { get; }
        public bool CanEdit { get; }
        public Keyboard Keyboard { get; }
        public int? MaxLength { get; }

        public ReviewActiveSessionMetaMultilineTextCellViewModel(Session session, string label, Binding textBinding, bool canEdit, Keyboard keyboard, int? maxlength) : base(session)
        {
            Label = label;
            CanEdit = canEdit;
            TextBinding = textBinding;
            Keyboard = keyboard;
            MaxLength = maxlength;
        }
    }
}
