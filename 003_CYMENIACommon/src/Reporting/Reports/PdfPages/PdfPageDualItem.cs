/*
 * A page that stacks up to two PdfItems vertically, each in an equal-height rectangle, with
 * centered footer text and a page number at the bottom. Null items are dropped in the constructor.
 * Render loops over the items twice with identical rectangles so that each item can draw different
 * content on pass 1 and pass 2.
 */
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages {
	internal class PdfPageDualItem : PdfPageBase {
		private const double ItemInset = 25;

		private List<PdfItem> _items;

		public PdfPageDualItem(ReportSettings settings, IMeasurementSession session, MeasurementDataSet averagedData, MeasurementDataSet rawData, ProtocolActualData protocolData, PdfItem first, PdfItem second) : base(settings, session, averagedData, rawData, protocolData) {
			_items = new List<PdfItem>();
			if (first != null) {
				_items.Add(first);
			}

			if (second != null) {
				_items.Add(second);
			}
		}

		public override void Render(IPdfDocument document) {
			base.Render(document);

			DrawBottomText();

			var titleHeight = 44;
			var spacingMargins = 22;
			// For example, a page height of 842 and a YMargin of 30 give (842 - 60 - 44 - 22 - 50)
			// / 2 = 333 per item.
			var itemHeight = (PageHeight - (YMargin * 2) - titleHeight - spacingMargins - 50) / 2;
			var itemWidth = PageWidth - (XMargin * 2) - 50;

			for (var renderPass = 1; renderPass <= 2; renderPass++) {
				// The rectangle is reset at the start of each pass so both passes place every item
				// at the same position.
				var rect = new PdfRect(XMargin + ItemInset, YMargin + ItemInset, itemWidth, itemHeight);
				foreach (var item in _items) {
					if (item != null) {
						item.Render(this, document, rect, renderPass);
						// The next item starts one title height plus one item height lower.
						rect = rect.Offset(0, titleHeight + itemHeight);
					}
				}
			}
		}

		private void DrawBottomText() {
			var footerText = new PdfScreenPoint(PageWidth / 2, PageHeight - YMargin - 5);
			DrawText(footerText, "www.metabolic-lab.example", PdfColors.VmColor, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Bottom);

			// The first text is bottom-aligned above this point; the page number is top-aligned 5
			// units lower, at the bottom margin line.
			footerText = new PdfScreenPoint(footerText.X, footerText.Y + 5);
			DrawText(footerText, PageNumberString, PdfColors.Gray, 12, PdfHorizontalAlignment.Center, PdfVerticalAlignment.Top);
		}
	}
}
