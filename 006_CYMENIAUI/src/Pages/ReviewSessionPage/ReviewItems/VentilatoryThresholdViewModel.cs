/*
 * Formats a training-zone selector's two ventilatory thresholds, VT1 and VT2, as heart-rate text
 * for display.
 */
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class VentilatoryThresholdViewModel : ViewModel<TrainingZoneDataSelector>
    {
        public VentilatoryThresholdViewModel( TrainingZoneDataSelector data ) : base( data )
        {
        }

        public string VT1FormattedValue => GetFormattedVTValue( Model?.VT1 );

        public string VT2FormattedValue => GetFormattedVTValue( Model?.VT2 );

        private string GetFormattedVTValue( Threshold? vt )
        {
            // N/A is shown when there is no selector, the threshold is absent, or its heart rate
            // is zero.
            if( !vt.HasValue || vt.Value.IsHeartRateZero )
            {
                return "N/A";
            }
            return MeasurementType.HeartRate.FormattedValue( vt.Value.HeartRateValue );
        }

        protected override void OnModelChanged( TrainingZoneDataSelector newModel, TrainingZoneDataSelector oldModel )
        {
            base.OnModelChanged( newModel, oldModel );

            // Both texts are computed on read, so replacing the selector must raise both names for
            // bound labels to refresh.
            RaisePropertyChanged( nameof(VT1FormattedValue) );
            RaisePropertyChanged( nameof(VT2FormattedValue) );
        }
    }
}
