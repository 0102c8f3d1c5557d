/*
 * Draws a horizontal scale bar: a title, coloured sections over value ranges, a border, and an
 * optional indicator box that shows a label at the current value. The constructor derives the bar
 * geometry from the bounds. The bar starts BarMargin below the top and fills the remaining height,
 * and barBounds is its middle half, whose height sets the rounded ends. Callers add sections to
 * Sections after construction. Draw maps values to x through Width / (ScaleEnd - ScaleStart) and
 * returns the vertical centre of the bar.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Translation;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages {
	public class PdfScale {
		/// <summary>
		/// Transparent by default, so the border lines and the section caps show no outline unless
		/// a colour is set.
		/// </summary>
		public PdfColor BorderColor = PdfColors.Transparent;

		public PdfRect Bounds;

		public double Height;

		public PdfColor LegendStroke = PdfColors.Black;

		public double Width;
		// width of the entire thing
		public double ScaleStart;

		public double ScaleEnd;

		public double ScaleValue;

		public string ScaleValueString;

		public PdfSize ScaleValueIndicatorSize;

		public List<PdfScaleSection> Sections;

		public double LegendFontSize;

		public double IndicatorFontSize = 16;

		public double IndicatorBorderThickness = 1;

		public TranslationID Title;
		public PdfScaleStyles Style;

		public PdfScaleIndicatorStyles IndicatorStyle;

		/// <summary>
		/// Static, so each constructor call sets it for every PdfScale; an instance's bar geometry
		/// is fixed from its value at that instance's construction.
		/// </summary>
		public static double BarMargin;

		private double barHeight;
		private double barYStart;
		private PdfRect barBounds;

		/// <summary>
		/// Creates a scale between the defined values, with the given sections.
		/// Each section has a row consisting of the different sections, and areas past the left and right, will be filled in as unlisted.
		/// The indicator is place from the current value at the given scale with the given text.
		/// </summary>
		public PdfScale(
			PdfRect bounds,
			TranslationID title,
			double scaleStart,
			double scaleEnd,
			double scaleValue,
			string scaleValueString,
			double scaleValueIndicatorWidth = 35,
			double legendFontSize = 12,
			PdfScaleStyles style = PdfScaleStyles.RoundedCorners,
			PdfScaleIndicatorStyles indicatorStyle = PdfScaleIndicatorStyles.RoundedCorners,
			double barMargin = 25.0) {
			BarMargin = barMargin;
			Bounds = bounds;
			Width = bounds.Right - bounds.Left;
			Height = bounds.Bottom - bounds.Top;
			// With a bounds height of 100 and a BarMargin of 25, the bar is 75 tall starting 25
			// below the top, and barBounds spans 37.5 starting 18.75 into the bar.
			barHeight = Height - BarMargin;
			barYStart = Bounds.Top + BarMargin;
			barBounds = new PdfRect(Bounds.Left, barYStart + (barHeight * (1d /4)), Bounds.Width, barHeight * (2d/4));
			ScaleStart = scaleStart;
			ScaleEnd = scaleEnd;
			ScaleValue = scaleValue;
			ScaleValueString = scaleValueString;
			// The indicator box is as tall as the full bar, not its middle half.
			ScaleValueIndicatorSize = new PdfSize(scaleValueIndicatorWidth, barHeight);
			IndicatorStyle = indicatorStyle;
			Title = title;

			Sections = new List<PdfScaleSection>();
			LegendFontSize = legendFontSize;
			Style = style;
		}

		// Returns the y-position of the indicator
		public double Draw(PdfPageBase context, PdfScreenPoint? titleLocation = null) {

			if (!titleLocation.HasValue) {
				context.DrawText(new PdfScreenPoint(Bounds.Left + (Width / 2), Bounds.Top), Title, PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
			} else {
				context.DrawText(titleLocation.Value, Title, PdfColors.Black, 16, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
			}

			// A zero-width range draws only the title and returns 0, skipping the sections, the
			// border and the indicator.
			if (Math.Abs(ScaleEnd - ScaleStart) < double.Epsilon) {
				return 0;
			}

			// Example: Width 400 over 0 to 200 gives 2 units per value. A section from 50 to 120
			// starts at Left + 100 and is 140 wide, and a section from -10 to 30 starts at Left
			// and is 60 wide.
			var scaleMultiplier = Width / (ScaleEnd - ScaleStart);

			for (var i = 0; i < Sections.Count; i++) {
				var section = Sections[i];
				// A section starting before ScaleStart is clamped to the left edge, and its width
				// is taken from its range clamped to the scale.
				var sectionX = Bounds.Left + (Math.Max(section.ScaleStart - ScaleStart, 0) * scaleMultiplier);
				var sectionWidth = ((Math.Min(section.ScaleEnd, ScaleEnd) - Math.Max(section.ScaleStart, ScaleStart)) * scaleMultiplier);
				var style = PdfScaleSectionStyles.Centre;
				// Only RoundedCorners gives end caps; a single section gets index 0 and so is
				// drawn LeftMost.
				if (Style == PdfScaleStyles.RoundedCorners) {
					if (i == 0) {
						style = PdfScaleSectionStyles.LeftMost;
					} else if (i == Sections.Count - 1) {
						style = PdfScaleSectionStyles.RightMost;
					}
				}
				section.Draw(context, new PdfRect(sectionX, barYStart, sectionWidth, barHeight), LegendFontSize, style, BorderColor, LegendStroke);
			}

			if (Style == PdfScaleStyles.RoundedCorners) {
				// The top and bottom edges of the bar are drawn between the rounded ends, which
				// are inset by half the barBounds height.
				var arcSize = barBounds.Height / 2.0;
				context.DrawLine(barBounds.Left + arcSize, barYStart, barBounds.Right - arcSize, barYStart, new PdfPen(BorderColor, 1));
				context.DrawLine(barBounds.Left + arcSize, barYStart + barHeight, barBounds.Right - arcSize, barYStart + barHeight, new PdfPen(BorderColor, 1));

			} else {
				context.DrawRectangle(new PdfRect(barBounds.Left, barYStart, barBounds.Width, barHeight), PdfColors.Transparent, BorderColor, 1);
			}

			// The indicator needs both a numeric value and a non-empty label.
			if (!double.IsNaN(ScaleValue) && !string.IsNullOrEmpty(ScaleValueString)) {
				DrawScaleValueIndicator(context);
			}

			return barYStart + barHeight / 2;
		}

		private void DrawScaleValueIndicator(PdfPageBase context) {
			if (Math.Abs(ScaleEnd - ScaleStart) < double.Epsilon) {
				return;
			}

			var scaleMultiplier = Width / (ScaleEnd - ScaleStart);
			// The value is clamped to the range, and the box is centred on it and then kept inside
			// the bounds. With Width 400 over 0 to 200 and a box 35 wide, a value of 250 gives
			// Left + 382.5 and is clamped to Left + 365; a value of -5 ends at Left.
			var indicatorX = ((Math.Max(Math.Min(ScaleValue, ScaleEnd), ScaleStart) - ScaleStart) * scaleMultiplier) + Bounds.Left - ScaleValueIndicatorSize.Width / 2.0;
			// make sure we are not out of bounds
			indicatorX = Math.Max(Math.Min(indicatorX, Bounds.Left + Width - ScaleValueIndicatorSize.Width), Bounds.Left);

			var indicatorRect = new PdfRect(new PdfScreenPoint(indicatorX, barYStart), ScaleValueIndicatorSize);

			// Only Box gets square corners; any other indicator style gets all corners rounded.
			var scaleIndicatorStyle = (IndicatorStyle == PdfScaleIndicatorStyles.Box) ? PdfRenderContext.RoundedRectangleCorners.None : PdfRenderContext.RoundedRectangleCorners.All;
			// The corner radius is capped at 25 and at the box's smaller side.
			var arcSize = Math.Min(Math.Min(indicatorRect.Width, indicatorRect.Height), 25);
			context.DrawRoundedRectangle(indicatorRect.Left, indicatorRect.Top, indicatorRect.Width, indicatorRect.Height, arcSize, PdfColors.White, PdfColors.Black, IndicatorBorderThickness, scaleIndicatorStyle);
			context.DrawText(new PdfScreenPoint(indicatorRect.Left + (indicatorRect.Width / 2), indicatorRect.Top + (indicatorRect.Height / 2)), ScaleValueString, PdfColors.Black, IndicatorFontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Middle);
		}
	}
}
