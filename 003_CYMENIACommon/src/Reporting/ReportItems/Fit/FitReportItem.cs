/*
 * Report item in FIT format whose content is a caller-supplied memory stream, copied as-is into
 * the target stream on each Serialize call.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.ReportItems.Fit
{
    public class FitReportItem : IReportItem
    {
        private string _name;
        private MemoryStream _stream;
        private bool _private;

        public FitReportItem(string name,
                             MemoryStream stream,
                             bool isprivate = false)
        {
            _name = name;
            _stream = stream;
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

        public ReportItemFormat Format
        {
            get { return ReportItemFormat.FIT; }
        }

        public void Serialize(Stream stream)
        {
            // Rewinding first makes every call copy the whole content; without it a second call
            // would copy nothing, since CopyTo leaves the source at its end.
            _stream.Position = 0;
            _stream.CopyTo(stream);
        }
    }
}
