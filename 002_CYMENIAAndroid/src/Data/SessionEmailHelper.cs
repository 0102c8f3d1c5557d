/*
 * Builds Android share intents that hand report text and attachments to an app the user picks, and
 * opens the primary PDF attachment in a viewer. BeginEmailGeneration sets a busy flag and shows a
 * progress dialog. If that dialog's task finishes while the flag is still set, the run is marked
 * cancelled, and SendSessionEmail and IsEmailGenerationCancelled read that mark.
 * EndEmailGeneration clears the busy flag. Attachments are written to a ShareEmailTemp folder
 * under the application data folder and passed as FileProvider content URIs.
 */
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CYMENIA.Common.Reporting;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.Email;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Android.Data
{
    public class SessionEmailHelper : ISessionEmailHelper
    {
        /// <summary>
        /// True from Begin until End, and makes a second Begin fail.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Only Begin resets this, so after a cancel, SendSessionEmail keeps returning false until
        /// the next Begin.
        /// </summary>
        private bool isCancel;

        public async Task<bool> CanSendMail()
        {
            // Android, we don't have to check if we can share
            return await Task.FromResult(true);
        }

        public async Task<bool> BeginEmailGeneration()
        {
            // A second Begin while busy alerts and returns false without touching either flag.
            if (isBusy)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Share in progress", ""));
                return await Task.FromResult(false);
            }

            isBusy = true;
            isCancel = false;

            // Fire-and-forget: the method returns true at once, and the continuation runs whenever
            // the progress task finishes.
            ThreadHelper.Forget(UIHelper.ShowProgressWithIndicatorAsync("Preparing Report...", "", null, "Cancel")
                .ContinueWith(t =>
                {
                    // The flags are read and written on the main thread.
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        // We were cancelled...
                        if (isBusy)
                        {
                            isCancel = true;
                            ThreadHelper.Forget(UIHelper.ShowProgressWithIndicatorAsync("Cancelled...", "", TimeSpan.FromSeconds(1)));
                        }


                    });
                })
            );
            return await Task.FromResult(true);
        }

        public bool IsEmailGenerationCancelled()
        {
            return isCancel;
        }
        public void EndEmailGeneration()
        {
            // Clearing this first means a later finish of the progress task is not taken as a
            // cancel.
            isBusy = false;

            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await UIHelper.ShowProgressSuccessAsync(isCancel ? "Cancelled" : "Complete", "", TimeSpan.FromSeconds(1));
            }));
        }

        public async Task<bool> SendSessionEmail(EmailData emailData)
        {
            // A run cancelled before sending starts no intent.
            if (isCancel)
            {
                return false;
            }

            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var intent = new Intent(Intent.ActionSendMultiple);
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.MultipleTask | ActivityFlags.GrantReadUriPermission);
                intent.SetType("text/plain");
                // ExtraEmail is set only when recipients exist; subject and body are always added.
                if (emailData.Recipients is not null)
                {
                    intent.PutExtra(Intent.ExtraEmail, emailData.Recipients);
                }
                intent.PutExtra(Intent.ExtraSubject, emailData.Subject);
                intent.PutExtra(Intent.ExtraText, emailData.Body);
                if (emailData.Attachments is not null && emailData.Attachments.Count > 0)
                {
                    var urlFiles = new List<IParcelable>();
                    foreach (var a in emailData.Attachments)
                    {
                        // A cancel mid-loop stops writing files, but the chooser still opens with
                        // the files written so far, and the method returns false.
                        if (isCancel)
                        {
                            break;
                        }
                        var myFile = CreateSharedTemporaryFile(a.FileName, a.Data);
                        urlFiles.Add(myFile);
                    }
                    // The content URIs go in ExtraStream, and the GrantReadUriPermission flag lets
                    // the chosen app read them.
                    intent.PutParcelableArrayListExtra(Intent.ExtraStream, urlFiles);
                }
                CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, "Send mail..."));
                await NoOp.Task();
            });
            // Reports the cancel state as it stands after the chooser was started.
            return !isCancel;

        }

        public void OpenChartsExternal(EmailData? emailData)
        {
            // Only the attachment with the primary PDF report name is used; a null emailData or a
            // missing attachment does nothing.
            var firstPdfData = emailData?.FindAttachmentByName(DefaultReportFactory.PrimaryPdfReportFileName);
            if (firstPdfData is not null)
            {
                var intent = new Intent(Intent.ActionView);
                var uri = CreateSharedTemporaryFile(firstPdfData.FileName, firstPdfData.Data);
                intent.SetDataAndType(uri, "application/pdf");
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, "Open..."));
            }
        }

        public string? CreateTemporaryFile(string filename, Stream data, bool asUriPath)
        {

            // The filename is sanitised here, unlike in CreateSharedTemporaryFile.
            using var f = WriteTempFile(FileUtil.MakeValidFileName(filename, ""), data);
            var path = f.ToPath().ToAbsolutePath();
            // With asUriPath true, the path comes back as a URI string instead of a plain absolute
            // path.
            if (asUriPath)
                return path.ToUri().ToString();
            return path.ToString();

        }

        private global::Android.Net.Uri CreateSharedTemporaryFile(string filename, Stream data)
        {
            // Java/Android: We actually let the file share stay out of view so no need for random names
            using var f = WriteTempFile(filename, data);
            // GetUriForFile needs the authority of a configured FileProvider and a file inside the
            // paths it shares.
            var uri = FileProvider.GetUriForFile(CrossCurrentActivity.Current.AppContext, "com.peldetix.peldetix.fileprovider", f);
            return uri;
        }

        private Java.IO.File WriteTempFile(string filename, Stream data)
        {
            var basefolder = DefaultServiceLocator.Get<IFileSystemService>().ApplicationDataFolder;

            // test if doesnt exists > create it [maybe with subfolders if necessary]
            var directory = Path.Combine(basefolder, "ShareEmailTemp");
            var dirInfo = new DirectoryInfo(directory);
            // Create also makes any missing parent folders.
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            // Add you file Name in last
            var path = Path.Combine(directory, filename);

            var file = new Java.IO.File(path);
            // Deletion happens only at process exit, so files pile up until then, and a repeated
            // name reuses the same file.
            file.DeleteOnExit();
            if (!file.Exists())
            {
                file.CreateNewFile();
            }

            // FileOutputStream truncates any existing file, so reused names are fully overwritten.
            using (FileOutputStream stream = new FileOutputStream(file))
            {
                if (data is MemoryStream memoryStream)
                {
                    // ToArray copies the whole buffer whatever the stream's Position is, while the
                    // other branch copies from the current position on.
                    stream.Write(memoryStream.ToArray());
                }
                else
                {
                    // The whole source is buffered in memory before it is written.
                    var copy = new MemoryStream();
                    data.CopyTo(copy);
                    stream.Write(copy.ToArray());
                }
            }

            return file;
        }
    }
}
