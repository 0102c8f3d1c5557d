/*
 * Binds a data-backup view model and, on the first appearance, fills three pickers. The interval
 * and table-format pickers are filled at once with their first option selected, while athletes
 * load asynchronously on the main thread and the first is selected.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.SettingsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataBackupPage : BasePage
    {
        public DataBackupPage(DataBackupViewModel model) : base("Data Backup")
        {
            NavigationPage.SetBackButtonTitle(this, "Back");

            InitializeComponent();

            BindingContext = model;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The null athlete source marks a page not yet filled, so coming back to it keeps
            // earlier selections.
            if (BindingContext is DataBackupViewModel model && AthletePicker.ItemsSource == null)
            {
                AverageDataIntervalPicker.ItemsSource = model.AverageDataIntervals;
                model.AverageDataIntervalSelected = model.AverageDataIntervals.FirstOrDefault();

                TableFormatPicker.ItemsSource = model.TableFormats;
                model.TableFormatSelected = model.TableFormats.FirstOrDefault();

                // Forget lets OnAppearing return without awaiting the athlete load.
                Threading.ThreadHelper.Forget(Threading.ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    var list = await model.LoadAthletesAsync();
                    // Picker.ItemsSource takes an IList, so the loaded list is cast to one.
                    AthletePicker.ItemsSource = (System.Collections.IList)list;
                    model.AthleteSelected = list.FirstOrDefault();
                }, true));
            }
        }
    }
}
