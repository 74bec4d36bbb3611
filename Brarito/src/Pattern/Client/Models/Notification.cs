/*
 * Stores one notification as a SQLite row with main item, episode, texts, image, deletion flag and
 * activation time. Only IsShowed raises PropertyChanged, so bindings see read-state changes but
 * not edits to the other fields.
 */
using SQLite;
using System.ComponentModel;

namespace Brarito.Pattern.Client.Models
{
    public class Notification : INotifyPropertyChanged
    {
        private bool isShowed;

        /// <summary>
        /// Assigned by SQLite on insert; zero before that.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MainId { get; set; }
        public int EpisodeId { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Image { get; set; }
        public bool IsDeleted { get; set; }
        public string ActiveTime { get; set; }
        public bool IsShowed
        {
            get => isShowed;
            // Raises the event on every assignment, even when the value is unchanged.
            set
            {
                isShowed = value;
                OnPropertyChanged("IsShowed");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public Notification() { }
        /// <summary>
        /// Setting IsShowed here raises nothing, because no handler can be attached yet.
        /// </summary>
        public Notification(int mainId, int episodeId, string title, string subTitle, string image, bool isShowed, bool isDeleted, string activeTime)
        {
            MainId = mainId;
            EpisodeId = episodeId;
            Title = title;
            SubTitle = subTitle;
            Image = image;
            IsShowed = isShowed;
            IsDeleted = isDeleted;
            ActiveTime = activeTime;
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
