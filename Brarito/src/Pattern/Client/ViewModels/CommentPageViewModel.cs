/*
 * Shows the comments of one anime picked by a navigation query. Assigning Query looks up the anime
 * and starts Initialize, which loads the first comments and the total; LoadRequestCommand then
 * appends further pages. Both paths report failure through a popup.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using MvvmHelpers;

using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows;

using Brarito.Shared;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;

namespace Brarito.Pattern.Client.ViewModels
{
    [QueryProperty(nameof(Query), nameof(Query))]
    public class CommentPageViewModel : BaseViewModel
    {
        string query;
        public string Query
        {
            get => query;
            set
            {
                // Later assignments are ignored once ExtensionManager.IsNull(query) is false, so
                // the page loads only for the first query it receives.
                if (!ExtensionManager.IsNull(query))
                    return;

                query = value;
                MainId = ExtensionManager.ToInt(query);
                Anime = DatabaseManager.CurrentClient.GetAnime(ExtensionManager.ToInt(query));
                    // Runs after Anime is assigned because Initialize reads Anime.Id; being async
                    // void, the setter returns before loading finishes.
                    Initialize();
            }
        }

        int mainId;
        public int MainId
        {
            get => mainId;
            set => SetProperty(ref mainId, value);
        }

        bool isRequestCompleted;
        public bool IsRequestCompleted
        {
            get => isRequestCompleted;
            set => SetProperty(ref isRequestCompleted, value);
        }

        Anime anime;
        public Anime Anime
        {
            get => anime;
            set => SetProperty(ref anime, value);
        }

        ObservableCollection<Comment> comments;
        public ObservableCollection<Comment> Comments
        {
            get => comments;
            set => SetProperty(ref comments, value);
        }

        int maxCount;
        public int MaxCount
        {
            get => maxCount;
            set => SetProperty(ref maxCount, value);
        }

        public ICommand DataLoadedCommand { get; }
        public ICommand LoadRequestCommand { get; }

        public CommentPageViewModel()
        {
            // Passes the number of comments already shown as the third argument, so it depends on
            // Initialize having set Comments first.
            LoadRequestCommand = new Command(async (sender) => 
            {
                (var result, int newMaxCount) = await CommentManager.GetComments(Anime.Id, 0, Comments.Count);
                // A null list together with a zero count is how a failed request is told apart
                // from an empty page.
                if (result == null && newMaxCount == 0)
                {
                    NavigationManager.PopupNavigate(new MessagePopup(
                        "Bağlantı hatası",
                        "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.",
                        false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                    IsRequestCompleted = true;
                    return;
                }

                // The new comments are added to the existing collection rather than replacing it.
                result.ForEach((t) => Comments.Add(t));

                IsRequestCompleted = true;
            });
        }

        async void Initialize()
        {
            (var result, int allMaxCount) = await CommentManager.GetComments(Anime.Id, 0, 0);
            if (result == null && allMaxCount == 0)
            {
                MessagePopup popup = new MessagePopup(
                    "Bağlantı hatası",
                    "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.",
                    false, false, false, "Geri dön", "img_back", "Geç", "img_cancel");

                // Closing this popup leaves the page, whichever button is chosen.
                popup.DialogClosed += (isApply) => NavigationManager.PageNavigateBack();
                NavigationManager.PopupNavigate(popup);
                return;
            }

            Comments = ExtensionManager.ToObservableCollection(result);
            // MaxCount is set only while it is not yet positive, so a later total never overwrites
            // the first one.
            if (MaxCount <= 0 && allMaxCount > 0)
            {
                MaxCount = allMaxCount;
            }
        }
    }
}
