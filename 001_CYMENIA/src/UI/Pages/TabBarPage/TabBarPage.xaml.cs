using CYMENIA.UI.Pages.TabPage;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: XmlnsPrefix("clr-namespace:CYMENIA.UI.Pages.TabBarPage", "TabBarPage")]
namespace CYMENIA.UI.Pages.TabBarPage
{
    /// <summary>
    /// Represents a configurable tab bar page.
    /// </summary>
    /// <remarks>Using our own tab pages as content, we can track transitional history and show/hide app bar/menu bar/nav bar as needed.</remarks>
    public partial class TabBarPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Bindable property for the TabItemSelectedColor property.
        /// </summary>
        public static readonly BindableProperty TabItemSelectedColorProperty =
            BindablePropertyHelper.Create<TabBarPage, Color>("TabItemSelectedColor", Color.Default, BindingMode.OneWay);

        /// <summary>
        /// Bindable property for the TabItemUnselectedColor property.
        /// </summary>
        public static readonly BindableProperty TabItemUnselectedColorProperty =
            BindablePropertyHelper.Create<TabBarPage, Color>("TabItemUnselectedColor", Color.Default, BindingMode.OneWay);

        /// <summary>
        /// Stores the last TabPage object that was displayed.
        /// </summary>
        private TabPage.TabPage _lastPage;

        /// <summary>
        /// Constructs a new TabBarPage object.
        /// </summary>
        public TabBarPage()
        {
            InitializeComponent();

            // These are the starting tab colours until TabItemSelectedColor or
            // TabItemUnselectedColor is assigned.
            SelectedTabColor = Color.White;
            UnselectedTabColor = Color.LightGray;

            // With swipe paging disabled on Android, tabs change only through the bar, which is
            // placed at the bottom.
            On<Android>().SetIsSwipePagingEnabled(false);
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
        }

        /// <summary>
        /// Reassigns the tab item selected colors.
        /// </summary>
        public Color TabItemSelectedColor
        {
            get => (Color)GetValue(TabItemSelectedColorProperty);
            set
            {
                // The value is also copied to the built-in tab colour. A binding that writes the
                // bindable property directly skips this setter; OnPropertyChanged copies it then.
                SelectedTabColor = value;
                SetValue(TabItemSelectedColorProperty, value);
            }
        }

        /// <summary>
        /// Reassigns the tab item unselected colors.
        /// </summary>
        public Color TabItemUnselectedColor
        {
            get => (Color)GetValue(TabItemUnselectedColorProperty);
            set
            {
                UnselectedTabColor = value;
                SetValue(TabItemUnselectedColorProperty, value);
            }
        }

        /// <summary>
        /// Called when a property value changes.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TabItemSelectedColorProperty.PropertyName)
                SelectedTabColor = TabItemSelectedColor;
            else if (propertyName == TabItemUnselectedColorProperty.PropertyName)
                UnselectedTabColor = TabItemUnselectedColor;
        }

        /// <summary>
        /// Called when the current page changes.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            // Safely cast
            TabPage.TabPage currentPage = CurrentPage as TabPage.TabPage;
            // A tab wrapped in a NavigationPage is resolved to its root page. Any other page type
            // leaves currentPage null.
            if (currentPage == null && CurrentPage is NavigationPage)
                currentPage = ((NavigationPage)CurrentPage).RootPage as TabPage.TabPage;

            // Update last
            if(_lastPage != null)
                _lastPage.IsCurrentTab = false;
            // The previous tab is cleared before the new one is set, so at most one tracked
            // TabPage is marked current. A tab that is not a TabPage leaves none marked.
            _lastPage = currentPage;
            if (currentPage != null)
                currentPage.IsCurrentTab = true;
        }
    }
}
