/*
 * Base for content a page draws into a given rectangle, once per render pass.
 */
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.PdfPages {
	public abstract class PdfItem {
		public abstract void Render(PdfPageBase page, IPdfDocument document, PdfRect rect, int renderPass);
	}
}
