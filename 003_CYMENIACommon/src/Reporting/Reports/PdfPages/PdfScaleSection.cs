/*
 * One coloured range on a PdfScale: its value range, fill and optional title. Draw fills the
 * middle half of the given bounds and writes the title centred 2 units below the bounds. LeftMost
 * and RightMost add a circle at one end as a rounded cap. Nothing is drawn for a null context,
 * default or zero-sized bounds, or an unlisted style.
 */
using System;
using CYMENIA.Common.Translation;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages {
	public class PdfScaleSection {
		public readonly double ScaleStart;
		public readonly double ScaleEnd;
		public readonly TranslationID Title;
		public readonly PdfColor Fill;

		public PdfScaleSection(double scaleStart, double scaleEnd, PdfColor fill, TranslationID title = TranslationID.None) {
			ScaleStart = scaleStart;
			ScaleEnd = scaleEnd;
			Fill = fill;
			Title = title;
		}

		/// <summary>
		/// Note: For centered tabs you need to pass a rect twice as tall as the height you want to use.
		/// </summary>
		public void Draw(PdfPageBase context, PdfRect bounds, double fontSize, PdfScaleSectionStyles style, PdfColor borderColor, PdfColor legendColor) {
			if (context == null || bounds.Equals(default(PdfRect))) {
				return;
			}

			if (Math.Abs(bounds.Width) < double.Epsilon || Math.Abs(bounds.Height) < double.Epsilon) {
				return;
			}

			// For bounds 40 tall, the band starts 10 below the top and is 20 tall, with an arc
			// radius of 10.
			var rect = new PdfRect(bounds.Left, bounds.Top + bounds.Height * (1d / 4), bounds.Width, bounds.Height * (2d / 4));
			var arcSize = rect.Height / 2.0;

			switch (style) {
				default:
					return;
				case PdfScaleSectionStyles.Centre:
					context.DrawRectangle(rect, Fill, PdfColors.Transparent, 0);
					context.DrawText(new PdfScreenPoint(bounds.Left + bounds.Width / 2, bounds.Bottom + 2), Title, legendColor, fontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
					return;
				case PdfScaleSectionStyles.LeftMost:
					// The circle is centred one radius in from the left and the rectangle starts
					// at that centre, so the left half of the circle forms the cap; only the
					// circle is outlined with borderColor.
					context.DrawCircle(new PdfScreenPoint(rect.Left + arcSize, rect.Top + arcSize), arcSize, Fill, borderColor);
					context.DrawRectangle(new PdfRect(rect.Left + arcSize, rect.Top, rect.Width - arcSize, rect.Height), Fill, PdfColors.Transparent, 0);

					context.DrawText(new PdfScreenPoint(bounds.Left + bounds.Width / 2, bounds.Bottom + 2), Title, legendColor, fontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);

					return;
				case PdfScaleSectionStyles.RightMost:
					context.DrawCircle(new PdfScreenPoint(rect.Right - arcSize, rect.Top + arcSize), arcSize, Fill, borderColor);
					// Mirror of LeftMost: the rectangle stops one radius short of the right edge,
					// where the circle is centred.
					context.DrawRectangle(new PdfRect(rect.Left, rect.Top, rect.Width - arcSize, rect.Height), Fill, PdfColors.Transparent, 0);

					context.DrawText(new PdfScreenPoint(bounds.Left + bounds.Width / 2, bounds.Bottom + 2), Title, legendColor, fontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
					return;
			}
		}
	}
}
