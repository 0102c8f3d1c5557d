/*
 * Settings page that binds a backup view model and, each time it appears, loads athletes on the
 * main thread to fill the picker and preselect one.
 */
namespace CYMENIA.UI.Pages.SettingsPage
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using CYMENIA.UI.Controls;
    using CYMENIA.Threading;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataBackupPage : BasePage
    {
        public DataBackupPage(DataBackupViewModel model) : base("Data Backup")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            InitializeComponent();
            this.BindingContext = model;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.BindingContext is DataBackupViewModel model)
            {
                // The task is started without being awaited, so OnAppearing returns before the
                // athletes arrive.
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    var athletes = await model.LoadAthletesAsync();
                    // The cast requires the loaded collection to implement IList.
                    AthletePicker.ItemsSource = (System.Collections.IList)athletes;
                    // Preselects the first loaded athlete.
                    model.AthleteSelected = athletes[0];
                }, true));
            }
        }
    }
}
