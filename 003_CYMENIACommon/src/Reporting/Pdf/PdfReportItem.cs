/*
 * Report item that wraps a PDF document, takes its name from the document and writes the
 * document's bytes to a stream in PDF format.
 */
using System;
using System.IO;

using CYMENIA.PDF;
using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.Pdf
{
    public class PdfReportItem : IReportItem
    {
        private IPdfDocument _doc;
        private bool _private;

        public PdfReportItem(IPdfDocument doc, bool isprivate = false)
        {
            _doc = doc;
            _private = isprivate;
        }

        public string Name
        {
            get { return _doc.Name; }
        }

        public ReportItemFormat Format
        {
            get { return ReportItemFormat.PDF; }
        }

        public bool IsPrivate
        {
            get { return _private; }
        }

        public void Serialize(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            _doc.Serialize(memory);
            // GetBuffer returns the whole underlying array, which can be longer than the data
            // written, so only Length bytes are copied out.
            Byte[] bytes = memory.GetBuffer();
            Int32 size = (Int32)memory.Length;
            stream.Write(bytes, 0, size);
        }
    }
}
