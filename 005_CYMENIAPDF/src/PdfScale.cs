using System;
using System.Collections.Generic;

namespace CYMENIA.PDF
{
    /// <summary>
    /// PdfScale is intended for plotting numerical data along a numerical horizontal scale.
    /// The scale can be marked with sections.
    /// Can also plot a indicator to show the value on the scale. This indicator can be configured to follow the value and can have a value string.
    /// Multiple PdfScale instances can be used to draw multiple plot scales on one page.
    /// </summary>
    public class PdfScale
    {
        #region Fields
        /// <summary>
        /// Bounding rectangle of scale component.
        /// </summary>
        public PdfRect Bounds;
        /// <summary>
        /// Bounding rectangle of scale bar component.
        /// </summary>
        private PdfRect barBounds;
        /// <summary>
        /// Color of the border of scale and its sections.
        /// </summary>
        public PdfColor BorderColor = PdfColors.Transparent;
        /// <summary>
        /// Stroke colour for section labels.
        /// </summary>
        public PdfColor LegendStroke = PdfColors.Black;
        /// <summary>
        /// Height of scale component.
        /// </summary>
        public double Height;
        /// <summary>
        /// Width of scale component.
        /// </summary>
        public double Width;
        /// <summary>
        /// Start value of the scale.
        /// </summary>
        public double ScaleStart;
        /// <summary>
        /// End value of the scale.
        /// </summary>
        public double ScaleEnd;
        /// <summary>
        /// The value that the indicator should be positioned at.
        /// </summary>
        public double ScaleValue;
        /// <summary>
        /// Numerical string representation of the indicator value.
        /// </summary>
        public string ScaleValueString;
        /// <summary>
        /// Size of the indicator.
        /// </summary>
        public PdfSize ScaleValueIndicatorSize;
        /// <summary>
        /// Font size of scale value indicator.
        /// </summary>
        public double IndicatorFontSize = 16;
        public double IndicatorBorderThickness = 1.0;
        /// <summary>
        /// List of scale sections.
        /// </summary>
        public List<PdfScaleSection> Sections;
        /// <summary>
        /// Desired font size of section legends (if any of the sections is contointed on the page).
        /// </summary>
        public double LegendFontSize;
        /// <summary>
        /// Title of the scale.
        /// </summary>
        public string Title;
        /// <summary>
        /// Styles of the scale.
        /// </summary>
        public PdfScaleStyles Style;
        /// <summary>
        /// Style of the indicator.
        /// </summary>
        public PdfScaleIndicatorStyles IndicatorStyle;
        /// <summary>
        /// Margin for the scale bar (height allocation)
        /// </summary>
        public static double BarMargin;
        /// <summary>
        /// Scale's height - margin
        /// </summary>
        private double barHeight;
        private double barYStart;
        #endregion
        #region Methods
        /// <summary>
        /// Constructs an instance of the scale.
        /// </summary>
        /// <param name="bounds">Bounding rectangle of scale component.</param>
        /// <param name="title">Title of the scale.</param>
        /// <param name="scaleStart">Start value of the scale.</param>
        /// <param name="scaleEnd">End value of the scale.</param>
        /// <param name="scaleValue">The value that the indicator should be positioned at.</param>
        /// <param name="scaleValueString">Numerical string representation of the indicator value.</param>
        /// <param name="scaleValueIndicatorWidth">Scale value indicator width.</param>
        /// <param name="legendFontSize">Desired font size of section legends.</param>
        /// <param name="style">Scale style.</param>
        /// <param name="indicatorStyle">Scale value indicator style.</param>
        /// <param name="barMargin">Scale bar verical margin</param>
        public PdfScale(PdfRect bounds, string title, double scaleStart, double scaleEnd, double scaleValue, string scaleValueString,
                         double scaleValueIndicatorWidth = 35, double legendFontSize = 12,
                         PdfScaleStyles style = PdfScaleStyles.RoundedCorners, PdfScaleIndicatorStyles indicatorStyle = PdfScaleIndicatorStyles.RoundedCorners, double barMargin = 25)
        {
            // BarMargin is static, so every constructor call overwrites the margin shared by all
            // PdfScale instances; the last scale built sets it for the rest.
            BarMargin = barMargin;
            Bounds = bounds;
            Width = bounds.Right - bounds.Left;
            Height = bounds.Bottom - bounds.Top;
            // The bar takes the bounds height less the margin, starting the margin below the top,
            // which leaves the top strip for the title.
            barHeight = Height - BarMargin;
            barYStart = Bounds.Top + BarMargin;
            // The coloured band is the middle half of the bar height. For example, with a height
            // of 85 and a margin of 25 the bar height is 60, so the band starts 15 below barYStart
            // and is 30 tall.
            barBounds = new PdfRect(Bounds.Left, barYStart + (barHeight * 1.0 / 4.0), Bounds.Width, barHeight * 2.0 / 4.0);
            ScaleStart = scaleStart;
            ScaleEnd = scaleEnd;
            ScaleValue = scaleValue;
            ScaleValueString = scaleValueString;
            // The indicator takes the full bar height, so it overlaps the band above and below.
            ScaleValueIndicatorSize = new PdfSize(scaleValueIndicatorWidth, barHeight);
            IndicatorStyle = indicatorStyle;
            Title = title;
            Sections = new List<PdfScaleSection>();
            LegendFontSize = legendFontSize;
            Style = style;
        }

        /// <summary>
        /// Draws scale components onto PdfRenderContext.
        /// </summary>
        /// <param name="context">PdfRenderContext instance.</param>
        /// <param name="titleLocation">Center location of scale title. Default is null (top middle of the scale bounds).</param>
        /// <returns>Returns the y coordinate of scale's centered horizontal line.</returns>
        public double Draw(PdfRenderContext context, PdfScreenPoint? titleLocation = null)
        {
            //title
            if (titleLocation == null)
                context.DrawText(new PdfScreenPoint(Bounds.Left + Width / 2.0, Bounds.Top), Title, PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
            else
                context.DrawText(titleLocation.Value, Title, PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);

            //sections
            if (Math.Abs(ScaleEnd - ScaleStart) < double.Epsilon) return 0;
            // This converts scale units to points across the full width. For example, with a width
            // of 400 over the range 0 to 200, one unit is 2 points.
            var pointToPositionMapping = this.Width / (ScaleEnd - ScaleStart); //devide the bar according relative to the sections and the bar

            for (var i = 0; i < Sections.Count; i++)
            {
                var section = Sections[i];
                // A section starting before ScaleStart is pinned to the left edge, and its width
                // is taken from its range clamped to the scale.
                var sectionLeft = Bounds.Left + Math.Max(section.ScaleStart - ScaleStart, 0) * pointToPositionMapping;
                var sectionWidth = (Math.Min(section.ScaleEnd, ScaleEnd) - Math.Max(section.ScaleStart, ScaleStart)) * pointToPositionMapping;
                var sectionStyle = PdfScaleSectionStyles.Centre;
                // Only the rounded style gives end sections caps. The first section takes the left
                // cap, even when it is the only one.
                if (Style == PdfScaleStyles.RoundedCorners)
                {
                    if (i == 0) sectionStyle = PdfScaleSectionStyles.LeftMost;
                    else if (i == Sections.Count - 1) sectionStyle = PdfScaleSectionStyles.RightMost;
                }
                // The full bar rectangle is passed here; the section narrows it to the middle half
                // itself.
                section.Draw(context, new PdfRect(sectionLeft, barYStart, sectionWidth, barHeight), LegendFontSize, sectionStyle, BorderColor, LegendStroke);
            }

            //bar
            if (Style == PdfScaleStyles.Box)
            {
                // The Box style outlines the whole bar rectangle, not just the coloured band.
                context.DrawRectangle(new PdfRect(barBounds.Left, barYStart, barBounds.Width, barHeight), PdfColors.Transparent, BorderColor, 1.0);
            }
            else
            {
                // The rounded style draws only the top and bottom edges, inset by the cap radius;
                // the section circles form the ends.
                var radius = barBounds.Height / 2.0;
                context.DrawLine(barBounds.Left + radius, barYStart, barBounds.Right - radius, barYStart, new PdfPen(BorderColor, 1.0));
                context.DrawLine(barBounds.Left + radius, barYStart + barHeight, barBounds.Right - radius, barYStart + barHeight, new PdfPen(BorderColor, 1.0));
            }

            //plot statistic
            if (!double.IsNaN(ScaleValue) && !string.IsNullOrEmpty(ScaleValueString))
                DrawScaleValueIndicator(context);
            // This is the vertical centre of the bar. The early return above yields 0 when the
            // range is empty.
            return barYStart + barHeight / 2.0;
        }

        /// <summary>
        /// Draws the indicator.
        /// </summary>
        /// <param name="context">PdfRenderContext instance.</param>
        private void DrawScaleValueIndicator(PdfRenderContext context)
        {
            if (Math.Abs(ScaleEnd - ScaleStart) < double.Epsilon) return;
            var pointToPositionMapping = this.Width / (ScaleEnd - ScaleStart); //devide the bar according relative to the sections and the bar
            // The value is clamped into the range before mapping, and the indicator is centred on
            // that point.
            var left = (Math.Max(Math.Min(ScaleValue, ScaleEnd), ScaleStart) - ScaleStart) * pointToPositionMapping + Bounds.Left - ScaleValueIndicatorSize.Width / 2.0;
            // This keeps the whole indicator inside the bounds, so near the ends it no longer
            // centres on the value.
            left = Math.Max(Math.Min(left, Bounds.Left + Width - ScaleValueIndicatorSize.Width), Bounds.Left);
            var rect = new PdfRect(new PdfScreenPoint(left, barYStart), ScaleValueIndicatorSize);
            var corners = IndicatorStyle == PdfScaleIndicatorStyles.Box
                ? PdfRenderContext.RoundedRectangleCorners.None
                : PdfRenderContext.RoundedRectangleCorners.All;
            // The corner radius never exceeds the indicator's smaller side or 25.
            var radius = Math.Min(Math.Min(rect.Width, rect.Height), 25);
            context.DrawRoundedRectangle(rect.Left, rect.Top, rect.Width, rect.Height, radius, PdfColors.White, PdfColors.Black, IndicatorBorderThickness, corners);
            context.DrawText(new PdfScreenPoint(rect.Left + rect.Width / 2.0, rect.Top + rect.Height / 2.0), ScaleValueString, PdfColors.Black, IndicatorFontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle);
        }
        #endregion
    }
}
