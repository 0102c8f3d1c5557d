/*
 * Report item that holds a named plain text, exposed through Content, and writes it to a stream as
 * UTF-8 bytes in TXT format.
 */
using System;
using System.Text;
using System.IO;

using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.Text
{
    public class TextReportItem : IReportItem
    {
        private string _name;
        private string _text;
        private bool _private;

        public TextReportItem(string name, string text, bool isprivate = false)
        {
            _name = name;
            _text = text;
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

        public string Content
        {
            get { return _text; }
        }

        public ReportItemFormat Format
        {
            get { return ReportItemFormat.TXT; }
        }

        public void Serialize(Stream stream)
        {
            String text = _text ?? "";
            // Null or empty text is written as "No Data", as the CSV encoder does, so the stream
            // always receives some bytes; GetBytes adds no byte order mark.
            if (string.IsNullOrEmpty(text)) { text = "No Data"; }

            Byte[] bytes = Encoding.UTF8.GetBytes(text);
            Int32 size = bytes.Length;
            stream.Write(bytes, 0, size);
        }
    }
}
