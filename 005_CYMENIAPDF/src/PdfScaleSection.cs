namespace CYMENIA.PDF
{
	/// <summary>
	/// Represents a section along the scale. Defines its color and optionally a label.
	/// </summary>
	public class PdfScaleSection
	{
		#region Fields
		/// <summary>
		/// Start value of this section along the scale.
		/// </summary>
		public readonly double ScaleStart;
		/// <summary>
		/// End value of this section along the scale.
		/// </summary>
		public readonly double ScaleEnd;
		/// <summary>
		/// Title of this section. |Blank if not title.
		/// </summary>
		public readonly string Title;
		/// <summary>
		/// Fill color of this color section.
		/// </summary>
		public readonly PdfColor Fill;
		#endregion

		#region Methods

		/// <summary>
		/// Creates an instance of the scale section. A start value less than the end value should be given.
		/// </summary>
		/// <param name="scaleStart">Start value of this section along the scale.</param>
		/// <param name="scaleEnd">End value of this section along the scale.</param>
		/// <param name="fill">Fill color.</param>
		/// <param name="title">Title if present. Blank if not title.</param>
		public PdfScaleSection(double scaleStart, double scaleEnd, PdfColor fill, string title = "")
		{
			// The values are stored as given; a start greater than the end yields a negative
			// drawing width.
			ScaleStart = scaleStart;
			ScaleEnd = scaleEnd;
			Fill = fill;
			Title = title;
		}

		/// <summary>
		/// Draws this section onto PDF render context. If this section is at the tip of a bar with rounded corners, it will be drawn with a rounded corner.
		/// </summary>
		/// <param name="context">Rendering context.</param>
		/// <param name="bounds">Bounds of this section.</param>
		/// <param name="fontSize">Font size of the section's title text.</param>
		/// <param name="style">Style of this section.</param>
		public void Draw(PdfRenderContext context, PdfRect bounds, double fontSize, PdfScaleSectionStyles style, PdfColor borderColor, PdfColor legendColor)
		{
			// Drawing is skipped for a null context or default bounds.
			if (context == null || bounds.Equals(default(PdfRect))) return;
			// A zero-width or zero-height section draws nothing, including its label.
			if (System.Math.Abs(bounds.Width) < double.Epsilon || System.Math.Abs(bounds.Height) < double.Epsilon) return;
			// The fill covers the middle half of the given height, matching the band in PdfScale.
			var barBounds = new PdfRect(bounds.Left, bounds.Top + (bounds.Height * 1.0 / 4.0), bounds.Width, bounds.Height * 2.0 / 4.0);
			var radius = barBounds.Height / 2.0;
			// A zero thickness gives fills with no outline; only the end caps take the border
			// colour.
			var lineThickness = 0.0;
			switch (style)
			{
				case PdfScaleSectionStyles.Centre:
					context.DrawRectangle(barBounds, Fill, PdfColors.Transparent, lineThickness);
					// The label is centred below the bounds, 2 points under the bottom.
					context.DrawText(new PdfScreenPoint(bounds.Left + bounds.Width / 2.0, bounds.Bottom + 2), Title, legendColor, fontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
					break;
				case PdfScaleSectionStyles.LeftMost:
					// The circle forms the rounded left end, and the rectangle starts at its
					// centre so the two overlap into one shape.
					context.DrawCircle(new PdfScreenPoint(barBounds.Left + radius, barBounds.Top + radius), radius, Fill, borderColor);
					context.DrawRectangle(new PdfRect(barBounds.Left + radius, barBounds.Top, barBounds.Width - radius, barBounds.Height), Fill, PdfColors.Transparent, lineThickness);
					context.DrawText(new PdfScreenPoint(bounds.Left + bounds.Width / 2.0, bounds.Bottom + 2), Title, legendColor, fontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
					break;
				case PdfScaleSectionStyles.RightMost:
					// The circle sits at the right end, and the rectangle is shortened by the
					// radius so it stops at the circle's centre.
					context.DrawCircle(new PdfScreenPoint(barBounds.Right - radius, barBounds.Top + radius), radius, Fill, borderColor);
					context.DrawRectangle(new PdfRect(barBounds.Left, barBounds.Top, barBounds.Width - radius, barBounds.Height), Fill, PdfColors.Transparent, lineThickness);
					context.DrawText(new PdfScreenPoint(bounds.Left + bounds.Width / 2.0, bounds.Bottom + 2), Title, legendColor, fontSize, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
					break;
			}
		}
		#endregion
	}
}
