using CYMENIA.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    /// <summary>
    /// UI Component for editing athlete profiles.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AthleteProfileView
        : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AthleteProfileView"/> class.
        /// </summary>
        public AthleteProfileView()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AthleteProfileView"/> class.
        /// </summary>
        /// <param name="showChangeProfileOption"><c>True</c> to show 'change athlete profile' button.</param>
        public AthleteProfileView(bool showChangeProfileOption)
        {
            this.InitializeComponent();

            UserName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
            // Saving happens only when a text field loses focus, so a change is not saved while
            // the field still has focus.
            UserName.Unfocused += this.EditFieldUnfocused;

            NotesField.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeNone);
            NotesField.Unfocused += this.EditFieldUnfocused;

            ChangeProfileButton.IsVisible = showChangeProfileOption;

            // These code-set limits and decimals are assigned after InitializeComponent, so they
            // override any values set in the XAML; height allows whole numbers from 1 to 500.
            ProfileHeight.NumericMaxValue = (float)500.0;
            ProfileHeight.NumericMinValue = (float)1.0;
            ProfileHeight.NumericDecimals = 0;
            Weight.NumericMaxValue = 500;
            Weight.NumericMinValue = 1;
            // Weight accepts 1 to 500 with two decimal places, for example 72.35.
            Weight.NumericDecimals = 2;
        }

        /// <summary>
        /// An edit field lost focus.  Save the current profile!
        /// </summary>
        /// <param name="sender">Object causing the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EditFieldUnfocused(object sender, FocusEventArgs e)
        {
            // Without an AthleteProfilePageModel as binding context there is nothing to save, so
            // focus loss is ignored.
            if (this.BindingContext is AthleteProfilePageModel model)
            {
                // The save is fire-and-forget, so the event handler returns without waiting for it
                // to finish.
                ThreadHelper.Forget(model.SaveProfile(false));
            }
        }

        /// <inheritdoc/>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Handle only valid models.
            AthleteProfilePageModel model = this.BindingContext as AthleteProfilePageModel;
            if (model != null)
            {
                HeightPicker.ItemsSource = model.HeightUnits;
                WeightPicker.ItemsSource = model.WeightUnits;
                SexPicker.ItemsSource = model.SexUnits;
            }
            else
            {
                // SexPicker is not cleared here, so it keeps the sex list from the last valid
                // model.
                HeightPicker.ItemsSource = null;
                WeightPicker.ItemsSource = null;
            }
        }
    }
}
