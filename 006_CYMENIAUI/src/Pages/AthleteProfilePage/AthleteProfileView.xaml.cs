using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;
using CYMENIA.Threading;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AthleteProfileView : ContentView
	{
		public AthleteProfileView()
		{
			InitializeComponent();
			UserName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
			UserName.Unfocused += EditFieldUnfocused;

			NotesField.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeNone);
			NotesField.Unfocused += EditFieldUnfocused;

			// Set after InitializeComponent, so these override XAML values. Both fields accept
			// 1–500; height takes whole numbers and weight takes two decimals.
			ProfileHeight.NumericMaxValue = 500;
			ProfileHeight.NumericMinValue = 1;
			ProfileHeight.NumericDecimals = 0;

			Weight.NumericMaxValue = 500;
			Weight.NumericMinValue = 1;
			Weight.NumericDecimals = 2;
		}

		protected override void OnBindingContextChanged()
		{
			// Leaving the view clears its context: the pickers then lose their items and would clear
			// the model's unit and sex choices through their two-way SelectedItem bindings (saved as
			// cm, kg and Male), so those bindings go first.
			if (BindingContext == null)
			{
				foreach (var picker in new[] { HeightPicker, WeightPicker, SexPicker })
					picker.RemoveBinding(Picker.SelectedItemProperty);
			}
			base.OnBindingContextChanged();
		}

		private void EditFieldUnfocused(object sender, FocusEventArgs e)
		{
            // Saving runs without being awaited, so focus changes are never blocked. No save
            // happens unless the binding context is an AthleteProfilePageModel.
            if (BindingContext is AthleteProfilePageModel model)
			    ThreadHelper.Forget(model.SaveProfile(false));
		}
	}
}
