/*
 * Lays out a static, three-column explainer page of an RMR PDF report using translated text, stock
 * images and small illustrative charts; no measurement data is read here. Render first lets the
 * base class prepare the page, then sets the shared column width, paints a background image and
 * fills each column from the same top edge. Each column method walks a running y coordinate
 * downward, feeding the bottom returned by each blurb, image or chart into the next element. Two
 * private helpers draw a miniature burn-versus-intake bar pair and a three-band metabolism scale
 * that the interpretation column places beside its text.
 */
using System;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Translation;
using CYMENIA.PDF;
using PdfScale = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScale;
using PdfScaleSection = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleSection;
using PdfScaleStyles = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleStyles;
using PdfScaleIndicatorStyles = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleIndicatorStyles;

namespace CYMENIA.Common.Reporting.Reports.RmrReport
{
    public class PdfPageRmrExplainer : PdfPageBase
    {
        /// <summary>
        /// Spacing unit in page units used for column padding and vertical gaps between blocks.
        /// </summary>
        private const double margin = 10;
        /// <summary>
        /// Tighter gap between closely related blurbs, about 4.76 when margin is 10.
        /// </summary>
        private const double smallMargin = margin / 2.1;

        /// <summary>
        /// Usable width of one column, a third of the page width minus padding on both sides; only
        /// valid after Render has set it, so every column method depends on that call happening
        /// first.
        /// </summary>
        private double columnWidth;

        public PdfPageRmrExplainer(
            ReportSettings settings,
            IMeasurementSession session,
            MeasurementDataSet averagedData,
            MeasurementDataSet rawData,
            ProtocolActualData protocolData)
            : base(settings, session, averagedData, rawData, protocolData)
        {
        }

        public override void Render(IPdfDocument document)
        {
            // Runs first so the base class can set up the page before any layout values are read
            // or anything is drawn.
            base.Render(document);

            // For example, if ThirdPw is 180, each column gets 160, leaving a 10-unit pad on each
            // side inside its third.
            columnWidth = ThirdPw - 2 * margin;

            var contentTop = YMargin;
            // Keeps the footer band clear by stopping the content area footerHeight above the
            // bottom margin.
            var contentBottom = PageHeight - YMargin - footerHeight;

            // Painted before the columns so that the text and charts drawn afterwards sit on top
            // of the background.
            DrawBackgroundVmProImage();
            DrawColumn1(contentTop);
            DrawColumn2(contentTop);
            DrawColumn3(contentTop);
            DrawFooter(contentBottom, XMargin + FifthPw * 0.5, XMargin + FifthPw * 1.5, XMargin + ThirdPw * 2);

            // Called once everything else on the page has been drawn.
            CleanUp();
        }

        private void DrawBackgroundVmProImage()
        {
            DrawImageSetWidth(
                ImageFactory.Create(Document.Factory, ReportImageType.BackgroundVmPro),
                ThirdPw * 2.65 - 100d,
                -100d,
                PageHeight * 0.66);
        }

        /// <summary>
        /// Fills the left column with the energy-balance fundamentals and returns the y just below
        /// its last blurb.
        /// </summary>
        private double DrawColumn1(double yOffset)
        {
            var x = XMargin + margin;
            var y = yOffset;

            DrawSectionTitle(x, y, TranslationID.Report_RMR_Fundamentals_Title);
            // Fixed 22-unit step below the section title, used the same way at the top of every
            // column.
            y += 22;

            // DrawBlurb returns the y below what it drew; adding margin opens a gap before the
            // caloric balance image.
            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_EnergyBalance_Title,
                TranslationID.Report_RMR_Fundamentals_EnergyBalance_Details,
                BlurbTitleStyles.Header1, margin);

            // The image is scaled to the column width, and its resulting height drives where the
            // next block starts.
            var imgHeight = DrawImageSetWidth(
                ImageFactory.Create(Document.Factory, ReportImageType.CaloricBalance),
                columnWidth,
                x, y);
            y += imgHeight + margin;

            // Title-only blurb; TranslationID.None leaves out the detail text, so the two single
            // lines below act as its body.
            y = DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_EnergyBurned_Title,
                TranslationID.None,
                BlurbTitleStyles.Header1, margin);

            DrawText(new PdfScreenPoint(x, y), TranslationID.Report_RMR_Fundamentals_Expenditure_Title);
            y += margin;

            DrawText(new PdfScreenPoint(x, y), TranslationID.Report_RMR_Fundamentals_Thermogenesis_Title);
            y += 2 * margin;

            // The four Header2 blurbs are stacked with smallMargin between them, and the last one
            // gets a full margin to set off the next Header1 group.
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_RMR_Title,
                TranslationID.Report_RMR_Fundamentals_RMR_Details,
                BlurbTitleStyles.Header2, margin);
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_Activity_Title,
                TranslationID.Report_RMR_Fundamentals_Activity_Details,
                BlurbTitleStyles.Header2, margin);
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_Exercise_Title,
                TranslationID.Report_RMR_Fundamentals_Exercise_Details,
                BlurbTitleStyles.Header2, margin);
            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_Thermogenic_Title,
                TranslationID.Report_RMR_Fundamentals_Thermogenic_Details,
                BlurbTitleStyles.Header2, margin);

            y = DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Fundamentals_EnergyConsumed_Title,
                TranslationID.None,
                BlurbTitleStyles.Header1, margin);

            DrawText(new PdfScreenPoint(x, y), TranslationID.Report_RMR_Fundamentals_Consumption_Title);
            y += 15;

            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_Fundamentals_Consumption_Details,
                BlurbTitleStyles.Header1, margin);

            return y;
        }

        /// <summary>
        /// Fills the middle column with interpretation guidance and returns the y just below its
        /// last blurb.
        /// </summary>
        private double DrawColumn2(double yOffset)
        {
            var x = XMargin + ThirdPw * 1 + margin;
            var y = yOffset;

            DrawSectionTitle(x, y, TranslationID.Report_RMR_Interpret_Title);
            y += 22;

            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Interpret_HowToUse_Title,
                TranslationID.None,
                BlurbTitleStyles.Header1, margin);

            // A 30 by 40 bar chart is pinned to the column's right edge, 10 below the blurb's top,
            // and the blurb beside it is narrowed by 30 so its text does not run under the chart.
            var caloricBalanceRect = new PdfRect(x + columnWidth - 30, y + 10, 30, 40);
            // Burn 100 against intake 75 gives a taller burn bar, matching the weight loss case.
            DrawSimpleCaloricBalance(caloricBalanceRect, 100, 75, 100);

            y = smallMargin + DrawBlurb(x, y, columnWidth - 30,
                TranslationID.Report_RMR_Interpret_WeightLoss_Title,
                TranslationID.Report_RMR_Interpret_WeightLoss_Details,
                BlurbTitleStyles.Header2, margin);

            caloricBalanceRect = new PdfRect(x + columnWidth - 30, y + 10, 30, 40);
            // Intake 100 against burn 75 draws the reverse picture for weight gain.
            DrawSimpleCaloricBalance(caloricBalanceRect, 75, 100, 100);

            y = smallMargin + DrawBlurb(x, y, columnWidth - 30,
                TranslationID.Report_RMR_Interpret_WeightGain_Title,
                TranslationID.Report_RMR_Interpret_WeightGain_Details,
                BlurbTitleStyles.Header2, margin);

            caloricBalanceRect = new PdfRect(x + columnWidth - 30, y + 10, 30, 40);
            // Equal burn and intake draw two bars of equal height for maintenance.
            DrawSimpleCaloricBalance(caloricBalanceRect, 100, 100, 100);

            var y1 = DrawBlurb(x, y, columnWidth - 30,
                TranslationID.Report_RMR_Interpret_WeightMaintenance_Title,
                TranslationID.Report_RMR_Interpret_WeightMaintenance_Details,
                BlurbTitleStyles.Header2, margin);

            // The chart ends 50 below the blurb's top, so a short maintenance blurb could finish
            // above it; taking the larger bottom keeps the metabolism section from overlapping the
            // chart.
            y = margin + Math.Max(y1, caloricBalanceRect.Bottom);

            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Interpret_Metabolism_Title,
                TranslationID.Report_RMR_Interpret_Metabolism_Details,
                BlurbTitleStyles.Header1, margin);

            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Interpret_FastMetabolism_Title,
                TranslationID.Report_RMR_Interpret_FastMetabolism_Details,
                BlurbTitleStyles.Header2, margin);

            // Both scales share this height, and y is advanced by it by hand because the scale
            // drawing does not return a bottom.
            var scaleHeight = 16.5;
            var scaleRect = new PdfRect(x, y, columnWidth, scaleHeight);
            // Indicator at 1.1 on the 0.7 to 1.3 range, which is where the normal and fast bands
            // meet.
            DrawSimpleMetabolismScale(scaleRect, 1.1, "+10");
            y += scaleHeight + margin;

            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Interpret_SlowMetabolism_Title,
                TranslationID.Report_RMR_Interpret_SlowMetabolism_Details,
                BlurbTitleStyles.Header2, margin);

            scaleRect = new PdfRect(x, y, columnWidth, scaleHeight);
            DrawSimpleMetabolismScale(scaleRect, 0.9, "-10");
            y += scaleHeight + margin;

            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Interpret_RHR_Title,
                TranslationID.Report_RMR_Interpret_RHR_Details,
                BlurbTitleStyles.Header1, margin);

            // Three labels are centred at 1/8, 1/2 and 7/8 of the column width; with a 160-wide
            // column that is 20, 80 and 140 from the column's left edge.
            var indentSize = columnWidth / 2;
            var clampedIndentSize = columnWidth / 8;

            DrawText(new PdfScreenPoint(x + clampedIndentSize, y), "< 50", PdfColors.Black, 16, PdfHorizontalAlignment.Center);
            DrawText(new PdfScreenPoint(x + indentSize, y), "50 - 80", PdfColors.Black, 16, PdfHorizontalAlignment.Center);
            DrawText(new PdfScreenPoint(x + clampedIndentSize * 7, y), "> 80", PdfColors.Black, 16, PdfHorizontalAlignment.Center);
            y += 22;

            // Reuses the same three centre points so each category label sits under its rate
            // range.
            DrawText(new PdfScreenPoint(x + clampedIndentSize, y), TranslationID.Report_RMR_Interpret_HRV_Ideal);
            DrawText(new PdfScreenPoint(x + indentSize, y), TranslationID.Report_RMR_Interpret_HRV_Normal);
            DrawText(new PdfScreenPoint(x + clampedIndentSize * 7, y), TranslationID.Report_RMR_Interpret_HRV_Fast);
            y += 22;

            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_Interpret_HRV_Title,
                TranslationID.Report_RMR_Interpret_HRV_Details,
                BlurbTitleStyles.Header1, margin);

            return y;
        }

        /// <summary>
        /// Fills the right column with nutritional goals, an illustration and technical details,
        /// and returns the y just below its last blurb.
        /// </summary>
        private double DrawColumn3(double yOffset)
        {
            var x = XMargin + ThirdPw * 2 + margin;
            var y = yOffset;

            DrawSectionTitle(x, y, TranslationID.Report_RMR_NutritionalGoals_Title);
            y += 22;

            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.Report_RMR_NutritionalGoals_Details_One,
                TranslationID.Report_RMR_NutritionalGoals_Details_Two,
                BlurbTitleStyles.Header1, margin);
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_NutritionalGoals_Details_Three,
                BlurbTitleStyles.Header1, margin);
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_NutritionalGoals_Details_Four,
                BlurbTitleStyles.Header1, margin);
            y = margin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_NutritionalGoals_Details_Five,
                BlurbTitleStyles.Header1, margin);

            // A third of the column wide and offset by a third, which centres the image
            // horizontally.
            var imgHeight = DrawImageSetWidth(
                ImageFactory.Create(Document.Factory, ReportImageType.TestPlanDiet),
                columnWidth / 3,
                x + columnWidth / 3, y);
            y += imgHeight + margin;

            DrawSectionTitle(x, y, TranslationID.Report_RMR_TechnicalDetails_Title);
            y += 22;

            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_TechnicalDetails_Details_One,
                BlurbTitleStyles.Header1, margin);
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_TechnicalDetails_Details_Two,
                BlurbTitleStyles.Header1, margin);
            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_TechnicalDetails_Details_Three,
                BlurbTitleStyles.Header1, margin);

            // Splits the activity table into two label/value pairs per row: labels start at the
            // left edge and just past the middle, and values are right-aligned one margin before
            // the middle and one margin before the right edge.
            var col2x = columnWidth / 2;

            DrawText(new PdfScreenPoint(x, y), TranslationID.Report_RMR_TechnicalDetails_Sedentary);
            DrawText(new PdfScreenPoint(x + col2x - margin, y), "20.0%", PdfColors.Black, 10, PdfHorizontalAlignment.Right);
            DrawText(new PdfScreenPoint(x + col2x + margin, y), TranslationID.Report_RMR_TechnicalDetails_Light);
            DrawText(new PdfScreenPoint(x + columnWidth - margin, y), "37.5%", PdfColors.Black, 10, PdfHorizontalAlignment.Right);
            // Each table row advances 1.35 margins, 13.5 units with the current constant.
            y += margin + (margin * 0.35);

            DrawText(new PdfScreenPoint(x, y), TranslationID.Report_RMR_TechnicalDetails_Moderate);
            DrawText(new PdfScreenPoint(x + col2x - margin, y), "55.0%", PdfColors.Black, 10, PdfHorizontalAlignment.Right);
            DrawText(new PdfScreenPoint(x + col2x + margin, y), TranslationID.Report_RMR_TechnicalDetails_Very);
            DrawText(new PdfScreenPoint(x + columnWidth - margin, y), "75.0%", PdfColors.Black, 10, PdfHorizontalAlignment.Right);
            y += margin + (margin * 0.35);

            // The last row has only one pair, so the right half is left empty.
            DrawText(new PdfScreenPoint(x, y), TranslationID.Report_RMR_TechnicalDetails_Extra);
            DrawText(new PdfScreenPoint(x + col2x - margin, y), "90.0%", PdfColors.Black, 10, PdfHorizontalAlignment.Right);
            y += margin + (margin * 0.35);

            y = smallMargin + DrawBlurb(x, y, columnWidth,
                TranslationID.None,
                TranslationID.Report_RMR_TechnicalDetails_Details_Four,
                BlurbTitleStyles.Header1, margin);

            return y;
        }

        /// <summary>
        /// Draws a three-band scale over the 0.7 to 1.3 range with an indicator at value labelled
        /// with valueString; bands split at 0.9 and 1.1 into slow, normal and fast.
        /// </summary>
        private void DrawSimpleMetabolismScale(PdfRect bounds, double value, string valueString)
        {
            var scale = new PdfScale(bounds, 
                TranslationID.None, 
                0.7, 1.3, 
                value, valueString,
                25, 0, 
                PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles.RoundedCorners, 
                0)
            {
                IndicatorFontSize = 10,
                IndicatorBorderThickness = 0.5,
                LegendStroke = PdfColors.Transparent,
                Sections =
                {
                    new PdfScaleSection(0.7, 0.9, PdfPageBase.VmScaleOkColor, TranslationID.Report_RMR_MetabolismScale_Slow),
                    new PdfScaleSection(0.9, 1.1, PdfPageBase.VmScaleGoodColor, TranslationID.Report_RMR_MetabolismScale_Normal),
                    new PdfScaleSection(1.1, 1.3, PdfPageBase.VmScaleBestColor, TranslationID.Report_RMR_MetabolismScale_Fast),
                }
            };
            // The scale draws itself through this page's drawing methods.
            scale.Draw(this);
        }

        /// <summary>
        /// Draws two adjacent bars, burn on the left and intake on the right, scaled so that
        /// maxValue fills the available height, above a 2-unit base strip.
        /// </summary>
        private void DrawSimpleCaloricBalance(PdfRect bounds, double burn, double ingest, double maxValue)
        {
            // Returns without drawing when maxValue is effectively zero, since it is the divisor
            // for the height scale below.
            if (Math.Abs(maxValue) < double.Epsilon)
            {
                return;
            }

            // Reserves 2 units for the base strip and 1 for the gap above it; a 40-high rect
            // leaves 37 for the bars.
            var yRange = (bounds.Height - 2 - 1); // <- base and gap heights
            var barWidth = bounds.Width / 2;
            // Each bar is one unit narrower than half the width, so with 30 width the bars are 14
            // wide with a 2-unit gap between them.
            var barGap = barWidth - 1;
            // With yRange 37 and maxValue 100, each value unit is 0.37 high, so burn 100 gives 37
            // and intake 75 gives 27.75.
            var yScale = yRange / maxValue;

            var burnHeight = burn * yScale;
            var ingestHeight = ingest * yScale;

            // Bars are bottom-aligned by starting them at yRange minus their height, so every bar
            // ends at Top + yRange, one unit above the base strip.
            DrawRectangle(new PdfRect(bounds.Left, bounds.Top + (yRange - burnHeight), barGap, burnHeight),
                PdfPageRmr.CaloricBurnFillColor, PdfPageRmr.CaloricBurnBorderColor, 1);

            DrawRectangle(new PdfRect(bounds.Left + barWidth + 1, bounds.Top + (yRange - ingestHeight), barGap, ingestHeight),
                PdfPageRmr.CaloricIngestionFillColor, PdfPageRmr.CaloricIngestionBorderColor, 1);

            // The base strip spans the full width along the bottom 2 units of the bounds, under
            // both bars.
            DrawRectangle(new PdfRect(bounds.Left, bounds.Bottom - 2, bounds.Width, 2),
                PdfPageRmr.CaloricBaseFillColor, PdfPageRmr.CaloricBaseFillColor, 1);
        }
    }
}
