/*
 * File name, MIME type and in-memory content of one email attachment.
 */
using System.IO;

namespace CYMENIA.Data.Email
{
    public class AttachmentData
    {
        public string FileName { get; set; }

        public string MimeType { get; set; }

        public MemoryStream Data { get; set; }
    }
}
