using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using Brarito.VideoPlayerLibrary;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    /// <summary>
    /// Plays one episode of an anime after another. Progress is kept in Continue (streamed) or
    /// ContinueOffline (downloaded); PlayerPage sends it to the server when it closes.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPlayer : Grid
    {
        #region Fields

        public static readonly BindableProperty AnimeProperty = BindableProperty.Create(nameof(Anime), typeof(Anime), typeof(CustomPlayer));
        /// <summary>
        /// TwoWay, so the episode the player moves on to reaches the page's view model too.
        /// </summary>
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(Content), typeof(CustomPlayer), defaultBindingMode: BindingMode.TwoWay, propertyChanged: ContentPropertyChanged);
        public static readonly BindableProperty SourceTypeProperty = BindableProperty.Create(nameof(SourceType), typeof(SourceType), typeof(CustomPlayer));

        private static readonly TimeSpan seekStep = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan saveStep = TimeSpan.FromSeconds(1);

        private TimeSpan startTime;
        private TimeSpan savedTime;
        private bool isEnded;
        // Paused by the user: a Ready after the app comes back does not start it again.
        private bool isPaused;
        private bool isFullScreen;

        #endregion Fields

        #region Properties

        public Anime Anime { get => (Anime)GetValue(AnimeProperty); set => SetValue(AnimeProperty, value); }
        public Content Content { get => (Content)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public SourceType SourceType { get => (SourceType)GetValue(SourceTypeProperty); set => SetValue(SourceTypeProperty, value); }

        private string EpisodeText => $"{Content.SeasonName} {Content.ContentName}".Trim();

        #endregion Properties

        #region Constructors

        public CustomPlayer()
        {
            InitializeComponent();

            // A missing setting reads as -1 and plays at full volume, as the settings page shows it.
            int volume = PreferenceManager.GetPreference("Volume").ToInt();
            player.VolumeTo(volume < 0 ? 100 : volume);
            isFullScreen = PreferenceManager.GetPreference("IsFullScreen").ToBool();
            expand.Text = isFullScreen ? "Küçült" : "Genişlet";
        }

        #endregion Constructors

        #region Methods

        private static void ContentPropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((CustomPlayer)bindable).Open();

        /// <summary>
        /// An episode left part way is resumed where it was left, after asking when IsAskContinue
        /// is set.
        /// </summary>
        private void Open()
        {
            isEnded = isPaused = false;
            title.Text = Anime.Title;
            episode.Text = EpisodeText;
            download.IsVisible = SourceType == SourceType.Uri;

            TimeSpan saved = SavedTime();
            if (saved.Ticks > 0 && PreferenceManager.GetPreference("IsAskContinue").ToBool())
            {
                MessagePopup popup = new MessagePopup("Kaldığın yerden devam et", $"Bu bölümü {saved:hh\\:mm\\:ss} anından izlemeye devam etmek ister misin ?", true, false, true, "Devam et", "img_play_resume", "Baştan başla", "img_restart");
                popup.DialogClosed += (isApply) => Load(isApply ? saved : TimeSpan.Zero);
                NavigationManager.PopupNavigate(popup);
            }
            else
                Load(saved);
        }

        /// <summary>
        /// The saved position of this episode; zero when the anime's saved progress is another
        /// episode's.
        /// </summary>
        private TimeSpan SavedTime()
        {
            if (SourceType == SourceType.Local)
            {
                ContinueOffline offline = DatabaseManager.CurrentUser.GetContinueOffline(Anime.Id);
                return offline?.EpisodeId == Content.Id ? offline.CurrentTime : TimeSpan.Zero;
            }
            Continue online = DatabaseManager.CurrentUser.GetContinue(Anime.Id);
            return online?.EpisodeId == Content.Id ? online.CurrentTime : TimeSpan.Zero;
        }

        private void Load(TimeSpan start)
        {
            startTime = savedTime = start;
            DatabaseManager.CurrentUser.InsertLastWatched(new LayoutCombine(Anime.Id, Content.Id, Anime.Title, EpisodeText, Anime.Image));
            player.Source = SourceType == SourceType.Local ? new FileVideoSource { File = Content.FileName } : (VideoSource)new UriVideoSource { Uri = Content.FileName };
        }

        private void Save(Content content, TimeSpan currentTime)
        {
            if (SourceType == SourceType.Local)
                DatabaseManager.CurrentUser.UpdateContinueOffline(new ContinueOffline(Anime.Id, content.Id, currentTime));
            else
                DatabaseManager.CurrentUser.UpdateContinue(new Continue(Anime.Id, content.Id, currentTime));
        }

        /// <summary>
        /// Marks the episode watched (IsAutoMark), moves the saved progress to the start of the
        /// next episode and, with IsAutoPlay, opens it.
        /// </summary>
        private void Ended()
        {
            isEnded = true;
            Content next = NavigationManager.CurrentContentList.ElementAtOrDefault(NavigationManager.CurrentContentList.IndexOf(Content) + 1);
            if (PreferenceManager.GetPreference("IsAutoMark").ToBool())
            {
                DatabaseManager.CurrentUser.UpdateWatchEpisode(new WatchEpisode(Content.Id, Anime.Id, true));
                Content.IsWatched = true;
            }
            Save(next ?? Content, TimeSpan.Zero);
            if (next != null && PreferenceManager.GetPreference("IsAutoPlay").ToBool())
                Content = next;
        }

        /// <summary>
        /// Episodes are 16:9; expanded, the picture is scaled until it covers the whole player.
        /// </summary>
        private void ApplyScale()
        {
            double ratio = Width / Height / (16d / 9);
            player.Scale = isFullScreen && Height > 0 ? Math.Max(ratio, 1 / ratio) : 1;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            ApplyScale();
        }

        /// <summary>
        /// The episode's comments, built once into PlayerPage's comments column and bound to its
        /// view model.
        /// </summary>
        private static CustomCommentView CreateCommentView()
        {
            DataTemplate template = new DataTemplate(typeof(CustomComment));
            template.SetBinding(CustomComment.CommentProperty, ".");
            CustomCommentView view = new CustomCommentView { DataTemplate = template };
            view.SetBinding(CustomCommentView.ItemsSourceProperty, nameof(PlayerPageViewModel.Comments));
            view.SetBinding(CustomCommentView.MainIdProperty, "Anime.Id");
            view.SetBinding(CustomCommentView.ContentIdProperty, "Content.Id");
            view.SetBinding(CustomCommentView.LoadMaxCountProperty, nameof(PlayerPageViewModel.MaxCount));
            view.SetBinding(CustomCommentView.LoadRequestCommandProperty, nameof(PlayerPageViewModel.LoadRequestCommand));
            view.SetBinding(CustomCommentView.LoadCountRequestCompletedProperty, nameof(PlayerPageViewModel.IsRequestCompleted));
            return view;
        }

        #endregion Methods

        #region Events

        private void Player_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VideoPlayer.Status))
            {
                play.Icon = player.Status == VideoStatus.Playing ? "img_pause" : "img_play_resume";
                play.Text = player.Status == VideoStatus.Playing ? "Duraklat" : "Oynat";
                // Ready comes once the episode is loaded: it starts from where it was left.
                if (player.Status == VideoStatus.Ready)
                {
                    if (startTime.Ticks > 0)
                        player.SeekTo(startTime);
                    startTime = TimeSpan.Zero;
                    if (!isPaused)
                        player.Play();
                }
                else if (player.Status == VideoStatus.End && !isEnded)
                    Ended();
            }
            // Duration is set right after Position on every poll of the renderer.
            else if (e.PropertyName == nameof(VideoPlayer.Duration))
            {
                time.Text = $"{player.Position:hh\\:mm\\:ss} / {player.Duration:hh\\:mm\\:ss}";
                // Progress is stored every second of playing, so whenever the page closes it
                // finds it there.
                if (player.Status == VideoStatus.Playing && (player.Position - savedTime).Duration() >= saveStep)
                    Save(Content, savedTime = player.Position);
            }
        }

        private void Play_ClickTapped(object data)
        {
            if (player.Status == VideoStatus.Playing)
            {
                player.Pause();
                isPaused = true;
                Save(Content, savedTime = player.Position);
                return;
            }
            // An ended episode plays again from its start.
            if (player.Status == VideoStatus.End)
            {
                isEnded = false;
                player.SeekTo(TimeSpan.Zero);
            }
            isPaused = false;
            player.Play();
        }

        private void Backward_Tapped(object sender, EventArgs e) => player.SeekTo(player.Position > seekStep ? player.Position - seekStep : TimeSpan.Zero);

        private void Forward_Tapped(object sender, EventArgs e) => player.SeekTo(player.Position + seekStep < player.Duration ? player.Position + seekStep : player.Duration);

        private void Speed_ClickTapped(object data) => NavigationManager.PopupNavigate(new VideoSettingsPopup());

        private void Expand_ClickTapped(object data)
        {
            isFullScreen = !isFullScreen;
            expand.Text = isFullScreen ? "Küçült" : "Genişlet";
            ApplyScale();
        }

        private void Download_ClickTapped(object data)
        {
            PagePropertyManager.ActiveDownload.AddRequest(Anime, Content);
            NavigationManager.PopupNavigate(PagePropertyManager.ActiveDownload);
        }

        private void Comments_ClickTapped(object data)
        {
            StackLayout commentLayout = PagePropertyManager.PlayerPage.FindByName<StackLayout>("commentLayout");
            if (commentLayout.Children.Count == 0)
                commentLayout.Children.Add(CreateCommentView());
            PlayerPageViewModel viewModel = (PlayerPageViewModel)BindingContext;
            viewModel.IsCommentsVisible = !viewModel.IsCommentsVisible;
        }

        #endregion Events
    }
}
