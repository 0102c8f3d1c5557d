/*
 * Holds the choices that set up a recording: protocol plan, session name, notes and activity type.
 * It has no logic or validation, and every property can be set freely.
 */
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.Services.Firmware;
using CYMENIA.Threading;
using CYMENIA.UI.Controls.Wizard;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.Controls.Wizard.Views;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Util;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class SetupRecordingModel
    {
        public SetupRecordingModel()
        {
        }

        public IProtocolPlan Protocol { get; set; }

        public string Name { get; set; }

        public string Notes { get; set; }

        public Common.Data.ActivityType ActivityType { get; set; }
    }
}
