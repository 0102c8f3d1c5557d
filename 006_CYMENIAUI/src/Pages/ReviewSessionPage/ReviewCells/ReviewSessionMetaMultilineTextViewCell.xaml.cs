/*
 * Fills a review row with a caption label and a multi-line editor whose text is bound to whatever
 * property the row's view model points at. Each time the binding context changes, the old editor
 * binding is dropped first, then rebuilt from the view model's binding description. Two view model
 * types are recognised and handled identically.
 */
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSessionMetaMultilineTextViewCell : ViewCell
    {
        public ReviewSessionMetaMultilineTextViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Dropped before rebinding so that, when the cell gets a new binding context, the
            // editor stops reading and writing the previous item's property.
            editor.RemoveBinding(Editor.TextProperty);
            switch (BindingContext)
            {
                case ReviewSessionMetaMultilineTextCellViewModel viewModel:
                    label.Text = viewModel.Label;
                    var textBinding = viewModel.TextBinding;
                    if (textBinding != null)
                    {
                        // A fresh Binding is built from the described path, mode, converter,
                        // converter parameter, string format and source, so edits flow to that
                        // source as the mode allows.
                        editor.SetBinding(
                            Editor.TextProperty,
                            new Binding(
                                textBinding.Path,
                                textBinding.Mode,
                                textBinding.Converter,
                                textBinding.ConverterParameter,
                                textBinding.StringFormat,
                                textBinding.Source));
                    }

                    // Assigned only when the view model supplies a limit; otherwise the editor
                    // keeps whatever maximum length it already had, including one set for an
                    // earlier context.
                    if (viewModel.MaxLength != null)
                    {
                        editor.MaxLength = viewModel.MaxLength ?? 100;
                    }

                    break;
                // Same steps for the active-session view model; any other context type leaves the
                // label text as it was and the editor unbound.
                case ReviewActiveSessionMetaMultilineTextCellViewModel activeViewModel:
                    label.Text = activeViewModel.Label;
                    var activeTextBinding = activeViewModel.TextBinding;
                    if (activeTextBinding != null)
                    {
                        editor.SetBinding(
                            Editor.TextProperty,
                            new Binding(
                                activeTextBinding.Path,
                                activeTextBinding.Mode,
                                activeTextBinding.Converter,
                                activeTextBinding.ConverterParameter,
                                activeTextBinding.StringFormat,
                                activeTextBinding.Source));
                    }

                    if (activeViewModel.MaxLength != null)
                    {
                        editor.MaxLength = activeViewModel.MaxLength ?? 100;
                    }

                    break;
            }
        }
    }
}
