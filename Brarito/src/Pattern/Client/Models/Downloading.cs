/*
 * Tracks one download in progress for display. Percent and DownloadState raise change
 * notification, so a bound progress view updates as they change.
 */
namespace Brarito.Pattern.Client.Models
{
    public class Downloading: MvvmHelpers.BaseViewModel
    {
        public Downloading() { }
        public Downloading(int id, int mainId, string title, string contentName, string image, double percent, DownloadState downloadState)
        {
            Id = id;
            MainId = mainId;
            // Title is not declared in this class; it is the Title property inherited from the
            // MvvmHelpers BaseViewModel.
            Title = title;
            ContentName = contentName;
            Image = image;
            Percent = percent;
            DownloadState = downloadState;
        }

        /// <summary>
        /// Plain properties that are set once and raise no change notification.
        /// </summary>
        public int Id { get; set; }
        public int MainId { get; set; }
        public string ContentName { get; set; }
        public string Image { get; set; }
        private double percent;
        public double Percent
        {
            get => percent;
            set => SetProperty(ref percent, value);
        }
        private DownloadState downloadState;
        public DownloadState DownloadState
        {
            get => downloadState;
            set => SetProperty(ref downloadState, value);
        }

    }
}
