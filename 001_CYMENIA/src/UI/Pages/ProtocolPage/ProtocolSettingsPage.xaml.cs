/*
 * Xamarin.Forms page titled "Settings" that builds its compiled XAML layout and registers a
 * one-way bindable property for a grouped settings collection.
 */
using System.Collections;
using System.Reactive.Linq;
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProtocolSettingsPage : BasePage
    {
        public ProtocolSettingsPage() : base("Settings")
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered as "SettingsGrouped" accepting any IEnumerable, defaulting to null, with
        /// values flowing only from source to page.
        /// </summary>
        public static BindableProperty SettingsGroupedProperty =
            BindableProperty.Create("SettingsGrouped", typeof(IEnumerable), typeof(ProtocolSettingsPage), default, BindingMode.OneWay);
    }
}
