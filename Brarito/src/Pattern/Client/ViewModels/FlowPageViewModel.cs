using System.Windows.Input;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using MvvmHelpers;

using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using Brarito.Pattern.Client.Popups;
using static Brarito.Shared.CommentManager;

namespace Brarito.Pattern.Client.ViewModels
{
    /// <summary>
    /// Keeps two separate comment lists, all users and followed users, and shows one depending on
    /// IsFollowed.
    /// </summary>
    public class FlowPageViewModel : BaseViewModel
    {
        bool isFollowed;
        public bool IsFollowed
        {
            get => isFollowed;
            // A switch of feed (the check boxes) is kept for the next visit and loads that feed.
            set => SetProperty(ref isFollowed, value, onChanged: () =>
            {
                OnPropertyChanged(nameof(IsAll));
                PreferenceManager.SetPreference("FlowType", value ? "Followed" : "All");
                Initialize();
            });
        }

        public bool IsAll
        {
            get => !IsFollowed;
            set => IsFollowed = !value;
        }

        bool isRequestCompleted;
        public bool IsRequestCompleted
        {
            get => isRequestCompleted;
            set => SetProperty(ref isRequestCompleted, value);
        }

        int allMaxCount;
        public int AllMaxCount
        {
            get => allMaxCount;
            set => SetProperty(ref allMaxCount, value);
        }

        int followedMaxCount;
        public int FollowedMaxCount
        {
            get => followedMaxCount;
            set => SetProperty(ref followedMaxCount, value);
        }

        ObservableCollection<Flow> allComments;
        public ObservableCollection<Flow> AllComments
        {
            get => allComments;
            set => SetProperty(ref allComments, value);
        }

        ObservableCollection<Flow> followedComments;
        public ObservableCollection<Flow> FollowedComments
        {
            get => followedComments;
            set => SetProperty(ref followedComments, value);
        }

        public ICommand DataLoadedCommand { get; }
        public ICommand LoadRequestCommand { get; }

        public FlowPageViewModel()
        {
            LoadRequestCommand = new Command(async (sender) => 
            {
                // The offset is the size of the list currently shown, so paging one feed never
                // shifts the other. A list that Initialize has not filled yet asks for nothing:
                // its first page is still on its way.
                bool followed = IsFollowed;
                ObservableCollection<Flow> comments = followed ? FollowedComments : AllComments;
                if (comments == null)
                {
                    IsRequestCompleted = true;
                    return;
                }

                var result = await GetComments(followed ? FlowType.Followed : FlowType.All, comments.Count);

                // Null means the request failed; an empty page ends the feed.
                if (result == null)
                {
                    NavigationManager.PopupNavigate(new MessagePopup(
                        "Bağlantı hatası",
                        "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.",
                        false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                    IsRequestCompleted = true;
                    return;
                }

                // The feed is the one read before the await, so switching feeds mid-request still
                // adds the page to the list it was asked for.
                if (followed)
                {
                    result.ForEach((t) => FollowedComments.Add(t));
                    FollowedMaxCount = FollowedComments.Count + (result.Count > 0 ? 1 : 0);
                }
                else
                {
                    result.ForEach((t) => AllComments.Add(t));
                    AllMaxCount = AllComments.Count + (result.Count > 0 ? 1 : 0);
                }

                IsRequestCompleted = true;
            });

            // Initialize is fire-and-forget; the constructor returns before the first page
            // arrives.
            Initialize();
        }

        async void Initialize()
        {
            // The chosen feed is remembered between sessions; any stored value other than
            // "Followed" falls back to the everyone feed. The field is set: the property would
            // save and load again.
            isFollowed = PreferenceManager.GetPreference("FlowType") == "Followed";
            var result = await GetComments(IsFollowed ? FlowType.Followed : FlowType.All, 0);

            if (result == null)
            {
                MessagePopup popup = new MessagePopup(
                    "Bağlantı hatası",
                    "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.",
                    false, false, false, "Geri dön", "img_back", "Geç", "img_cancel");

                popup.DialogClosed += (isApply) => NavigationManager.PageNavigateBack();
                NavigationManager.PopupNavigate(popup);
                return;
            }

            // Only the chosen feed is loaded; the other collection stays null until something
            // fills it. The Flow answer carries no total: while pages bring comments, one more
            // is asked for at the end of the list.
            if (IsFollowed)
            {
                FollowedComments = ExtensionManager.ToObservableCollection(result);
                FollowedMaxCount = result.Count + (result.Count > 0 ? 1 : 0);
            }
            else
            {
                AllComments = ExtensionManager.ToObservableCollection(result);
                AllMaxCount = result.Count + (result.Count > 0 ? 1 : 0);
            }
        }
    }
}
