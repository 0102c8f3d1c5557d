/*
 * Assembles an athlete summary report from a list of measurement sessions. Chained setters store
 * the collaborators and settings. Create then runs the step test and RMR summary studies into a
 * new analysis package, asks the plot factory for summary plots of whichever metrics the package
 * holds, and adds them to the report as plot items. The package can be handed back to the caller.
 */
using System.Collections.Generic;

using CYMENIA.Common.Data;

using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.ReportItems.Plot;


using CYMENIA.Common.Plot;

using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies.StepTestSummary;
using CYMENIA.Common.Analysis.Studies.RmrSummary;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.PDF;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Reporting.Reports.AthleteSummaryReport
{
    public class AthleteSummaryReportBuilder : IReportBuilder
    {
        protected IMeasurementFactory _factory;
        protected IMeasurementPlotFactory _plotfactory;
        protected IReportImageFactory _imageFactory;
        protected List<IMeasurementSession> _sessions;
        protected IPdfFactory _pdfFactory;
        protected MeasurementUnitConvertTable _convertTable;
        protected string _name;
        protected string _friendlyName;

        /// <summary>
        /// Each setter only stores its argument and returns the builder so calls can chain; nothing
        /// is checked, so the values Create reads should be set before it runs.
        /// </summary>
        public AthleteSummaryReportBuilder Name(string name)
        {
            _name = name;
            return this;
        }
        public AthleteSummaryReportBuilder FriendlyName(string name)
        {
            _friendlyName = name;
            return this;
        }
        public AthleteSummaryReportBuilder Sessions(List<IMeasurementSession> sessions)
        {
            _sessions = sessions;
            return this;
        }

        public AthleteSummaryReportBuilder MeasurementFactory(IMeasurementFactory factory)
        {
            _factory = factory;
            return this;
        }

        public AthleteSummaryReportBuilder PdfFactory(IPdfFactory factory)
        {
            _pdfFactory = factory;
            return this;
        }
        public AthleteSummaryReportBuilder PlotFactory(IMeasurementPlotFactory factory)
        {
            _plotfactory = factory;
            return this;
        }
        public AthleteSummaryReportBuilder ImageFactory(IReportImageFactory factory)
        {
            _imageFactory = factory;
            return this;
        }
        public AthleteSummaryReportBuilder MeasurementUnitTable(MeasurementUnitConvertTable table)
        {
            _convertTable = table;
            return this;
        }

        /// <summary>
        /// Builds the same report and discards the analysis package.
        /// </summary>
        public Report Create(IReportBuilderProgress progress)
        {
            AnalysisPackage dummy;
            return Create(progress, out dummy);
        }
        public Report Create(IReportBuilderProgress progress, out AnalysisPackage package)
        {
            Report report = new Report(_name, _friendlyName);
            package = new AnalysisPackage(_factory);
            // Both studies fill the package before the lookups below, which search it by metrics
            // type.
            StepTestSummaryStudy.Create(package, _sessions, _convertTable);
            RmrSummaryStudy.Create(package, _sessions, _convertTable);


            var steptestmetrics = package.FindByType<StepTestSummaryMetrics>(null);
            // A study with no metrics adds no plots, so the report may hold plots from one study,
            // both or neither; step test plots always come before RMR plots.
            if (steptestmetrics != null)
            {
                // No name is passed, so each plot item is named after its plot's title.
                var plots = _plotfactory.CreateSummaryPlots(steptestmetrics)
                    .ConvertAll(x => new PlotReportItem(x));
                report.AddRange(plots);
            }

            var rmrMetrics = package.FindByType<RmrSummaryMetrics>(null);
            if (rmrMetrics != null)
            {
                var plots = _plotfactory.CreateSummaryPlots(rmrMetrics)
                    .ConvertAll(x => new PlotReportItem(x));
                report.AddRange(plots);
            }
            return report;
        }
    }
}
