/*
 * Tracks one queued download: identifiers, display name and image, source and target, plus
 * progress and state. Percent and DownloadState notify bindings through SetProperty; the other
 * fields are plain properties whose changes raise nothing.
 */
using MvvmHelpers;

namespace Brarito.Pattern.Client.Models
{
    public class PreDownload : BaseViewModel
    {
        private double percent;
        private DownloadState downloadState;

        public int MainId { get; set; }
        public int ContentId { get; set; }
        public string ContentName { get; set; }
        public string Image { get; set; }
        public string Source { get; set; }
        public string Target { get; set; }
        public bool IsStarted { get; set; }
        public bool IsCancelled { get; set; }
        /// <summary>
        /// Notifies only when the value differs, so repeated progress reports with the same number
        /// cause no update.
        /// </summary>
        public double Percent
        {
            get => percent;
            set => SetProperty(ref percent, value);
        }
        public DownloadState DownloadState
        {
            get => downloadState;
            set => SetProperty(ref downloadState, value);
        }

        public PreDownload()
        {

        }
        /// <summary>
        /// Title is not declared here; it comes from BaseViewModel, which also raises change
        /// notification for it.
        /// </summary>
        public PreDownload(int mainId, int contentId, string title, string contentName, string image, string source, string target, double percent, DownloadState downloadState, bool isStarted, bool isCancelled)
        {
            MainId = mainId;
            ContentId = contentId;
            Title = title;
            ContentName = contentName;
            Image = image;
            Source = source;
            Target = target;
            Percent = percent;
            DownloadState = downloadState;
            IsStarted = isStarted;
            IsCancelled = isCancelled;
        }
    }
}
