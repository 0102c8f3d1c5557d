/*
 * Lays out one PDF page of resting metabolic rate results in two columns over a shared page frame
 * drawn by the base class. Render draws the left column top-down: the REE figure, the metabolism
 * scale, then either the fuel-source plot with heart rate, HRV and weight figures (when CO2 data
 * exists) or heart rate and HRV scales. It then resets to the same top y for the right column:
 * caloric-balance text, weight-loss rows and the burn-versus-intake bar chart, which is sized to
 * end above the tables at the page bottom. Most helpers take a start y and hand back an end y
 * through an out parameter, which Render feeds into the next step. Raw numbers in metrics drive
 * layout choices, and formattedMetrics supplies the display strings.
 */
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Data;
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
using System;
using System.Collections.Generic;
using static CYMENIA.Common.Reporting.Reports.PdfPages.PdfPageBase;

namespace CYMENIA.Common.Reporting.Reports.RmrReport
{
    public class PdfPageRmr : PdfPageBase
    {
        /// <summary>
        /// Raw RMR figures; used for branching, proportions and value checks.
        /// </summary>
        private readonly RmrMetrics metrics;
        /// <summary>
        /// Display strings built once from the same metrics in the constructor, so numbers and text
        /// always come from the same object.
        /// </summary>
        private readonly RmrMetricsFormatter formattedMetrics;
        /// <summary>
        /// Plot drawn as the fuel-source chart; only rendered when both carbohydrate and fat
        /// percentages are non-zero.
        /// </summary>
        private readonly IPdfPlot fuelSourcesPlot;

        /// <summary>
        /// Fill and border for both stacked burn boxes (activity and rest); the fill is orange with
        /// alpha 127, so it is lighter than the border.
        /// </summary>
        public static readonly PdfColor CaloricBurnFillColor = PdfColor.FromAColor(127, PdfColors.Orange);
        public static readonly PdfColor CaloricBurnBorderColor = PdfColors.Orange;

        /// <summary>
        /// Fill and border for the goal-intake box in the caloric-balance chart.
        /// </summary>
        public static readonly PdfColor CaloricIngestionFillColor = VmHalfColor;
        public static readonly PdfColor CaloricIngestionBorderColor = VmColor;

        /// <summary>
        /// Colours for the thin base strip drawn under both bars.
        /// </summary>
        public static readonly PdfColor CaloricBaseFillColor = PdfColors.DarkGray;
        public static readonly PdfColor CaloricBaseBorderColor = PdfColors.DarkSlateGray;

        /// <summary>
        /// Gap below an 18-point section header; DrawFuelSources uses it minus 10.5, i.e. 19.5.
        /// </summary>
        private const double BigHeaderToContentSpacer = 30.0;

        public PdfPageRmr(
            ReportSettings settings,
            IMeasurementSession session,
            MeasurementDataSet averagedData,
            MeasurementDataSet rawData,
            ProtocolActualData protocolData,
            RmrMetrics metrics,
            IPdfPlot fuelSourcesPlot)
            : base(settings, session, averagedData, rawData, protocolData)
        {
            this.metrics = metrics;
            // Built here rather than per call so every Draw helper reads the same formatted
            // strings.
            this.formattedMetrics = new RmrMetricsFormatter(metrics);
            this.fuelSourcesPlot = fuelSourcesPlot;
        }

        public override void Render(IPdfDocument document)
        {
            // The base class draws first so the page frame exists before the RMR content is placed
            // on it.
            base.Render(document);
            // Both columns start 66.5 points below the top margin; yStart keeps this so the right
            // column can restart there.
            double yOffset = YMargin + 50.0 + 16.5;
            double yStart = yOffset;

            // Form columns.
            double x1 = XMargin + FifthPw;
            // x2, x3 and x5 sit at half, one and a half and three and a half fifths of the page
            // width; they position the title and footer text.
            double x2 = XMargin + FifthPw * 0.5;
            double x3 = XMargin + FifthPw * 1.5;
            double x5 = XMargin + FifthPw * 3.5;

            // Scales the 22-point base gap, giving 6.6 points per gap between left-column blocks.
            double distribution2_5FactorCol1 = 0.3;

            DrawTitle(TranslationID.Report_RMR_Title, x1, x5);

            // Each Draw helper overwrites yOffset with its own end y, so the following gap is
            // added below the block just drawn.
            DrawRmrValue(yOffset, out yOffset);
            yOffset += 11.0;

            DrawMetabolismScale(yOffset, out yOffset);
            yOffset += 22.0 * distribution2_5FactorCol1;

            // With CO2 data the left column shows the fuel-source chart and compact figures;
            // without it, full HR and HRV scales replace them.
            if (metrics.HasCo2Data)
            {
                yOffset += 22.0 * distribution2_5FactorCol1;
                DrawFuelSources(yOffset, out yOffset);
                // Double gap of 13.2 points before the figure row.
                yOffset += 22.0 * distribution2_5FactorCol1 * 2;

                double yOffsetCol2 = yOffset;
                // The heart-rate block is 18 + 30 + 18 = 66 points tall, so the weight figure
                // starts directly below it in the same column.
                double yOffsetCol3 = yOffset + 66;

                // Now need to draw heart rate metric.
                DrawHeartRateMetric(yOffsetCol2, out yOffset);

                // Now need to draw hrv metric.
                DrawHeartRateVariabilityMetric(yOffsetCol2, out yOffset);

                // Now need to draw weight metric.
                DrawWeightMetric(yOffsetCol3, out yOffset);
            }
            else
            {
                // Without CO2 data both scales stack vertically, each followed by a 6.6-point gap;
                // either scale returns its start y unchanged when its value is zero, so no space
                // is used.
                DrawHeartRateScale(yOffset, out yOffset);
                yOffset += 22.0 * distribution2_5FactorCol1;
                DrawHrvScale(yOffset, out yOffset);
                yOffset += 22.0 * distribution2_5FactorCol1;
            }

            // The left column's end y is discarded; the right column is laid out from the same
            // top.
            yOffset = yStart;
            DrawWeightLossCells(yOffset, out yOffset);
            // 44 points of space between the weight-loss rows and the caloric-balance chart.
            yOffset += 44.0;

            // The first info table sits directly above the second table and the footer; yTopTable
            // is its top edge and also the bottom edge of the averaged-metrics row.
            double yBottomTable = PageHeight - YMargin - table2Height - footerHeight;
            double yTopTable = yBottomTable - TableHeight;

            double yBottomTableAbs = PageHeight - YMargin - footerHeight;
            // The chart height ends 44 points above the table, leaving room for the 11-point
            // averaged-metrics row drawn just above yTopTable.
            DrawCaloricBalance(yOffset, yTopTable - yOffset - 44.0);
            DrawAverageMetrics(yTopTable);

            // The table's end y is not needed because the remaining positions come from the page
            // height.
            DrawInfoTable(yTopTable, out double _);
            DrawInfoTable2(yBottomTable);
            DrawFooter(yBottomTableAbs, x2, x3, x5);
            CleanUp();
        }

        /// <summary>
        /// Draws the REE header, the large REE number, its unit and a grey explanatory paragraph;
        /// yEnd is the value DrawMultilineText returns for that paragraph.
        /// </summary>
        private void DrawRmrValue(double yOffset, out double yEnd)
        {
            double tX = XMargin + FifthPw;
            PdfScreenPoint pt = new PdfScreenPoint(tX, yOffset);
            DrawText(pt, TranslationID.Report_RMR_REE_Title, VmColor, 18);

            // Steps of 30, 25 and 20 points leave room for the 18-, 30- and 14-point text above
            // each step.
            yOffset += 30;
            pt = new PdfScreenPoint(tX, yOffset);
            DrawText(pt, formattedMetrics.ReeString, VmColor, 30);

            yOffset += 25;
            pt = new PdfScreenPoint(tX, yOffset);
            DrawText(pt, "kcal/day", VmColor, 14, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);

            yOffset += 20;
            double x = XMargin + 10;
            // Text box spans two fifths of the page width, inset by 10 points on each side.
            double width = FifthPw * 2 - 20;
            yEnd = DrawMultilineText(TranslationID.Report_RMR_REE_Details, 12, new PdfRect(x, yOffset, width, scaleTextHeight), 0, 0, false, PdfColors.Gray);
        }

        /// <summary>
        /// Draws the metabolism scale with REE relative to the population value, then the grey
        /// details text beneath; the returned text value becomes the end y.
        /// </summary>
        private void DrawMetabolismScale(double yStart, out double yEnd)
        {
            double x = XMargin + 10;
            double width = FifthPw * 2 - 20;
            PdfRect rect = new PdfRect(x, yStart, width, scaleBarHeight);
            // Range 0.7 to 1.3 matches the three sections exactly; a ratio of 1.05, for example,
            // falls in the 0.9 to 1.1 Normal section.
            new PdfScale(rect, TranslationID.Report_RMR_YourMetabolism_Title, 0.7, 1.3, metrics.ReeVsPopulation, formattedMetrics.ReeVsPopulationString, 35, 12, PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles.RoundedCorners, 25)
            {
                Sections =
                {
                    new PdfScaleSection(0.7, 0.9,  VmScaleOkColor,    TranslationID.Report_RMR_YourMetabolism_Slow),
                    new PdfScaleSection(0.9, 1.1,  VmScaleGoodColor,  TranslationID.Report_RMR_YourMetabolism_Normal),
                    new PdfScaleSection(1.1, 1.3,  VmScaleBestColor,  TranslationID.Report_RMR_YourMetabolism_Fast),
                }
            }.Draw(this);

            // Details text starts below the bar plus the shared text offset, whatever the scale
            // drew.
            double yBottom = rect.Top + scaleBarHeight + scaleTextOffset;
            double height = DrawMultilineText(TranslationID.Report_RMR_YourMetabolism_Details, 12, new PdfRect(x, yBottom, width, scaleTextHeight), 0, 0, false, PdfColors.Gray);

            yEnd = height;
        }

        /// <summary>
        /// Resting heart rate scale for the layout without CO2 data; a zero rate draws nothing and
        /// returns yStart.
        /// </summary>
        private void DrawHeartRateScale(double yStart, out double yEnd)
        {
            if (System.Math.Abs(metrics.RestingHr) < double.Epsilon)
            {
                yEnd = yStart;
                return;
            }

            double x = XMargin + 10;
            double width = FifthPw * 2 - 20;
            PdfRect rect = new PdfRect(x, yStart, width, scaleBarHeight);
            // Uses RestingHrString, which is empty without heart-rate data; scale runs 40 to 90
            // bpm, split at 50 and 80.
            new PdfScale(rect, TranslationID.Report_RMR_YourRestingHeartRate_Title, 40, 90, metrics.RestingHr, RestingHrString, 35, 12, PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles.RoundedCorners, 25)
            {
                Sections =
                {
                    new PdfScaleSection(40, 50,  VmScaleBestColor,    TranslationID.Report_RMR_YourRestingHeartRate_Ideal),
                    new PdfScaleSection(50, 80,  VmScaleGoodColor,    TranslationID.Report_RMR_YourRestingHeartRate_Normal),
                    new PdfScaleSection(80, 90,  VmScaleOkColor,      TranslationID.Report_RMR_YourRestingHeartRate_Fast),
                }
            }.Draw(this);

            double yBottom = rect.Top + scaleBarHeight + scaleTextOffset;
            double height = DrawMultilineText(TranslationID.Report_RMR_YourRestingHeartRate_Details, 12, new PdfRect(x, yBottom, width, scaleTextHeight), 0, 0, false, PdfColors.Gray);

            yEnd = height;
        }

        /// <summary>
        /// HRV scale for the layout without CO2 data; zero HRV draws nothing and returns yStart.
        /// </summary>
        private void DrawHrvScale(double yStart, out double yEnd)
        {
            if (System.Math.Abs(metrics.HRV) < double.Epsilon)
            {
                yEnd = yStart;
                return;
            }

            double x = XMargin + 10;
            double width = FifthPw * 2 - 20;
            PdfRect rect = new PdfRect(x, yStart, width, scaleBarHeight);
            // The 0 to 100 range is split into three sections of the same colour, with a label
            // only on the middle 5 to 95 band.
            new PdfScale(rect, TranslationID.Report_RMR_YourHeartRateVariability_Title, 0, 100, metrics.HRV, formattedMetrics.HRVString, 35, 12, PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles.RoundedCorners, 25)
            {
                Sections =
                {
                    new PdfScaleSection(0, 5,  VmScaleGoodColor,      TranslationID.None),
                    new PdfScaleSection(5, 95,  VmScaleGoodColor,      TranslationID.Report_RMR_YourHeartRateVariability_Compare),
                    new PdfScaleSection(95, 100,  VmScaleGoodColor,      TranslationID.None)
                }
            }.Draw(this);

            double yBottom = rect.Top + scaleBarHeight + scaleTextOffset;
            double height = DrawMultilineText(TranslationID.Report_RMR_YourHeartRateVariability_Detail, 12, new PdfRect(x, yBottom, width, scaleTextHeight), 0, 0, false, PdfColors.Gray);

            yEnd = height;
        }

        /// <summary>
        /// Maps a BMI region to a scale colour: healthy gets the best colour, under- and overweight
        /// share the next, obese and morbidly obese the lower two; any other value gets black.
        /// </summary>
        private PdfColor GetColorFromBmiRegionType(BmiRegionTypes type)
        {
            switch (type)
            {
                case BmiRegionTypes.HealthyWeight: return VmScaleBestColor;
                case BmiRegionTypes.Underweight:
                case BmiRegionTypes.Overweight: return VmScaleGoodColor;
                case BmiRegionTypes.Obese: return VmScaleOkColor;
                case BmiRegionTypes.MorbidlyObese: return VmScaleBadColor;
                default: return PdfColors.Black;
            }
        }

        /// <summary>
        /// BMI scale built from the regions in metrics.BmiScale, one section per region coloured
        /// and labelled by its type.
        /// </summary>
        private void DrawBodyMassIndexScale(double yStart, out double yEnd)
        {
            double x = XMargin + 10;
            double width = FifthPw * 2 - 20;
            PdfRect rect = new PdfRect(x, yStart, width, scaleBarHeight);

            PdfScale scale;

            // With no BmiScale a placeholder 0 to 100 scale is drawn with value 0 and an empty
            // value string.
            if (metrics.BmiScale == null)
            {
                scale = new PdfScale(rect, TranslationID.Report_RMR_YourBMI_Title, 0, 100, 0, string.Empty, 35, 12, PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles.RoundedCorners, 25);
                scale.Sections.Add(new PdfScaleSection(0, 50, VmScaleOkColor, TranslationID.None));
                scale.Sections.Add(new PdfScaleSection(5, 100, VmScaleOkColor, TranslationID.None));
            }
            else
            {
                BmiScale bmiScale = metrics.BmiScale;
                // Scale bounds and indicator come from BmiScale itself, while the text comes from
                // the formatter.
                scale = new PdfScale(rect, TranslationID.Report_RMR_YourBMI_Title, bmiScale.Min, bmiScale.Max, bmiScale.ScaleValue, formattedMetrics.BmiString, 35, 12, PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles.RoundedCorners, 25);

                foreach (BmiRegion region in metrics.BmiScale.Regions)
                {
                    scale.Sections.Add(new PdfScaleSection(region.Min, region.Max, GetColorFromBmiRegionType(region.RegionType), Translate(region.RegionType)));
                }
            }

            scale.Draw(this);

            double yBottom = rect.Top + scaleBarHeight + scaleTextOffset;
            double height = DrawMultilineText(TranslationID.Report_RMR_YourBMI_Details, 12, new PdfRect(x, yBottom, width, scaleTextHeight), 0, 0, false, PdfColors.Gray);

            yEnd = height;
        }

        /// <summary>
        /// Any type not listed, including HealthyWeight, maps to the healthy label.
        /// </summary>
        private TranslationID Translate(BmiRegionTypes type)
        {
            switch (type)
            {
                case BmiRegionTypes.Underweight: return TranslationID.Report_RMR_YourBMI_Underweight;
                case BmiRegionTypes.Overweight: return TranslationID.Report_RMR_YourBMI_Overweight;
                case BmiRegionTypes.Obese: return TranslationID.Report_RMR_YourBMI_Obese;
                case BmiRegionTypes.MorbidlyObese: return TranslationID.Report_RMR_YourBMI_Morbidly;
                default: return TranslationID.Report_RMR_YourBMI_Healthy;
            }
        }

        /// <summary>
        /// Extra and any unlisted level both map to the extra-activity label.
        /// </summary>
        private TranslationID Translate(RmrActivityLevels type)
        {
            switch (type)
            {
                case RmrActivityLevels.Sedentary: return TranslationID.Report_RMR_TechnicalDetails_Sedentary;
                case RmrActivityLevels.Light: return TranslationID.Report_RMR_TechnicalDetails_Light;
                case RmrActivityLevels.Moderate: return TranslationID.Report_RMR_TechnicalDetails_Moderate;
                case RmrActivityLevels.Very: return TranslationID.Report_RMR_TechnicalDetails_Very;

                default:
                case RmrActivityLevels.Extra: return TranslationID.Report_RMR_TechnicalDetails_Extra;
            }
        }

        /// <summary>
        /// Draws the fuel-source title, the pie plot and a details line; if either carbohydrate or
        /// fat percentage is zero nothing is drawn and yStart is returned.
        /// </summary>
        private void DrawFuelSources(double yStart, out double yEnd)
        {
            if (MathUtil.IsDoubleZero(metrics.AvgChoPercentage) || MathUtil.IsDoubleZero(metrics.AvgFatPercentage))
            {
                yEnd = yStart;
                return;
            }

            // Draw title
            double tX = XMargin + FifthPw;
            PdfScreenPoint pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, TranslationID.Report_RMR_FuelSources_Title, VmColor, 18);

            yStart += BigHeaderToContentSpacer - 10.5;

            // Draw pie chart.
            double x = XMargin + 10;
            double width = FifthPw * 2 - 20;
            // The plot area is 2.25 bar heights tall, with the same width and inset as the scales.
            PdfRect rect = new PdfRect(x, yStart, width, scaleBarHeight * 2.25);
            DrawGraph(rect.TopLeft, rect.Width, rect.Height, fuelSourcesPlot);

            // Each figure is REE times the percentage divided by 100, truncated to int and floored
            // at 0; REE 1800 with 40 % fat gives 720.
            int gramsFats = System.Math.Max(0, (int)(metrics.Ree * metrics.AvgFatPercentage * 0.01));
            int gramsCarbs = System.Math.Max(0, (int)(metrics.Ree * metrics.AvgChoPercentage * 0.01));
            // The fats value fills the first placeholder and the carbs value the second.
            string detailsText = Translate(TranslationID.Report_RMR_FuelSources_Detail, gramsFats, gramsCarbs);

            // Only half the usual text offset is used below the plot.
            double yBottom = rect.Top + rect.Height + scaleTextOffset / 2;
            double height = DrawMultilineText(detailsText, 12, new PdfRect(x, yBottom, width, scaleTextHeight), 0, 0, false, PdfColors.Gray);

            yEnd = height;
        }

        /// <summary>
        /// Compact resting heart-rate figure in the first half-fifth column: title, large value and
        /// a grey category label, 66 points tall in total.
        /// </summary>
        private void DrawHeartRateMetric(double yStart, out double yEnd)
        {
            double tX = XMargin + FifthPw / 2;
            PdfScreenPoint pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, TranslationID.Report_RMR_YourRestingHeartRate_Title, PdfColors.Black, 12);

            yStart += 18;
            pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, formattedMetrics.RestingHrString, VmColor, 30);

            yStart += 30;
            TranslationID label = TranslationID.None;
            // Ranges are 40 to 50 ideal, above 50 to 80 normal and above 80 fast; 65 gives Normal,
            // while anything below 40 keeps TranslationID.None.
            if (metrics.RestingHr >= 40 && metrics.RestingHr <= 50)
            {
                label = TranslationID.Report_RMR_YourRestingHeartRate_Ideal;
            }
            else if (metrics.RestingHr > 50 && metrics.RestingHr <= 80)
            {
                label = TranslationID.Report_RMR_YourRestingHeartRate_Normal;
            }
            else if (metrics.RestingHr > 80)
            {
                label = TranslationID.Report_RMR_YourRestingHeartRate_Fast;
            }

            pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, label, PdfColors.Gray, 10);

            yStart += 18;
            yEnd = yStart;
        }

        /// <summary>
        /// HRV figure placed one fifth to the right of the heart-rate figure at the same y; its
        /// label is a fixed rating text rather than a category.
        /// </summary>
        private void DrawHeartRateVariabilityMetric(double yStart, out double yEnd)
        {
            double tX = XMargin + FifthPw + FifthPw / 2;
            PdfScreenPoint pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, TranslationID.Report_RMR_YourHeartRateVariability_Title, PdfColors.Black, 12);

            yStart += 18;
            pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, formattedMetrics.HRVString, VmColor, 30);

            yStart += 30;
            pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, TranslationID.Report_RMR_YourHeartRateVariability_Rating, PdfColors.Gray, 10);

            yStart += 18;
            yEnd = yStart;
        }

        /// <summary>
        /// Weight figure under the heart-rate figure; a zero session weight draws nothing and
        /// returns yStart.
        /// </summary>
        private void DrawWeightMetric(double yStart, out double yEnd)
        {
            if (MathUtil.IsDoubleZero(Session.AthleteWeight))
            {
                yEnd = yStart;
                return;
            }
   
            double tX = XMargin + FifthPw / 2;
            PdfScreenPoint pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, TranslationID.Report_RMR_YourWeight_Title, PdfColors.Black, 12);

            yStart += 18;
            pt = new PdfScreenPoint(tX, yStart);
            // The raw session weight is shown through default interpolation, with no rounding
            // applied here.
            DrawText(pt, $"{Session.AthleteWeight}", VmColor, 30);

            yStart += 30;
            pt = new PdfScreenPoint(tX, yStart);
            // A null unit string is replaced by an empty one so DrawText always gets a string.
            DrawText(pt, WeightUnitHelper.ToShortString(Session.AthleteWeightUnit, Session.AthleteWeight) ?? "", PdfColors.Gray, 10);

            yStart += 18;
            yEnd = yStart;
        }

        /// <summary>
        /// Compact BMI figure in the second column; it reads metrics.BmiScale.Regions directly, so
        /// BmiScale must not be null here, unlike in DrawBodyMassIndexScale.
        /// </summary>
        private void DrawBMIMetric(double yStart, out double yEnd)
        {
            double tX = XMargin + FifthPw + FifthPw / 2;
            PdfScreenPoint pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, TranslationID.Report_RMR_YourBMI_Title, PdfColors.Black, 12);

            yStart += 18;
            pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, formattedMetrics.BmiString, VmColor, 30);

            yStart += 30;
            TranslationID label = TranslationID.None;
            // Region bounds are inclusive and the loop does not stop, so when the BMI lies on a
            // shared boundary the last matching region's label wins; no match leaves None.
            foreach (BmiRegion region in metrics.BmiScale.Regions)
            {
                if (metrics.Bmi >= region.Min && metrics.Bmi <= region.Max)
                {
                    label = Translate(region.RegionType);
                }
            }

            pt = new PdfScreenPoint(tX, yStart);
            DrawText(pt, label, PdfColors.Gray, 10);

            yStart += 18;
            yEnd = yStart;
        }

        /// <summary>
        /// Empty when there is no heart-rate data or the rate is exactly zero, otherwise the rate
        /// rounded to a whole number.
        /// </summary>
        string RestingHrString => metrics.HasHrData == false || metrics.RestingHr == 0.0 ? String.Empty : Math.Round(metrics.RestingHr).ToString();
        string GoalWeightString => metrics.GoalWeight.ToString();
        string WeightLossGoalString => metrics.WeightLossGoal.ToString();
        /// <summary>
        /// Two steps: the activity enum becomes a TranslationID, which is then translated to the
        /// displayed text.
        /// </summary>
        string ActivityLevelString => Translate(Translate(metrics.ActivityLevelEnum)).ToString();
        string WeeksToReachGoalWeightString => metrics.WeeksToReachGoalWeight.ToString();
        string WeightLossGoalCaloriesString => metrics.WeightLossGoalCalories.ToString();

        /// <summary>
        /// One weight-loss row: grey translated header and black value, both 14-point, on a
        /// transparent background.
        /// </summary>
        void DrawWeightLotssCell(PdfRect rect, TranslationID header, string value)
        {
            DrawDataCellInline(rect, PdfColors.Transparent, Translate(header).ToString(), PdfColors.Gray, 14, value, PdfColors.Black, 14);
        }

        /// <summary>
        /// Draws the caloric-balance title, the goal description and five label/value rows in the
        /// right column; yEnd is the bottom of the last row.
        /// </summary>
        private void DrawWeightLossCells(double yOffset, out double yEnd)
        {
            int extraWidth = 0;

            // Rows start 2.75 fifths across and are 1.8 fifths wide; with extraWidth at 0 neither
            // adjustment changes anything.
            double x = XMargin + FifthPw * 2.75 + extraWidth;
            double width = FifthPw * 1.8 - extraWidth * 2;
            double rowHeight = PdfRenderContext.ThreeQuartersRowHeight;

            // Draw title to the right of title.
            var x2 = XMargin + FifthPw * 3.5;
            PdfScreenPoint pt = new PdfScreenPoint(x2, yOffset);
            DrawText(pt, TranslationID.Report_RMR_CaloricBalance_Title, VmColor, 18);

            yOffset += BigHeaderToContentSpacer;

            // A negative border widens the description box: it starts 25 points left of the rows
            // and is 50 points wider.
            int border = -25;

            // The value returned for the description plus 11 points becomes the top of the first
            // row.
            yOffset = 11.0 + DrawMultilineText(WeightLossDescription, 14, new PdfRect(x + border, yOffset, width - border * 2, scaleTextHeight), 0, 0, false, PdfColors.Black);
            // Each row is one three-quarter row height tall and starts where the previous one
            // ended.
            PdfRect rect = PdfRect.Create(x, yOffset, x + width, yOffset + rowHeight);
            DrawWeightLotssCell(rect, TranslationID.Report_RMR_CaloricBalance_Weight_Title, AthleteWeightAndUnitsString());

            yOffset += rowHeight;
            rect = PdfRect.Create(x, yOffset, x + width, yOffset + rowHeight);
            DrawWeightLotssCell(rect, TranslationID.Report_RMR_CaloricBalance_GoalWeight_Title, GoalWeightString);

            yOffset += rowHeight;
            rect = PdfRect.Create(x, yOffset, x + width, yOffset + rowHeight);
            DrawWeightLotssCell(rect, TranslationID.Report_RMR_CaloricBalance_Weeks_Title, WeeksToReachGoalWeightString);

            yOffset += rowHeight;
            rect = PdfRect.Create(x, yOffset, x + width, yOffset + rowHeight);
            DrawWeightLotssCell(rect, TranslationID.Report_RMR_CaloricBalance_WeeklyGoal_Title, WeightLossGoalString);

            yOffset += rowHeight;
            rect = PdfRect.Create(x, yOffset, x + width, yOffset + rowHeight);
            DrawWeightLotssCell(rect, TranslationID.Report_RMR_CaloricBalance_ActivityLevel_Title, ActivityLevelString);

            yEnd = rect.Bottom;
        }

        /// <summary>
        /// Description text for the goal: maintaining weight quotes the TDEE, and every other goal
        /// quotes the daily deficit, goal weight and weeks needed.
        /// </summary>
        private string WeightLossDescription
        {
            get
            {
                switch (metrics.WeightLossGoalEnum)
                {
                    case RmrWeightLossGoals.MaintainWeight:
                        return Translate(TranslationID.Report_RMR_CaloricBalance_MaintainWeight, metrics.Tdee);
                    default:
                        return Translate(TranslationID.Report_RMR_CaloricBalance_Other, metrics.WeightLossCaloricDeficit, metrics.GoalWeight, metrics.WeeksToReachGoalWeight);
                }
            }
        }

        /// <summary>
        /// Draws the burn-versus-intake chart within the given height: a stacked burn bar (activity
        /// over rest) with labels to its left, a goal-intake bar to its right with notes beside it,
        /// and a thin base strip under both.
        /// </summary>
        private void DrawCaloricBalance(double yOffset, double height)
        {
            double yStart = yOffset;

            double x = XMargin + FifthPw * 2 + 5;
            // Width is a quarter of the three-fifths area minus 15; columns are label text, burn
            // bar, intake bar shifted 5 points, then side notes.
            double width = (FifthPw * 3 - 10 - 5) / 4; // divide by four to make it look as three because of the shifted ingestion box
            double spacerSmall = 11;
            // The four header steps add up to 14.67 + 14.67 + 11 + 27.5, about 67.8 points, before
            // the bars begin.
            double spacerMedium = 14.66666666666666;
            double spacerLarge = 27.50;

            double yStart1 = yOffset;
            // Burn headers are centred on the burn bar, one and a half widths from x.
            double xStart1 = x + width + width / 2;

            DrawText(new PdfScreenPoint(xStart1, yOffset), TranslationID.Report_RMR_CaloricBalance_YouBurn_Title, PdfColors.Orange, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerMedium;
            DrawText(new PdfScreenPoint(xStart1, yOffset), Translate(TranslationID.Report_RMR_CaloricBalance_Calories_Title, formattedMetrics.TdeeString), PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerMedium;
            DrawText(new PdfScreenPoint(xStart1, yOffset), TranslationID.Report_RMR_CaloricBalance_TotalDailyEnergy_Title, PdfColors.Gray, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerSmall;
            DrawText(new PdfScreenPoint(xStart1, yOffset), TranslationID.Report_RMR_CaloricBalance_Expenditure_Title, PdfColors.Gray, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerLarge;

            // Bars fill what is left after 22 points for the base strip and the header block; a
            // height of 300 gives about 300 - 22 - 67.8 = 210.2.
            double barHeight = height - 19 - 3 - (yOffset - yStart);

            double aeeHeight;
            double reeHeight;
            double ingestionHeight;

            // With zero TDEE the ratios cannot be computed, so fixed shares are used: a third for
            // activity, two thirds for rest and full height for intake.
            if (System.Math.Abs(metrics.Tdee) < double.Epsilon)
            {
                aeeHeight = barHeight * 0.33;
                reeHeight = barHeight * 0.66;
                ingestionHeight = barHeight;
            }
            else
            {
                // Heights are proportional to TDEE; with TDEE 2500, AEE 700, REE 1800 and a
                // 200-point bar, AEE gets 56 and REE 144, which fill the bar together.
                aeeHeight = barHeight * metrics.Aee / metrics.Tdee;
                reeHeight = barHeight * metrics.Ree / metrics.Tdee;
                ingestionHeight = barHeight * metrics.WeightLossGoalCalories / metrics.Tdee;
            }
            
            // Each box is at least 25 points tall so its two text lines fit; burn boxes are capped
            // 25 below the bar height, intake at the full height. Max comes last, so 25 wins if
            // the bar is under 50 points.
            aeeHeight = System.Math.Max(System.Math.Min(barHeight - 25, aeeHeight), 25);
            reeHeight = System.Math.Max(System.Math.Min(barHeight - 25, reeHeight), 25);
            ingestionHeight = System.Math.Max(System.Math.Min(barHeight, ingestionHeight), 25);

            // Activity sits on top and rest directly below it; after clamping the two may no
            // longer add up to barHeight exactly.
            double barStart = yOffset;
            double reeStart = yOffset + aeeHeight;
            // The intake box is bottom-aligned with the bar area, so an intake of 160 in a
            // 200-point bar starts 40 points below the top.
            double ingestiocStart = yOffset + barHeight - ingestionHeight;

            const double offsetFromTop = 2;

            DrawRectangle(new PdfRect(x + width, yOffset, width, aeeHeight), CaloricBurnFillColor, CaloricBurnBorderColor, 1.0);
            DrawText(new PdfScreenPoint(x + width * 1.5, yOffset + offsetFromTop), formattedMetrics.AeeString, PdfColors.Black, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            DrawText(new PdfScreenPoint(x + width * 1.5, yOffset + offsetFromTop + 12), "kcal/day", PdfColors.Black, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);

            DrawRectangle(new PdfRect(x + width, reeStart, width, reeHeight), CaloricBurnFillColor, CaloricBurnBorderColor, 1.0);
            DrawText(new PdfScreenPoint(x + width * 1.5, yOffset + aeeHeight + offsetFromTop), formattedMetrics.ReeString, PdfColors.Black, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            DrawText(new PdfScreenPoint(x + width * 1.5, yOffset + aeeHeight + offsetFromTop + 12), "kcal/day", PdfColors.Black, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);

            DrawText(new PdfScreenPoint(x + width - 4, barStart + aeeHeight / 2 - 6), TranslationID.Report_RMR_CaloricBalance_EnergyYouExert_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle, false);
            DrawText(new PdfScreenPoint(x + width - 4, barStart + aeeHeight / 2 + 6), TranslationID.Report_RMR_CaloricBalance_StayingActive_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle, false);

            DrawText(new PdfScreenPoint(x + width - 4, reeStart + reeHeight / 2 - 6), TranslationID.Report_RMR_CaloricBalance_EnergyUsed_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle, false);
            DrawText(new PdfScreenPoint(x + width - 4, reeStart + reeHeight / 2 + 6), TranslationID.Report_RMR_CaloricBalance_BodyAtRest_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle, false);

            // Reset yOffset.
            yOffset = yStart;

            // Draw second
            double x2Offset = x + width * 2.5 + 5;

            // Intake headers are centred on the intake bar and start at the same top y as the burn
            // headers.
            DrawText(new PdfScreenPoint(x2Offset, yOffset), TranslationID.Report_RMR_CaloricBalance_GoalIngestion_Title, VmColor, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerMedium;
            DrawText(new PdfScreenPoint(x2Offset, yOffset), Translate(TranslationID.Report_RMR_CaloricBalance_Calories_Title, WeightLossGoalCaloriesString), PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerMedium;
            DrawText(new PdfScreenPoint(x2Offset, yOffset), TranslationID.Report_RMR_CaloricBalance_DailyCaloricIntake_Title, PdfColors.Gray, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            yOffset += spacerSmall;
            yOffset += spacerLarge;

            DrawRectangle(new PdfRect(x + width * 2 + 5, ingestiocStart, width, ingestionHeight), CaloricIngestionFillColor, CaloricIngestionBorderColor, 1.0);
            DrawText(new PdfScreenPoint(x + width * 2.5 + 5, ingestiocStart + offsetFromTop), WeightLossGoalCaloriesString, PdfColors.Black, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            DrawText(new PdfScreenPoint(x + width * 2.5 + 5, ingestiocStart + offsetFromTop + 12), "kcal/day", PdfColors.Black, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top, false);
            // Three note lines are placed 10 points right of the intake bar, centred on its middle
            // at 12-point steps.
            DrawText(new PdfScreenPoint(x + width * 3 + 5 + 5, ingestiocStart + ingestionHeight / 2 - 12), TranslationID.Report_RMR_CaloricBalance_YouMustConsistently_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, false);
            DrawText(new PdfScreenPoint(x + width * 3 + 5 + 5, ingestiocStart + ingestionHeight / 2), TranslationID.Report_RMR_CaloricBalance_EatLessThanYouBurn_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, false);
            DrawText(new PdfScreenPoint(x + width * 3 + 5 + 5, ingestiocStart + ingestionHeight / 2 + 12), TranslationID.Report_RMR_CaloricBalance_ToLoseWeight_Title, PdfColors.Gray, 10, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Middle, false);

            // Draw bottom rectangle.
            yOffset = yStart + height - 22;
            // The bars end at yStart + height - 22, so this 5-point strip sits 5 points below them
            // and spans both bars plus the gap.
            DrawRectangle(new PdfRect(x + width, yOffset + 5, width * 2 + 5, 5), CaloricBaseFillColor, CaloricBaseBorderColor, 1.0);
        }

        /// <summary>
        /// Title and value for one cell in the averaged-metrics row.
        /// </summary>
        internal class DisplayMetric
        {
            internal DisplayMetric(string title, string value)
            {
                this.title = title;
                this.value = value;
            }

            internal string title;
            internal string value;
        }

        /// <summary>
        /// Draws a row of averaged measurement cells whose bottom edge is yBottom, one tenth of the
        /// page width each, left to right from the margin.
        /// </summary>
        private void DrawAverageMetrics(double yBottom)
        {
            List<DisplayMetric> displayMetrics = new List<DisplayMetric>(8);

            // The cells shown depend on data: CO2 adds RER, VCO2/kg and FeCO2, VO2 data adds the
            // ventilation cells, and HR data adds the last one; with no VO2 or HR data the row is
            // empty.
            if (metrics.HasVo2Data)
            {
                if (metrics.HasCo2Data)
                {
                    displayMetrics.Add(new DisplayMetric("RER", formattedMetrics.AvgRerString));
                    displayMetrics.Add(new DisplayMetric("VO2/kg", formattedMetrics.AvgVo2KgString));
                    displayMetrics.Add(new DisplayMetric("VCO2/kg", formattedMetrics.AvgVco2KgString));
                }
                else
                {
                    displayMetrics.Add(new DisplayMetric("VO2/kg", formattedMetrics.AvgVo2KgString));
                }

                displayMetrics.Add(new DisplayMetric("Ve[L/min]", formattedMetrics.AvgVeString));
                displayMetrics.Add(new DisplayMetric("Tv[L]", formattedMetrics.AvgTvString));
                displayMetrics.Add(new DisplayMetric("Rf[bpm]", formattedMetrics.AvgRfString));
                displayMetrics.Add(new DisplayMetric("FeO2", formattedMetrics.AvgFeO2String));

                if (metrics.HasCo2Data)
                {
                    displayMetrics.Add(new DisplayMetric("FeCO2", formattedMetrics.AvgFeCO2String));
                }
            }

            if (metrics.HasHrData)
            {
                displayMetrics.Add(new DisplayMetric("HR[bpm]", formattedMetrics.AvgHrString));
            }

            double x = XMargin;

            // Cells are 11 points tall and sit directly above yBottom, which Render passes as the
            // table top.
            const double height = 11;
            double yTop = yBottom - height;
            double width = TenthPw;

            foreach (var dispMetric in displayMetrics)
            {
                PdfRect rect = PdfRect.Create(x, yTop, x + width, yBottom);
                base.DrawDataCellInline(rect, PdfColors.Gray, dispMetric.title, PdfColors.Gray, 10, dispMetric.value, PdfColors.Black, 10, false, PdfColors.WhiteHalfSmoke);
                // Each cell starts where the previous one ended, so the row width grows with the
                // number of metrics.
                x += width;
            }
        }
    }
}
