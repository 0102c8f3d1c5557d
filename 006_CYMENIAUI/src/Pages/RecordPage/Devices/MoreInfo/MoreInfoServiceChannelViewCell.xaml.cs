/*
 * Shows a picker for a device service's measurement channel and writes the user's choice back
 * through the model when the picker loses focus.
 */
using Humanizer;
using System;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoServiceChannelViewCell : ViewCell
    {
        public MoreInfoServiceChannelViewCell(MoreInfoServiceChannelViewCellModel model)
        {
            InitializeComponent();

            BindingContext = model;

            // Tapping anywhere on the row focuses the picker, so the whole row opens it.
            RootStackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Picker.Focus()) });

            IEnumerable<MeasurementChannel> channels = (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel));
            var types = model.Model.MeasurementTypes;
            // By default every channel is offered; if the handler lists measurement types, only
            // the channels the first type supports remain.
            if (types.Count() > 0)
            {
                channels = types[0].GetSupportsMeasurementChannels();
            }

            Picker.ItemsSource = channels.Select(x => x.ToString()).ToList();
            Picker.SelectedItem = Enum.GetName(typeof(MeasurementChannel), model.Value);

            // Items are enum names, so the picked string parses back to a channel; a failed parse
            // or an empty selection leaves the value unchanged.
            Picker.Unfocused += delegate (object sender, FocusEventArgs args)
            {
                if (Enum.TryParse(Picker.SelectedItem?.ToString(), out MeasurementChannel value))
                {
                    model.SetValue(value);
                }
            };
        }
    }
}
