/*
 * Downloads one file at a time from a PreDownload's Source to its Target, using static state
 * shared by all callers. DownloadRequest marks the request started, then streams the response on a
 * thread-pool thread. It writes 4 KB chunks and updates Percent and DownloadState on the same
 * PreDownload object. When the download ends it deletes the target for any outcome other than
 * Downloaded, clears IsBusy and raises DownloadCompleted with that object.
 */
using System;
using System.IO;
using System.Net.Http;
using Brarito.Pattern.Client.Models;

namespace Brarito.Shared
{
    public class DownloadManager
    {
        /// <summary>
        /// Set for the length of one download; a request that arrives while it is set is dropped
        /// rather than queued, and no event is raised for it.
        /// </summary>
        private static bool IsBusy { get; set; }

        private static PreDownload PreDownload { get; set; }

        public static event DownloadCompletedDelegate DownloadCompleted;

        public delegate void DownloadCompletedDelegate(PreDownload preDownload);

        public static void DownloadRequest(PreDownload preDownload)
        {
            if (IsBusy || preDownload.IsNull()) return;

            IsBusy = true;
            PreDownload = preDownload;
            PreDownload.IsStarted = true;

            // A request cancelled before it starts completes at once on the caller's thread, and
            // no file is touched.
            if (PreDownload.IsCancelled)
            {
                IsBusy = false;
                DownloadCompleted?.Invoke(PreDownload);
                return;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(async a =>
            {
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        using (var response = await httpClient.GetAsync(PreDownload.Source, HttpCompletionOption.ResponseHeadersRead))
                        {
                            using (var fileStream = new FileStream(PreDownload.Target, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                            {
                                var totalBytes = response.Content.Headers.ContentLength;
                                var buffer = new byte[4096];
                                var bytesRead = 0;
                                long totalBytesRead = 0;
                                while ((bytesRead = await response.Content.ReadAsStreamAsync().Result.ReadAsync(buffer, 0, buffer.Length)) > 0 && !PreDownload.IsCancelled)
                                {
                                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                                    totalBytesRead += bytesRead;
                                    // Percent is a fraction from 0 to 1, not 0 to 100; for example
                                    // 2,048 of 8,192 bytes gives 0.25. A body sent without its
                                    // length counts as whole with each chunk read.
                                    PreDownload.Percent = (double)totalBytesRead / (totalBytes ?? totalBytesRead);
                                    PreDownload.DownloadState = DownloadState.Downloading;
                                }
                            }
                        }
                    }
                    // Downloaded needs Percent to reach 1, so a stream that ends early or is
                    // stopped by IsCancelled ends as Cancelled or Failed.
                    PreDownload.DownloadState = PreDownload.Percent > 0 && PreDownload.Percent >= 1 ? DownloadState.Downloaded : PreDownload.IsCancelled ? DownloadState.Cancelled : DownloadState.Failed;
                }
                catch (Exception ex)
                {
                    // An exception whose message matches "Disk" through Search is reported as
                    // DiskFull, whatever the cancel flag says.
                    PreDownload.DownloadState = ex.Message.Search("Disk", StringComparison.CurrentCultureIgnoreCase) ? DownloadState.DiskFull : PreDownload.IsCancelled ? DownloadState.Cancelled : DownloadState.Failed;
                }

                // Partial or unwanted files are removed for every outcome except Downloaded;
                // failure to delete is ignored.
                if (PreDownload.DownloadState == DownloadState.Cancelled || PreDownload.DownloadState == DownloadState.Failed || PreDownload.DownloadState == DownloadState.DiskFull)
                {
                    try
                    {
                        File.Delete(PreDownload.Target);
                    }
                    catch { }
                }

                // IsBusy is cleared before the event fires so that a handler can start the next
                // download straight away.
                IsBusy = false;
                DownloadCompleted?.Invoke(PreDownload);
            });
        }
    }
}
