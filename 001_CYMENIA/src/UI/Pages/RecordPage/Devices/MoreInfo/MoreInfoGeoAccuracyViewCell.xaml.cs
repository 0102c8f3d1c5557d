/*
 * Code-behind for a row that edits a device's location accuracy in a text field; tapping the row
 * focuses the field, and losing focus saves the parsed number.
 */
using Xamarin.Forms;

using CYMENIA.Data;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoGeoAccuracyViewCell : ViewCell
    {
        public MoreInfoGeoAccuracyViewCell(MoreInfoGeoAccuracyViewCellModel model)
        {
            InitializeComponent();
            BindingContext = model;

            LayoutRoot.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    field.Focus();
                })
            });

            field.Unfocused += (object sender, FocusEventArgs args) =>
            {
                float value = 0;
                // Text that does not parse as a float is ignored and the setting stays unchanged.
                if (float.TryParse(field.Text, out value))
                {
                    model.SetAccuracy(value);
                }
            };
        }
    }
}
