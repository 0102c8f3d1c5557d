/*
 * Builds a measurement session report from settings gathered through fluent setters. Each setter
 * only stores a value and returns the builder, so calls can be chained in any order. Create copies
 * the fields into a ReportSettings, runs the analysis studies into an AnalysisPackage, and then
 * appends report items section by section. Each section reads its input from the package by type
 * or from the session log, so the studies have to run before the sections. The include flags
 * decide both which sections are added and whether the smooth study runs at all.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.Average;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.Smooth;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.BasicMeasurementReport;
using CYMENIA.Common.Reporting.Reports.Tables;
using CYMENIA.Common.Reporting.TableEncoding;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.Common.Reporting.Text;
using CYMENIA.Common.Serialization.Fit;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Util;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports
{
	/// <summary>
	/// Create, CreateReportAnalysisPackage and AddPlots are virtual, so a derived builder can
	/// replace the pipeline or single steps. The other section helpers are protected and can be
	/// reused by derived builders.
	/// </summary>
	public abstract class BasicMeasurementReportBuilder: IReportBuilder
	{
		protected IMeasurementSession		_session;
		/// <summary>
		/// Stays null until SessionToCompare is called; after that call it always holds a list,
		/// which is empty when the argument was null.
		/// </summary>
		protected List<IMeasurementSession>	_sessionsToCompare;
		protected IMeasurementFactory		_factory;
		protected IMeasurementPlotFactory	_plotfactory;
		protected IReportImageFactory		_imageFactory;
		protected IReportTranslationsProviderFactory _translationsFactory;
		
		protected string		_name;
		protected string		_friendlyName;
		/// <summary>
		/// Starts as TimeSpan.Zero. Name turns it into one second only while it is still zero.
		/// AverageInterval(5 s) followed by Name keeps 5 s, while Name followed by
		/// AverageInterval(Zero) leaves zero.
		/// </summary>
		protected TimeSpan		_averageInterval;
		protected bool			_useFormatedValues;
		protected bool			_includeSummary;
		protected bool			_includeAnalysisReport;
		protected bool			_includeAveragedMeasurementsTables;
		protected bool			_includeRawMeasurementsTables;
		protected bool			_includeProtocolDataTables;
		protected bool			_includeDeviceDiagnosticsTables;
		protected bool			_includeSessionDiagnosticsTables;
		protected bool			_includeSessionMarksTables;
		protected bool			_includePlots;
		protected bool			_includeFitFile;
		protected bool			_includeReportMetricTables;
		protected bool			_includeSmoothData;
		protected string		_applicationDetails;
		protected string		_reportingLibraryDetails;
		
		protected ITableEncoder	_tableEncoder;
		protected IPdfFactory	_pdfFactory;
		
		/// <summary>
		/// Passed unchanged to the raw-data study, the protocol study and both summary builders, so
		/// all of them convert units with the same table.
		/// </summary>
		protected MeasurementUnitConvertTable _convertTable;
		
		/// <summary>
		/// Holds the enum's default value until ReportLanguage is called; GetSettings copies it
		/// into every settings object.
		/// </summary>
		private TranslationLangID _reportLanguage;
		
		// ============================================================
		#region Builder pattern fluent interface

		public BasicMeasurementReportBuilder Name(string name)
		{
			// Calling Name also sets the average interval to one second when none has been set yet.
			_name = name;
			if (_averageInterval == TimeSpan.Zero) _averageInterval = TimeSpan.FromSeconds(1);
			return this;
		}

		public BasicMeasurementReportBuilder FriendlyName(string name)
		{
			_friendlyName = name;
			return this;
		}
		
		public BasicMeasurementReportBuilder ApplicationDetails(string value)
		{
			_applicationDetails = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder ReportingLibraryDetails(string value)
		{
			_reportingLibraryDetails = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder AverageInterval(TimeSpan averageInterval)
		{
			_averageInterval = averageInterval;
			return this;
		}

		public BasicMeasurementReportBuilder UseFormatedValues(bool value)
		{
			_useFormatedValues = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder MeasurementUnitTable(MeasurementUnitConvertTable table)
		{
			_convertTable = table;
			return this;
		}

		public BasicMeasurementReportBuilder IncludeAnalysisReport(bool value)
		{
			_includeAnalysisReport = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder IncludeSummary(bool value)
		{
			_includeSummary = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder IncludeAveragedMeasurementsTables(bool value)
		{
			_includeAveragedMeasurementsTables = value;
			return this;
		}

		public BasicMeasurementReportBuilder IncludeRawMeasurementsTables(bool value)
		{
			_includeRawMeasurementsTables = value;
			return this;
		}

		public BasicMeasurementReportBuilder IncludeProtocolDataTables(bool value)
		{
			_includeProtocolDataTables = value;
			return this;
		}

		public BasicMeasurementReportBuilder IncludeDeviceDiagnosticsTables(bool value)
		{
			_includeDeviceDiagnosticsTables = value;
			return this;
		}

		public BasicMeasurementReportBuilder IncludeSessionDiagnosticsTables(bool value)
		{
			_includeSessionDiagnosticsTables = value;
			return this;
		}

		public BasicMeasurementReportBuilder IncludeSessionMarksTables(bool value)
		{
			_includeSessionMarksTables = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder IncludePlots(bool value)
		{
			_includePlots = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder IncludeFitFile(bool value)
		{
			_includeFitFile = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder IncludeReportMetricTables(bool value)
		{
			_includeReportMetricTables = value;
			return this;
		}
		
		public BasicMeasurementReportBuilder IncludeSmoothData(bool value)
		{
			_includeSmoothData = value;
			return this;
		}

		/// <summary>
		/// Create reads this session in every study and in most sections, so it has to be set
		/// before Create is called.
		/// </summary>
		public BasicMeasurementReportBuilder Session(IMeasurementSession session)
		{
			_session = session;
			return this;
		}
		
		public BasicMeasurementReportBuilder SessionToCompare(IEnumerable<IMeasurementSession> sessions)
		{
			// Copies the sequence into a new list, so later changes to the caller's collection are
			// not seen here; a null argument gives an empty list.
			_sessionsToCompare = new List<IMeasurementSession>(sessions ?? new IMeasurementSession[0]);
			return this;
		}
		
		public BasicMeasurementReportBuilder MeasurementFactory(IMeasurementFactory factory)
		{
			_factory = factory;
			return this;
		}

		public BasicMeasurementReportBuilder PdfFactory(IPdfFactory factory)
		{
			_pdfFactory = factory;
			return this;
		}

		public BasicMeasurementReportBuilder PlotFactory(IMeasurementPlotFactory factory)
		{
			_plotfactory = factory;
			return this;
		}
		
		public BasicMeasurementReportBuilder ImageFactory(IReportImageFactory factory)
		{
			_imageFactory = factory;
			return this;
		}

		public BasicMeasurementReportBuilder TranslationsFactory(IReportTranslationsProviderFactory factory)
		{
			_translationsFactory = factory;
			return this;
		}

		public BasicMeasurementReportBuilder TableEncoder(ITableEncoder encoder)
		{
			_tableEncoder = encoder;
			return this;
		}

		public BasicMeasurementReportBuilder ReportLanguage(TranslationLangID value)
		{
			_reportLanguage = value;
			return this;
		}

		#endregion
		
		// ============================================================
		#region Report Creation
		
		protected ReportSettings GetSettings()
		{
			// Each call returns a new snapshot of the current fields, so setters called after
			// Create only affect the next Create.
			var settings = new ReportSettings();

			settings.AverageInterval						= _averageInterval;
			settings.UseFormatedValues						= _useFormatedValues;
			// Inverse of the raw tables flag. IncludeRawMeasurementsTables(false) makes
			// ShortEmailContent true, and AddEmailContent then uses the short summary.
			settings.ShortEmailContent						= !_includeRawMeasurementsTables;
			settings.IncludeSummary							= _includeSummary;
			settings.IncludeAnalysisReport					= _includeAnalysisReport;
			settings.IncludeAveragedMeasurementsTables		= _includeAveragedMeasurementsTables;
			settings.IncludeRawMeasurementsTables 			= _includeRawMeasurementsTables;
			settings.IncludeProtocolDataTables				= _includeProtocolDataTables;
			settings.IncludeDeviceDiagnosticsTables			= _includeDeviceDiagnosticsTables;
			settings.IncludeSessionDiagnosticsTables		= _includeSessionDiagnosticsTables;
			settings.IncludeSessionMarksTables 				= _includeSessionMarksTables;
			settings.IncludePlots							= _includePlots;
			settings.IncludeFitFile							= _includeFitFile;
			settings.IncludeReportMetricTables				= _includeReportMetricTables;
			settings.IncludeSmoothData						= _includeSmoothData;
			settings.ReportLanguage							= _reportLanguage;
			
			return settings;
		}

		/// <summary>
		/// Every call recomputes all studies and builds a new report. The package depends on the
		/// settings, and the report depends on both.
		/// </summary>
		public virtual Model.Report Create(IReportBuilderProgress progress)
		{
			var settings = GetSettings();

			var package	= CreateReportAnalysisPackage(settings);
			return CreateBasicReport(settings, package, progress);
		}

		#endregion
		
		// ============================================================
		#region Analysis Package
		
		protected virtual AnalysisPackage CreateReportAnalysisPackage(ReportSettings settings)
		{
			// The package keeps the measurement factory; AddAveragedMeasurementTable later reads
			// it back through package.Factory.
			var package = new AnalysisPackage(_factory);

			// Always runs, because the averaged, raw, plot and FIT sections all look up the
			// RawMeasurementDataSet it adds.
			Analysis.Studies.RawMeasurementDataStudy.Create(package, _session, _convertTable);
			
			// The smooth data set is only computed when one of these four flags needs it.
			// IncludePlots therefore always guarantees the smooth data that AddPlots requires.
			if (settings.IncludePlots || settings.IncludeAnalysisReport || settings.IncludeReportMetricTables || settings.IncludeSmoothData)
			{
				Analysis.Studies.Smooth.SmoothMeasurementDataStudy.Create(package, _session);
			}

			// Compute report values
			Analysis.Studies.MeasurementStatistics.MeasurementStatisticsStudy.Create(package, _session);
			
			// Produces the ProtocolActualData that the protocol tables and the FIT file look up.
			Analysis.Studies.Protocol.ProtocolActualDataStudy.Create(package, _session, _convertTable);
			
			// Compute other metrics
			VentilatoryThresholdStudy.Create(package, _session);

			// The studies have stored their results inside the package, and the sections read them
			// back by type.
			return package;
		}
		
		#endregion
		
		// ============================================================
		#region Basic Report

		protected void InitializeTranslations()
		{
			// Without a translations factory the shared TranslationManager keeps whatever state it
			// already had; with one, it is re-initialized on every report build.
			if (_translationsFactory != null) TranslationManager.Initialize(_translationsFactory.Create());
		}		
		
		/// <summary>
		/// Translations are initialized before any item is built. Items are appended in the fixed
		/// order of the checks below, and that order is the order of the report's items.
		/// </summary>
		protected Model.Report CreateBasicReport(ReportSettings settings, AnalysisPackage package, IReportBuilderProgress progress)
		{
			InitializeTranslations();
			
			var report = new Model.Report(_name, _friendlyName);
			
			// The summary flag adds two items, the "Details" text and the email text.
			if (settings.IncludeSummary)
			{
				AddSessionSummary(report, settings, package, _session, _convertTable);
				AddEmailContent(report, settings, package, _session, _convertTable);
			}

			if (settings.IncludeAveragedMeasurementsTables)
			{
				AddAveragedMeasurementTable(report, settings, package, _session, "DataAverage");
			}

			if (settings.IncludeRawMeasurementsTables)
			{
				AddRawMeasurementTable(report, settings, package, _session);
			}

			if (settings.IncludeProtocolDataTables)
			{
				AddProtocolDataTables(report, settings, package, _session);
			}

			if (settings.IncludeDeviceDiagnosticsTables)
			{
				AddDeviceDiagnosticsTables(report, settings, package, _session);
			}
				
			if (settings.IncludeSessionDiagnosticsTables)
			{
				AddSessionDiagnosticsTables(report, settings, package, _session);
			}

			if (settings.IncludeSessionMarksTables)
			{
				AddSessionMarksTables(report, settings, package, _session);
			}

			if (settings.IncludePlots)
			{
				AddPlots(report, settings, package, _session);
			}

			if (settings.IncludeFitFile)
			{
				AddFitFile(report, settings, package, _session);
			}
				
			return report;
		}

		#endregion
		
		// ============================================================
		#region Summary Tables

		protected void AddSessionSummary(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session, MeasurementUnitConvertTable convertTable, string name = "Details")
		{
			TextReportItem item = new TextReportItem(name, SessionSummaryBuilder.Create(settings, package, session, convertTable, _applicationDetails, _reportingLibraryDetails), false);
			report.Add(item);
		}
		
		protected void AddEmailContent(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session, MeasurementUnitConvertTable convertTable, string name = "EmailContent")
		{
			// The flag comes from GetSettings: without raw tables the email gets the short
			// summary, with raw tables the full one.
			if (settings.ShortEmailContent)
			{
				report.Add(new TextReportItem(name, SessionSummaryBuilder.CreateShort(settings, package, session, convertTable, _applicationDetails, _reportingLibraryDetails), true));
			}
			else
			{
				report.Add(new TextReportItem(name, SessionSummaryBuilder.Create(settings, package, session, convertTable, _applicationDetails, _reportingLibraryDetails), true));
			}
		}
		
		protected void AddAveragedMeasurementTable(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session, string name = "DataAverage")
		{
			// If the package holds no raw data set, this section adds nothing.
			var rawMeasurementsDataSet = package.FindByType<RawMeasurementDataSet>();
			if (rawMeasurementsDataSet != null)
			{
				// The averages are not part of the package; they are computed here from the raw
				// data, using the package's factory and the configured interval, which is one
				// second after Name when no other interval was set.
				var averageMeasurementsMemoryDataSet	= AverageMeasurementDataStudyBuilder.Builder().Factory(package.Factory).AverageInterval(settings.AverageInterval).Measurements(rawMeasurementsDataSet.DataSet).Create();
				if (averageMeasurementsMemoryDataSet != null)
				{
					// True only when a protocol plan exists and has no intensity value; a session
					// without a plan keeps the step intensity columns.
					bool excludeStepIntensitySummary		= session.HasProtocolPlan && !session.ProtocolPlan.HasIntensityValue;
					var averageMeasurementsDataSetSummary	= Tables.AveragedMeasurementTableBuilder.Create(averageMeasurementsMemoryDataSet, excludeStepIntensitySummary, settings.UseFormatedValues, "DataAverage");
					
					foreach (var table in averageMeasurementsDataSetSummary)
					{
						report.Add(new TableReportItem(table, _tableEncoder, false));
					}
				}
			}
		}

		protected void AddRawMeasurementTable(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session, bool groupedByDeviceType = true)
		{
			var rawMeasurementsDataSet = package.FindByType<RawMeasurementDataSet>();
			if (rawMeasurementsDataSet != null)
			{
				// Raw rows are placed relative to the session start time. By default they are
				// grouped by device type, which gives one or more tables, each added in turn.
				var measurementTables	= RawMeasurementTableBuilder.Create(rawMeasurementsDataSet, session.StartTime, groupedByDeviceType, settings.UseFormatedValues);
				foreach(var table in measurementTables) 		report.Add(new TableReportItem(table, _tableEncoder, false));
			}
		}

		protected void AddTranslationTable(Model.Report report)
		{
			var translationTable = TranslationTableBuilder.Create();
			foreach(var table in translationTable) report.Add(new TableReportItem(table, _tableEncoder, false));
		}
		
		protected void AddProtocolDataTables(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
		{
			var actualData						= package.FindByType<ProtocolActualData>();

			// Both a protocol plan and computed actual data are required. The phases table is
			// added first, then the steps table.
			if (session.HasProtocolPlan && actualData != null)
			{
				// Active Phases
				var phasesActual = ProtocolDataTableBuilder.CreateProtocolPhasesTable(actualData);
				report.Add(new TableReportItem(phasesActual, _tableEncoder, false));
				
				// Steps
				var protocolData = ProtocolDataTableBuilder.CreateProtocolStepsDataSet(actualData);
				report.Add(new TableReportItem(protocolData, _tableEncoder, false));
			}
		}

		protected void AddDeviceDiagnosticsTables(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
		{
			// Reads the session log directly instead of the package, and adds every returned table
			// even when it is empty.
			var tables	= DeviceDiagnosticsTableBuilder.Create(session.LogData);
			foreach(var table in tables) 	report.Add(new TableReportItem(table, _tableEncoder, false));
		}

		protected void AddSessionMarksTables(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
		{
			var tables	= SessionMarksTableBuilder.Create(session.LogData, false, int.MaxValue);
			foreach(var table in tables) 
			{
				// Tables without rows are skipped here, unlike in the device and session
				// diagnostics sections.
				if (table.Rows.Count > 0)
				{
					report.Add(new TableReportItem(table, _tableEncoder, false));
				}
			}
		}
		
		#endregion
		
		// ============================================================
		#region Plots
		
		protected virtual void AddPlots(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
		{
			var rawMeasurements						= package.FindByType<RawMeasurementDataSet>();
			var smoothMeasurements					= package.FindByType<SmoothMeasurementDataSet>();
			
			var measurementStatistics				= package.FindByType<MeasurementStatisticMetrics>();
			
			var actualData							= package.FindByType<ProtocolActualData>();
			// A session without a plan gets ProtocolPlanType.None; otherwise the plan's own type
			// is used.
			ProtocolPlanType? protocolPlanType		= _session.ProtocolPlan == null ? ProtocolPlanType.None : ((ProtocolPlanType?)_session.ProtocolPlan.Type);
			// Null when there is no plan or the plan is a resting test; otherwise the plan's
			// intensity type. For example, a RestingTest plan gives null.
			ProtocolIntensityType? intesityPercType	= (_session.ProtocolPlan == null || (protocolPlanType == ProtocolPlanType.RestingTest)) ? null : (ProtocolIntensityType?)(_session.ProtocolPlan.IntensityType);

			// Raw data, smooth data and statistics are all required; if any one is missing, the
			// report gets no plots.
			if (rawMeasurements == null || smoothMeasurements == null || measurementStatistics == null)
				return;

			var plots = _plotfactory.CreateExportPdfPlots(smoothMeasurements.DataSet, rawMeasurements.DataSet, measurementStatistics.Data, intesityPercType, null);

			// Each plot becomes its own item, with an empty name.
			foreach (var plot in plots) report.Add(new Reporting.ReportItems.Plot.PlotReportItem(plot, "", false));
		}

		#endregion

		
		// ============================================================
		#region Summary Tables

		protected void AddSessionDiagnosticsTables(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
		{
			// Every table from the log is added, including tables without rows.
			var tables	= SessionDiagnosticsTableBuilder.Create(session.LogData);
			foreach(var table in tables) 	report.Add(new TableReportItem(table, _tableEncoder, false));
		}
		#endregion
		
		// ============================================================
		#region Fit file
		
		protected void AddFitFile(Model.Report report, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
		{
			// A failure while serializing is only logged. The report keeps the items added before
			// it and has no FIT item.
			try
			{
				// Either lookup can return null, for example when the session has no protocol
				// data; both values go to the serializer as they are.
				var measurements						= package.FindByType<RawMeasurementDataSet>();
				var protocolActualData					= package.FindByType<ProtocolActualData>();

				// The stream is not disposed here; once serialization succeeds it is handed to the
				// FIT report item named "session".
				var stream = new System.IO.MemoryStream();

				FitSerializer serializer = new FitSerializer();
				serializer.Serialize(stream, session, measurements, protocolActualData);

				report.Add(new Reporting.ReportItems.Fit.FitReportItem("session", stream, false));
			}
			catch (Exception ex)
			{
				Log.Error($"Error creating FIT file. {ex.Message}", ex);
			}
		}
		#endregion
	}
}
