/*
 * Backs a page that shows one named list of LayoutCombine entries, picked by the text of the Query
 * navigation parameter, which also becomes the page title. Setting Query starts Initialize, which
 * fills Items from DatabaseManager.CurrentClient or CurrentUser according to that text. Several
 * lists first await a user-data check. ClickCommand opens an anime page or the player. MoreCommand
 * and DeleteCommand ask for confirmation in a popup and then remove downloads or last-watched
 * entries from storage and from Items. OnAppearing brings Items back in line with the database,
 * and OnDisappearing sends the last-watched list to UpdateManager after any removal.
 */
using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Brarito.Pattern.Client.ViewModels
{
    /// <summary>
    /// Xamarin.Forms Shell copies the "Query" navigation parameter into the Query property, and
    /// that property's setter starts loading.
    /// </summary>
    [QueryProperty("Query", "Query")]
    public class ListsPageViewModel : BaseViewModel
    {
        private string query;
        private string moreButtonIcon;
        private System.Collections.ObjectModel.ObservableCollection<LayoutCombine> items;
        /// <summary>
        /// Set only when last-watched entries are removed, and never reset. OnDisappearing reads it
        /// to decide whether to sync user data.
        /// </summary>
        private bool isAnyRemoved = false;

        public string Query
        {
            get { return query; }
            set
            {
                // Once query holds a value, as judged by IsNull, the setter returns early. So
                // Title is set and Initialize runs only for the first value.
                if (!query.IsNull()) return;
                query = value;
                Title = query;
                Subtitle = string.Empty;
                // Initialize is async void, so the setter returns before loading finishes, and
                // Items can still be null while the page appears.
                Initialize(query);
            }
        }
        /// <summary>
        /// Holds "img_trash_all" only while a downloads or last-watched list has more than one
        /// entry; otherwise it is empty.
        /// </summary>
        public string MoreButtonIcon { get { return moreButtonIcon; } set { SetProperty(ref moreButtonIcon, value); } }
        public System.Collections.ObjectModel.ObservableCollection<LayoutCombine> Items { get { return items; } set { SetProperty(ref items, value); } }

        public System.Windows.Input.ICommand ClickCommand { get; }
        public System.Windows.Input.ICommand MoreCommand { get; }
        public System.Windows.Input.ICommand DeleteCommand { get; }
        public System.Windows.Input.ICommand DataLoadedCommand { get; }

        public ListsPageViewModel()
        {
            MoreButtonIcon = string.Empty;
            // The sender is the tapped CustomDataLayout. Its Data and DataSecondary carry the ids
            // used below, and the animation is awaited before any navigation.
            ClickCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                CustomDataLayout view = sender as CustomDataLayout;
                await view.PlayAnimation();

                // These are anime-level lists, so only Data is needed to open AnimePage.
                // Episode-level lists take the branches below.
                if (query == "Favoriler" ||
                    query == "İzlenecekler" ||
                    query == "İzlenenler" ||
                    query == "En son eklenenler" ||
                    query == "Popüler olanlar" ||
                    query == "Senin için öneriler")
                    NavigationManager.PageNavigate("AnimePage", view.Data);
                else if (query == "Son izlediklerim" || query == "Yeni eklenen bölümler")
                {
                    // The loading popup stays up while content is fetched. Each outcome below
                    // disposes it before showing the next popup or page.
                    LoadingPopup loading = new LoadingPopup();
                    NavigationManager.PopupNavigate(loading);

                    var content = await InitializeManager.GetContent(view.Data.ToInt());
                    // Item4 carries a status text. The two failure texts are checked before Item1
                    // is used at all.
                    if (content.Item4 == "Connection Failed")
                    {
                        loading.Dispose();
                        NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası",
                        "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.",
                        false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
                    }
                    else if (content.Item4 == "Anime Is Null")
                    {
                        loading.Dispose();
                        NavigationManager.PopupNavigate(new MessagePopup("Anime bulunamadı",
                        "Bu anime bulunamadı! Bakım için kaldırılmış olabilir, lütfen gün içerisinde tekrar dene.",
                        false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
                    }
                    else if (content.Item1.Find(t => t.Id == view.DataSecondary.ToInt()).IsNull())
                    {
                        // Reached when the fetched episode list has no entry whose Id equals
                        // DataSecondary.
                        loading.Dispose();
                        NavigationManager.PopupNavigate(new MessagePopup("Bölüm bulunamadı",
                        "Bu bölüm kaldırılmış veya değiştirilmiş. Lütfen bölümü anime sayfasından açmayı dene.",
                        false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
                    }
                    else
                    {
                        loading.Dispose();
                        // The fetched episode list is stored on NavigationManager together with
                        // the navigation. The player parameter is built as
                        // "SourceType,Data,DataSecondary", for example "Uri,12,340".
                        NavigationManager.CurrentContentList = content.Item1;
                        NavigationManager.PageNavigate("PlayerPage", string.Format("{0},{1},{2}",
                        VideoPlayerLibrary.SourceType.Uri,
                        view.Data,
                        view.DataSecondary));
                    }
                }
                else if (query == "İndirilenler")
                    NavigationManager.PageNavigate("PlayerPage", string.Format("{0},{1},{2}",
                        VideoPlayerLibrary.SourceType.Local,
                        view.Data,
                        view.DataSecondary));
                // Reset only after every awaited step. A list name that matches no branch just
                // toggles the flag.
                IsBusy = false;
            }, (sender) => !IsBusy);
            // The deletion work runs later in the DialogClosed handler, so IsBusy covers only
            // building and showing the popup.
            MoreCommand = new Command((sender) =>
            {
                IsBusy = true;
                MessagePopup popup = new MessagePopup("Tümü silinsin mi ?",
                "Tümünü silmek istediğine emin misin ?",
                true, true, true, "Tümünü sil", "img_trash_all", "Geç", "img_cancel");
                // isApply is true when the user confirms. On a cancel nothing is deleted.
                popup.DialogClosed += (isApply) =>
                {
                    if (isApply)
                    {
                        switch (query)
                        {
                            case "İndirilenler":
                                try
                                {
                                    // The image file is deleted only if it exists, but the media
                                    // file is deleted unconditionally. Any exception jumps to the
                                    // empty catch, which skips the database delete and leaves
                                    // Items unchanged.
                                    DatabaseManager.CurrentClient.GetDownloadList().ForEach(t =>
                                    {
                                        if (System.IO.File.Exists(t.ImagePath)) System.IO.File.Delete(t.ImagePath);
                                        System.IO.File.Delete(t.FilePath);
                                    });

                                    DatabaseManager.CurrentClient.DeleteDownloadAll();
                                    MoreButtonIcon = string.Empty;
                                    Items.Clear();
                                }
                                catch { }
                                break;
                            // The server copy of this list changes here, so isAnyRemoved is raised
                            // for OnDisappearing. Downloads never raise it.
                            case "Son izlediklerim":
                                DatabaseManager.CurrentUser.DeleteLastWatchedAll();
                                MoreButtonIcon = string.Empty;
                                Items.Clear();
                                isAnyRemoved = true;
                                break;
                        }
                    }
                };
                NavigationManager.PopupNavigate(popup);
                IsBusy = false;
            }, (sender) => !IsBusy);
            // Same confirmation flow as MoreCommand, applied to the single tapped entry.
            DeleteCommand = new Command((sender) =>
            {
                IsBusy = true;
                CustomDataLayout view = sender as CustomDataLayout;
                MessagePopup popup = new MessagePopup("Silinsin mi ?",
                "Silmek istediğine emin misin ?",
                true, true, true, "Sil", "img_trash", "Geç", "img_cancel");
                popup.DialogClosed += (isApply) =>
                {
                    if (isApply)
                    {
                        switch (query)
                        {
                            case "İndirilenler":
                                try
                                {
                                    var list = DatabaseManager.CurrentClient.GetDownloadList();
                                    // DataSecondary is used as the key for the download record.
                                    // The record's MainId and EpisodeId then drive the file and
                                    // list cleanup.
                                    var item = DatabaseManager.CurrentClient.GetDownload(view.DataSecondary.ToInt());

                                    // Downloads of the same anime share its image. The image is
                                    // deleted only when this is the last one. With two episodes of
                                    // one anime, Count is 2 and the image stays; deleting the
                                    // second later gives Count 1 and the image is removed.
                                    var found = list.FindAll(t => t.MainId == item.MainId);
                                    if (!found.IsNull() && found.Count < 2 && System.IO.File.Exists(item.ImagePath)) System.IO.File.Delete(item.ImagePath);

                                    System.IO.File.Delete(item.FilePath);

                                    DatabaseManager.CurrentClient.DeleteDownload(item.Id);
                                    // The entry is found through a ToList copy by EpisodeId.
                                    // Remove with a null result leaves Items as it is.
                                    Items.Remove(Items.ToList().Find(t => t.EpisodeId == item.EpisodeId));
                                    // Recomputed after the removal. Going from 3 entries to 2
                                    // keeps the icon, and going from 2 to 1 clears it.
                                    MoreButtonIcon = Items.Count > 1 ? "img_trash_all" : string.Empty;
                                }
                                catch { }
                                break;
                            case "Son izlediklerim":
                                // Here DataSecondary is both the database key and the EpisodeId
                                // matched in Items.
                                DatabaseManager.CurrentUser.DeleteLastWatched(view.DataSecondary.ToInt());
                                Items.Remove(Items.ToList().Find(t => t.EpisodeId == view.DataSecondary.ToInt()));
                                MoreButtonIcon = Items.Count > 1 ? "img_trash_all" : string.Empty;
                                isAnyRemoved = true;
                                break;
                        }
                    }
                };
                NavigationManager.PopupNavigate(popup);
                IsBusy = false;
            }, (sender) => !IsBusy);
            // Sets the first icon state once the view reports that data has loaded. It reads the
            // field directly, so it expects items to be filled.
            DataLoadedCommand = new Command((sender) =>
            {
                if (query == "İndirilenler" || query == "Son izlediklerim")
                    MoreButtonIcon = items.Count > 1 ? "img_trash_all" : string.Empty;
            });
        }

        /// <summary>
        /// A null Items means Initialize has not finished, so there is nothing to reconcile yet.
        /// Every loop walks a ToList copy, because removing from the live ObservableCollection
        /// while enumerating it would throw.
        /// </summary>
        public void OnAppearing()
        {
            if (Items.IsNull())
                return;
            // For the user lists, entries whose anime left that list are removed. Additions made
            // elsewhere are not picked up here.
            List<ListsItem> lists = DatabaseManager.CurrentUser.GetListsItemList();
            switch (query)
            {
                case "Favoriler":
                    Items.ToList().ForEach(t =>
                    {
                        if (lists.Find(l => l.MainId == t.MainId && l.Type == ListsItem.ListType.Favorite).IsNull())
                            Items.Remove(t);
                    });
                    break;
                case "İzlenecekler":
                    Items.ToList().ForEach(t =>
                    {
                        if (lists.Find(l => l.MainId == t.MainId && l.Type == ListsItem.ListType.Watching).IsNull())
                            Items.Remove(t);
                    });
                    break;
                case "İzlenenler":
                    Items.ToList().ForEach(t =>
                    {
                        if (lists.Find(l => l.MainId == t.MainId && l.Type == ListsItem.ListType.Watched).IsNull())
                            Items.Remove(t);
                    });
                    break;
                case "Son izlediklerim":
                    // An entry is dropped if its Id is gone or its Order changed. An entry whose
                    // Order changed is then inserted again at the top as a fresh entry.
                    var lastWatcheds = DatabaseManager.CurrentUser.GetLastWatchedList().OrderByDescending(t => t.Order).ToObservableCollection();

                    Items.ToList().ForEach(t =>
                    {
                        var item = lastWatcheds.ToList().Find(l => l.Id == t.Id);
                        if (item.IsNull() || item.Order != t.Order)
                            Items.Remove(t);
                    });

                    // The list is walked oldest first, so inserting each at index 0 leaves the
                    // newest re-added entry at the top. With Orders 9 and 7 missing, 7 goes in
                    // first and 9 then sits above it.
                    lastWatcheds.Reverse().ForEach(t =>
                        {
                            // Entries that kept their Id are already present and are skipped, so
                            // only missing or reordered ones are inserted.
                            if (Items.ToList().Find(c => c.Id == t.Id).IsNull())
                                Items.Insert(0, t);
                        });
                    break;
            }
        }

        /// <summary>
        /// The sync runs on the thread pool, so leaving the page does not wait for it. It sends the
        /// whole current last-watched list as JSON under "LastWatcheds", not just the removed
        /// entries.
        /// </summary>
        public void OnDisappearing()
        {
            if (isAnyRemoved)
                ThreadPool.QueueUserWorkItem(async (a) =>
                {
                    List<LayoutCombine> lastWatched = DatabaseManager.CurrentUser.GetLastWatchedList();
                    await UpdateManager.UpdateUserdata(new System.Collections.Specialized.ListDictionary()
                    {
                        { "LastWatcheds", lastWatched.SerializeWithJson() }
                    });
                });
        }

        /// <summary>
        /// The user-data lists await UpdateManager.CheckUserdata before reading CurrentUser.
        /// Downloads and new episodes read the client database directly. Last watched is ordered by
        /// Order descending, and new episodes by EpisodeId descending.
        /// </summary>
        private async void Initialize(string query)
        {
            switch (query)
            {
                case "Favoriler":
                    await UpdateManager.CheckUserdata();
                    LoadMenuItems(ListsItem.ListType.Favorite);
                    break;
                case "İzlenecekler":
                    await UpdateManager.CheckUserdata();
                    LoadMenuItems(ListsItem.ListType.Watching);
                    break;
                case "İzlenenler":
                    await UpdateManager.CheckUserdata();
                    LoadMenuItems(ListsItem.ListType.Watched);
                    break;
                case "İndirilenler":
                    LoadDownloads();
                    break;
                case "Son izlediklerim":
                    await UpdateManager.CheckUserdata();
                    Items = DatabaseManager.CurrentUser.GetLastWatchedList().OrderByDescending(t => t.Order).ToObservableCollection();
                    break;
                case "Yeni eklenen bölümler":
                    Items = DatabaseManager.CurrentClient.GetCombineList(DataType.LastAddedEpisode).OrderByDescending(t => t.EpisodeId).ToObservableCollection();
                    break;
                case "En son eklenenler":
                    LoadMainItems(query);
                    break;
                case "Popüler olanlar":
                    LoadMainItems(query);
                    break;
                case "Senin için öneriler":
                    LoadMainItems(query);
                    break;
            }
        }

        /// <summary>
        /// Walks the full anime list and keeps each anime whose Id appears as a MainId in the
        /// user's lists of the given type. List items with no matching anime produce no entry. The
        /// result is sorted by Title, with episode id 0 and DataType.Null.
        /// </summary>
        private void LoadMenuItems(ListsItem.ListType type)
        {
            List<Anime> animeList = DatabaseManager.CurrentClient.GetAnimeList();
            List<ListsItem> lists = DatabaseManager.CurrentUser.GetListsItemList().FindAll(t => t.Type == type);
            List<LayoutCombine> currentItems = new List<LayoutCombine>();

            animeList.ForEach(item =>
            {
                if (!lists.Find(t => t.MainId == item.Id).IsNull())
                    currentItems.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));
            });

            Items = currentItems.OrderBy(t => t.Title).ToObservableCollection();
        }

        /// <summary>
        /// Order is filled with the download record Id, so the descending sort puts the highest Id
        /// first. For example, Ids 3, 7 and 5 show as 7, 5, 3.
        /// </summary>
        private void LoadDownloads()
        {
            var downloads = DatabaseManager.CurrentClient.GetDownloadList();
            List<LayoutCombine> currentItems = new List<LayoutCombine>();

            downloads.ForEach(t =>
            {
                var item = new LayoutCombine(t.MainId, t.EpisodeId, t.Title, t.ContentName, t.ImagePath, DataType.Null, 0);
                item.Order = t.Id;
                currentItems.Add(item);
            });

            Items = currentItems.OrderByDescending(t => t.Order).ToObservableCollection();
        }

        /// <summary>
        /// Each entry's SubTitle is replaced by the Categories of the anime whose Id equals its
        /// MainId, so every MainId is expected to be in the anime list.
        /// </summary>
        private void LoadMainItems(string listName)
        {
            var animeList = DatabaseManager.CurrentClient.GetAnimeList();
            switch (listName)
            {
                case "En son eklenenler":
                    List<LayoutCombine> lastAddedAnimes = DatabaseManager.CurrentClient.GetCombineList(DataType.LastAddedAnime);
                    lastAddedAnimes.ForEach(t =>
                    {
                        t.SubTitle = animeList.Find(l => l.Id == t.MainId).Categories;
                    });
                    // The last-added list keeps the order the database returned.
                    Items = lastAddedAnimes.ToObservableCollection();
                    break;
                case "Popüler olanlar":
                    List<LayoutCombine> popularAnimes = DatabaseManager.CurrentClient.GetCombineList(DataType.Popular);
                    popularAnimes.ForEach(t =>
                    {
                        t.SubTitle = animeList.Find(l => l.Id == t.MainId).Categories;
                    });
                    // The popular list is ordered by LayoutId, highest first.
                    Items = popularAnimes.OrderByDescending(t => t.LayoutId).ToObservableCollection();
                    break;
                case "Senin için öneriler":
                    List<LayoutSuggestion> suggestions = DatabaseManager.CurrentClient.GetSuggestionList();
                    suggestions.ForEach(t =>
                    {
                        t.SubTitle = animeList.Find(l => l.Id == t.MainId).Categories;
                    });
                    // Suggestions are cast to LayoutCombine so they fit the shared Items
                    // collection.
                    Items = suggestions.Cast<LayoutCombine>().ToObservableCollection();
                    break;
            }
        }
    }
}
