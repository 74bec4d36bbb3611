/*
 * Shows one anime's page. Shell hands over the anime's id through Query, and Load fetches its
 * episodes and seasons through InitializeManager.GetContent. On success it fills the header,
 * cover, categories, description and season groups. The episode list is kept in contents and
 * shared through NavigationManager.CurrentContentList, which the player reads to find the tapped
 * episode. OnAppearing writes the list back there when this page shows again. Taps open the detail
 * popup, the more popup or the player, or queue a download. The anime field stays null until Show
 * runs.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using Brarito.VideoPlayerLibrary;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Query), nameof(Query))]
    public partial class AnimePage : ContentPage
    {
        /// <summary>
        /// Set only by Show; the tap handlers below read it.
        /// </summary>
        private Anime anime;
        /// <summary>
        /// Null until the load succeeds, so OnAppearing leaves the shared list alone before then.
        /// </summary>
        private List<Content> contents;

        /// <summary>
        /// Shell applies the anime's id; the page shows once its episodes have come.
        /// </summary>
        public string Query { set => Load(value.ToInt()); }

        public AnimePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The player and AnimeMorePopup read this page's episodes from there; another anime's
            // page may have replaced them.
            if (contents != null)
                NavigationManager.CurrentContentList = contents;
        }

        /// <summary>
        /// A failed load goes back; an adult anime asks first while the IsSensitive setting is on.
        /// </summary>
        private async void Load(int mainId)
        {
            // The status is "Success", "Connection Failed" or "Anime Is Null".
            var (episodes, seasonList, item, status) = await InitializeManager.GetContent(mainId);
            if (status != "Success")
            {
                // Any failure other than "Connection Failed" gets the not-found message.
                MessagePopup failed = status == "Connection Failed"
                    ? new MessagePopup("Bağlantı hatası", "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.", false, false, false, "Geri dön", "img_back")
                    : new MessagePopup("Anime bulunamadı", "Bu anime bulunamadı! Bakım için kaldırılmış olabilir, lütfen gün içerisinde tekrar dene.", false, false, false, "Geri dön", "img_back");
                // Either popup leaves the page when it is closed, whichever button is pressed.
                failed.DialogClosed += (isApply) => NavigationManager.PageNavigateBack();
                NavigationManager.PopupNavigate(failed);
                return;
            }

            // Captures item, episodes and seasonList. It runs at once, or only after the user
            // accepts the sensitive-content question.
            void Show()
            {
                anime = item;
                // Storing the list in contents as well lets OnAppearing restore it after another
                // page has replaced the shared list.
                NavigationManager.CurrentContentList = contents = episodes;
                header.Text = title.Text = anime.Title;
                cover.Source = anime.ShowcaseImage;
                categories.Text = anime.Categories;
                description.Text = anime.Description;
                // Each season becomes a group titled with its name, holding the episodes whose
                // QueueSeason equals its Queue. For example, episodes with QueueSeason 2 fall
                // under the season with Queue 2, in the episode order GetContent gave them.
                BindableLayout.SetItemsSource(seasons, seasonList.Select(s => new Grouping<string, Content>(s.Name, contents.Where(t => t.QueueSeason == s.Queue))).ToList());
                loading.IsLoading = false;
                body.IsVisible = more.IsVisible = true;
            }

            // The anime is not null here, because a null anime gives the "Anime Is Null" status.
            if (item.IsAdult && PreferenceManager.GetPreference("IsSensitive").ToBool())
            {
                MessagePopup question = new MessagePopup("Hassas içerik", "Bu anime hassas içerik barındırıyor. Yine de açılsın mı ?", true, false, true, "Aç", "img_done", "Sonra", "img_back");
                question.DialogClosed += (isApply) =>
                {
                    if (isApply)
                        Show();
                    else
                        NavigationManager.PageNavigateBack();
                };
                NavigationManager.PopupNavigate(question);
            }
            else
                Show();
        }

        private void Description_Tapped(object sender, EventArgs e) => NavigationManager.PopupNavigate(new AnimeDetailPopup(anime.Title, anime.Description, anime.Image, anime.Categories));

        private void More_ClickTapped(object data) => NavigationManager.PopupNavigate(new AnimeMorePopup(anime.Id, anime.Image));

        private void Episode_Tapped(object sender, EventArgs e)
        {
            // Builds the "{SourceType},{animeId},{episodeId}" query that PlayerPageViewModel
            // splits. The episode is the tapped row's BindingContext, which the player finds in
            // the shared list set by Show.
            NavigationManager.PageNavigate("PlayerPage", $"{SourceType.Uri},{anime.Id},{((Content)((View)sender).BindingContext).Id}");
        }

        private void Download_ClickTapped(object data)
        {
            // The data is the Content bound to the row. One shared ActiveDownload popup takes the
            // request and is then shown.
            PagePropertyManager.ActiveDownload.AddRequest(anime, (Content)data);
            NavigationManager.PopupNavigate(PagePropertyManager.ActiveDownload);
        }
    }
}
