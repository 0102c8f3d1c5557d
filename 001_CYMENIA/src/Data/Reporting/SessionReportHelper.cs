using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Serialization;
using CYMENIA.Common.Reporting.Text;
using CYMENIA.Data.Email;
using CYMENIA.Data.Model;
using CYMENIA.PDF;
using CYMENIA.Services;
using CYMENIA.Util;

namespace CYMENIA.Data.Reporting
{
    /// <summary>
    /// Builds a session's report (PDF, data tables, FIT) with the share options of the
    /// configuration, and hands it to the e-mail/share helper of the platform.
    /// </summary>
    public static class SessionReportHelper
    {
        /// <summary>
        /// Speeds in the report use the speed unit chosen for display (km/h unless set).
        /// </summary>
        public static MeasurementUnitConvertTable CreateUnitConversionTable()
        {
            var table = new MeasurementUnitConvertTable();
            var speedUnit = ConfigurationManager.Current?.GetDisplayMeasurementUnitOrDefault(MeasurementType.Speed, MeasurementUnit.KilometersPerHour)
                ?? MeasurementUnit.KilometersPerHour;
            table.Add(MeasurementType.Speed, speedUnit);
            table.Add(MeasurementType.StepSpeedIntensity, speedUnit);
            table.Add(MeasurementType.FutureStepSpeedIntensity, speedUnit);
            return table;
        }

        /// <summary>
        /// Null when the session is null or the generation was cancelled. The e-mail content goes
        /// to the body, every public report item becomes an attachment.
        /// </summary>
        public static async Task<EmailData> GenerateSessionReportAsync(Session session, IReportBuilderProgress progress)
        {
            if (session == null)
                return null;

            var config = ConfigurationManager.Current;
            // Reloaded: the share options page may have just changed the organization's logo.
            await session.UpdateOrganizationAsync();
            var organization = session.OrganizationForSession;
            var imageFactory = DefaultServiceLocator.Get<IReportImageFactory>();
            if (imageFactory is ReplacementReportImageFactory replacement)
            {
                // The organization's own logo replaces the default one only while it asks for it.
                replacement.ReplaceImage(ReportImageType.ReportLogo, organization != null && organization.ShouldReplaceReportImage
                    ? new MemoryStream(Convert.FromBase64String(organization.PrimaryImage))
                    : null);
            }

            var athlete = await session.FindAthleteForSessionAsync();
            var reportSession = new ReportingSessionModel(organization, athlete, session.Meta, session.Data);
            var factory = new DefaultReportFactory(
                DefaultServiceLocator.Get<IPdfFactory>(),
                DefaultServiceLocator.Get<IMeasurementPlotFactory>(),
                imageFactory,
                DefaultServiceLocator.Get<IReportTranslationsProviderFactory>());
            var appVersion = DefaultServiceLocator.Get<IEnvironmentService>()?.GetSystemMeta()?.AppVersion;

            var report = await Task.Run(() => factory.Create(
                reportSession,
                $"App Version: {appVersion}",
                progress,
                config.TableFormat == TableFormat.XLSX ? ReportItemFormat.XLSX : ReportItemFormat.CSV,
                config.ReportLanguage,
                config.AverageDataIntervalSeconds,
                true,
                true,
                config.EmailReportStyle == EmailReportStyle.Detailed,
                CreateUnitConversionTable()));
            if (report == null || progress?.Cancelled == true)
                return null;

            DefaultServiceLocator.Get<Analytics.IAnalytics>()?.TrackExportReport(session, config.ReportLanguage);

            var serializer = new DefaultReportSerializer();
            var data = new EmailData
            {
                Subject = report.FriendlyName,
                Body = (report.Items.OfType<TextReportItem>().FirstOrDefault(x => x.IsPrivate))?.Content ?? string.Empty
            };
            foreach (var item in report.Items.Where(x => !x.IsPrivate))
            {
                var stream = new MemoryStream();
                item.Serialize(stream);
                stream.Position = 0;
                data.Attachments.Add(new AttachmentData
                {
                    FileName = serializer.GetFileNameFor(item),
                    MimeType = GetMimeType(item.Format),
                    Data = stream
                });
            }
            return data;
        }

        /// <summary>
        /// Sends the given report, or the session's report made now when none is given.
        /// </summary>
        public static Task CompleteEmailAction(Session session, IReportBuilderProgress progress, EmailData data)
            => SendAsync(session, progress, data);

        /// <summary>
        /// The platform helper offers the same attachments to any app that takes them.
        /// </summary>
        public static Task CompleteShareAction(Session session, IReportBuilderProgress progress, EmailData data)
            => SendAsync(session, progress, data);

        public static void OpenChartsExternal(EmailData data)
        {
            DefaultServiceLocator.Get<ISessionEmailHelper>()?.OpenChartsExternal(data);
        }

        private static async Task SendAsync(Session session, IReportBuilderProgress progress, EmailData data)
        {
            var helper = DefaultServiceLocator.Get<ISessionEmailHelper>();
            if (helper == null || !await helper.CanSendMail() || !await helper.BeginEmailGeneration())
                return;
            try
            {
                data ??= await GenerateSessionReportAsync(session, progress ?? new HelperProgress(helper));
                if (data != null && !helper.IsEmailGenerationCancelled())
                    await helper.SendSessionEmail(data);
            }
            finally
            {
                helper.EndEmailGeneration();
            }
        }

        private static string GetMimeType(ReportItemFormat format)
        {
            switch (format)
            {
                case ReportItemFormat.PDF: return "application/pdf";
                case ReportItemFormat.CSV: return "text/csv";
                case ReportItemFormat.XLSX: return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case ReportItemFormat.TXT: return "text/plain";
                case ReportItemFormat.ZIP: return "application/zip";
                case ReportItemFormat.PNG: return "image/png";
                default: return "application/octet-stream";
            }
        }

        /// <summary>
        /// Stops the report building when the user cancels the helper's progress prompt.
        /// </summary>
        private class HelperProgress : IReportBuilderProgress
        {
            private readonly ISessionEmailHelper _helper;

            public HelperProgress(ISessionEmailHelper helper) => _helper = helper;

            public bool Cancelled => _helper.IsEmailGenerationCancelled();

            public void OnProgress(int current, int total) { }
        }
    }
}
