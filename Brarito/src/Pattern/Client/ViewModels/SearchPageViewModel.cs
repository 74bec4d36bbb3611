/*
 * Backs an anime search page. It keeps the full anime list sorted by title and a CurrentItems list
 * for the view, which is replaced either by a text search or by a category filter. The two modes
 * exclude each other: applying a filter clears the search text, and typing clears the filter. Text
 * changes are batched: the first change starts a one-second wait, changes during that wait return
 * early, and the search then runs once with the text current at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Brarito.Pattern.Client.ViewModels
{
    public class SearchPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Loaded once in the constructor and never changed afterwards; every search and filter
        /// starts from it.
        /// </summary>
        List<Anime> allItems;
        public List<Anime> AllItems
        {
            get => allItems;
            set => SetProperty(ref allItems, value);
        }
        List<Anime> currentItems;
        public List<Anime> CurrentItems
        {
            get => currentItems;
            set => SetProperty(ref currentItems, value);
        }

        string searchText;
        public string SearchText
        {
            get => searchText;
            // Every assignment calls TextChanged, including the reset to empty done when a filter
            // is applied.
            set
            {
                SetProperty(ref searchText, value);
                TextChanged();
            }
        }

        string filterText;
        public string FilterText
        {
            get => filterText;
            set => SetProperty(ref filterText, value);
        }

        int filterCount;
        public int FilterCount
        {
            get => filterCount;
            set => SetProperty(ref filterCount, value);
        }

        bool isFilterVisible;
        public bool IsFilterVisible
        {
            get => isFilterVisible;
            set => SetProperty(ref isFilterVisible, value);
        }

        /// <summary>
        /// True while a search is waiting or running, so overlapping text changes do not start a
        /// second search.
        /// </summary>
        bool isSearchBusy;
        public SearchPageViewModel()
        {
            ClickCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                var view = sender as View;
                // The view's ClassId carries the anime id that AnimePage receives.
                var mainId = view.ClassId;

                await ExtensionManager.PlayAnimation(view);
                NavigationManager.PageNavigate("AnimePage", mainId);
                IsBusy = false;
            }, (sender) => !IsBusy);

            FilterCommand = new Command((sender) =>
            {
                IsBusy = true;
                var popup = new FilterPopup();

                popup.CategoriesSelected += (categories, categoryString) =>
                {
                    // An empty selection leaves the current list and filter untouched.
                    if (categories.Count <= 0)
                        return;
                    var items = PrepareFilterList(categories);
                    FilterText = categoryString;
                    FilterCount = items.Count;
                    CurrentItems = items;
                    IsFilterVisible = true;
                    // Cleared last. TextChanged then sees a visible filter and empty text and
                    // returns, so the filter just set survives.
                    SearchText = string.Empty;
                };
                NavigationManager.PopupNavigate(popup);
                IsBusy = false;
            }, (sender) => !IsBusy);

            ClearFilterCommand = new Command((sender) =>
            {
                IsBusy = true;
                FilterCount = 0;
                FilterText = string.Empty;
                IsFilterVisible = false;
                // ToList gives a new list instance, so CurrentItems is never the same object as
                // AllItems.
                CurrentItems = AllItems.ToList();
                IsBusy = false;
            }, (sender) => !IsBusy);
            
            AllItems = CurrentItems = DatabaseManager.CurrentClient.GetAnimeList().OrderBy(t => t.Title).ThenBy(t=>t.Title.Length).ToList();
        }

        /// <summary>
        /// Keeps anime whose Categories match every selected category, case-insensitively. For
        /// example, with categories A and B, an anime matching both reaches count 2 and is kept,
        /// while one matching only A reaches count 1 and is dropped.
        /// </summary>
        List<Anime> PrepareFilterList(List<string> categories)
        {
            var animeList = new List<Anime>();
            AllItems.ToList().ForEach(t =>
            {
                var count = 0;
                var result = false;
                foreach (var item in categories)
                {
                    if (t.Categories.Search(item, StringComparison.CurrentCultureIgnoreCase))
                    {
                        count++;
                        if (count == categories.Count)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                if (result)
                    animeList.Add(t);
            });

            return animeList;
        }


        private async void TextChanged()
        {
            // Clearing the text while a filter is shown is ignored; any other change removes the
            // filter.
            if (IsFilterVisible && ExtensionManager.IsNull(SearchText))
                return;
            FilterCount = 0;
            FilterText = string.Empty;
            IsFilterVisible = false;
            var dt = DateTime.Now;
            // A change arriving during the wait returns here. Its new SearchText is still picked
            // up when the pending search runs.
            if (isSearchBusy)
                return;
            isSearchBusy = true;
            // Measured from the first change's timestamp, so the search runs about one second
            // after typing starts, not after it stops.
            while ((DateTime.Now - dt).TotalMilliseconds < 1000)
            {
                await Task.Delay(100);
            }

            // Empty text restores the full list. Otherwise a title or tag match is kept, with
            // shorter titles first.
            CurrentItems = ExtensionManager.IsNull(SearchText) ? AllItems.ToList() : AllItems.FindAll(t => t.Title.Search(SearchText, StringComparison.CurrentCultureIgnoreCase) || t.Tags.Search(SearchText, StringComparison.CurrentCultureIgnoreCase)).OrderBy(t=>t.Title.Length).ToList();
            isSearchBusy = false;
        }

        public ICommand ClickCommand { get; }

        public ICommand FilterCommand { get; }

        public ICommand ClearFilterCommand { get; }
    }
}
