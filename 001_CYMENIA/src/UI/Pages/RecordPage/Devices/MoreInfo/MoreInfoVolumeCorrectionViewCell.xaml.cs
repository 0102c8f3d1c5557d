/*
 * Shows and edits a device's VO2 volume correction mode through a picker that lists every enum
 * name. The model counts as visible only when the device returns a PeldeTix handler. In that case
 * it takes the handler's current mode and follows the handler's change event. The view reselects
 * the picker item whenever the model reports a change to VolumeCorrectionMode. When the picker
 * loses focus, the view parses the selected name and asks the model to write the mode into the
 * device's stored settings.
 */
using System;

using Xamarin.Forms;
using CYMENIA.Common.Data;
using System.Linq;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoVolumeCorrectionViewCell : ViewCell
    {
        /// <summary>
        /// This field is kept so the picker and model event handlers can reach the model after
        /// construction.
        /// </summary>
        MoreInfoVolumeCorrectionViewCellModel model;

        public MoreInfoVolumeCorrectionViewCell(MoreInfoVolumeCorrectionViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;

            VenturiStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            { Command = new Command((obj) => Picker.Focus()) });

            VO2VolumeCorrectionMode[] values = (VO2VolumeCorrectionMode[])Enum.GetValues(typeof(VO2VolumeCorrectionMode));
            Picker.ItemsSource = values.Select(x => x.ToString()).ToList();

            // The empty selection is assigned first, so the assignment in SetPickerValue always
            // differs from the previous value.
            Picker.SelectedItem = string.Empty;
            SetPickerValue();

            model.PropertyChanged += Model_PropertyChanged;
            Picker.Unfocused += Picker_Unfocused;
        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            // The items are the enum's own names, so any listed item parses back into a defined
            // mode.
            if (Enum.TryParse(Picker.SelectedItem.ToString(), out VO2VolumeCorrectionMode value))
                model.SetVolumeCorrectionMode(value);
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the mode matters here; other changes, such as IsCellVisible, leave the picker
            // alone.
            if (e.PropertyName.Equals(nameof(model.VolumeCorrectionMode)))
                SetPickerValue();
        }
        private void SetPickerValue()
        {
            // Enum.GetName returns null for a value with no defined name, which would leave
            // nothing selected.
            Picker.SelectedItem = Enum.GetName(typeof(VO2VolumeCorrectionMode), model.VolumeCorrectionMode);
        }

        public Data.Session CurrentSession => CYMENIA.Util.DefaultServiceLocator.Get<Data.SessionManager>().CurrentSession;        
    }
    public class MoreInfoVolumeCorrectionViewCellModel : BaseTypes.BaseObservableObject
    {
        public MoreInfoVolumeCorrectionViewCellModel(IO.Devices.IDevice device)
        {
            Device = device;
            var handler = device.GetServiceHandler<IO.Devices.DeviceServices.PeldeTix.PeldeTixHandler>();
            // Without a handler, the mode stays at the enum's default value and no event
            // subscription is made.
            if (handler == null)
            {
                IsCellVisible = false;
                return;
            }

            IsCellVisible = true;

            VolumeCorrectionMode = handler.VolumeCorrectionMode;


            // Removing the handler before adding it keeps this model from being subscribed twice.
            handler.VolumeCorrectionModeChanged -= Service_VolumeCorrectionModeChanged;
            handler.VolumeCorrectionModeChanged += Service_VolumeCorrectionModeChanged;
        }

        bool _isCellVisible;
        public bool IsCellVisible
        {
            get => _isCellVisible;
            set => SetProperty(ref _isCellVisible, value);
        }

        public IO.Devices.IDevice Device { get; private set; }

        private VO2VolumeCorrectionMode _mode;
        public VO2VolumeCorrectionMode VolumeCorrectionMode
        {
            get => _mode;
            set
            {
                if (_mode != value)
                    SetProperty(ref _mode, value);
            }
        }

        private void Service_VolumeCorrectionModeChanged(object sender, VO2VolumeCorrectionMode e)
        {
            // The new mode is read from the sender rather than from the event argument. A sender
            // that is not a PeldeTix handler is ignored.
            var handler = sender as IO.Devices.DeviceServices.PeldeTix.PeldeTixHandler;
            if (handler == null)
                return;

            VolumeCorrectionMode = handler.VolumeCorrectionMode;
        }

        /// <summary>
        /// The settings are written first. The property change that follows then moves the picker
        /// through Model_PropertyChanged.
        /// </summary>
        public void SetVolumeCorrectionMode(VO2VolumeCorrectionMode value)
        {
            var settings = Device.GetSettings<IO.Devices.DeviceServices.PeldeTix.PeldeTixSettings>();
            settings.VolumeCorrectionMode = value;
            Device.SetSettings(settings);
            VolumeCorrectionMode = value;
        }
    }
}
