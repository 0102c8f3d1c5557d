/*
 * Code-behind for a list cell that shows and edits a device's auto-recalibration mode through a
 * picker. The picker lists the names of every VO2AutoRecalibrationMode value, its selection
 * follows the model's AutoRecalibrationMode, and model change notifications keep it in sync. When
 * the picker loses focus, the chosen name is parsed back to the enum and written through the
 * model.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoDoAutoRecalibrateViewCell : ViewCell
    {
        MoreInfoDoAutoRecalibrateViewCellModel model;

        public MoreInfoDoAutoRecalibrateViewCell(MoreInfoDoAutoRecalibrateViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;

            CalibrationModeStackLayout.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Tapping anywhere on the row opens the picker by focusing it.
                    Picker.Focus();
                })
            });

            var modes = (VO2AutoRecalibrationMode[])Enum.GetValues(typeof(VO2AutoRecalibrationMode));
            Picker.ItemsSource = modes.Select(x => x.ToString()).ToList();
            Picker.SelectedItem = string.Empty;
            SetPickerValue();

            model.PropertyChanged += Model_PropertyChanged;
            Picker.Unfocused += Picker_Unfocused;
        }
        void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            VO2AutoRecalibrationMode modeValue;
            // SelectedItem holds the enum name as a string, so TryParse maps it back; a name that
            // does not parse leaves the setting unchanged.
            if (Enum.TryParse(Picker.SelectedItem.ToString(), out modeValue))
            {
                model.SetAutoRecalibrationMode(modeValue);
            }
        }
        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the mode property refreshes the picker; other notifications such as
            // IsCellVisible are ignored.
            if (e.PropertyName.Equals("AutoRecalibrationMode"))
                SetPickerValue();
        }

        void SetPickerValue()
        {
            Picker.SelectedItem = Enum.GetName(typeof(VO2AutoRecalibrationMode), model.AutoRecalibrationMode);
        }


        public Session CurrentSession
        {
            get { return ((VO2Application)VO2Application.Current)?.SessionManager?.CurrentSession; }
        }
    }
}
