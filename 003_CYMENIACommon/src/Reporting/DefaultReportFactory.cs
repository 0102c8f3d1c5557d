/*
 * Builds a complete measurement report from a session. Create picks a protocol-specific builder
 * through CreateBuilder and fills it with a name, a friendly name, the averaging interval, the
 * unit table, the language and the inclusion flags. It then attaches a table encoder and the
 * injected PDF, plot, image and translation factories before calling the builder's own Create. The
 * protected virtual steps (naming, unit table, table setup and factory setup) let a subclass
 * change parts of that sequence without rewriting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports;
using CYMENIA.Common.Reporting.Reports.DefaultProtocolReport;
using CYMENIA.Common.Reporting.Reports.RmrReport;
using CYMENIA.Common.Reporting.Reports.StepTestReport;
using CYMENIA.Common.Reporting.ReportItems.Tables.Encoding;
using CYMENIA.Common.Reporting.Serialization;
using CYMENIA.Common.Reporting.TableEncoding;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Util;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting
{
	public class DefaultReportFactory
	{
		/// <summary>
		/// Static initializers run in textual order, so this must stay above
		/// PrimaryPdfReportFileName. If it were moved below, that file name would be built from
		/// null and become just ".pdf".
		/// </summary>
		public static readonly string PrimaryPdfReportName = "Report";
		public static readonly string PrimaryPdfReportFileName = PrimaryPdfReportName + ".pdf";
		public static readonly string SummaryTableName = "Report";


		protected readonly IPdfFactory _pdfFactory;
		protected readonly IMeasurementPlotFactory _plotFactory;
		protected readonly IReportImageFactory _imageFactory;
		protected readonly IReportTranslationsProviderFactory _translationProvider;

		/// <summary>
		/// No null checks are made here; the four factories are stored as given and handed to every
		/// builder by SetupBuilderFactories.
		/// </summary>
		public DefaultReportFactory(
			IPdfFactory pdfFactory, 
			IMeasurementPlotFactory plotFactory, 
			IReportImageFactory imageFactory,
			IReportTranslationsProviderFactory translationProvider)
		{
			_pdfFactory = pdfFactory;
			_plotFactory = plotFactory;
			_imageFactory = imageFactory;
			_translationProvider = translationProvider;
		}

		/// <summary>
		/// A null include flag counts as false. Passing null for all three gives a report with no
		/// PDF, no summary and no tables. An averaging interval of zero or less is raised to one
		/// second, so -5 becomes a one-second TimeSpan. A null unit table is replaced by the
		/// default kilometres-per-hour table.
		/// </summary>
		public Model.Report Create(
			IMeasurementSession session,
			string applicationVersionDetails,
			IReportBuilderProgress progress = null,
			Model.ReportItemFormat tableFormat = ReportItemFormat.CSV,
			TranslationLangID reportLanguage = TranslationLangID.EN,
			int averagingIntervalSeconds = 1,
			bool? includePDFReport = true,
			bool? includeDataTables = true,
			bool? includeExtendedTables = true,
			MeasurementUnitConvertTable unitConvertTable = null,
			IEnumerable<IMeasurementSession> sessionToCompare = null)
		{
			var builder = CreateBuilder(session);

			string name = GetReportName(session);
			string friendlyName = GetReportFriendlyName(session);

			// The summary is included when either data tables or extended tables are requested.
			// Averaged tables follow includeDataTables. The raw, protocol, diagnostics, marks, FIT
			// and metric tables all follow includeExtendedTables.
			builder
				.ApplicationDetails(applicationVersionDetails)
				.Name(name)
				.FriendlyName(friendlyName)
				.AverageInterval(TimeSpan.FromSeconds(Math.Max(1, averagingIntervalSeconds)))
				.MeasurementUnitTable((unitConvertTable ?? SetupUnitConversionTable()))
				.Session(session)
				.SessionToCompare(sessionToCompare)
				.MeasurementFactory(new ReportingMeasurementFactory())
				.ReportLanguage(reportLanguage)
				.IncludeAnalysisReport(includePDFReport.GetValueOrDefault(false))
				.IncludeSummary(includeDataTables.GetValueOrDefault(false) || includeExtendedTables.GetValueOrDefault(false))
				.IncludeAveragedMeasurementsTables(includeDataTables.GetValueOrDefault(false))
				.IncludeRawMeasurementsTables(includeExtendedTables.GetValueOrDefault(false))
				.IncludeProtocolDataTables(includeExtendedTables.GetValueOrDefault(false))
				.IncludeDeviceDiagnosticsTables(includeExtendedTables.GetValueOrDefault(false))
				.IncludeSessionDiagnosticsTables(includeExtendedTables.GetValueOrDefault(false))
				.IncludeSessionMarksTables(includeExtendedTables.GetValueOrDefault(false))
				.IncludeFitFile(includeExtendedTables.GetValueOrDefault(false))
				.IncludeReportMetricTables(includeExtendedTables.GetValueOrDefault(false))
				;

			string reportingDetails = $"Reporting Version: {Constants.VO2CommonLibraryVersion}";
			builder.ReportingLibraryDetails(reportingDetails);

			// Table setup and factory setup run after all the fluent settings and just before
			// builder.Create, so overrides of these hooks receive an otherwise configured builder.
			SetupBuilderDataTables(builder, tableFormat);
			SetupBuilderFactories(builder);

			return builder.Create(progress);
		}
		/// <summary>
		/// HasProtocolPlan is checked first, so ProtocolPlan is read only when one exists; a
		/// session without a plan counts as ProtocolPlanType.None. Only resting tests and step
		/// tests get dedicated builders. Five-one-five tests, interval tests, None and any other
		/// type share the default builder.
		/// </summary>
		public static BasicMeasurementReportBuilder CreateBuilder(IMeasurementSession session)
		{
			BasicMeasurementReportBuilder builder = null;
			
			var protocolType = session.HasProtocolPlan ? session.ProtocolPlan.Type : ProtocolPlanType.None;
			switch(protocolType)
			{
				case ProtocolPlanType.RestingTest:
					builder = new RmrReportBuilder();
					break;
				case ProtocolPlanType.StepTest:
					builder = new StepTestReportBuilder();
					break;
				case ProtocolPlanType.FiveOneFiveTest:
				case ProtocolPlanType.IntervalTest:
				default:
					builder = new DefaultProtocolReportBuilder();
					break;
			}
			return builder;
		}
		/// <summary>
		/// The start time is the session's start time, or the current time when none is set,
		/// converted with the session's time-zone offset and name. The result follows the pattern
		/// date-time-shortName-#identification, for example "dd-MMM-yyyy-hh:mm tt-step-#42". It
		/// therefore uses a 12-hour clock with AM/PM and contains a colon and a space.
		/// </summary>
		protected virtual string GetReportName(IMeasurementSession session)
		{
			var start = DateTimeUtil.Convert(
				session.StartTime.GetValueOrDefault(DateTime.Now),
				session.TimeZoneOffset,
				session.TimeZoneName);

			string shortName = "data";
			ProtocolPlanType protocolType = session.HasProtocolPlan ? session.ProtocolPlan.Type : ProtocolPlanType.None;
			switch(protocolType)
			{
				case ProtocolPlanType.RestingTest:
					shortName = "rmr";
					break;
				case ProtocolPlanType.StepTest:
					shortName = "step";
					break;
				case ProtocolPlanType.FiveOneFiveTest:
				case ProtocolPlanType.IntervalTest:
				default:
					// For None, five-one-five tests, interval tests and any other type, the short
					// name is the type's display name with no subtype.
					shortName = protocolType.DisplayName(ProtocolPlanSubType.None);
					break;
			}
			var reportName = $"{start.ToString("dd-MMM-yyyy")}-{start.ToString("hh:mm tt")}-{shortName}-#{session.Identification}";
			if(!session.IsComplete)
			{
				reportName += "-(in progress)";
			}

			return reportName;
		}
		/// <summary>
		/// This uses the same start-time rules as GetReportName but separates the parts with spaces
		/// and dashes. The session name is shortened with Truncate(30), giving for example
		/// "&lt;date&gt; &lt;time&gt; - Morning run - (in progress)".
		/// </summary>
		protected virtual string GetReportFriendlyName(IMeasurementSession session)
		{
			var start = DateTimeUtil.Convert(
				session.StartTime.GetValueOrDefault(DateTime.Now),
				session.TimeZoneOffset,
				session.TimeZoneName);

			var sessionDescription = $"{start.ToString("dd-MMM-yyyy")} {start.ToString("hh:mm tt")} - {session.Name.Truncate(30)}";

			if (!session.IsComplete)
			{
				sessionDescription += " - (in progress)";
			}

			return sessionDescription;
		}

		/// <summary>
		/// This table is used only when the caller of Create passes no table of its own. Speed and
		/// both step-speed intensity types are mapped to the same unit, so step intensities and
		/// measured speed appear in matching units.
		/// </summary>
		protected virtual MeasurementUnitConvertTable SetupUnitConversionTable()
		{
			MeasurementUnitConvertTable convertTable = new MeasurementUnitConvertTable();

			var speedUnit = MeasurementUnit.KilometersPerHour;
			convertTable.Add(MeasurementType.Speed, speedUnit);
			convertTable.Add(MeasurementType.StepSpeedIntensity, speedUnit);
			convertTable.Add(MeasurementType.FutureStepSpeedIntensity, speedUnit);
			
			return convertTable;
		}
		/// <summary>
		/// Only XLSX gets the spreadsheet encoder. CSV and every other format fall back to
		/// comma-separated output.
		/// </summary>
		public static ITableEncoder CreateDataTablesEncoder(Model.ReportItemFormat tableFormat)
		{
			if(tableFormat == ReportItemFormat.XLSX)
			{
				return new XLSXTableEncoder();
			}
			return new CommaSeparatedTableEncoder();
		}
		/// <summary>
		/// The encoder and the formatted-value setting are both chosen from the same tableFormat
		/// test. Changing one branch without the other would send formatted text to the spreadsheet
		/// encoder or raw numbers to the CSV encoder.
		/// </summary>
		protected virtual void SetupBuilderDataTables(BasicMeasurementReportBuilder builder, Model.ReportItemFormat tableFormat)
		{
			builder.TableEncoder(CreateDataTablesEncoder(tableFormat));

			if(tableFormat == ReportItemFormat.XLSX)
			{
				// XLSX type tables need unconverted numeric data, since they are capable of formatting
				// all values
				builder.UseFormatedValues(false);
			}
			else
			{
				// Otherwise, we output the formatted values
				builder.UseFormatedValues(true);
			}
		}
		/// <summary>
		/// The same injected instances are passed to every builder. A subclass can override this
		/// method to substitute factories for a single report.
		/// </summary>
		protected virtual void SetupBuilderFactories(BasicMeasurementReportBuilder builder)
		{
			builder.PdfFactory(_pdfFactory);
			builder.PlotFactory(_plotFactory);
			builder.ImageFactory(_imageFactory);
			builder.TranslationsFactory(_translationProvider);
		}
	}
}
