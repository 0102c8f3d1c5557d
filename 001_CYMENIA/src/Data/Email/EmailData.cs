/*
 * Holds the parts of an email message, with subject and body starting empty and an empty
 * attachment list. It adds a helper that writes the primary PDF report attachment out to a
 * temporary file.
 */
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Reporting;
using CYMENIA.Util;

namespace CYMENIA.Data.Email
{
    public class EmailData
    {
        public EmailData()
        {
            Subject = string.Empty;
            Body = string.Empty;
            Attachments = new List<AttachmentData>();
        }

        /// <summary>
        /// Addresses the message is meant for; null leaves the addressee to the user.
        /// </summary>
        public string[] Recipients { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<AttachmentData> Attachments { get; set; }

        /// <summary>
        /// Compares file names ordinally and ignoring case, returning the first match or null.
        /// </summary>
        public AttachmentData FindAttachmentByName(string name)
        {
            return Attachments.Where(x => string.Compare(x.FileName, name, System.StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
        }
    }

    public static class EmailDataHelper
    {
        /// <summary>
        /// Looks up the attachment named by DefaultReportFactory.PrimaryPdfReportFileName. When the
        /// email data is null or has no such attachment, it returns an empty string. Otherwise it
        /// returns what the ISessionEmailHelper from the service locator gives back for the file it
        /// creates.
        /// </summary>
        public static string CreateTemporyChartsPDF(this EmailData emailData)
        {
            string temporyPDF = string.Empty;

            var pdfAttachment = emailData?.FindAttachmentByName(DefaultReportFactory.PrimaryPdfReportFileName);
            if (pdfAttachment != null)
            {
                ISessionEmailHelper emailHelper = DefaultServiceLocator.Get<ISessionEmailHelper>();
                temporyPDF = emailHelper.CreateTemporaryFile(pdfAttachment.FileName, pdfAttachment.Data, true);
            }

            return temporyPDF;
        }
    }
}
