/*
 * Code-behind for a device list cell that lets the user pick the venturi and mask sizes of the
 * bound ConnectedDeviceViewModel. Each picker is filled once with the selectable size names and
 * opens when its surrounding layout is tapped. When a picker loses focus, the chosen name is
 * converted back to an enum and written to the view model. In the other direction, the cell sets
 * each picker's selected item from the model's current size whenever the binding context changes
 * or the model reports a VenturiSize or MaskSize change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.Connected
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectedDeviceViewCell : ViewCell
	{
		public ConnectedDeviceViewCell ()
		{
			InitializeComponent ();
            // Tapping anywhere in the layout focuses the picker, so the whole area acts as the
            // picker's trigger.
            VenturiStackLayout.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    venturiPicker.Focus();
                })
            });

            venturiPicker.ItemsSource = VO2VenturiSizeHelper.GetSelectableVenturiSizeNames().ToList();
            // The choice is committed when focus is lost, not on each selection change. Nothing is
            // written when no ConnectedDeviceViewModel is bound or nothing is selected.
            venturiPicker.Unfocused += (sender, args) =>
            {
                var connectedDevice = BindingContext as ConnectedDeviceViewModel;
                if (connectedDevice == null || venturiPicker.SelectedItem == null)
                {
                    return;
                }

                connectedDevice.SetVenturiSize(venturiPicker.SelectedItem.ToString().ConvertVenturiToEnum());
            };

            // Same tap-to-focus arrangement as the venturi layout.
            MaskStackLayout.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    maskPicker.Focus();
                })
            });

            maskPicker.ItemsSource = VO2MaskSizeHelper.GetSelectableMaskSizeNames().ToList();
            maskPicker.Unfocused += (sender, args) =>
            {
                var connectedDevice = BindingContext as ConnectedDeviceViewModel;
                if (connectedDevice == null || maskPicker.SelectedItem == null)
                {
                    return;
                }

                connectedDevice.SetMaskSize(maskPicker.SelectedItem.ToString().ConvertMaskToEnum());
            };
        }

        #region Overrides

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Hook up any other events here
            var connectedDevice = BindingContext as ConnectedDeviceViewModel;
            if (connectedDevice != null)
            {
                // Removing the handler before adding it keeps a model that is bound a second time
                // from holding two registrations.
                connectedDevice.PropertyChanged -= Model_PropertyChanged;
                connectedDevice.PropertyChanged += Model_PropertyChanged;
            }

            // This runs even when the new context is not a ConnectedDeviceViewModel; both updaters
            // then return without changing the pickers.
            UpdateVenturiSizeFromModel();
            UpdateMaskSizeFromModel();
        }

        #endregion

        #region Event Handler

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared as literal strings, so they must match the view model's
            // property names exactly.
            if (e.PropertyName.Equals("VenturiSize"))
            {
                UpdateVenturiSizeFromModel();
            }
            else if (e.PropertyName.Equals("MaskSize"))
            {
                UpdateMaskSizeFromModel();
            }
        }

        #endregion

        #region Private Methods

        private void UpdateVenturiSizeFromModel()
        {
            var connectedDevice = BindingContext as ConnectedDeviceViewModel;
            if (connectedDevice == null)
            {
                return;
            }

            // The enum is turned back into its display name so it can match one of the names
            // placed in ItemsSource.
            venturiPicker.SelectedItem = connectedDevice.VenturiSize.ConvertVenturiToName();
        }

        private void UpdateMaskSizeFromModel()
        {
            var connectedDevice = BindingContext as ConnectedDeviceViewModel;
            if (connectedDevice == null)
            {
                return;
            }

            maskPicker.SelectedItem = connectedDevice.MaskSize.ConvertMaskToName();
        }

        #endregion
    }
}
