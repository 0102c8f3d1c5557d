/*
 * Lays out report PDF pages on top of PdfPage: it turns translation IDs, measurement types, plot
 * IDs and protocol phase types into localized labels, then draws tables, titles, footers, text
 * blocks and plots with them. Every localized string goes through Translate, which uses the
 * LanguageId captured from the settings passed to the constructor. The session, data sets and
 * protocol data held on the instance feed the info tables and summary graph. ImageFactory has to
 * be assigned before DrawTitle or DrawFooter runs, because both use it to fetch logos.
 * DrawSummaryGraph layers its output: a background rectangle, then protocol phase bands, then
 * session marks, then the plot itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.Average;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Util;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages
{
	/// <summary>
	/// Base class for report pages. It holds the report inputs and adds translation-aware wrappers
	/// around the PdfPage drawing primitives.
	/// </summary>
	public class PdfPageBase : PdfPage
	{
		#region Helper methods

		/// <summary>
		/// Resolves a translation ID in this page's language, passing the params as format
		/// arguments.
		/// </summary>
		internal string Translate(TranslationID textId, params object[] p)
		{
			string value = TranslationManager.Translate(textId, this.LanguageId, p);
			return UnicodeToAnsi(value);
		}

		internal string Translate(TranslatedText text, params object[] p)
		{
			string value = TranslationManager.Translate(text, this.LanguageId, p);
			return UnicodeToAnsi(value);
		}

		private string UnicodeToAnsi(string value)
		{
			return value;
		}

		/// <summary>
		/// Maps a plot identifier to its localized plot title. An identifier with no case here
		/// yields an empty string rather than an exception.
		/// </summary>
		internal string Translate(MeasurementPlotIdentifier plotId)
		{
			switch (plotId)
			{
				case MeasurementPlotIdentifier.Metabolic:
					return Translate(TranslationID.Report_Plot_Metabolic);
				case MeasurementPlotIdentifier.Ventilation:
					return Translate(TranslationID.Report_Plot_Ventilation);
				case MeasurementPlotIdentifier.GasExchange:
					return Translate(TranslationID.Report_Plot_GasExchange);
				case MeasurementPlotIdentifier.Motion:
					return Translate(TranslationID.Report_Plot_Motion);
				case MeasurementPlotIdentifier.Oxygenation:
					return Translate(TranslationID.Report_Plot_Oxygenation);
				case MeasurementPlotIdentifier.TrainRedOxygenation:
					return Translate(TranslationID.Report_Plot_TrainRedOxygenation);
				case MeasurementPlotIdentifier.CORE:
					return Translate(TranslationID.Report_Plot_CORE);
				case MeasurementPlotIdentifier.LoadToHRPerformance:
					return Translate(TranslationID.Report_Plot_LoadToHRPerformance);
				case MeasurementPlotIdentifier.LoadToVo2Performance:
					return Translate(TranslationID.Report_Plot_LoadToVo2Performance);
				case MeasurementPlotIdentifier.SubstrateUtilization:
					return Translate(TranslationID.Report_Plot_SubstrateUtilization);
				case MeasurementPlotIdentifier.SubstrateUtilizationPie:
					return Translate(TranslationID.Report_Plot_SubstrateUtilizationPie);
				default:
					return "";
			}
		}

		/// <summary>
		/// Step, interval and 5-1-5 test phases share one "test" label. Phase types with no case
		/// here fall back to their DisplayName, so a label is always returned.
		/// </summary>
		internal string Translate(ProtocolPhaseType type)
		{
			switch (type)
			{
				case ProtocolPhaseType.StepTest:
				case ProtocolPhaseType.IntervalTest:
				case ProtocolPhaseType.FiveOneFiveTest:
					return Translate(TranslationID.Report_ProtocolPhase_Test);
				case ProtocolPhaseType.RestingSettleIn:
					return Translate(TranslationID.Report_ProtocolPhase_SettleIn);
				case ProtocolPhaseType.RestingMeasurement:
					return Translate(TranslationID.Report_ProtocolPhase_Measurement);
				case ProtocolPhaseType.WarmUp:
					return Translate(TranslationID.Report_ProtocolPhase_WarmUp);
				case ProtocolPhaseType.CoolDown:
					return Translate(TranslationID.Report_ProtocolPhase_CoolDown);
				default:
					return type.DisplayName();
			}
		}

		/// <summary>
		/// Builds a series legend label by appending the unit's short label in brackets with no
		/// space, e.g. "name" and "unit" become "name[unit]". Blank or whitespace unit labels are
		/// left off.
		/// </summary>
		internal string Translate(MeasurementIdentifier id, MeasurementUnit unit)
		{
			string type = Translate(id);
			string shortLabel = unit.GetShortLabel();
			if (!String.IsNullOrWhiteSpace(shortLabel))
			{
				type += $"[{shortLabel}]";
			}

			return type;
		}

		/// <summary>
		/// Starts from the type's label. The identifier's own Label is used only when that label
		/// comes back empty, which can happen only if ShortDisplayName is empty for an unmapped
		/// type.
		/// </summary>
		internal string Translate(MeasurementIdentifier id)
		{
			string type = Translate(id.Type);
			if (String.IsNullOrEmpty(type) && !String.IsNullOrEmpty(id.Label))
                type = id.Label;

			// For a non-default channel, the nested interpolation appends " - " plus a space and
			// the channel's integer value plus one. A channel with value 1 therefore produces " -
			// 2", with two spaces before the number.
			if (id.Channel != MeasurementChannel.Default)
				type += $" - {$" {(int)id.Channel + 1}"}";

			return type;
		}

		/// <summary>
		/// Maps each measurement type to its report label. The oxidation rate and oxidation energy
		/// variants share a label, and unmapped types fall back to ShortDisplayName.
		/// </summary>
		internal string Translate(MeasurementType type)
		{
			switch (type)
			{
				case MeasurementType.RespiratoryFrequency:
					return Translate(TranslationID.Report_Measure_RespiratoryFrequency);
				case MeasurementType.TidalVolume:
					return Translate(TranslationID.Report_Measure_TidalVolume);
				case MeasurementType.Ventilation:
					return Translate(TranslationID.Report_Measure_Ventilation);
				case MeasurementType.OxygenConsumption:
					return Translate(TranslationID.Report_Measure_OxygenConsumption);
				case MeasurementType.OxygenConsumptionByWeight:
					return Translate(TranslationID.Report_Measure_OxygenConsumptionByWeight);
				case MeasurementType.CarbonDioxideProduction:
					return Translate(TranslationID.Report_Measure_CarbonDioxideProduction);
				case MeasurementType.CarbonDioxideProductionByWeight:
					return Translate(TranslationID.Report_Measure_CarbonDioxideProductionByWeight);
				case MeasurementType.RespiratoryExchangeRatio:
					return Translate(TranslationID.Report_Measure_RespiratoryExchangeRatio);
				case MeasurementType.FractionOfExpiredOxygen:
					return Translate(TranslationID.Report_Measure_FractionOfExpiredOxygen);
				case MeasurementType.FractionOfExpiredCO2:
					return Translate(TranslationID.Report_Measure_FractionOfExpiredCO2);
				case MeasurementType.AmbientPressure:
					return Translate(TranslationID.Report_Measure_AmbientPressure);
				case MeasurementType.FlowSensorTemp:
					return Translate(TranslationID.Report_Measure_FlowSensorTemp);
				case MeasurementType.OxygenSensorHumidity:
					return Translate(TranslationID.Report_Measure_OxygenSensorHumidity);
				case MeasurementType.AmbientO2:
					return Translate(TranslationID.Report_Measure_AmbientO2);
				case MeasurementType.AmbientCO2:
					return Translate(TranslationID.Report_Measure_AmbientCO2);
				case MeasurementType.VentilationVO2:
					return Translate(TranslationID.Report_Measure_VentilationVO2);
				case MeasurementType.EqO2:
					return Translate(TranslationID.Report_Measure_EqO2);
				case MeasurementType.EqCO2:
					return Translate(TranslationID.Report_Measure_EqCO2);
				case MeasurementType.HeartRate:
					return Translate(TranslationID.Report_Measure_HeartRate);
				case MeasurementType.HeartRRInterval:
					return Translate(TranslationID.Report_Measure_HeartRRInterval);
				case MeasurementType.HeartRateVariability:
					return Translate(TranslationID.Report_Measure_HeartRateVariability);
				case MeasurementType.Speed:
					return Translate(TranslationID.Report_Measure_Speed);
				case MeasurementType.Cadence:
					return Translate(TranslationID.Report_Measure_Cadence);
				case MeasurementType.CyclingPower:
					return Translate(TranslationID.Report_Measure_CyclingPower);
				case MeasurementType.SmO2:
					return Translate(TranslationID.Report_Measure_SmO2);
				case MeasurementType.THb:
					return Translate(TranslationID.Report_Measure_THb);
				case MeasurementType.StepPowerIntensity:
					return Translate(TranslationID.Report_Measure_StepPowerIntensity);
				case MeasurementType.StepSpeedIntensity:
					return Translate(TranslationID.Report_Measure_StepSpeedIntensity);
				case MeasurementType.SpO2:
					return Translate(TranslationID.Report_Measure_SpO2);
				case MeasurementType.Lactate:
					return Translate(TranslationID.Report_Measure_Lactate);
				case MeasurementType.RPE:
					return Translate(TranslationID.Report_Measure_RPE);
				case MeasurementType.Temperature:
					return Translate(TranslationID.Report_Measure_Temperature);
				case MeasurementType.TSI:
					return Translate(TranslationID.Report_Measure_TSI);
				case MeasurementType.HbDiff:
					return Translate(TranslationID.Report_Measure_HbDiff);
				case MeasurementType.MuscleState:
					return Translate(TranslationID.Report_Measure_MuscleState);
				case MeasurementType.BodyTemperature:
					return Translate(TranslationID.Report_Measure_BodyTemperature);
				case MeasurementType.SkinTemperature:
					return Translate(TranslationID.Report_Measure_SkinTemperature);
				case MeasurementType.OxygenConsumptionCalorie:
					return Translate(TranslationID.Report_Measure_OxygenConsumptionCalorie);
				case MeasurementType.Inclination:
					return Translate(TranslationID.Report_Measure_Inclination);
				case MeasurementType.CarbohydrateOxidation:
				case MeasurementType.CarbohydrateOxidationEnergy:
					return Translate(TranslationID.Report_Measure_CarbohydrateOxidation);
				case MeasurementType.FatOxidation:
				case MeasurementType.FatOxidationEnergy:
					return Translate(TranslationID.Report_Measure_FatOxidation);
				case MeasurementType.PercentageCarbohydrateOxidation:
					return Translate(TranslationID.Report_Measure_PercentageCarbohydrateOxidation);
				case MeasurementType.PercentageFatOxidation:
					return Translate(TranslationID.Report_Measure_PercentageFatOxidation);
				default:
					return type.ShortDisplayName();
			}
		}

		#endregion

		#region Draw helper methods

		/// <summary>
		/// The default cell has a gray border, a gray title at font size ScalePadding (10) and
		/// black 12-point body text.
		/// </summary>
		internal void DrawDataCellDefault(PdfRect bounds, TranslationID title, string text)
		{
			DrawDataCellDefault(bounds, title, text, PdfColors.Gray);
		}

		internal void DrawDataCellDefault(PdfRect bounds, TranslationID title, string text, PdfColor border)
		{
			// ScalePadding is passed here as the title font size, not as a padding.
			DrawDataCell(bounds, border, title, PdfColors.Gray, PdfPageBase.ScalePadding, text, PdfColors.Black, 12.0);
		}

		internal void DrawDataCellDefault(PdfRect bounds, TranslationID title, string text, PdfColor border, PdfColor background)
		{
			DrawDataCell(bounds, border, title, PdfColors.Gray, PdfPageBase.ScalePadding, text, PdfColors.Black, 12.0, false, background);
		}

		/// <summary>
		/// Inline cells translate both the title and the value, using 16-point text for each.
		/// </summary>
		internal void DrawDataCellInLineDefault(PdfRect bounds, TranslationID title, TranslationID text, PdfColor border)
		{
			DrawDataCellInline(bounds, border, title, PdfColors.Gray, 16.0, text, PdfColors.Black, 16.0);
		}

		internal void DrawDataCellMultilineDefault(PdfRect bounds, TranslationID title, string text)
		{
			DrawDataCellMultiline(bounds, PdfColors.Gray, title, PdfColors.Gray, PdfPageBase.ScalePadding, text, PdfColors.Black, 12);
		}

		internal void DrawDataCellMultilineDefault(PdfRect bounds, TranslationID title, string text, PdfColor border)
		{
			DrawDataCellMultiline(bounds, border, title, PdfColors.Gray, PdfPageBase.ScalePadding, text, PdfColors.Black, 12.0);
		}

		/// <summary>
		/// Translates the title and then delegates to the PdfPage overload that takes a plain
		/// string. The body text is drawn exactly as given.
		/// </summary>
		public void DrawDataCell(PdfRect bounds, PdfColor stroke, TranslationID title, PdfColor titleColor, double titleSize, string text, PdfColor textColor, double textSize, bool isBold = false, PdfColor background = default(PdfColor))
		{
			base.DrawDataCell(bounds, stroke, this.Translate(title), titleColor, titleSize, text, textColor, textSize, isBold, background);
		}

		public void DrawDataCellInline(PdfRect bounds, PdfColor stroke, TranslationID title, PdfColor titleColor, double titleSize, TranslationID text, PdfColor textColor, double textSize, bool isBold = false, PdfColor background = default(PdfColor))
		{
			base.DrawDataCellInline(bounds, stroke, this.Translate(title), titleColor, titleSize, this.Translate(text), textColor, textSize, isBold, background);
		}

		public void DrawDataCellMultiline(PdfRect bounds, PdfColor stroke, TranslationID title, PdfColor titleColor, double titleSize, string text, PdfColor textColor, double textSize, bool isBold = false)
		{
			base.DrawDataCellMultiline(bounds, stroke, this.Translate(title), titleColor, titleSize, text, textColor, textSize, isBold);
		}

		/// <summary>
		/// Draws the page title and the logo at the same y, which is YMargin plus 15. The logo is
		/// fitted into 150 by 60 and bottom-aligned at that y. This overload uses MainTitleFontSize
		/// (34).
		/// </summary>
		internal void DrawTitle(TranslationID title, double logoXPosition, double titleXPosition, PdfHorizontalAlignment logoH = PdfHorizontalAlignment.Center)
		{
			int logoTopMargin = 15;
			double yPosition = YMargin + logoTopMargin;

			PdfScreenPoint p = new PdfScreenPoint(titleXPosition, yPosition);

			DrawText(p, title, VmColor, MainTitleFontSize);
			// Requires ImageFactory to be set; the logo is created again on each call.
			IPdfImage logoImage = this.ImageFactory.Create(this.Document.Factory, ReportImageType.ReportLogo);
			base.DrawImageSetBounds(logoImage, 150, 60, logoXPosition, yPosition, logoH, PdfVerticalAlignment.Bottom);
		}

		/// <summary>
		/// Identical to the overload above except that the caller chooses the title font size.
		/// </summary>
		internal void DrawTitle(TranslationID title, double fontSize, double logoXPosition, double titleXPosition, PdfHorizontalAlignment logoH = PdfHorizontalAlignment.Center)
		{
			int logoTopMargin = 15;
			double yPosition = YMargin + logoTopMargin;

			PdfScreenPoint p = new PdfScreenPoint(titleXPosition, yPosition);

			DrawText(p, title, VmColor, fontSize);
			IPdfImage logoImage = this.ImageFactory.Create(this.Document.Factory, ReportImageType.ReportLogo);
			base.DrawImageSetBounds(logoImage, 150, 60, logoXPosition, yPosition, logoH, PdfVerticalAlignment.Bottom);
		}

		/// <summary>
		/// Draws a left-aligned 16-point heading in the brand color.
		/// </summary>
		internal void DrawHeader(TranslationID title, double x, double y)
		{
			PdfScreenPoint p = new PdfScreenPoint(x, y);
			DrawText(p, title, VmColor, 16.0, PdfHorizontalAlignment.Left);
		}

		internal void DrawText(PdfScreenPoint p, string text, PdfColor fill, double fontSize = ContentFontSize, PdfHorizontalAlignment halign = PdfHorizontalAlignment.Center, PdfVerticalAlignment valign = PdfVerticalAlignment.Middle)
		{
			base.DrawText(p, text, fill, fontSize, halign, valign);
		}

		/// <summary>
		/// Uses DefaultTitleColor, which the constructor sets to VmColor, and ContentFontSize.
		/// </summary>
		internal void DrawText(PdfScreenPoint p, TranslationID text) => DrawText(p, text, DefaultTitleColor, ContentFontSize);

		internal void DrawText(PdfScreenPoint p, TranslationID text, PdfColor fill, double fontSize, PdfHorizontalAlignment halign = PdfHorizontalAlignment.Center, PdfVerticalAlignment valign = PdfVerticalAlignment.Middle, bool isBold = false, double rotate = 0, PdfSize? maxSize = null, string fontFamily = null, bool isItalic = false)
		{
			base.DrawText(p, this.Translate(text), fill, fontSize, halign, valign, isBold, rotate, maxSize, fontFamily, isItalic);
		}

		/// <summary>
		/// Translates the ID and forwards every layout argument unchanged. The result is whatever
		/// the base multiline drawer returns.
		/// </summary>
		public double DrawMultilineText(TranslationID text, double fontSize, PdfRect rect, double xTextMargin, double yTextMargin, bool isBold = false, PdfColor stroke = default(PdfColor), PdfRenderContext.LineStretch stretch = PdfRenderContext.LineStretch.Start)
        {
            return base.DrawMultilineText(this.Translate(text), fontSize, rect, xTextMargin, yTextMargin, isBold, stroke, stretch);
        }

		#endregion

		#region Draw Method

		/// <summary>
		/// Draws two rows of 22-high cells starting at yOffset, and reports the table bottom as
		/// yOffset plus TableHeight (44). Row one holds cells of 2, 2 and 1 FifthPw widths; row two
		/// holds cells of 2, 1, 1 and 1.
		/// </summary>
		internal void DrawInfoTable(double yOffset, out double endYPos)
		{
			endYPos = TableHeight + yOffset;

			double cellLeft = XMargin;

			// Row 1
			// Workout name
			PdfRect infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw * 2), yOffset + 22);
			var name = this.Session.Name;
			// Replaces typographic right single quotes with plain apostrophes before drawing. A
			// null name is passed through as null.
			if (name != null) name = name.Replace("’", $"'");
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_WorkoutName, name);
			cellLeft += FifthPw * 2;

			// Athlete name
			infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw * 2), yOffset + 22);
			// The null-conditional operator keeps a missing athlete name null. Otherwise the name
			// gets the same quote replacement and is cut to 40 characters.
			var athleteName = this.Session.AthleteName?.Replace("’", $"'").Truncate(40);
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_AthleteName, athleteName);
			cellLeft += FifthPw * 2;

			// Weight
			infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw), yOffset + 22);
			var weight = AthleteWeightAndUnitsString();
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_Weight, weight);

			// Row 2
			// Date/Time
			cellLeft = XMargin;
			yOffset += 22;

			infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw * 2), yOffset + 22);

			// StartTime.Value throws if the session has no start time, so sessions passed here
			// need one. The time is shifted into the session's own time zone before formatting.
			var date = DateTimeUtil.Convert(Session.StartTime.Value, this.Session.TimeZoneOffset, this.Session.TimeZoneName);
			// The "g" format is the general short date and time of the current culture, so its
			// appearance depends on the machine's culture.
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_Date, date.ToString("g"));
			cellLeft += FifthPw * 2;

			// Athlete date of birth
			infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw * 1), yOffset + 22);

			// The birth date uses a fixed year/month/day format, and the age follows in
			// parentheses.
			var parsedDate = this.Session.AthleteBirthDate.ToString("yyyy/MM/dd");

			var dob = $"{parsedDate} ({this.Session.AthleteAge})";
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_DOB, dob);
			cellLeft += FifthPw * 1;

			// Sex
			infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw * 1), yOffset + 22);
			// Sex is shown as the raw ToString of the value and is not translated.
			var sex = this.Session.AthleteSex.ToString();
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_Sex, sex);
			cellLeft += FifthPw * 1;

			// Height
			infoRect = PdfRect.Create(cellLeft, yOffset, (cellLeft + FifthPw), yOffset + 22);

			var heigh = AthleteHeightAndUnitsString();
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_Height, heigh);
		}

		/// <summary>
		/// Weight is passed to ToShortString along with the unit, while height passes only the
		/// unit.
		/// </summary>
		protected string AthleteWeightAndUnitsString()
		{
			return $"{this.Session.AthleteWeight} {this.Session.AthleteWeightUnit.ToShortString(this.Session.AthleteWeight)}";
		}

		protected string AthleteHeightAndUnitsString()
		{
			return $"{this.Session.AthleteHeight} {this.Session.AthleteHeightUnit.ToShortString()}";
		}

		/// <summary>
		/// Draws a second two-row table. A notes cell three FifthPw wide spans both rows to the
		/// right of the smaller cells.
		/// </summary>
		internal void DrawInfoTable2(double yOffset)
		{
			double tableLeft = XMargin;
			double cellWidth = FifthPw;
			double cellHeight = 22;

			// Elapsed
			var xPos = tableLeft;
			PdfRect infoRect = PdfRect.Create(xPos, yOffset, (xPos + cellWidth), yOffset + cellHeight);
			// The TimeSpan "hh" specifier shows only the hours component, so days in an elapsed
			// time over 24 hours are not shown.
			var elapsedString = this.Session.ElapsedTime.ToString(@"hh\:mm\:ss");
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_Elapsed, elapsedString);

			// Data Average
			xPos += cellWidth;
			infoRect = PdfRect.Create(xPos, yOffset, (xPos + TenthPw), yOffset + cellHeight);
			// Shows the default averaging interval in whole seconds with an "s" suffix; an
			// interval of 15 seconds prints "15s".
			var averageString = AverageMeasurementDataStudy.DEFAULT_AVERAGE_INTERVAL.TotalSeconds.ToString() + "s";
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_DataAverage, averageString);

			// Version
			xPos += TenthPw;
			infoRect = PdfRect.Create(xPos, yOffset, (xPos + TenthPw), yOffset + cellHeight);
			var versionString = Constants.VO2CommonLibraryVersion.ToString();
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_PDFVersion, versionString);

			// Notes (spans two rows)
			xPos += TenthPw;
			// The height is twice cellHeight, so this cell covers both rows.
			infoRect = PdfRect.Create(xPos, yOffset, (xPos + (FifthPw * 3)), (yOffset + (cellHeight * 2)));

            var noteValue = this.Session.Notes?.Replace("’", $"'");
            var title = Translate(TranslationID.Report_Info_Notes);
            // When the session has a cloud identification, it is appended to the translated title
            // in the form " - (id)".
            if (!string.IsNullOrEmpty(Session.CloudIdentification))
            {
                title = title + " - (" + Session.CloudIdentification + ")";
            }
            // Calls the base overload directly because the title here is already a string. A null
            // note value is passed through as null.
            base.DrawDataCellMultiline(infoRect, PdfColors.Gray, title, PdfColors.Gray, ScalePadding, noteValue, PdfColors.Black, 12);

			// Row 2
			xPos = tableLeft;
			yOffset += cellHeight;

			// Venturi Size
			infoRect = PdfRect.Create(xPos, yOffset, (xPos + cellWidth), yOffset + cellHeight);
			// A null venturi or mask size shows as an empty cell instead of an empty value string
			// being formatted.
			var venturiValue = this.Session.VO2VenturiSize.HasValue ? this.Session.VO2VenturiSize.ToString() : "";
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_UserPieceSize, venturiValue);

			// Mask Size
			xPos += cellWidth;
			infoRect = PdfRect.Create(xPos, yOffset, (xPos + cellWidth), yOffset + cellHeight);
			var maskValue = this.Session.VO2MaskSize.HasValue ? this.Session.VO2MaskSize.ToString() : "";
			DrawDataCellDefault(infoRect, TranslationID.Report_Info_MaskSize, maskValue);
		}

		/// <summary>
		/// Vertical space a caller reserves for DrawFooter. Its contents are placed around yOffset
		/// plus 22, about midway down.
		/// </summary>
		internal double footerHeight => 39.6;

		/// <summary>
		/// Draws three centered footer columns at caller-supplied x midpoints, and a page number
		/// near the right edge.
		/// </summary>
		internal void DrawFooter(double yOffset, double logoXMiddle, double siteXMiddle, double disclaimerXMiddle)
		{
			IPdfImage footerImage = this.ImageFactory.Create(this.Document.Factory, ReportImageType.ReportLogoCube);
			// The cube logo is 32 wide and centered at yOffset plus 22. The text pairs below are
			// placed around that same line.
			base.DrawImageSetWidth(footerImage, 32.0, logoXMiddle, yOffset + 22, PdfHorizontalAlignment.Center);

			// Each two-line group puts its first line bottom-aligned at plus 19.8 and its second
			// top-aligned at plus 24.2. That leaves a 4.4 gap centered on plus 22.
			PdfScreenPoint p = new PdfScreenPoint(siteXMiddle, yOffset + 19.8);
			base.DrawText(p, "www.product-site.example", VmColor, 12.0, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Bottom);
			p = new PdfScreenPoint(siteXMiddle, yOffset + 24.2);
			base.DrawText(p, "Patents Pending", PdfColors.DarkGray, 12.0, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);

			// Disclaimer
			string line1 = "This product is not intended to diagnose, treat, cure, or prevent any disease.";
			string line2 = "Consult your physician before starting any dietary or fitness program.";
			p = new PdfScreenPoint(disclaimerXMiddle, yOffset + 19.8);
			base.DrawText(p, line1, PdfColors.Gray, PdfPageBase.ScalePadding, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Bottom);
			p = new PdfScreenPoint(disclaimerXMiddle, yOffset + 24.2);
			base.DrawText(p, line2, PdfColors.Gray, PdfPageBase.ScalePadding, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);

			// Page Number
			p = new PdfScreenPoint(PageWidth - XMargin - 5, yOffset + 24.2);
			base.DrawText(p, PageNumberString, PdfColors.Gray, PdfPageBase.ScalePadding, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Top);
		}

		#endregion

		#region Graphs

		/// <summary>
		/// Builds the PDF summary plot and draws it over protocol and session-mark backgrounds.
		/// Resting tests and sessions without a plan get no intensity type.
		/// </summary>
		public void DrawSummaryGraph(IMeasurementPlotFactory plotFactory, IMeasurementSession session, MeasurementDataSet averagedData, MeasurementDataSet rawData, ProtocolActualData protocolData, MeasurementStatisticSet metricsData, double x, double y, double width, double height)
		{
			ProtocolIntensityType? intensityType = null;
			if (session.ProtocolPlan != null && session.ProtocolPlan.Type != ProtocolPlanType.RestingTest)
			{
				intensityType = session.ProtocolPlan.IntensityType;
			}
			IMeasurementPlot plot = plotFactory.CreateExportPdfSummaryPlot(averagedData, rawData, metricsData, intensityType);
			IMeasurementPlotAxis timeAxe = plot.GetTimeXAxis();
			// Without a time axis nothing is drawn, including the background rectangle.
			if (timeAxe == null)
				return;

			// Define rectangle around whole graph (including the time axes)
			this.DrawRectangle(new PdfRect(x, y, width, height), PdfColors.WhiteHalfSmoke, PdfColors.Transparent, 0);

			// This is the offset of the "real" time 0, because the graph always has a fixed space at the left and right.
			double offsetLeft = width * timeAxe.StartPosition;
			// The axis positions are fractions of the width. For example, width 500 with
			// StartPosition 0.1 and EndPosition 0.95 gives offsetLeft 50, offsetRight 25 and a
			// real width of 425.
			double offsetRight = width * (1 - timeAxe.EndPosition);

			PdfScreenPoint location = new PdfScreenPoint(x + offsetLeft, y);
			double realWidth = width - offsetLeft - offsetRight;
			double realDuration = timeAxe.Maximum - timeAxe.Minimum;

			// The background bands are sized to the time span between the axis minimum and
			// maximum, so band widths line up with the plot's time scale.
			DrawGraphProtocolBackground(location, realWidth, height, session, protocolData, realDuration);
			// Marks come from the page's own Session, while the phase bands use the session
			// argument.
			var marks = Session.LogData.Where(r => r.Type.IsSessionMark());
			DrawGraphSessionMarksBackground(location, realWidth, height, marks, realDuration);
			// The plot is drawn last, at the full rectangle and not the inset, so it appears on
			// top of the bands and marks.
			DrawGraph(new PdfScreenPoint(x, y), width, height, plot);
		}

		/// <summary>
		/// Draws a block of multiline body text below an optional title.
		/// </summary>
		/// <param name="left">The position along the x axis</param>
		/// <param name="top">The position along the y axis</param>
		/// <param name="title">Translateable Section Title</param>
		public double DrawBlurb(double left, double top, double width, TranslationID title, TranslationID body, BlurbTitleStyles titleStyle = BlurbTitleStyles.Header1, double bodyFontSize = 10d)
		{
			return DrawBlurb(left, top, width, this.Translate(title), this.Translate(body), titleStyle, bodyFontSize);
		}

		/// <summary>
		/// Reserves 15 above the body for a Header1 title, or ScalePadding (10) for the other
		/// style. An empty title draws nothing and reserves nothing. The body box is 1000 tall, so
		/// in practice only the width limits the text.
		/// </summary>
		private double DrawBlurb(double left, double top, double width, string title, string body, BlurbTitleStyles titleStyle = BlurbTitleStyles.Header1, double bodyFontSize = 10d)
		{
			double titleMargin = titleStyle == BlurbTitleStyles.Header1 ? 15 : ScalePadding;
			if (string.IsNullOrEmpty(title))
				titleMargin = 0;
			else
			{
				PdfScreenPoint p = new PdfScreenPoint(left, top);
				// Header1 titles use 12-point text; the other style uses ScalePadding (10) as the
				// font size.
				base.DrawText(p, title, VmColor, titleStyle == BlurbTitleStyles.Header1 ? 12 : ScalePadding, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);
			}

			return base.DrawMultilineText(body, bodyFontSize, new PdfRect(left, top + titleMargin, width, 1000), 0, 0, false, PdfColors.Black);
		}

		/// <summary>
		/// Both section title overloads draw left- and top-aligned 16-point text in the brand
		/// color.
		/// </summary>
		public void DrawSectionTitle(double left, double top, TranslatedText title)
		{
			PdfScreenPoint p = new PdfScreenPoint(left, top);
			base.DrawText(p, this.Translate(title), VmColor, 16.0, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);
		}

		public void DrawSectionTitle(double left, double top, TranslationID title)
		{
			PdfScreenPoint p = new PdfScreenPoint(left, top);
			base.DrawText(p, this.Translate(title), VmColor, 16.0, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);
		}

		public void DrawGraph(PdfScreenPoint pt, double width, double height, IMeasurementPlot plot)
		{
			// A zero-sized area or a null plot draws nothing.
			if (height < double.Epsilon || width < double.Epsilon)
				return;
			if (plot == null)
				return;

			// Plot coordinates are relative to this offset; it is set back to the origin once
			// rendering ends. The clip is relative to it too.
			base.SetOffset(pt);
			PdfRect clip = new PdfRect(0, 0, width, height);
			// The clip is in offset-relative coordinates, which limits the plot to its own width
			// by height box.
			base.SetClip(clip);

			// Series tagged with a SeriesMeasurement get localized titles that include the unit,
			// before the plot updates and renders.
			foreach (IPlotSeries series in plot.Series)
			{
				SeriesMeasurement seriesTag;
				if (series.Tag is SeriesMeasurement)
				{
					seriesTag = (SeriesMeasurement)series.Tag;
					series.Title = this.Translate(seriesTag.Id, seriesTag.Units);
				}
			}

			plot.Update(true);
			plot.Render(this, width, height);
			// The offset and clip are reset after Render so that later drawing on the page uses
			// page coordinates again.
			base.SetOffset(new PdfScreenPoint(0, 0));
			base.ResetClip();
		}

		/// <summary>
		/// Draws one colored band per protocol phase, scaled so that the duration in seconds fills
		/// the width. Missing data, an empty phase list, or a NaN or non-positive duration draws
		/// nothing.
		/// </summary>
		public void DrawGraphProtocolBackground(PdfScreenPoint pt, double width, double height, IMeasurementSession session, ProtocolActualData protocolData, double duration, bool doDrawPhaseTitles = true, double phaseTitleMargin = 5, PdfColor phaseTitleColor = default(PdfColor))
		{
			if (session == null || protocolData == null || protocolData.Phases == null || protocolData.Phases.Count == 0 || double.IsNaN(duration) || duration < double.Epsilon)
				return;

			// A default color means the caller gave none, so phase titles fall back to black.
			if (phaseTitleColor.Equals(default(PdfColor)))
				phaseTitleColor = PdfColors.Black;

			List<ProtocolActualPhase> phases = protocolData.Phases;
			if (phases.Count == 0)
				return;

			// We are drawing the defined phase colors from the nearest bottom up to max height.
			double ratio = width / duration;
			double xOffset = 0;
			double xMax = pt.X + width;

			List<PhaseScreenPoint> phaseTitleLocations = new List<PhaseScreenPoint>(phases.Count);

			foreach (ProtocolActualPhase phase in phases)
			{
				double phaseSize = phase.Duration.TotalSeconds * ratio;

				// Trims a band that would pass the right edge. For example, with xOffset 380,
				// width 400 and a 30-wide phase, the overflow is 10 and the band is cut to 20.
				double twoDecimalsOverflow = pt.X + xOffset + phaseSize - xMax;
				if (twoDecimalsOverflow > double.Epsilon)
				{
					phaseSize = phaseSize - twoDecimalsOverflow;
				}

				// Draw Background
				if (phaseSize >= double.Epsilon)
				{
					var phaseRect = new PdfRect(pt.X + xOffset, pt.Y, phaseSize, height);
					PdfColor phaseColor = phase.PhaseType.Color().ToPdfColor();
					base.DrawRectangle(phaseRect, phaseColor, PdfColors.Transparent, 0);

					if (doDrawPhaseTitles)
					{
						// Save location for phase title					
						string title = Translate(phase.PhaseType);
						// The title sits at the band's horizontal center, phaseTitleMargin above
						// its bottom edge.
						PdfScreenPoint screenPoint = new PdfScreenPoint(phaseRect.Left + phaseRect.Width / 2, phaseRect.Top + phaseRect.Height - phaseTitleMargin);
						phaseTitleLocations.Add(new PhaseScreenPoint(screenPoint, title));
					}
					xOffset += phaseSize;
				}
			}

			// Draw phase titles, after the phase backgrounds have been drawn.			
			foreach (var phaseScreenPoint in phaseTitleLocations)
			{
				base.DrawText(phaseScreenPoint.Pt, phaseScreenPoint.Title, phaseTitleColor, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Bottom);
			}
		}

		/// <summary>
		/// Holds a phase title and its anchor point so that titles can be drawn after all the
		/// bands.
		/// </summary>
		internal struct PhaseScreenPoint
		{
			internal PdfScreenPoint Pt;
			internal string Title;

			public PhaseScreenPoint(PdfScreenPoint pt, string title)
			{
				this.Pt = pt;
				this.Title = title;
			}
		}

		/// <summary>
		/// Draws a small tab at the bottom of the area for each mark, at its time scaled by width
		/// over duration. The clip keeps tabs inside the area, and the finally block resets it even
		/// if drawing throws.
		/// </summary>
		public void DrawGraphSessionMarksBackground(PdfScreenPoint pt, double width, double height, IEnumerable<IMeasurementRecord> marks, double duration)
		{
			PdfRect clip = new PdfRect(pt, new PdfSize(width, height));
			base.SetClip(clip);
			try
			{
				int markWidth = 4;
				int markHeight = 6;
				var markColor = PdfColors.DarkGray;

				double ratio = width / duration;

				foreach (var mark in marks)
				{
					// Centers the 4-wide tab on the mark's time. For example, 100 seconds at ratio
					// 0.5 gives 50 minus 2, so the tab spans 48 to 52.
					double marksPosition = mark.Time.TotalSeconds * ratio - markWidth / 2.0;
					// The tab is 6 high and sits on the bottom edge, with only its top corners
					// rounded.
					var markRect = new PdfRect(pt.X + marksPosition, pt.Y + height - markHeight, markWidth, markHeight);
					base.DrawRoundedRectangle(markRect, 4.0, markColor, PdfColors.Transparent, 0, PdfRenderContext.RoundedRectangleCorners.TopLeft | PdfRenderContext.RoundedRectangleCorners.TopRight);
				}
			}
			finally
			{
				base.ResetClip();
			}
		}

		#endregion

		#region Helper Methods

		public const double PrimaryMetricFontSize = 30;

		public const double MainTitleFontSize = 34;

		/// <summary>
		/// Stores the report inputs for the draw methods. Settings must be non-null because the
		/// report language is read from it here.
		/// </summary>
		public PdfPageBase(ReportSettings settings, IMeasurementSession session, MeasurementDataSet averagedData, MeasurementDataSet rawData, ProtocolActualData protocolData)
		{
			this.Settings = settings;
			this.Session = session;
			this.AveragedData = averagedData;
			this.RawData = rawData;
			this.ProtocolData = protocolData;
			this.DefaultTitleColor = VmColor;

		    // The language is fixed for the page's lifetime; LanguageId has no setter.
		    LanguageId = settings.ReportLanguage;
		}

		public static readonly double scaleBarHeight = 44.0;
		public static readonly double scaleTextOffset = 22.0;
		public static readonly double scaleTextHeight = 55.0;
		public const double ScalePadding = 10.0;

		public static CYMENIA.PDF.PdfColor VmColor = CYMENIA.PDF.PdfColor.FromRgb(27, 130, 201);
		public static CYMENIA.PDF.PdfColor VmBackgroundColor = CYMENIA.PDF.PdfColor.FromRgb(209, 227, 243);
		public static CYMENIA.PDF.PdfColor VmHalfColor = CYMENIA.PDF.PdfColor.FromRgb(135, 181, 223);

		/// <summary>
		/// Matches the two 22-high rows that DrawInfoTable draws; it sets the end position that
		/// method reports.
		/// </summary>
		internal readonly double TableHeight = 44.0;
		/// <summary>
		/// Matches the two 22-high rows of DrawInfoTable2.
		/// </summary>
		internal readonly double table2Height = 44.0;

		public CYMENIA.Common.Translation.TranslationLangID LanguageId { get; }

		public CYMENIA.Common.Plot.IMeasurementPlotFactory PlotFactory { get; set; }

		/// <summary>
		/// Must be set before DrawTitle or DrawFooter, which both create logo images through it.
		/// </summary>
		public IReportImageFactory ImageFactory { get; set; }

		public CYMENIA.Common.Reporting.Model.ReportSettings Settings { get; }

		public CYMENIA.Common.Data.IMeasurementSession Session { get; }

		public CYMENIA.Common.Data.MeasurementDataSet AveragedData { get; }

		public CYMENIA.Common.Data.MeasurementDataSet RawData { get; }

		public CYMENIA.Common.Analysis.Studies.Protocol.ProtocolActualData ProtocolData { get; }

		/// <summary>
		/// The scale colors are static and shared by every page. This one takes VmColor's value
		/// when the type initialises, and later assignments to VmColor do not change it.
		/// </summary>
		public static CYMENIA.PDF.PdfColor VmScaleBestColor = VmColor;
		public static CYMENIA.PDF.PdfColor VmScaleGoodColor = VmHalfColor;
		public static CYMENIA.PDF.PdfColor VmScaleOkColor = CYMENIA.PDF.PdfColors.Gainsboro;
		public static CYMENIA.PDF.PdfColor VmScaleFairColor = CYMENIA.PDF.PdfColors.LightGray;
		public static CYMENIA.PDF.PdfColor VmScaleBadColor = CYMENIA.PDF.PdfColor.FromRgb(153, 153, 153); // 999999
		public static CYMENIA.PDF.PdfColor VmScaleVeryBadColor = CYMENIA.PDF.PdfColors.Gray;

		#endregion

	}
}
