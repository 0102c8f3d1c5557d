/*
 * Computes and exposes step-test results for a session under review: VO2 max, maximal heart rate,
 * maximal intensity, ventilatory thresholds and training zones. The constructor creates
 * placeholder child view models. OnLoadAsync builds a reporting model from the session and runs a
 * StepTestReportBuilder in metrics-only mode. If the resulting package holds StepTestMetrics, it
 * feeds maximal-metric and training-zone selectors into those children. It also records whether
 * heart-rate and VO2 data exist, so the view can show or hide related items.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.StepTestReport;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.Reporting;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewMaximalMetrics;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class StepTestMetricsReviewItemViewModel : ReviewItemViewModel
    {
        public StepTestMetricsReviewItemViewModel( Session session ) : base( session )
        {
            VO2Max = new ReportMetricViewModel( "VO2 max", "mL/kg/min", MeasurementType.OxygenConsumptionByWeight.ValueFormat() );
            HRMax = new ReportMetricViewModel( "HR max", "bpm", MeasurementType.HeartRate.ValueFormat() );
            IntensityMax = new ReportMetricViewModel( "Power max", MeasurementType.CyclingPower.ValueFormat(), "#.##" );
            // The placeholder zones are empty and span from 0 to the session's elapsed seconds
            // until OnLoadAsync supplies real zones.
            TrainingZones = new TrainingZonesViewModel( this, TrainingZoneContainer.CreateEmpty(), 0,
                session.ElapsedTime.TotalSeconds );
            // Thresholds and maximal metrics start with no model, so thresholds format as N/A
            // until a load finds step-test metrics.
            Thresholds = new VentilatoryThresholdViewModel( null );
            MaximalMetrics = new MaximalMetricsViewModel( this, null );
        }

        public IBaseCommand EditMaximalMetricsCommand { get; set; }

        public IBaseCommand EditVentilatoryThresholdsCommand { get; set; }

        public IBaseCommand EditTrainingZonesCommand { get; set; }

        public ReportMetricViewModel VO2Max { get; }

        public ReportMetricViewModel HRMax { get; }

        public ReportMetricViewModel IntensityMax { get; }

        public MaximalMetricsViewModel MaximalMetrics { get; }

        public TrainingZonesViewModel TrainingZones { get; }

        public VentilatoryThresholdViewModel Thresholds { get; }

        public StepTestMetrics StepTestMetrics { get; private set; }

        public AnalysisPackage AnalysisPackage { get; private set; }

        public bool IsHeartRateDataPresent { get; private set; }

        public bool IsVO2DataPresent { get; private set; }

        protected override async Task OnLoadAsync( )
        {
            // Everything is reset first. A load with no session or no step-test metrics then
            // leaves zeros, empty children and false presence flags instead of the previous
            // results.
            VO2Max.Value = 0;
            HRMax.Value = 0;
            IntensityMax.Value = 0;
            TrainingZones.Model = null;
            MaximalMetrics.Model = null;
            Thresholds.Model = null;
            IsHeartRateDataPresent = false;
            IsVO2DataPresent = false;

            if( Model == null )
            {
                return;
            }

            // The athlete is fetched asynchronously and combined with the session's organization,
            // meta and data into the model the report builder reads.
            var athleteForSession = await Model.FindAthleteForSessionAsync();
            var reportingSessionModel = new ReportingSessionModel( Model.OrganizationForSession, athleteForSession,
                Model.Meta, Model.Data );

            var builder = new StepTestReportBuilder();
            // Measurements are averaged over 1-second intervals and smoothed. Every report table
            // and summary section is switched off, since only the computed metrics are used here.
            builder.AverageInterval( TimeSpan.FromSeconds( 1 ) );
            builder.MeasurementUnitTable( SessionReportHelper.CreateUnitConversionTable() );
            builder.Session( reportingSessionModel );
            builder.MeasurementFactory( new ReportingMeasurementFactory() );
            builder.PlotFactory( DefaultServiceLocator.Get<IMeasurementPlotFactory>() );
            builder.IncludeAnalysisReport( false );
            builder.IncludeSummary( false );
            builder.IncludeAveragedMeasurementsTables( false );
            builder.IncludeRawMeasurementsTables( false );
            builder.IncludeProtocolDataTables( false );
            builder.IncludeDeviceDiagnosticsTables( false );
            builder.IncludeSessionDiagnosticsTables( false );
            builder.IncludeSessionMarksTables( false );
            builder.IncludeSmoothData( true );
            AnalysisPackage analysisPackage = builder.CreateMetrics( null );

            // Without StepTestMetrics in the package, the metric cells and child models keep their
            // reset values.
            StepTestMetrics stepTestMetrics = analysisPackage.FindByType<StepTestMetrics>( null );
            if( stepTestMetrics != null )
            {
                var maximalMetricsSelector =
                    new MaximalMetricsDataSelector( reportingSessionModel, stepTestMetrics );
                MaximalMetrics.Model = maximalMetricsSelector.Values;
                VO2Max.Value = MaximalMetrics.Vo2;
                HRMax.Value = MaximalMetrics.Hr;
                IntensityMax.Label = MaximalMetrics.IntensityLabel;
                IntensityMax.UnitsLabel = MaximalMetrics.IntensityUnitsLabel;
                // The intensity value format follows the measurement type of the maximal
                // intensity, replacing the format passed in the constructor.
                IntensityMax.ValueFormat = MaximalMetrics.Model.Intensity.Identifier.Type.ValueFormat();
                IntensityMax.Value = MaximalMetrics.Intensity;

                // Threshold and zone selection is built from the same step-test metrics plus the
                // maximal values just selected. One selector drives both the thresholds and the
                // zones.
                var trainingZoneDataSelector = new TrainingZoneDataSelector( reportingSessionModel, stepTestMetrics,
                    stepTestMetrics.ThresholdMetrics, maximalMetricsSelector.Values );
                Thresholds.Model = trainingZoneDataSelector;
                TrainingZones.Model = trainingZoneDataSelector.TrainingZones;
            }

            // Presence flags are computed from the raw session data whether or not step-test
            // metrics were found.
            IsHeartRateDataPresent = reportingSessionModel.Data.ContainsMeasurementData( MeasurementType.HeartRate );
            IsVO2DataPresent = reportingSessionModel.Data.ContainsMeasurementData( MeasurementType.OxygenConsumptionByWeight );
            StepTestMetrics = stepTestMetrics;
            AnalysisPackage = analysisPackage;

            RaisePropertyChanged( nameof(IsHeartRateDataPresent) );
            RaisePropertyChanged( nameof(IsVO2DataPresent) );
        }
    }
}
