/*
 * Renders one page of a step test report into a PDF document. The constructor takes in the VO2
 * scale, training zones, ventilatory thresholds and maximal metrics, and the page keeps them in
 * read-only fields. Render then lays out the page from fixed offsets and base-class page measures.
 * It draws the title, the threshold and maximal metrics blocks side by side, the VO2 scale, the
 * training zones or an error text, two info tables and the footer, and it calls CleanUp last. The
 * static helpers map zone and VO2 range types to the colors used in these sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TrainingZones;
using TrainingZone = CYMENIA.Common.Data.TrainingZones.TrainingZone;
using TrainingZoneTypes = CYMENIA.Common.Data.TrainingZones.TrainingZoneTypes;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Util;
using CYMENIA.PDF;
using PdfScale = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScale;
using PdfScaleSection = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleSection;
using PdfScaleStyles = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleStyles;
using PdfScaleIndicatorStyles = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleIndicatorStyles;

namespace CYMENIA.Common.Reporting.Reports.StepTestReport
{
    #region PdfPageStepTest
    /// <summary>
    /// Page for the step test report. Every field is set once in the constructor and only read
    /// while Render and its drawing helpers run.
    /// </summary>
    class PdfPageStepTest : PdfPageBase
    {
        //**********************************************************************
        private readonly Vo2MaxScale vo2MaxScale = null;
        /// <summary>
        /// Zones drawn by DrawTrainingZones. An empty container switches Render to the error text
        /// instead.
        /// </summary>
        private readonly TrainingZoneContainer trainingZones = null;
        private readonly StepTestMetrics metrics;
        private readonly MeasurementStatisticSet minMaxAvgMetrics;
        private readonly VentilatoryThresholdMetrics thresholdMetrics;
        /// <summary>
        /// VT1 and VT2 may have no value. Each threshold cell then shows "N/A" instead of a number.
        /// </summary>
        private readonly Threshold? VT1;
        private readonly Threshold? VT2;
        private readonly MaximalMetricsContainer maximalMetrics;
        //**********************************************************************
        public PdfPageStepTest(ReportSettings settings,
                               IMeasurementSession session,
                               MeasurementDataSet averagedData,
                               MeasurementDataSet rawData,
                               ProtocolActualData protocolData,
                               MeasurementStatisticSet minMaxAvgMetrics,
                               StepTestMetrics metrics,
                               TrainingZoneDataSelector thresholdData,
                               MaximalMetricsDataSelector maximalData)
            : base(settings, session, averagedData, rawData, protocolData)
        {
            // Only the parts each section draws are copied out of the selectors. Later rendering
            // never goes back to the selectors.
            this.metrics = metrics;
            this.minMaxAvgMetrics = minMaxAvgMetrics;
            // The scale is built now from the measured maximal VO2, so maximalData.Values must
            // already hold its results when the page is created.
            vo2MaxScale = metrics.CreateVo2MaxScale(maximalData.Values.Vo2.Value);
            // The threshold selector supplies the zones, both thresholds and the threshold
            // metrics. Each may be absent, and the drawing code checks for that.
            trainingZones = thresholdData.TrainingZones;
            VT1 = thresholdData.VT1;
            VT2 = thresholdData.VT2;
            thresholdMetrics = thresholdData.ThresholdMetrics;
            maximalMetrics = maximalData.Values;
        }
        //**********************************************************************
        public override void Render(IPdfDocument document)
        {
            // The base page rendering runs first. Every section below then draws through base
            // helpers such as DrawText and DrawRoundedRectangle.
            base.Render(document);

            double titleHeight = 50;
            // The header is just the 50-point title band, so the first content row starts 22
            // points below YMargin + 50.
            double headerHeight = titleHeight;

            double tableTopY = YMargin + headerHeight + 22;
            // The bottom edge leaves room for the second info table and the footer above the lower
            // page margin.
            double tableBottomY = PageHeight - (YMargin + table2Height + footerHeight);
            double tableHeight = tableBottomY - TableHeight;

            double footerTopY = PageHeight - (YMargin + footerHeight);

            // Share of the remaining vertical space given to the training zone group, which sets
            // where its footer text and validation list sit.
            double groupRatio = 0.65;

            // Concat is deferred, so the combined codes are enumerated again each time they are
            // used: twice by Any and once by ToMessage in DrawTrainingZones.
            var validationCodes = TrainingZoneValidator.Validate(trainingZones)
                .Concat(StepTestValidator.Validate(metrics));
            bool hasTrainingZones = trainingZones.Count > 0;
            double rowTop = tableTopY;
            // The middle and detail rows are multiples of the first row's top. For example, if
            // YMargin were 20, tableTopY would be 92, rowMiddle 243.8 and rowDetails 294.4.
            double rowMiddle = tableTopY * 2.65;
            double rowDetails = tableTopY * 3.2;
            // Height of the training zone group. DrawTrainingZones measures its footer text and
            // validation list back from yOffset + height.
            double height = (tableHeight - tableTopY) * groupRatio;

            //------------------------------------------------------------------
            //page title
            DrawTitle(TranslationID.Report_StepTest_Title, 30, XMargin + FifthPw, XMargin + FifthPw * 3.5);

            //------------------------------------------------------------------
            //thresholds section
            DrawVentilatoryThresholds(rowTop);
            // Both sections get the same rowTop and add the same 16.5 shift, so their titles line
            // up. They sit in different horizontal positions: the maximal table at x 72.25 and the
            // threshold group near the right side.
            DrawMaximalMetrics(rowTop);            
            // The VO2 scale goes in the middle row, below both metric blocks.
            DrawVO2Scale(rowMiddle);

            //------------------------------------------------------------------
            //result of training zones or not
            if (hasTrainingZones)
                DrawTrainingZones(rowDetails,
                                  height,
                                  validationCodes);
            else
            {
                // With no zones, a single error line goes roughly where the zone group would have
                // been, a little past half of FuncPw.
                PdfScreenPoint errorPoint = new PdfScreenPoint(FuncPw / 2 * 1.1, rowDetails + height * 0.55);
                DrawText(errorPoint, TranslationID.Report_TrainingZone_Error, VmColor, 30);
            }

            //------------------------------------------------------------------
            //per cat info table
            DrawInfoTable(tableHeight, out _);

            //------------------------------------------------------------------
            //description table
            DrawInfoTable2(tableBottomY);

            //------------------------------------------------------------------
            //footer
            DrawFooter(footerTopY,
                       (XMargin + FifthPw * 0.5), 
                       (XMargin + FifthPw * 1.5),
                       (XMargin + FifthPw * 3.5));

            // CleanUp runs only after every section has been drawn.
            CleanUp();
        }
      
        //**********************************************************************
        private void DrawMaximalMetrics(double yOffset)
        {
            // Same 16.5 shift as DrawVentilatoryThresholds, so both blocks start at the same
            // height.
            yOffset += 16.5;

            // Color Auxiliary variables
            PdfColor distanceValueColor = PdfColor.FromRgb(47, 139, 88);
            // Each cell in the second row gets its own title, value and subtitle color from these
            // locals. The first row uses named page colors instead.
            PdfColor ageValueColor = PdfColor.FromRgb(230, 153, 1);
            PdfColor timeValueColor = PdfColor.FromRgb(0, 206, 209);

            // Define x-axis starting point
            const double xStart = 191.25;
            // The section title sits 30 points above the table, centered on xStart and aligned by
            // its top.
            double y = yOffset - 30;

            // Draw the title of values metrics
            DrawText(new PdfScreenPoint(xStart, y), TranslationID.Report_StepTest_MaximalMetrics_Title, VmColor, 18d, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, true);

            // Create the result table with necessary rows
            PdfMetricsTable resultTable = new PdfMetricsTable();
            PdfMetricsTableRow row;
            // The first row of height 75 holds intensity, VO2 and heart rate. A second row of the
            // same height holds ventilation, tidal volume and respiratory frequency.
            row = resultTable.AddRow(75);

            TranslationID refTranslationId = TranslationID.None;
            // The intensity title follows the unit of the measured value. Watts gives the power
            // title, and any other unit gives the speed title.
            if (maximalMetrics.Intensity.Units == MeasurementUnit.Watts)
                refTranslationId = TranslationID.Report_StepTest_MaximalMetrics_Power_Title;
            else
                refTranslationId = TranslationID.Report_StepTest_MaximalMetrics_Speed_Title;
            // Every cell gets the same Size arguments, so the six cells share one layout. Only
            // their colors differ.
            PdfMetricsTableCell distancecell = AddMetricCell(row, maximalMetrics.Intensity, refTranslationId).Size(12.1, 7.7, 30.8, 18.7);

            distancecell.Title.Style(PdfColors.DarkSlateGray, 14);
            distancecell.Content.Style(PdfColors.DarkSlateGray, 30);
            distancecell.SubTitle.Style(PdfColors.DarkSlateGray, 12);

            PdfMetricsTableCell agecell = AddMetricCell(row, maximalMetrics.Vo2, TranslationID.Report_StepTest_MaximalMetrics_VO2max_Title).Size(12.1, 7.7, 30.8, 18.7);
            agecell.Title.Style(VmColor, 14);
            agecell.Content.Style(VmColor, 30);
            agecell.SubTitle.Style(VmColor, 12);

            PdfMetricsTableCell weightcell = AddMetricCell(row, maximalMetrics.Hr, TranslationID.Report_StepTest_MaximalMetrics_HeartRate_Title).Size(12.1, 7.7, 30.8, 18.7);
            weightcell.Title.Style(PdfColors.DarkRed, 14);
            weightcell.Content.Style(PdfColors.DarkRed, 30);
            weightcell.SubTitle.Style(PdfColors.DarkRed, 12);

            row = resultTable.AddRow(75);
            // An explicit "0" format shows ventilation as a whole number instead of using the
            // measurement type's own formatting.
            PdfMetricsTableCell distReftcell = AddMetricCell(row, maximalMetrics.Ve, TranslationID.Report_StepTest_MaximalMetrics_Ventilation_Title, null, "0").Size(12.1, 7.7, 30.8, 18.7);
            distReftcell.Title.Style(distanceValueColor, 14);
            distReftcell.Content.Style(distanceValueColor, 30);
            distReftcell.SubTitle.Style(distanceValueColor, 12);

            PdfMetricsTableCell ageReftcell = AddMetricCell(row, maximalMetrics.Tv, TranslationID.Report_StepTest_MaximalMetrics_TidalVolume_Title).Size(12.1, 7.7, 30.8, 18.7);
            ageReftcell.Title.Style(ageValueColor, 14);
            ageReftcell.Content.Style(ageValueColor, 30);
            ageReftcell.SubTitle.Style(ageValueColor, 12);

            // Respiratory frequency is the only cell given a second title line, and it styles
            // TitleLine2 to match. Like ventilation, its value uses the "0" format.
            PdfMetricsTableCell timecell = AddMetricCell(row, maximalMetrics.Rf, TranslationID.Report_StepTest_MaximalMetrics_Respiratory_Title, TranslationID.Report_StepTest_MaximalMetrics_Frequency_Title, "0").Size(12.1, 7.7, 30.8, 18.7);
            timecell.Title.Style(timeValueColor, 14);
            timecell.TitleLine2.Style(timeValueColor, 14);
            timecell.Content.Style(timeValueColor, 30);
            timecell.SubTitle.Style(timeValueColor, 12);


            // The whole two-row table is drawn from x 72.25 at the shifted yOffset.
            resultTable.Draw(this, 72.25, yOffset);
            //------------------------------------------------------------------
            const double footerTextXOffset = 0;
            // The detail text goes 137.5 points below the table's top, starting at x 89.25. It is
            // FifthPw * 2.35 wide and scaleTextHeight high.
            const double footerTextYOffset = 137.5;

            const TranslationID footerTextTranslationId = TranslationID.Report_StepTest_MaximalMetrics_Detail;

            PdfRect footerTextRect = new PdfRect(
            x: 89.25 + footerTextXOffset,
            y: yOffset + footerTextYOffset,
            width: FifthPw * 2.35,
            height: scaleTextHeight
            );

            //------------------------------------------------------------------
            DrawMultilineText(footerTextTranslationId,
                              10,
                              footerTextRect,
                              0,
                              0,
                              stroke: PdfColors.Gray);

        }
        //**********************************************************************
        private PdfMetricsTableCell AddMetricCell(PdfMetricsTableRow row, AnalysisMeasurementValue value, TranslationID? title = null, TranslationID? subtitle = null, string valueFormat = null)
        {
            // A zero value (checked with MathUtil.IsZero) is shown as "-". Otherwise an explicit
            // format wins over the measurement type's formatter. For example, a ventilation of
            // 85.6 with format "0" becomes "86", and 0 becomes "-" whatever the format.
            string valueString = MathUtil.IsZero(value.Value) ? "-" : valueFormat != null ? value.Value.ToString(valueFormat) : value.Identifier.Type.FormattedValue(value.Value);
            // With no title given, the cell falls back to the translated measurement identifier. A
            // missing subtitle becomes an empty string, and the unit is always the short label of
            // the value's units.
            return row.AddCell(title.HasValue ? Translate(title.Value) : Translate(value.Identifier),
                               subtitle.HasValue ? Translate(subtitle.Value) : "",
                               valueString,
                               value.Units.GetShortLabel());
        }

        //**********************************************************************
        private void DrawVentilatoryThresholds(double yOffset)
        {
            // Same 16.5 shift as the maximal metrics block so the two section titles align.
            yOffset += 16.5;

            // Column anchors are fractions of levelWidth from the group's left edge. Labels start
            // 10 in, VT1 is centered at 39%, VT2 at 60%, and units are right-aligned 10 before
            // levelWidth.
            double levelWidth = ThirdPw * 1.2;
            double levelOuterPdfGroupX = FuncPw - FifthPw * 2;
            double levelColoredPdfGroupX = levelOuterPdfGroupX + 10;
            const double levelGroupYPadding = 10;
            double levelGroupRightMargin = levelOuterPdfGroupX + levelWidth - 10;
            double levelLabelRightMargin = levelOuterPdfGroupX + levelWidth * 0.39;
            double levelValueRightMargin = levelOuterPdfGroupX + levelWidth * 0.6;

            // The section title is centered at half of levelWidth.
            double rowMargin = levelOuterPdfGroupX + levelWidth * 0.5;
            {
                double y = yOffset - 30;

                PdfScreenPoint point;
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, TranslationID.Report_StepTest_VentilatoryThresholds_Title, VmColor, 18, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, true);

                // Outside Pdf Group
                rowMargin = levelOuterPdfGroupX;
                y = yOffset - levelGroupYPadding;
                // The outer panel is 176 high. The 22-high band drawn over its top has only its
                // top corners rounded, so it merges with the panel below.
                PdfRect levelOuterPdfGroupRect = new PdfRect(rowMargin, y, ThirdPw * 1.35, 176);
                PdfRect levelColoredPdfGroupRect = new PdfRect(rowMargin, y, ThirdPw * 1.35, 22);
                DrawRoundedRectangle(levelOuterPdfGroupRect, 10, PdfColor.FromRgb(232, 246, 255), PdfColor.FromRgb(232, 246, 255), 10, PdfRenderContext.RoundedRectangleCorners.All);
                PdfRenderContext.RoundedRectangleCorners corners = PdfRenderContext.RoundedRectangleCorners.TopLeft | PdfRenderContext.RoundedRectangleCorners.TopRight;
                DrawRoundedRectangle(levelColoredPdfGroupRect, 10, PdfColor.FromRgb(28, 152, 212), PdfColor.FromRgb(28, 152, 212), 0, corners);

                // The VT1 and VT2 headers are placed at 96.5% of yOffset, which lifts them into
                // the band. For example, a yOffset of 100 gives y 96.5.
                point = new PdfScreenPoint(levelLabelRightMargin, yOffset * 0.965);
                DrawText(point, "VT1", PdfColors.White, 18, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, true);
                point = new PdfScreenPoint(levelValueRightMargin, yOffset * 0.965);
                DrawText(point, "VT2", PdfColors.White, 18, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, true);
                double lineHeight = 22;
                double verticalMargin = 0.275;
                // Second column - value
                rowMargin = levelColoredPdfGroupX;
                // The heart rate values sit at yOffset + 22 * 1.475, about 32.45 below the shifted
                // top.
                y = yOffset + lineHeight * (1.2 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, TranslationID.Report_StepTest_VentilatoryThresholds_HeartRate_Title, PdfColors.DarkRed, 12, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);

                rowMargin = levelLabelRightMargin;
                y = yOffset + lineHeight * (1.2 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);

                // The text stays "N/A" unless the threshold exists and its heart rate is not zero.
                string vt1String = "N/A";
                if (VT1.HasValue)
                  if (!VT1.Value.IsHeartRateZero)
                    vt1String = MeasurementType.HeartRate.FormattedValue(VT1.Value.HeartRateValue);

                DrawText(point, vt1String, PdfColors.DarkRed, 30, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle, true);

                
                rowMargin = levelValueRightMargin;
                y = yOffset + lineHeight * (1.2 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);

                string vt2String = "N/A";
                if (VT2.HasValue)
                  if (!VT2.Value.IsHeartRateZero)
                    vt2String = MeasurementType.HeartRate.FormattedValue(VT2.Value.HeartRateValue);

                DrawText(point, vt2String, PdfColors.DarkRed, 30, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle, true);


                // Second column - hr unit
                rowMargin = levelGroupRightMargin;
                // The "bpm" unit label sits slightly higher than the values, at 22 * 1.225 = 26.95
                // below yOffset.
                y = yOffset + lineHeight * (0.95 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, "bpm", PdfColors.DarkRed, 12, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Top);

                //------------------------------------------------------------------
                // Second column - speed
                TranslationID intensityTitleId = TranslationID.Report_StepTest_NA;
                string unit = "N/A";
                string vt1 = "N/A";
                string vt2 = "N/A";
                if (thresholdMetrics != null)
                {
                    // The speed title is used only for a speed protocol, and every other intensity
                    // type gets the power title.
                    if (thresholdMetrics.IntensityType == ProtocolIntensityType.Speed)
                    {
                        intensityTitleId = TranslationID.Report_StepTest_VentilatoryThresholds_Speed_Title;
                    }
                    else
                    {
                        intensityTitleId = TranslationID.Report_StepTest_VentilatoryThresholds_Power_Title;
                    }

                    unit = thresholdMetrics.IntensityUnit.GetShortLabel();

                    // An intensity value is shown only when the threshold has a nonzero heart rate
                    // and the metrics carry a converter. Otherwise it stays "N/A".
                    if (VT1.HasValue)
                      if (!VT1.Value.IsHeartRateZero && thresholdMetrics != null && thresholdMetrics.Converter != null)
                        vt1 = thresholdMetrics.IntensityMeasurementType.FormattedValue(VT1.Value.IntensityValue);

                    if (VT2.HasValue)
                      if (!VT2.Value.IsHeartRateZero && thresholdMetrics != null && thresholdMetrics.Converter != null)
                        vt2 = thresholdMetrics.IntensityMeasurementType.FormattedValue(VT2.Value.IntensityValue);
                }
                // The intensity row uses a smaller margin. Its label goes at 22 * 2.75 = 60.5 and
                // its values at 22 * 2.9 = 63.8 below yOffset.
                verticalMargin = 0.2;
                rowMargin = levelColoredPdfGroupX;
                y = yOffset + lineHeight * (2.55 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, intensityTitleId, PdfColors.DarkSlateGray, 12, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);

                rowMargin = levelLabelRightMargin;
                y = yOffset + lineHeight * (2.7 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, vt1, PdfColors.DarkSlateGray, 30, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle, true);

                
                rowMargin = levelValueRightMargin;
                y = yOffset + lineHeight * (2.7 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, vt2, PdfColors.DarkSlateGray, 30, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle, true);


                rowMargin = levelGroupRightMargin;
                y = yOffset + lineHeight * (2.55 + verticalMargin);
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, unit, PdfColors.DarkSlateGray, 12, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Top);

                //------------------------------------------------------------------
                // Second column - cal
                rowMargin = levelColoredPdfGroupX;
                // The calorie row uses fixed offsets: 90.2 for the label and unit, and 92.4 for
                // the centered values.
                y = yOffset + 90.2;
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, TranslationID.Report_StepTest_VentilatoryThresholds_Calories_Title, PdfColors.Black, 12, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);

                rowMargin = levelLabelRightMargin;
                y = yOffset + 92.4;
                point = new PdfScreenPoint(rowMargin, y);

                // A calorie value that is NaN also shows "N/A". Any other value is printed rounded
                // to a whole number by the "0" format.
                string cal1 = "N/A";
                if (VT1.HasValue)
                {
                  if (!VT1.Value.IsHeartRateZero)
                  {
                    double v = VT1.Value.CalorieValue;
                    if (double.IsNaN(v))
                    {
                      cal1 = "N/A";
                    }
                    else
                    {
                      cal1 = v.ToString("0");
                    }
                  }
                }
                
                DrawText(point, cal1, PdfColors.Black, 30, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle, true);

                rowMargin = levelValueRightMargin;
                y = yOffset + 92.4;
                point = new PdfScreenPoint(rowMargin, y);
                string cal2 = "N/A";
                if (VT2.HasValue)
                {
                  if (!VT2.Value.IsHeartRateZero)
                  {
                    double v = VT2.Value.CalorieValue;
                    if (double.IsNaN(v))
                    {
                      cal2 = "N/A";
                    }
                    else
                    {
                      cal2 = v.ToString("0");
                    }
                  }
                }
                DrawText(point, cal2, PdfColors.Black, 30, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle, true);

                rowMargin = levelGroupRightMargin;
                y = yOffset + 90.2;
                point = new PdfScreenPoint(rowMargin, y);
                DrawText(point, "kcal/hr", PdfColors.Black, 12, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Top);
            }

            // The three detail lines start 115.5 points below the shifted top, under the 176-high
            // panel that began 10 points above it.
            const double infoGroupYOffset = -22 + 137.5;

            // The detail text starts at FuncPw - FifthPw * 1.9. Each following line is placed 12
            // points lower.
            rowMargin = FuncPw - FifthPw * 1.9;
            double rowDetails = yOffset + infoGroupYOffset;
            TranslationID titleID = TranslationID.Report_StepTest_VentilatoryThresholds_Detail_One;
            TranslationID valueID = TranslationID.Report_StepTest_VentilatoryThresholds_Detail_Two;
            TranslationID labelID = TranslationID.Report_StepTest_VentilatoryThresholds_Detail_Three;
            PdfColor color = PdfColor.FromRgb(54, 177, 237);
            PdfScreenPoint detail1Point = new PdfScreenPoint(rowMargin, rowDetails);
            DrawText(detail1Point, titleID, color, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle);
            detail1Point = new PdfScreenPoint(detail1Point.X, detail1Point.Y + 12);
            DrawText(detail1Point, valueID, color, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle);
            detail1Point = new PdfScreenPoint(detail1Point.X, detail1Point.Y + 12);
            DrawText(detail1Point, labelID, color, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle);
        }

        //**********************************************************************
        private void DrawVO2Scale(double yOffset)
        {
            // The bar takes 75% of FuncPw and is centered. For example, a FuncPw of 400 gives a
            // 300 bar with 50 on each side, starting at XMargin + 50.
            double barWidthPerPers = FuncPw * 0.75;
            double groupWidthRemains = FuncPw - barWidthPerPers;
            double marginWidth = groupWidthRemains / 2;
            double left = XMargin + marginWidth;

            PdfRect rect = new PdfRect(left, yOffset + 44, barWidthPerPers, scaleBarHeight);
            double y = yOffset + 44;

            // PdfScale.Draw is given the horizontal center of the bar and its top.
            double x = (rect.Left + rect.Width / 2);
            PdfScreenPoint point = new PdfScreenPoint(x, y);

            // The scale bounds are the lowest start and the highest end over all ranges. LINQ's
            // Min and Max throw on an empty sequence, so the VO2 scale must contain at least one
            // range.
            double min = vo2MaxScale.Ranges.Min(range => range.Vo2Range.X);
            double max = vo2MaxScale.Ranges.Max(range => range.Vo2Range.Y);

            const int padding = 35;
            const int gap = 10;

            // The indicator shows the current VO2max and its percent string between min and max.
            var scale = new PdfScale(rect,
                                     TranslationID.Report_StepTest_VO2Scale_Title,
                                     min,
                                     max,
                                     vo2MaxScale.Vo2Max,
                                     vo2MaxScale.Vo2MaxPercentString,
                                     padding,
                                     gap,
                                     PdfScaleStyles.RoundedCorners,
                                     PdfScaleIndicatorStyles.RoundedCorners,
                                     barMargin: 25);

            // One colored section is added per range, colored by GetColor and titled with the
            // range's translated title.
            foreach (var range in vo2MaxScale.Ranges)
                scale.Sections.Add(new PdfScaleSection(range.Vo2Range.X, range.Vo2Range.Y, GetColor(range.RangeType), range.GetTranslatedTitle()));

            scale.Draw(this, point);

            // The explanatory text starts below the bar, at three quarters of the usual scale text
            // offset.
            double textTopY = rect.Top + scaleBarHeight + scaleTextOffset * 0.75;

            // The text box starts 5 to the right of the bar and is barWidthPerPers + 15 wide. For
            // example, a 300 bar gives 315.
            DrawMultilineText(TranslationID.Report_StepTest_VO2Scale_Detail,
                              12,
                              new PdfRect(left + 5, textTopY, barWidthPerPers - 10 + 25, scaleTextHeight),
                              0,
                              0,
                              stroke: PdfColors.Gray);
        }
        //**********************************************************************
        private void DrawTrainingZones(double yOffset,
                                       double height,                                       
                                       IEnumerable<AnalysisValidationCode> validationCodes)
        {
            // Render already skips this method when there are no zones. This check keeps direct
            // calls from drawing an empty group.
            if (trainingZones.Count == 0)
            {
                return;
            }

            const int horPadding = 10;

            // The header row spans 82% of FuncPw in five equal columns. For example, a FuncPw of
            // 400 gives a 328 width, 36 margin on each side and 65.6 per column.
            double zonesWidth = FuncPw * 0.82;
            double zonesMarginWidth = (FuncPw - zonesWidth) / 2;
            double zoneOffset = zonesWidth / 5;
            double zonesTableHeight = 20.9;

            double left = XMargin;

            //..................................................................
            const double topMargin = 84.7;

            PdfRect rectBackground;

            // The background height depends only on the first zone's intensity unit. It is 209
            // with an intensity row and validation messages, 176 with an intensity row alone, and
            // 154 without an intensity row.
            if (trainingZones[0].IntensityUnit != MeasurementUnit.None)
            {
                if (validationCodes.Any())
                {
                    rectBackground = new PdfRect(left, yOffset + topMargin, FuncPw, 209);
                }
                else
                {
                    rectBackground = new PdfRect(left, yOffset + topMargin, FuncPw, 176);
                }
            }
            else
            {
                rectBackground = new PdfRect(left, yOffset + topMargin, FuncPw, 154);
            }

            DrawRoundedRectangle(rectBackground, 10, PdfColors.WhiteHalfSmoke, PdfColors.WhiteHalfSmoke, 10, PdfRenderContext.RoundedRectangleCorners.All);

            const double titleOffset = 99;

            // The group title sits at yOffset + 99, inside the background that starts at yOffset +
            // 84.7.
            double y = yOffset + titleOffset;
            PdfScreenPoint point = new PdfScreenPoint(XMargin + zoneOffset / 2 + horPadding, y);
            DrawText(point, TranslationID.Report_StepTest_TrainingZones_Title, VmColor, 14);

            //..................................................................
            const double zonesTableOffset = 41.8;//126.5-84.7

            // Exactly five header cells are always drawn, whatever the zone count. Only the first
            // cell has rounded left corners and only the last has rounded right corners, so
            // together they form one pill.
            for (int iZone = 0; iZone < 5; iZone++)
            {
                point = new PdfScreenPoint(XMargin + zonesMarginWidth + zoneOffset * iZone, yOffset + 84.7 + zonesTableOffset);
                PdfRenderContext.RoundedRectangleCorners corners = PdfRenderContext.RoundedRectangleCorners.None;

                if (iZone == 0)
                {
                    corners = PdfRenderContext.RoundedRectangleCorners.BottomLeft | PdfRenderContext.RoundedRectangleCorners.TopLeft;
                }
                else if(iZone == 4)
                {
                    corners = PdfRenderContext.RoundedRectangleCorners.BottomRight | PdfRenderContext.RoundedRectangleCorners.TopRight;
                }

                // The tuple gives the cell fill color, the zone name shown inside the cell and the
                // "Zone n" caption drawn 5 points above it.
                var zoneLabel = GetTrainingZoneLabel(iZone);
                var zoneColor = zoneLabel.Item1;
                var zoneTranslationId = zoneLabel.Item2;
                var zoneTitle = zoneLabel.Item3;

                DrawRoundedRectangle(point.X, point.Y, zoneOffset, zonesTableHeight, 10, zoneColor, PdfColors.Transparent, 0, corners);
                DrawText(new PdfScreenPoint(point.X + zoneOffset / 2, point.Y + zonesTableHeight / 2), zoneTranslationId, PdfColors.Black, 14, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle);

                DrawText(new PdfScreenPoint(point.X + zoneOffset / 2, point.Y - 5), zoneTitle, PdfColors.Gray, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Bottom);
            }

            //..................................................................
            for (int iZone = 0; iZone < trainingZones.Count; iZone++)
            {
                TrainingZone trainingZone = trainingZones[iZone];
                var forrmatter = new TrainingZoneFormatter(trainingZone);

                point = new PdfScreenPoint(XMargin + zonesMarginWidth + zoneOffset * iZone, yOffset + 84.7 + zonesTableOffset);

                // The first zone also draws the row labels at its column's left edge: heart rate,
                // calories, and intensity only when that zone has an intensity unit.
                if (iZone == 0)
                {
                    const double sideTitleOffset = 12;
                    const double sideTopAdjustment = 44d / 3;

                    DrawText(new PdfScreenPoint(point.X, point.Y + zonesTableHeight + sideTopAdjustment), TranslationID.Report_StepTest_TrainingZones_HeartRate_Title, PdfColors.Black, fontSize: sideTitleOffset);
                    DrawText(new PdfScreenPoint(point.X, point.Y + zonesTableHeight + sideTopAdjustment * 2), TranslationID.Report_StepTest_TrainingZones_Calories_Title, PdfColors.Black, fontSize: sideTitleOffset);

                    if (trainingZone.IntensityUnit != MeasurementUnit.None)
                    {
                        string title = "";
                        if (trainingZone.IntensityUnit == MeasurementUnit.Watts)
                        {
                            title = Translate(TranslationID.Report_StepTest_TrainingZones_Power_Title);
                        }
                        else
                        {
                            title = Translate(TranslationID.Report_StepTest_TrainingZones_Speed_Title);
                        }
                        // The intensity label gets the unit's short label appended in square
                        // brackets.
                        title += " [" + trainingZone.IntensityUnit.GetShortLabel() + "]";
                        DrawText(new PdfScreenPoint(point.X, point.Y + zonesTableHeight + sideTopAdjustment * 3), title, PdfColors.Black, fontSize: sideTitleOffset);
                    }
                }
                // Rows are spaced 44/3 (about 14.67) apart below the header cells. The values are
                // placed at point.X + zoneOffset, the x where the next column begins.
                const double valueOffset = 44d / 3;
                double value = point.Y + zonesTableHeight + valueOffset;
                DrawText(new PdfScreenPoint(point.X + zoneOffset, value), forrmatter.GetHrString(), VmColor);
                DrawText(new PdfScreenPoint(point.X + zoneOffset, point.Y + zonesTableHeight + valueOffset * 2), forrmatter.GetCalString(), VmColor);

                // The intensity value is drawn per zone only when that zone has an intensity unit.
                if (trainingZone.IntensityUnit != MeasurementUnit.None)
                {
                    DrawText(new PdfScreenPoint(point.X + zoneOffset, point.Y + zonesTableHeight + valueOffset * 3), forrmatter.GetIntensityString(), VmColor);
                }
            }

            //........................................
            PdfRect footerTextRect = new PdfRect(
            x: XMargin + 10,
            y: yOffset + height - 115.5,
            width: FuncPw - horPadding * 2,
            height: 38.5
            );

            // The calculation note sits 115.5 above the bottom of the group height, 10 in from
            // XMargin and FuncPw - 20 wide. LineStretch.Fill is applied across the box.
            DrawMultilineText(TranslationID.Report_StepTest_TrainingZones_Calculation_Title, 10,
                              footerTextRect,
                              0,
                              0,
                              stroke: PdfColors.Gray,
                              stretch: PdfRenderContext.LineStretch.Fill
                              );

            // Validation messages are listed only when either validator produced codes. The first
            // message goes 14 below the validation title, and each further one 10 lower.
            if (validationCodes.Any())
            {
                point = new PdfScreenPoint(XMargin + horPadding, yOffset + height - 81.84);
                DrawText(point, TranslationID.Report_StepTest_TrainingZones_Validation_Title, VmColor, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle);
                point = new PdfScreenPoint(point.X, point.Y + 14);

                int index = 0;
                foreach (var message in AnalysisValidationCodeMessage.ToMessage(validationCodes))
                {
                    index++;
                    DrawText(new PdfScreenPoint(point.X, point.Y), $"{index}. {Translate(message)}", PdfColors.Gray, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle);
                    point = new PdfScreenPoint(point.X, point.Y + 10);

                    // At most five numbered messages are drawn. The return after the fifth leaves
                    // the method, since nothing follows the loop.
                    if (index >= 5)
                        return;
                }
            }
        }

        /// <summary>
        /// Maps a column index 0 to 4 to its fill color, translated zone name and caption. Any
        /// other index gets the zone 1 values.
        /// </summary>
        public (PdfColor, TranslationID, string) GetTrainingZoneLabel(int zone)
        {
            switch (zone)
            {
                case 0: return (PdfColors.LightGray, TranslationID.Report_StepTest_TrainingZones_WarmUp_Title, "Zone 1");
                case 1: return (VmBackgroundColor, TranslationID.Report_StepTest_TrainingZones_FatBurning_Title, "Zone 2");
                case 2: return (PdfColors.PaleGreen, TranslationID.Report_StepTest_TrainingZones_Endurance_Title, "Zone 3");
                case 3: return (PdfColor.FromRgb(255, 233, 119), TranslationID.Report_StepTest_TrainingZones_Vigorous_Title, "Zone 4");
                case 4: return (PdfColor.FromRgb(255, 208, 123), TranslationID.Report_StepTest_TrainingZones_Maximal_Title, "Zone 5");
                default: return (PdfColors.LightGray, TranslationID.Report_StepTest_TrainingZones_WarmUp_Title, "Zone 1");
            }
        }

        /// <summary>
        /// Gives zone types the same fills as the five header columns, from VeryLight to Maximal.
        /// Any other type gets LightGray.
        /// </summary>
        public static PdfColor GetTrainingZoneColor(TrainingZoneTypes type)
        {
            switch (type)
            {
                case TrainingZoneTypes.VeryLight: return PdfColors.LightGray;
                case TrainingZoneTypes.Light: return VmBackgroundColor;
                case TrainingZoneTypes.Moderate: return PdfColors.PaleGreen;
                case TrainingZoneTypes.Vigorous: return PdfColor.FromRgb(255,233,119);
                case TrainingZoneTypes.Maximal: return PdfColor.FromRgb(255, 208, 123);
            }
            return PdfColors.LightGray;
        }

        /// <summary>
        /// Maps the five named VO2 ranges to their scale colors. Any other range type falls through
        /// to VmScaleBestColor.
        /// </summary>
        public static PdfColor GetColor(Vo2MaxScaleRangeType type)
        {
            switch (type)
            {
                case Vo2MaxScaleRangeType.VeryPoor: return VmScaleVeryBadColor;
                case Vo2MaxScaleRangeType.Poor:     return VmScaleBadColor;
                case Vo2MaxScaleRangeType.Fair:     return VmScaleFairColor;
                case Vo2MaxScaleRangeType.Good:     return VmScaleOkColor;
                case Vo2MaxScaleRangeType.Excellent:return VmScaleGoodColor;
            }

            return VmScaleBestColor;
        }
    }
    #endregion
}
