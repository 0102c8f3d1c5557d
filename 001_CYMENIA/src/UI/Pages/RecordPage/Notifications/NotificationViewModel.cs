/*
 * Base view model holding the header and message strings that notification subclasses set, each
 * raising a change notification through SetProperty.
 */
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NotificationViewModel : ViewModel
    {
        private string _headerText;
        private string _messageText;
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                // Equal strings return early, so reassigning the same text raises no notification.
                if (_headerText == value)
                    return;
                SetProperty(ref _headerText, value);
            }
        }

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                if (_messageText == value)
                    return;
                SetProperty(ref _messageText, value);
            }
        }
    }
}
