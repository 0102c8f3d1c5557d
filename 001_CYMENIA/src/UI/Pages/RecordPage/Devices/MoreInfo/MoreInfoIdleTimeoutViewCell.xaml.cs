/*
 * Shows and edits a device's idle timeout mode through a picker of VO2IdleTimeoutModes names. The
 * model reads the mode from the device's PeldeTix handler and follows that handler's change event.
 * The cell copies the model's mode into the picker whenever IdleTimeoutMode changes. A user's
 * choice flows the other way: on unfocus the picked name is parsed back to the enum, and the model
 * writes it into PeldeTixSettings on the device. The resulting property change then re-selects the
 * same name in the picker.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoIdleTimeoutViewCell : ViewCell
    {
        MoreInfoIdleTimeoutViewCellModel model;
        public MoreInfoIdleTimeoutViewCell(MoreInfoIdleTimeoutViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;

            // Tapping anywhere in the row focuses the picker, which opens its list.
            IdleTimeoutModeStackLayout.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
           {
               Picker.Focus();
           }) });

            var values = (VO2IdleTimeoutModes[])Enum.GetValues(typeof(VO2IdleTimeoutModes));
            // The items are the enum names, so selecting and parsing depend on the name text
            // matching exactly in both directions.
            Picker.ItemsSource = values.Select(x => x.ToString()).ToList();
            Picker.SelectedItem = string.Empty;

            SetPickerValue();

            // This is subscribed after the first SetPickerValue. Later mode changes, whether from
            // the device or from SetIdleTimeoutMode, keep the picker in step.
            model.PropertyChanged += Model_PropertyChanged;
            Picker.Unfocused += Picker_Unfocused;
        }

        void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            // The change is committed only when the picker loses focus. A name that fails to parse
            // leaves the device untouched.
            if (Enum.TryParse<VO2IdleTimeoutModes>(Picker.SelectedItem.ToString(), out VO2IdleTimeoutModes result))
            {
                model.SetIdleTimeoutMode(result);
            }
        }

        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The string must match the property name the model reports, or the picker stops
            // following the model.
            if (e.PropertyName.Equals("IdleTimeoutMode"))
            {
                SetPickerValue();
            }
        }

        void SetPickerValue()
        {
            Picker.SelectedItem = Enum.GetName(typeof(VO2IdleTimeoutModes), model.IdleTimeoutMode);
        }

        public Data.Session CurrentSession => VO2Application.Current?.SessionManager?.CurrentSession;
    }

    public class MoreInfoIdleTimeoutViewCellModel : BaseObservableObject
    {
        bool _isCellVisible;
        public bool IsCellVisible
        {
            get => _isCellVisible;
            set
            {
                SetProperty(ref _isCellVisible, value);
            }
        }

        public MoreInfoIdleTimeoutViewCellModel(IDevice device)
        {
            Device = device;

            var service = device.GetServiceHandler<PeldeTixHandler>();
            // Without a PeldeTix service the cell is hidden, the mode stays at the enum default
            // and no device event is hooked.
            if (service == null)
            {
                IsCellVisible = false;
                return;
            }

            IsCellVisible = true;

            IdleTimeoutMode = service.IdleTimeoutMode;
            // Removing before adding keeps this model's handler attached to the service at most
            // once.
            service.IdleTimeoutModeChanged -= Service_IdleTimeoutModeChanged;
            service.IdleTimeoutModeChanged += Service_IdleTimeoutModeChanged;
        }

        public IDevice Device
        {
            get;
            private set;
        }

        VO2IdleTimeoutModes _idleTimeoutMode;
        public VO2IdleTimeoutModes IdleTimeoutMode
        {
            get => _idleTimeoutMode;
            set
            {
                if (_idleTimeoutMode != value)
                {
                    SetProperty(ref _idleTimeoutMode, value);
                }
            }
        }

        void Service_IdleTimeoutModeChanged(object sender, VO2IdleTimeoutModes e)
        {
            // The new mode is read back from the sending handler rather than taken from the event
            // argument. Events from any other sender are ignored.
            var service = sender as PeldeTixHandler;
            if (service == null) return;

            IdleTimeoutMode = service.IdleTimeoutMode;
        }

        public void SetIdleTimeoutMode(VO2IdleTimeoutModes value)
        {
            // Writes the device settings first, then updates the local property, whose change
            // notification moves the picker.
            var settings = Device.GetSettings<PeldeTixSettings>();
            settings.IdleTimeoutMode = value;
            Device.SetSettings(settings);

            IdleTimeoutMode = value;
        }
    }
}
