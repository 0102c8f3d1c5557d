/*
 * One button in a row of segmented tabs. It styles itself as selected when clicked, then raises
 * TabButtonClicked. The handler is expected to call UpdateTabButtonState on every button with the
 * chosen index so that the others return to the unselected look. Colors can be swapped later
 * through UpdateTabButtonColors.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SegmentedTabButton : Grid
    {
        public event EventHandler<EventArgs> TabButtonClicked;
        
        public string TabText { get; private set; }
        public Color PrimaryColor { get; private set; }
        public Color SecondaryColor { get; private set; }

        public SegmentedTabButton(string tabText, int tabIndex, Color primaryColor, Color secondaryColor, bool isSelectedByDefault)
        {
            InitializeComponent();
            
            TabText = tabText;
            // TabIndex is the inherited VisualElement property, reused here as this button's
            // position in the row.
            TabIndex = tabIndex;
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;

            TabButtonView.Text = TabText;
            
            // Only tabs after the first show a separator, so the leftmost tab has no divider on
            // its left.
            if (TabIndex != 0)
            {
                VerticalSeparator.IsVisible = true;
            }

            SetUpColorScheme();

            if (isSelectedByDefault)
            {
                // Raises the button's Clicked event as a tap would. No outside handler can be
                // subscribed to TabButtonClicked while the constructor runs, so this selection
                // reaches no listener from here.
                TabButtonView.SendClicked();
            }
        }

        private void SetUpColorScheme()
        {
            SetUnselectedTabState();
            VerticalSeparator.Color = SecondaryColor;
        }

        private void TabButton_OnClicked(object sender, EventArgs e)
        {
            SetSelectedTabState();
            SendTabButtonClicked();
        }

        private void SetSelectedTabState()
        {
            TabButtonView.BackgroundColor = SecondaryColor;
            TabButtonView.TextColor = Color.White;
            TabButtonView.FontSize = 14;
            TabButtonView.FontAttributes = FontAttributes.Bold;
        }

        private void SetUnselectedTabState()
        {
            TabButtonView.BackgroundColor = PrimaryColor;
            TabButtonView.TextColor = Color.White;
            TabButtonView.FontSize = 10;
            TabButtonView.FontAttributes = FontAttributes.None;
        }

        private void SendTabButtonClicked()
        {
            TabButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Every button in the row gets the same index. For example, with index 2 chosen, button 2
        /// turns bold and uses the secondary color, and the rest revert to the primary color.
        /// </summary>
        public void UpdateTabButtonState(int selectedTabIndex)
        {
            if (selectedTabIndex != TabIndex)
            {
                SetUnselectedTabState();
            }
            else
            {
                SetSelectedTabState();
            }
        }

        /// <summary>
        /// SetUpColorScheme applies the unselected look, so a selected button must be passed
        /// through UpdateTabButtonState again to regain its selected style.
        /// </summary>
        public void UpdateTabButtonColors(Color primaryColor, Color secondaryColor)
        {
            PrimaryColor = primaryColor;
            SecondaryColor = secondaryColor;
            
            SetUpColorScheme();
        }
    }
}
