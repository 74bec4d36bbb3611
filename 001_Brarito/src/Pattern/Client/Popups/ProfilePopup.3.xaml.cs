using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Brarito.Pattern.Model.Contract;
using Brarito.Pattern.Model.Enumerator;
using Brarito.Pattern.Core;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Brarito.Pattern.Model.Services;
using Plugin.InAppBilling;
using Brarito.Custom.Helpers;
using Brarito.Pattern.Client.Views;

namespace Brarito.Pattern.Client.Popups
{
    public partial class ProfilePopup
    {
        /// <summary>
        /// Requires ObjectCore.LocalUser and its Account to be set before the popup is built; every
        /// field below reads from them.
        /// </summary>
        public ProfilePopup()
        {
            InitializeComponent();
            nickname.Text = ObjectCore.LocalUser.Account.Nickname;
            title.Text = ObjectCore.LocalUser.Account.GetComputedTitle;
            about.Text = ObjectCore.LocalUser.Account.Description;
            profile.Image = ObjectCore.LocalUser.GetImage();
            // new Uri throws unless the theme service returns an absolute URI string for the
            // user's icon key, so the constructor fails before any list is loaded.
            background.Source = new UriImageSource { 
                Uri = new Uri(ObjectCore.ThemeService.GetIconProfile(ObjectCore.LocalUser.GetIconKey())),
                CachingEnabled = true,
                CacheValidity = ObjectCore.GetCacheValidity
            };
            // LoadData is async void and not awaited, so the constructor returns before the lists
            // are filled, and exceptions from it are not seen here.
            LoadData();
        }
        /// <summary>
        /// Pulls the user's link rows from local storage and resolves each to a catalogue item,
        /// then builds the three sections. Items are appended to the shared lists on LocalUser, so
        /// the counts used afterwards include anything those lists already held.
        /// </summary>
        private async void LoadData()
        {
            // liked
            var accountsXLikeds = App.Manager.AccountsXLikeds.Query(i => i.AccountId == ObjectCore.LocalUser.Account.Id);
            foreach (var _item in accountsXLikeds)
            {
                var itemLiked = App.Manager.Animes.GetItemById(_item.LikedId);
                // Link rows whose id has no matching anime are skipped, so a list can be shorter
                // than its link rows.
                if (itemLiked != null) ObjectCore.LocalUser.Favorites.Favoritos.Add(itemLiked);
            }

            // read
            var accountsXReads = App.Manager.AccountsXReads.Query(i => i.AccountId == ObjectCore.LocalUser.Account.Id);
            foreach (var _item in accountsXReads)
            {
                // Reads resolve against the manga table, like reacts below; likes and views
                // resolve against the anime table.
                var itemRead = App.Manager.Mangas.GetItemById(_item.ReadId);
                if (itemRead != null) ObjectCore.LocalUser.Favorites.Lidos.Add(itemRead);
            }

            // react
            var accountsXReacts = App.Manager.AccountsXReacts.Query(i => i.AccountId == ObjectCore.LocalUser.Account.Id);
            foreach (var _item in accountsXReacts)
            {
                var itemReact = App.Manager.Mangas.GetItemById(_item.ReactId);
                if (itemReact != null) ObjectCore.LocalUser.Favorites.Reagindo.Add(itemReact);
            }

            // view
            var accountsXViews = App.Manager.AccountsXViews.Query(i => i.AccountId == ObjectCore.LocalUser.Account.Id);
            foreach (var _item in accountsXViews)
            {
                var itemView = App.Manager.Animes.GetItemById(_item.ViewId);
                if (itemView != null) ObjectCore.LocalUser.Favorites.Assistidos.Add(itemView);
            }

            // fill
            FillFavorites();
            FillWatcheds();
            FillWatchings();
            // Runs right after the Fill calls return. The "all" fillers are async void and awaited
            // nowhere, so the spinner can stop before those layouts finish.
            loading.IsRunning = false;
        }
        private async void FillFavorites()
        {
            // The section counts as non-empty if any of the four lists has items, not only the two
            // it sizes for.
            if (ObjectCore.LocalUser.Favorites.Favoritos.Count != 0 || ObjectCore.LocalUser.Favorites.Lidos.Count != 0 || ObjectCore.LocalUser.Favorites.Assistidos.Count != 0 ||  ObjectCore.LocalUser.Favorites.Reagindo.Count != 0)
            {
                listLayout.IsVisible = true;
                hideListLayout.IsVisible = true;
                FillFavoritos();
                FillFavoritosAll();
            }
            else
            {
                emptyFavorites.Text = $"Você não possui ";
                foreach (var item in ObjectCore.GetMainValues)
                {
                    switch (item)
                    {
                        case MainValue.Animes:
                            emptyFavorites.Text += "";
                            break;
                        case MainValue.Mangas:
                            // The intro text has no "ou", so the first Mangas entry appends "Lidos
                            // ou Mangás" and a later one appends "Mangás". With main values
                            // {Animes, Mangas} the label reads "Você não possui Lidos ou Mangás em
                            // seus favoritos ainda...". Animes adds nothing.
                            emptyFavorites.Text += emptyFavorites.Text.Contains("ou") ? $"Mangás" : $"Lidos ou Mangás";
                            break;
                        default:
                            break;
                    }
                }
                emptyFavorites.Text += " em seus favoritos ainda...";
                showFavoritesListLayout.IsVisible = true;
            }
        }
        /// <summary>
        /// Sizes favoritesLayout at 80 per row, at most 3 rows per list. If neither list has items
        /// no branch runs and the height stays at the 300 set in the XAML.
        /// </summary>
        private async void FillFavoritos()
        {
            if (ObjectCore.LocalUser.Favorites.Favoritos.Count > 0 && ObjectCore.LocalUser.Favorites.Lidos.Count > 0)
            {
                // While the "all" view is showing, each call adds 250 to the current height
                // instead of recomputing it, so repeated calls keep growing it.
                if (showFavoritesAllLayout.IsVisible)
                {
                    var currentHeight = favoritesLayout.HeightRequest + 250;
                    favoritesLayout.HeightRequest = currentHeight;
                }
                else favoritesLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Favoritos.Count < 3 ? ((ObjectCore.LocalUser.Favorites.Favoritos.Count * 80) + ((ObjectCore.LocalUser.Favorites.Lidos.Count * 80))) : ((3 * 80) + (ObjectCore.LocalUser.Favorites.Lidos.Count < 3 ? (ObjectCore.LocalUser.Favorites.Lidos.Count * 80) : 3 * 80));
            }
            else if (ObjectCore.LocalUser.Favorites.Favoritos.Count > 0 && ObjectCore.LocalUser.Favorites.Lidos.Count <= 0)
            {
                if (showFavoritesAllLayout.IsVisible)
                {
                    var currentHeight = favoritesLayout.HeightRequest + 250;
                    favoritesLayout.HeightRequest = currentHeight;
                }
                else favoritesLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Favoritos.Count < 3 ? (ObjectCore.LocalUser.Favorites.Favoritos.Count * 80) : 3 * 80;
            }
            else if (ObjectCore.LocalUser.Favorites.Favoritos.Count <= 0 && ObjectCore.LocalUser.Favorites.Lidos.Count > 0)
            {
                if (showFavoritesAllLayout.IsVisible)
                {
                    var currentHeight = favoritesLayout.HeightRequest + 250;
                    favoritesLayout.HeightRequest = currentHeight;
                }
                else favoritesLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Lidos.Count < 3 ? (ObjectCore.LocalUser.Favorites.Lidos.Count * 80) : 3 * 80;
            }
        }
        private async void FillFavoritosAll()
        {
            // Favoritos are added to the "all" layout before Lidos, and the second call waits for
            // the first.
            await ObjectCore.ItemsPopup(showFavoritesAllLayout, 80, ObjectCore.LocalUser.Favorites.Favoritos);
            await ObjectCore.ItemsPopup(showFavoritesAllLayout, 80, ObjectCore.LocalUser.Favorites.Lidos);
        }
        private async void FillWatcheds()
        {
            // Only Lidos and Assistidos decide whether this section is filled or shows the empty
            // message.
            if (ObjectCore.LocalUser.Favorites.Lidos.Count != 0 || ObjectCore.LocalUser.Favorites.Assistidos.Count != 0)
            {
                listLayout.IsVisible = true;
                hideListLayout.IsVisible = true;
                FillAssistidos();
                FillAssistidosAll();
            }
            else
            {
                emptyWatcheds.Text = $"Você não possui ";
                // Each main value appends its word with no separator, so {Animes, Mangas} gives
                // "AssistidosLidos".
                foreach (var item in ObjectCore.GetMainValues)
                {
                    switch (item)
                    {
                        case MainValue.Animes:
                            emptyWatcheds.Text += $"Assistidos";
                            break;
                        case MainValue.Mangas:
                            emptyWatcheds.Text += $"Lidos";
                            break;
                        default:
                            break;
                    }
                }
                emptyWatcheds.Text += " em seus assistidos / lidos ainda...";
                showWatchedsListLayout.IsVisible = true;
            }
        }
        /// <summary>
        /// Same rule as FillFavoritos, with Assistidos first and Lidos second, 80 per row and at
        /// most 3 rows per list.
        /// </summary>
        private async void FillAssistidos()
        {
            if (ObjectCore.LocalUser.Favorites.Assistidos.Count > 0 && ObjectCore.LocalUser.Favorites.Lidos.Count > 0)
            {
                if (showWatchedsAllLayout.IsVisible)
                {
                    var currentHeight = watchedsLayout.HeightRequest + 250;
                    watchedsLayout.HeightRequest = currentHeight;
                }
                else watchedsLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Assistidos.Count < 3 ? ((ObjectCore.LocalUser.Favorites.Assistidos.Count * 80) + ((ObjectCore.LocalUser.Favorites.Lidos.Count * 80))) : ((3 * 80) + (ObjectCore.LocalUser.Favorites.Lidos.Count < 3 ? (ObjectCore.LocalUser.Favorites.Lidos.Count * 80) : 3 * 80));
            }
            else if (ObjectCore.LocalUser.Favorites.Assistidos.Count > 0 && ObjectCore.LocalUser.Favorites.Lidos.Count <= 0)
            {
                if (showWatchedsAllLayout.IsVisible)
                {
                    var currentHeight = watchedsLayout.HeightRequest + 250;
                    watchedsLayout.HeightRequest = currentHeight;
                }
                else watchedsLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Assistidos.Count < 3 ? (ObjectCore.LocalUser.Favorites.Assistidos.Count * 80) : 3 * 80;
            }
            else if (ObjectCore.LocalUser.Favorites.Assistidos.Count <= 0 && ObjectCore.LocalUser.Favorites.Lidos.Count > 0)
            {
                if (showWatchedsAllLayout.IsVisible)
                {
                    var currentHeight = watchedsLayout.HeightRequest + 250;
                    watchedsLayout.HeightRequest = currentHeight;
                }
                else watchedsLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Lidos.Count < 3 ? (ObjectCore.LocalUser.Favorites.Lidos.Count * 80) : 3 * 80;
            }
        }
        private async void FillAssistidosAll()
        {
            // Lidos go into the "all" layout before Assistidos.
            await ObjectCore.ItemsPopup(showWatchedsAllLayout, 80, ObjectCore.LocalUser.Favorites.Lidos);
            await ObjectCore.ItemsPopup(showWatchedsAllLayout, 80, ObjectCore.LocalUser.Favorites.Assistidos);
        }
        private void FillWatchings()
        {
            // Reagindo and Assistindo decide this section. LoadData fills Reagindo, but nothing
            // here adds to Assistindo.
            if (ObjectCore.LocalUser.Favorites.Reagindo.Count != 0 || ObjectCore.LocalUser.Favorites.Assistindo.Count != 0)
            {
                listLayout.IsVisible = true;
                hideListLayout.IsVisible = true;
                FillAssistindo();
                FillAssistindoAll();
            }
            else
            {
                emptyWatchings.Text = $"Você não possui ";
                // Words are appended in GetMainValues order with no separator, as in FillWatcheds.
                foreach (var item in ObjectCore.GetMainValues)
                {
                    switch (item)
                    {
                        case MainValue.Animes:
                            emptyWatchings.Text += $"Assistindo";
                            break;
                        case MainValue.Mangas:
                            emptyWatchings.Text += $"Reagindo";
                            break;
                        default:
                            break;
                    }
                }
                emptyWatchings.Text += " em sua lista ainda...";
                showWatchingsListLayout.IsVisible = true;
            }
        }
        /// <summary>
        /// Same sizing rule, with Assistindo first and Reagindo second; if both lists are empty the
        /// height keeps its XAML value of 300.
        /// </summary>
        private async void FillAssistindo()
        {
            if (ObjectCore.LocalUser.Favorites.Assistindo.Count > 0 && ObjectCore.LocalUser.Favorites.Reagindo.Count > 0)
            {
                if (showWatchingsAllLayout.IsVisible)
                {
                    var currentHeight = watchingsLayout.HeightRequest + 250;
                    watchingsLayout.HeightRequest = currentHeight;
                }
                else watchingsLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Assistindo.Count < 3 ? ((ObjectCore.LocalUser.Favorites.Assistindo.Count * 80) + ((ObjectCore.LocalUser.Favorites.Reagindo.Count * 80))) : ((3 * 80) + (ObjectCore.LocalUser.Favorites.Reagindo.Count < 3 ? (ObjectCore.LocalUser.Favorites.Reagindo.Count * 80) : 3 * 80));
            }
            else if (ObjectCore.LocalUser.Favorites.Assistindo.Count > 0 && ObjectCore.LocalUser.Favorites.Reagindo.Count <= 0)
            {
                if (showWatchingsAllLayout.IsVisible)
                {
                    var currentHeight = watchingsLayout.HeightRequest + 250;
                    watchingsLayout.HeightRequest = currentHeight;
                }
                else watchingsLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Assistindo.Count < 3 ? (ObjectCore.LocalUser.Favorites.Assistindo.Count * 80) : 3 * 80;
            }
            else if (ObjectCore.LocalUser.Favorites.Assistindo.Count <= 0 && ObjectCore.LocalUser.Favorites.Reagindo.Count > 0)
            {
                if (showWatchingsAllLayout.IsVisible)
                {
                    var currentHeight = watchingsLayout.HeightRequest + 250;
                    watchingsLayout.HeightRequest = currentHeight;
                }
                else watchingsLayout.HeightRequest = ObjectCore.LocalUser.Favorites.Reagindo.Count < 3 ? (ObjectCore.LocalUser.Favorites.Reagindo.Count * 80) : 3 * 80;
            }
        }
        private async void FillAssistindoAll()
        {
            // Reagindo go into the "all" layout before Assistindo.
            await ObjectCore.ItemsPopup(showWatchingsAllLayout, 80, ObjectCore.LocalUser.Favorites.Reagindo);
            await ObjectCore.ItemsPopup(showWatchingsAllLayout, 80, ObjectCore.LocalUser.Favorites.Assistindo);
        }
    }
}
