/*
 * Empty Xamarin.Forms ContentView with a parameterless constructor and no members.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class BaseStartRecordingView : ContentView
    {
        public BaseStartRecordingView()
        {
            
        }
    }
}
