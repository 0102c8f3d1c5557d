/*
 * Collects report settings, data and pages through chained setters, then renders every collected
 * page into one PDF document. Setters only store references, and each setter returns the builder
 * so calls can be chained. AddPdfItemPages copies the current session, averaged, raw and protocol
 * data into each page it makes, so those setters must run before it. Create then adds one blank
 * page per collected page, gives it its number, the total, the plot factory and the image factory,
 * and renders it. The two Create*ForPdf methods turn session log and device data into table items
 * for AddPdfItemPages.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Plot;
using CYMENIA.PDF;
using CYMENIA.Common.Reporting.Reports.Tables;
using CYMENIA.Common.Reporting.Tables;
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Translation;
using System.Linq;
using System;

namespace CYMENIA.Common.Reporting.Reports.PdfPages
{
    class PdfBuilder
    {
        /// <summary>
        /// Default document title; Create turns a null name into an empty string.
        /// </summary>
        private string _name = "Document";
        private PDF.IPdfFactory _pdfFactory;
        private IMeasurementPlotFactory _plotFactory;
        private IReportImageFactory _reportImageFactory;

        /// <summary>
        /// Pages render in the order they were added, and that order sets their page numbers.
        /// </summary>
        private List<PdfPageBase> _pages = new List<PdfPageBase>();

        private IMeasurementSession _session;

        private MeasurementDataSet _averagedData;
        private MeasurementDataSet _rawData;
        ProtocolActualData _protocolData;
        /// <summary>
        /// Each setter below replaces the stored value and returns the same builder.
        /// </summary>
        public PdfBuilder Name(string name)
        {
            _name = name;
            return this;
        }

        public PdfBuilder Factory(IPdfFactory factory)
        {
            _pdfFactory = factory;
            return this;
        }

        public PdfBuilder PlotFactory(IMeasurementPlotFactory factory)
        {
            _plotFactory = factory;
            return this;
        }

        public PdfBuilder ReportImageFactory(IReportImageFactory factory)
        {
            _reportImageFactory = factory;
            return this;
        }

        public PdfBuilder Session(IMeasurementSession session)
        {
            _session = session;
            return this;
        }

        public PdfBuilder AveragedData(MeasurementDataSet data)
        {
            _averagedData = data;
            return this;
        }
        public PdfBuilder RawData(MeasurementDataSet data)
        {
            _rawData = data;
            return this;
        }
        public PdfBuilder ProtocolData(ProtocolActualData data)
        {
            _protocolData = data;
            return this;
        }
        public PdfBuilder AddPage(PdfPageBase page)
        {
            _pages.Add(page);
            return this;
        }

        /// <summary>
        /// Pairs items two per page: for 5 items the loop makes pages (0,1) and (2,3), and the odd
        /// count adds (4,null). An empty list adds no page, and one item gives a single page with a
        /// null second slot.
        /// </summary>
        public PdfBuilder AddPdfItemPages(IList<PdfItem> items, CYMENIA.Common.Reporting.Model.ReportSettings settings)
        {
            for (var i = 1; i < items.Count; i += 2)
            {
                AddPage(new PdfPageDualItem(settings,
                                            _session,
                                            _averagedData,
                                            _rawData,
                                            _protocolData,
                                            items[i - 1],
                                            items[i]));
            }

            if ((items.Count % 2) != 0)
                AddPage(new PdfPageDualItem(settings, _session, _averagedData, _rawData, _protocolData, items[items.Count - 1], null));

            return this;
        }

        /// <summary>
        /// Wraps each plot in a graph item, keeping the input order; an empty list gives an empty
        /// result.
        /// </summary>
        public List<PdfItem> CreateGraphItems(IList<IMeasurementPlot> measurementPlots)
        {
            List<PdfItem> graphItems = new List<PdfItem>();
            foreach (var item in measurementPlots)
            {
                graphItems.Add(new PdfGraphItem(item));
            }
            return graphItems;
        }
        
        /// <summary>
        /// The same timeColumn value goes to both the table builder and each table item, so the two
        /// agree. Only log records whose Type equals SessionMark are used.
        /// </summary>
        public List<PdfItem> CreateSessionMarksTablesForPdf(IMeasurementSession session)
        {
            List<PdfItem> results = new List<PdfItem>();
            var timeColumn = 13;
            var tables = SessionMarksTableBuilder.Create(session.LogData.Where(x => x.Type == MeasurementRecordType.SessionMark), true, timeColumn);
            foreach (var t in tables)
            {
                if (!t.IsEmpty)
                {
                    // Column width fractions add up to 1, so the two columns fill the item width;
                    // empty tables are skipped and produce no item.
                    results.Add(new PdfTableItem(t, timeColumn, new double[] { 0.15, 0.85 }, 22));
                }
            }
            return results;
        }
        public List<PdfItem> CreateDeviceInformationForPdf(IMeasurementSession session)
        {
            List<PdfItem> results = new List<PdfItem>();
            var headerColumn = 6;
            var tables = DeviceInformationTableBuilder.Create(session, headerColumn);
            foreach (var t in tables)
            {
                if (!t.IsEmpty)
                {
                    // Three column fractions that add up to 1; as with session marks, empty tables
                    // add nothing.
                    results.Add(new PdfTableItem(t, headerColumn, new double[] { 0.3, 0.3, 0.4 }, 45));
                }
            }
            return results;
        }
        
        /// <summary>
        /// _pdfFactory must be set before this call. PlotFactory and ReportImageFactory are only
        /// read here, so they can be set at any point before Create.
        /// </summary>
        public IPdfDocument Create()
        {
            var document = _pdfFactory.CreateDocument(_name ?? "");

            var pageNumber = 1;
            var pageTotal = _pages.Count;
            foreach (var page in _pages)
            {
                // 595 by 842 points is the A4 size in PDF units; the page is added before Render
                // so the page draws onto it.
                document.AddPage(595, 842);
                page.PageNumber = pageNumber;
                page.PageTotal = pageTotal;
                page.PlotFactory = _plotFactory;
                page.ImageFactory = _reportImageFactory;
                page.Render(document);
                pageNumber++;
            }

            return document;
        }

        
    }
}
