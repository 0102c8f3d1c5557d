/*
 * Shows a connected device's venturi and mask sizes in two pickers and keeps them in step with a
 * ConnectedDeviceViewModel in both directions. The constructor fills each picker once with
 * selectable names. When a picker loses focus, its chosen name is converted back to an enum and
 * passed to the model's setter. When the binding context changes, or the model raises
 * PropertyChanged for VenturiSize or MaskSize, the selection is reloaded from the model. Model
 * writes happen only on unfocus, so selection changes made by code do not write back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.UI.Pages.RecordPage.Devices.Connected
{
    public partial class ConnectedDeviceViewCell : ViewCell
    {
        public ConnectedDeviceViewCell()
        {
            InitializeComponent();

            // The list is built once; a later SelectedItem must equal one of these strings for the
            // picker to show it.
            venturiPicker.ItemsSource = VO2VenturiSizeHelper.GetSelectableVenturiSizeNames().ToList();

            // Committing on Unfocused rather than on selection change keeps the SelectedItem
            // assignments in the update methods from calling back into the model.
            venturiPicker.Unfocused += (sender, args) =>
            {
                var model = BindingContext as ConnectedDeviceViewModel;

                if (model == null)
                {
                    return;
                }

                // SelectedItem is null when nothing is chosen; returning here avoids calling
                // ToString on null.
                if (venturiPicker.SelectedItem == null)
                {
                    return;
                }

                model.SetVenturiSize(VO2VenturiSizeHelper.ConvertVenturiToEnum(
                        venturiPicker.SelectedItem.ToString()));
            };

            maskPicker.ItemsSource = VO2MaskSizeHelper.GetSelectableMaskSizeNames().ToList();

            maskPicker.Unfocused += (sender, args) =>
            {
                var model = BindingContext as ConnectedDeviceViewModel;

                if (model == null)
                {
                    return;
                }

                if (maskPicker.SelectedItem == null)
                {
                    return;
                }

                model.SetMaskSize(VO2MaskSizeHelper.ConvertMaskToEnum(
                    maskPicker.SelectedItem.ToString()));
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var model = BindingContext as ConnectedDeviceViewModel;

            if (model != null)
            {
                // Removing before adding leaves exactly one handler when the same model is bound
                // again to a reused cell.
                model.PropertyChanged -= Model_PropertyChanged;
                model.PropertyChanged += Model_PropertyChanged;
            }

            // Runs even when the context is not a ConnectedDeviceViewModel; the update methods
            // then return early and the pickers keep their current selection.
            UpdateVenturiSizeFromModel();
            UpdateMaskSizeFromModel();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as exact strings; changes to any other property leave the
            // pickers alone.
            if (e.PropertyName.Equals("VenturiSize"))
            {
                UpdateVenturiSizeFromModel();
            }
            else if (e.PropertyName.Equals("MaskSize"))
            {
                UpdateMaskSizeFromModel();
            }
        }

        private void UpdateVenturiSizeFromModel()
        {
            var model = BindingContext as ConnectedDeviceViewModel;

            if (model == null)
            {
                return;
            }

            venturiPicker.SelectedItem = VO2VenturiSizeHelper.ConvertVenturiToName(model.VenturiSize);
        }

        private void UpdateMaskSizeFromModel()
        {
            var model = BindingContext as ConnectedDeviceViewModel;

            if (model == null)
            {
                return;
            }

            maskPicker.SelectedItem = VO2MaskSizeHelper.ConvertMaskToName(model.MaskSize);
        }
    }
}
