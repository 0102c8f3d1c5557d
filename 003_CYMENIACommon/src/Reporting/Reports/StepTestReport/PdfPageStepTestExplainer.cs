/*
 * Draws a fixed page that explains VO2max and training. The page has three columns of translated
 * text blocks and images. Below them sits a workout guideline table spanning the lower two
 * columns, then the footer. Render sets columnWidth first, because every column, image, scale and
 * zone bar takes its width from it. Each column method starts at the same top y and moves down by
 * the height each block or image returns. The example scales and zone bar use fixed values, not
 * this session's measurements.
 */
using System;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using TrainingZone = CYMENIA.Common.Data.TrainingZones.TrainingZone;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Translation;
using CYMENIA.PDF;
using PdfScale = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScale;
using PdfScaleSection = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleSection;
using PdfScaleStyles = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleStyles;
using PdfScaleIndicatorStyles = CYMENIA.Common.Reporting.Reports.PdfPages.PdfScaleIndicatorStyles;

namespace CYMENIA.Common.Reporting.Reports.StepTestReport
{
    /// <summary>
    /// Explainer page of the step test report, drawn through the layout and drawing helpers
    /// inherited from PdfPageBase.
    /// </summary>
    internal class PdfPageStepTestExplainer : PdfPageBase
    {
        public PdfPageStepTestExplainer(ReportSettings settings, IMeasurementSession session, MeasurementDataSet averagedData, MeasurementDataSet rawData, ProtocolActualData protocolData, StepTestMetrics metrics) : base(settings, session, averagedData, rawData, protocolData)
        {
            // Kept alongside the shared report inputs that the base constructor stores.
            _metrics = metrics;
        }

        /// <summary>
        /// The order is base render, then the three columns from the top margin, then the table
        /// anchored upward from the footer, then the footer, and CleanUp last after all drawing.
        /// </summary>
        public override void Render(IPdfDocument document)
        {
            base.Render(document);

            // A third of the printable width, minus a margin on each side so neighbouring columns
            // keep a gap of two margins between their text.
            columnWidth = ThirdPw - 2 * margin;
            double yoffset = YMargin;
            // The y at which the footer begins, so anything placed relative to it ends just above
            // the footer.
            double bottom = PageHeight - YMargin - footerHeight;

            DrawColumn1(yoffset);
            DrawColumn2(yoffset);
            DrawColumn3(yoffset);
            // The guideline table is 132 tall and its bottom meets the footer, so its top is
            // bottom - 132. The bottoms returned by the column methods are not used to place it.
            double height = 132;
            DrawWorkoutTableExample(bottom - height, height);
            // Footer anchors sit at half and one and a half fifths of the printable width, and at
            // the start of the third column.
            double x1 = XMargin + FifthPw * 0.5;
            double x2 = XMargin + FifthPw * 1.5;
            double x3 = XMargin + ThirdPw * 2;
            DrawFooter(bottom, x1, x2, x3);

            CleanUp();
        }

        /// <summary>
        /// Left column: each DrawBlurb returns the y just below its text, and adding a margin to it
        /// gives the start of the next block. Each image adds its scaled height plus a margin.
        /// Returns the y below the last block.
        /// </summary>
        private double DrawColumn1(double yOffset)
        {
            double x = XMargin + margin;
            double y = yOffset;

            DrawSectionTitle(x, y, TranslationID.Report_StepTest_Learn_Title);

            // Leaves 22 below the section title before the first block. The same offset follows
            // every section title on this page.
            y += 22;

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Maximal_Oxygen_Consumption_Title,
                TranslationID.Report_StepTest_Maximal_Oxygen_Consumption_Detail,
                BlurbTitleStyles.Header1,
                margin);

            // The image is scaled to the full column width, and the height it returns decides how
            // far the next block moves down.
            double img1Height = DrawImageSetWidth(ImageFactory.Create(Document.Factory, ReportImageType.WassermanGears), columnWidth, x, y);

            y = y + img1Height + margin;

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_What_determines_VO2max_Title,
                TranslationID.Report_StepTest_What_determines_VO2max_Detail,
                BlurbTitleStyles.Header1,
                margin);

            double img2Height = DrawImageSetWidth(ImageFactory.Create(Document.Factory, ReportImageType.BodyLungs), columnWidth, x, y);

            y = y + img2Height + margin;

            // The three Header2 blocks are packed with smallMargin (5) instead of margin (10), so
            // they read as one group. The fourth block uses margin because an image follows it.
            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Pulmonary_Title,
                TranslationID.Report_StepTest_Pulmonary_Detail,
                BlurbTitleStyles.Header2,
                margin);

            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Cardic_Title,
                TranslationID.Report_StepTest_Cardic_Detail,
                BlurbTitleStyles.Header2,
                margin);

            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Blood_Title,
                TranslationID.Report_StepTest_Blood_Detail,
                BlurbTitleStyles.Header2,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Skeletal_Title,
                TranslationID.Report_StepTest_Skeletal_Detail,
                BlurbTitleStyles.Header2,
                margin);

            double img3Height = DrawImageSetWidth(ImageFactory.Create(Document.Factory, ReportImageType.BodyCirculatory), columnWidth, x, y);

            y = y + img3Height + margin;

            // TranslationID.None as the title yields a paragraph with no heading.
            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.None,
                TranslationID.Report_StepTest_VO2max_Detail,
                BlurbTitleStyles.Header1,
                margin);

            return y;
        }

        /// <summary>
        /// Middle column, shifted one third of the printable width from the left column. It holds
        /// the interpretation text, two example VO2max scales, the example zone bar and the
        /// technical notes.
        /// </summary>
        private double DrawColumn2(double yOffset)
        {
            double x = XMargin + ThirdPw + margin;
            double y = yOffset;

            DrawSectionTitle(x, y, TranslationID.Report_StepTest_Interpret_Title);

            y += 22;

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_VO2Compares_Title,
                TranslationID.Report_StepTest_VO2Compares_Detail,
                BlurbTitleStyles.Header1,
                margin);

            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Good_VO2Max_Title,
                TranslationID.Report_StepTest_Good_VO2Max_Detail,
                BlurbTitleStyles.Header2,
                margin);

            double scaleHeight = 16.5;
            // An example scale for a good value (60). A second one further down shows a poor value
            // (35), so readers can compare indicator positions.
            DrawSimpleVo2MaxScale(new PdfRect(x, y, columnWidth, scaleHeight), 60);

            // Drawing the scale does not move y, so its fixed height plus a margin is added by
            // hand.
            y += scaleHeight + margin;

            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Poor_VO2Max_Title,
                TranslationID.Report_StepTest_Poor_VO2Max_Detail,
                BlurbTitleStyles.Header2,
                margin);

            DrawSimpleVo2MaxScale(new PdfRect(x, y, columnWidth, scaleHeight), 35);

            y += scaleHeight + margin;

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_UseTrainingZones_Title,
                TranslationID.Report_StepTest_UseTrainingZones_Detail,
                BlurbTitleStyles.Header1,
                margin);

            double trainingZonesHeight = 11;
            // An 11-high bar of the example zones. Like the scales, it does not advance y itself.
            DrawSimpleZones(new PdfRect(x, y, columnWidth, trainingZonesHeight));

            y += trainingZonesHeight + margin;

            // A second section title inside the same column, followed by the same 22 gap as the
            // top title.
            DrawSectionTitle(x, y, TranslationID.Report_StepTest_Technical_Details_Title);

            y += 22;

            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.None,
                TranslationID.Report_StepTest_Technical_Details_One,
                BlurbTitleStyles.Header1,
                8);

            y = smallMargin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.None,
                TranslationID.Report_StepTest_Technical_Details_Two,
                BlurbTitleStyles.Header1,
                8);

            y += 22;

            return y;
        }

        /// <summary>
        /// Right column, two thirds of the printable width from the left column. It holds the
        /// training advice blocks and ends with a centred image.
        /// </summary>
        private double DrawColumn3(double yOffset)
        {
            double x = XMargin + ThirdPw * 2 + margin;
            double y = yOffset;

            DrawSectionTitle(x, y, TranslationID.Report_StepTest_TrainVO2_Title);

            y += 22;

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_ImproveVO2_Title,
                TranslationID.Report_StepTest_ImproveVO2_Detail,
                BlurbTitleStyles.Header1,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.None,
                TranslationID.Report_StepTest_ImproveVO2_Detail_Two,
                BlurbTitleStyles.Header1,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Sprint_Interval_Title,
                TranslationID.Report_StepTest_Sprint_Interval_Detail,
                BlurbTitleStyles.Header2,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_High_Intensity_Title,
                TranslationID.Report_StepTest_High_Intensity_Detail,
                BlurbTitleStyles.Header2,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Med_Intensity_Title,
                TranslationID.Report_StepTest_Med_Intensity_Detail,
                BlurbTitleStyles.Header2,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.Report_StepTest_Recommendations_Title,
                TranslationID.Report_StepTest_Recommendations_Detail,
                BlurbTitleStyles.Header1,
                margin);

            y = margin + DrawBlurb(
                x,
                y,
                columnWidth,
                TranslationID.None,
                TranslationID.Report_StepTest_Recommendations_Detail_Two,
                BlurbTitleStyles.Header1,
                margin);

            // The image is one third of the column wide and starts one third in, which leaves
            // equal space on both sides. With columnWidth 150 it is 50 wide at x + 50.
            double img3Height = DrawImageSetWidth(ImageFactory.Create(Document.Factory, ReportImageType.TestPlanTrain), columnWidth / 3, x + columnWidth / 3, y);

            y = y + img3Height + margin;

            return y;
        }

        /// <summary>
        /// Builds reference ranges for the given value using a male, age 25 profile. The scale
        /// spans from the lowest range start to the highest range end. Each range becomes one
        /// coloured section with its translated title, and the indicator marks scale.Vo2Max with
        /// its percent text.
        /// </summary>
        private void DrawSimpleVo2MaxScale(PdfRect bounds, double vo2Max)
        {
            Vo2MaxScale scale = new Vo2MaxScale(vo2Max, AthleteSex.Male, 25);

            // Enumerable.Min and Max throw InvalidOperationException on an empty sequence, so this
            // needs at least one range.
            double min = scale.Ranges.Min(range => range.Vo2Range.X);
            double max = scale.Ranges.Max(range => range.Vo2Range.Y);

            PdfScale pdfScale = new PdfScale(
                bounds,
                TranslationID.None,
                min,
                max,
                scale.Vo2Max,
                scale.Vo2MaxPercentString,
                25,
                0,
                PdfScaleStyles.RoundedCorners,
                PdfScaleIndicatorStyles.RoundedCorners,
                0)
            {
                IndicatorFontSize = 10,
                IndicatorBorderThickness = 0.5,
                LegendStroke = PdfColors.Transparent,
            };

            // Sections are added in the order of scale.Ranges and use the same range colours as
            // the main step test page.
            foreach (Vo2MaxScaleRange range in scale.Ranges)
            {
                pdfScale.Sections.Add(new PdfScaleSection(range.Vo2Range.X, range.Vo2Range.Y, PdfPageStepTest.GetColor(range.RangeType), range.GetTranslatedTitle()));
            }

            pdfScale.Draw(this);
        }

        /// <summary>
        /// Splits the bounds into equal cells, one per zone in blankZones. Each cell is coloured by
        /// zone type and labelled with the zone title at its centre point.
        /// </summary>
        private void DrawSimpleZones(PdfRect bounds)
        {
            // Five zones in a 150-wide bar would give cells 30 wide. With no zones the width is
            // infinite, but the loop below draws nothing.
            double width = bounds.Width / blankZones.Count;
            // The radius is a fifth of the height, clamped to between 2 and 10. For the 11-high
            // bar this gives 2.2.
            double cornerRadius = Math.Max(2, Math.Min(10, bounds.Height / 5));

            for (int i = 0; i < blankZones.Count; i++)
            {
                TrainingZone zone = blankZones[i];
                TrainingZoneFormatter format = new TrainingZoneFormatter(zone);

                PdfScreenPoint position = new PdfScreenPoint(bounds.Left + width * i, bounds.Top);
                PdfRenderContext.RoundedRectangleCorners corners = PdfRenderContext.RoundedRectangleCorners.None;

                // Only the outer ends of the bar are rounded, and inner cells stay square so they
                // join flush. With a single zone this branch wins and only its left corners are
                // rounded.
                if (i == 0)
                {
                    corners = PdfRenderContext.RoundedRectangleCorners.TopLeft | PdfRenderContext.RoundedRectangleCorners.BottomLeft;
                }
                else if (i == blankZones.Count - 1)
                {
                    corners = PdfRenderContext.RoundedRectangleCorners.TopRight | PdfRenderContext.RoundedRectangleCorners.BottomRight;
                }

                DrawRoundedRectangle(position.X, position.Y, width, bounds.Height, cornerRadius, PdfPageStepTest.GetTrainingZoneColor(zone.ZoneType), PdfColors.Transparent, 0, corners);

                DrawText(new PdfScreenPoint(position.X + width / 2, position.Y + bounds.Height / 2), format.GetTitle(), PdfColors.Black, 7);
            }
        }

        /// <summary>
        /// Guideline table spanning the middle and right columns, placed from top with the given
        /// total height. The section title takes the first 22, which is removed from both top and
        /// height before the table is laid out.
        /// </summary>
        private void DrawWorkoutTableExample(double top, double height)
        {
            double x = XMargin + ThirdPw + margin;
            DrawSectionTitle(x, top, TranslationID.Report_StepTest_WorkoutGuidelines_Title);

            top += 22;
            height -= 22;

            // Seven headers, one per column. In each cell below, the first index picks the header
            // column (0 to 6) and the second picks the SIT, HIIT or MICT row (0 to 2).
            PdfTable table = new PdfTable(3, 7, new string[] {
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Type),
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Frequency),
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Repetitions),
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Duration),
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Intensity),
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Rest),
                Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Ratio),
            }, margin, margin);

            // Row names, counts, times and ratios are literal text. Only the headers and wordy
            // cells go through Translate.
            table.Add(new PdfTableCell(0, 0, 1, 1, "SIT"));
            table.Add(new PdfTableCell(0, 1, 1, 1, "HIIT"));
            table.Add(new PdfTableCell(0, 2, 1, 1, "MICT"));

            // A single frequency cell spanning all three rows, since the same weekly frequency
            // applies to every workout type.
            table.Add(new PdfTableCell(1, 0, 1, 3, Translate(TranslationID.Report_StepTest_WorkoutGuidelines_ThreeTimesWeekly)));

            table.Add(new PdfTableCell(2, 0, 1, 1, "4 - 6"));
            table.Add(new PdfTableCell(2, 1, 1, 1, "3 - 5"));
            table.Add(new PdfTableCell(2, 2, 1, 1, "1"));

            table.Add(new PdfTableCell(3, 0, 1, 1, "30s"));
            table.Add(new PdfTableCell(3, 1, 1, 1, "3 - 5min"));
            table.Add(new PdfTableCell(3, 2, 1, 1, "20 - 45min"));

            table.Add(new PdfTableCell(4, 0, 1, 1, Translate(TranslationID.Report_StepTest_WorkoutGuidelines_AllOut)));
            table.Add(new PdfTableCell(4, 1, 1, 1, Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Hard_As_Possible)));
            table.Add(new PdfTableCell(4, 2, 1, 1, Translate(TranslationID.Report_StepTest_WorkoutGuidelines_Over_Threshold)));

            table.Add(new PdfTableCell(5, 0, 1, 1, "4min"));
            table.Add(new PdfTableCell(5, 1, 1, 1, "3 - 5min"));
            table.Add(new PdfTableCell(5, 2, 1, 1, "N/A"));

            table.Add(new PdfTableCell(6, 0, 1, 1, "1:8"));
            table.Add(new PdfTableCell(6, 1, 1, 1, "1:1 or 5:2"));
            table.Add(new PdfTableCell(6, 2, 1, 1, "N/A"));

            // Two thirds of the printable width, minus a margin at each end, so the table lines up
            // with the middle column's left edge.
            PdfRect bounds = new PdfRect(x, top, ThirdPw * 2 - 2 * margin, height);

            table.Render(this, bounds);
        }

        private readonly StepTestMetrics _metrics;

        /// <summary>
        /// Static, built once from fixed linear relationships rather than from any session, so
        /// every report shows the same example zones. DrawSimpleZones reads only their count, types
        /// and titles.
        /// </summary>
        private static readonly TrainingZoneContainer blankZones = Analysis.Studies.TrainingZones.TrainingZonesFactory.CreateFromLinearRelationship(1, 0, new LinearRelationship(1, 0, 1), new LinearRelationship(1, 0, 1), MeasurementUnit.Watts);

        /// <summary>
        /// The gap between blocks and the inset from a column edge. smallMargin is the tighter gap
        /// inside a group of related blocks.
        /// </summary>
        private const double margin = 10;
        private const double smallMargin = 5;
        /// <summary>
        /// Set at the start of Render and read by every drawing method afterwards.
        /// </summary>
        private double columnWidth;
    }
}
