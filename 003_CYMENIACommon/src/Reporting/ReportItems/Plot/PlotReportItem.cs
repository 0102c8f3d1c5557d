/*
 * Report item that carries a plot object, exposed through Content, and reports PNG as its format.
 */
using System.IO;

using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.ReportItems.Plot
{
    public class PlotReportItem : IReportItem
    {
        private string _name;
        private IPlot _plot;
        private bool _private;

        public PlotReportItem(IPlot plot,
                                  string name = "",
                                  bool isprivate = false)
        {
            // A null or empty name falls back to the plot's title, so an item built from a plot
            // alone, as the summary report builder does, is named after that title; the plot must
            // be non-null in that case.
            _name = string.IsNullOrEmpty(name) ? plot.Title : name;
            _plot = plot;
            _private = isprivate;
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsPrivate
        {
            get { return _private; }
        }

        public IPlot Content
        {
            get { return _plot; }
        }

        public ReportItemFormat Format
        {
            get { return ReportItemFormat.PNG; }
        }

        public void Serialize(Stream stream)
        {
        }
    }
}
