using CYMENIA.UI.Controls;
using Xamarin.Forms;

[assembly: XmlnsPrefix("clr-namespace:CYMENIA.UI.Pages.TabPage", "TabPage")]
namespace CYMENIA.UI.Pages.TabPage
{
    // ReSharper disable once RedundantExtendsListEntry
    /// <summary>
    /// Represents a base tab page.
    /// </summary>
    public partial class TabPage : BasePage
    {
        /// <summary>
        /// Bindable property for the SelectedIcon property.
        /// </summary>
        public static readonly BindableProperty SelectedIconProperty =
            BindablePropertyHelper.Create<TabPage, string>("SelectedIcon", string.Empty, BindingMode.OneWay);

        /// <summary>
        /// Bindable property for the UnselectedIcon property.
        /// </summary>
        public static readonly BindableProperty UnselectedIconProperty =
            BindablePropertyHelper.Create<TabPage, string>("UnselectedIcon", string.Empty, BindingMode.OneWay);

        /// <summary>
        /// Bindable property for the IsCurrentTab property.
        /// </summary>
        public static readonly BindableProperty IsCurrentTabProperty =
            BindablePropertyHelper.Create<TabPage, bool>("IsCurrentTab", false, BindingMode.TwoWay);

        /// <summary>
        /// Constructs a new TabPage object.
        /// </summary>
        /// <param name="pageName">The name of the page to be displayed for diagnostics.</param>
        public TabPage(string pageName)
            : base(pageName)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the selected icon used by platforms that support that property.
        /// </summary>
        public string SelectedIcon
        {
            get => (string)GetValue(SelectedIconProperty);
            set => SetValue(SelectedIconProperty, value);
        }

        /// <summary>
        /// Gets or sets the unselected icon used by platforms that support that property.
        /// </summary>
        public string UnselectedIcon
        {
            get => (string)GetValue(UnselectedIconProperty);
            set => SetValue(UnselectedIconProperty, value);
        }

        /// <summary>
        /// Gets or sets the is current tab property.
        /// </summary>
        public bool IsCurrentTab
        {
            get => (bool)GetValue(IsCurrentTabProperty);
            set
            {
                // The change hook runs on every assignment through this setter, including one that
                // sets the same value. Bindings write through SetValue directly and do not reach
                // it. TabBarPage assigns the property through this setter.
                SetValue(IsCurrentTabProperty, value);
                OnIsCurrentTabChanged();
            }
        }

        /// <summary>
        /// Called when the control host parent is set to a valid VisualElement.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            
        }

        /// <summary>
        /// Occurs when the page is appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            // Derived pages should override OnSafeAppearing rather than this method. That hook is
            // skipped when the page's parent is not a Page, for example once the page is detached.
            base.OnAppearing();

            // Ensure still part of visual element master
            if (!(Parent is Page))
                return;

            // Execute
            OnSafeAppearing();
        }

        /// <summary>
        /// Occurs when the page is safely appearing.
        /// </summary>
        protected virtual void OnSafeAppearing()
        {
        }

        /// <summary>
        /// Occurs when the page is disappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            // OnSafeDisappearing runs only when both the modal and navigation stacks reported by
            // Navigation are empty and the parent is still a Page. Otherwise only the base
            // behaviour runs.
            base.OnDisappearing();

            // Ensure still part of visual element master
            if (Navigation.ModalStack.Count != 0 || Navigation.NavigationStack.Count != 0)
                return;
            if (!(Parent is Page))
                return;

            // Execute
            OnSafeDisappearing();
        }

        /// <summary>
        /// Occurs when the page is safely disappearing.
        /// </summary>
        protected virtual void OnSafeDisappearing()
        {
        }

        /// <summary>
        /// Occurs whenever the is current tab changed.
        /// </summary>
        protected virtual void OnIsCurrentTabChanged()
        {
        }
    }
}
