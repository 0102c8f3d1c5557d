/*
 * Base for the record page's notification banners: header text, message text and icon glyph code,
 * each raising change notification through SetProperty. Subclasses fill them in their
 * constructors, and BluetoothCentralProblemViewModel rewrites them later as the state changes.
 */
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NotificationViewModel : ViewModel
    {
        private string _headerText;
        public string HeaderText
        {
            get
            {
                return _headerText;
            }

            set
            {
                SetProperty(ref _headerText, value);
            }
        }

        private string _messageText;
        public string MessageText
        {
            get
            {
                return _messageText;
            }

            set
            {
                SetProperty(ref _messageText, value);
            }
        }

        /// <summary>
        /// Stays null when a subclass sets no icon, as several of the fixed notifications do.
        /// </summary>
        private string _iconGlyphCode;
        public string IconGlyphCode
        {
            get
            {
                return _iconGlyphCode;
            }

            set
            {
                SetProperty(ref _iconGlyphCode, value);
            }
        }
    }
}
