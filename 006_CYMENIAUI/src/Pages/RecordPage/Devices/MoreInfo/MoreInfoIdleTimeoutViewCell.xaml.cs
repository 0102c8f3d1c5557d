/*
 * Shows and edits the idle timeout mode of a device that has a PeldeTix service. The cell fills a
 * picker with every VO2IdleTimeoutModes name and shows the model's current mode. A picker choice
 * is written through the model when the picker loses focus. The model also follows the handler's
 * IdleTimeoutModeChanged event, and each change it raises moves the picker again. When the device
 * has no live PeldeTix handler, the model marks the cell invisible and skips all event wiring.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CYMENIA.BaseTypes;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix.EventArgs;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoIdleTimeoutViewCell : ViewCell
    {
        private MoreInfoIdleTimeoutViewCellModel model;

        public MoreInfoIdleTimeoutViewCell(MoreInfoIdleTimeoutViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;
            
            IdleTimeoutModeStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { Picker.Focus(); })
            });
            
            // Picker items are the enum names as strings, so selection has to pass through
            // Enum.TryParse and Enum.GetName in both directions.
            VO2IdleTimeoutModes[] Values = (VO2IdleTimeoutModes[])Enum.GetValues(typeof(VO2IdleTimeoutModes));
            
            Picker.ItemsSource = Values.Select(x => x.ToString()).ToList();
            // Clears the selection before SetPickerValue chooses the name that matches the model.
            Picker.SelectedItem = string.Empty;

            SetPickerValue();
            
            // Listen for property changes of the model
            model.PropertyChanged += Model_PropertyChanged;
            // Choices are saved only on unfocus, not on every change of the selection.
            Picker.Unfocused += Picker_Unfocused;
        }

        private void Picker_Unfocused(object sender, FocusEventArgs e)
        {
            if (Enum.TryParse(Picker.SelectedItem.ToString(), out VO2IdleTimeoutModes timeout))
            {
                model.SetIdleTimeoutMode(timeout);
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IdleTimeoutMode changes move the picker. IsCellVisible and other property
            // changes are ignored here.
            if (e.PropertyName.Equals(nameof(model.IdleTimeoutMode)))
            {
                SetPickerValue();
            }
        }

        private void SetPickerValue()
        {
            Picker.SelectedItem = Enum.GetName(typeof(VO2IdleTimeoutModes), model.IdleTimeoutMode);
        }

        public Session CurrentSession => DefaultServiceLocator.Get<SessionManager>().CurrentSession;
    }

    public class MoreInfoIdleTimeoutViewCellModel : BaseObservableObject
    {
        private bool _isCellVisible;
        public bool IsCellVisible
        {
            get => _isCellVisible;
            set => SetProperty(ref _isCellVisible, value);
        }

        private VO2IdleTimeoutModes _idleTimeoutMode;

        public MoreInfoIdleTimeoutViewCellModel(IDevice device)
        {
            Device = device;

            var service = device.GetServiceHandler<IPeldeTixHandler>();

            // A missing or disposed handler leaves IdleTimeoutMode at its enum default and adds no
            // event subscription.
            if (service == null || service.IsDisposed)
            {
                IsCellVisible = false;
                // return early, because we don't have a service
                return;
            }

            IsCellVisible = true;
            
            IdleTimeoutMode = service.IdleTimeoutMode;

            // Removing the handler first keeps the event attached only once if the same handler is
            // wired again.
            service.IdleTimeoutModeChanged -= OnVO2IdleTimeoutModeChanged;
            service.IdleTimeoutModeChanged += OnVO2IdleTimeoutModeChanged;
        }

        public IDevice Device { get; private set; }

        public VO2IdleTimeoutModes IdleTimeoutMode
        {
            get => _idleTimeoutMode;
            set
            {
                // The explicit inequality check comes before SetProperty, so setting an equal
                // value raises no change notification.
                if (_idleTimeoutMode != value)
                {
                    SetProperty(ref _idleTimeoutMode, value);
                }
            }
        }

        private void OnVO2IdleTimeoutModeChanged(object sender, PeldeTixDeviceIdleTimeoutModeEventArgs e)
        {
            // Events that arrive after disposal, or that come from a sender other than a PeldeTix
            // handler, are dropped.
            if (IsDisposed || !(sender is IPeldeTixHandler handler))
                return;

            IdleTimeoutMode = handler.IdleTimeoutMode;
        }

        public void SetIdleTimeoutMode(VO2IdleTimeoutModes value)
        {
            // Persist changes to the device
            var settings = Device.GetSettings<PeldeTixSettings>();
            // The device settings are written first and the bound property second. The
            // PropertyChanged raised from that property then sets the picker to the same name
            // again.
            settings.IdleTimeoutMode = value;
            Device.SetSettings(settings);
            IdleTimeoutMode = value;
        }

        protected override void OnDispose(bool disposing)
        {
            // Removing the handler here keeps the service from holding this model alive after
            // disposal.
            base.OnDispose(disposing);

            if (Device != null)
            {
                // remove event listener
                var service = Device.GetServiceHandler<IPeldeTixHandler>();
                if (service != null)
                {
                    service.IdleTimeoutModeChanged -= OnVO2IdleTimeoutModeChanged;
                }

                // Clearing Device makes a repeated dispose skip the unsubscribe.
                Device = null;
            }
        }
    }
}
