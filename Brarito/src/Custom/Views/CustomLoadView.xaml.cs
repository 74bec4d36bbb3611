/*
 * A Grid that shows a collection behind a loading indicator and requests more items when the user
 * scrolls to the end. Assigning ItemsSource hides the collection frame, waits briefly on the first
 * fill, then shows the items and raises DataLoadedChanged and DataLoadedCommand if any arrived.
 * Reaching the last item, while the count is below LoadMaxCount and no request is pending, turns
 * on a second indicator and raises LoadRequestChanged and LoadRequestCommand. The binder then sets
 * LoadCountRequestCompleted to true, which clears that indicator and allows the next request.
 */
using Brarito.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomLoadView : Grid
    {
        #region Berlirelenler
        public delegate void LoadRequestDelegate();
        public delegate void DataLoadedDelegate();
        #endregion

        #region Nesneler
        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        public DataTemplate DataTemplate
        {
            get => (DataTemplate)GetValue(DataTemplateProperty);
            set => SetValue(DataTemplateProperty, value);
        }
        public int LoadMaxCount
        {
            get => (int)GetValue(LoadMaxCountProperty);
            set => SetValue(LoadMaxCountProperty, value);
        }
        public bool LoadCountRequestCompleted
        {
            get => (bool)GetValue(LoadCountRequestCompletedProperty);
            set => SetValue(LoadCountRequestCompletedProperty, value);
        }
        public ICommand LoadRequestCommand
        {
            get => (ICommand)GetValue(LoadRequestCommandProperty);
            set => SetValue(LoadRequestCommandProperty, value);
        }
        public ICommand DataLoadedCommand
        {
            get => (ICommand)GetValue(DataLoadedCommandProperty);
            set => SetValue(DataLoadedCommandProperty, value);
        }
        #endregion

        #region Bağlanılabilir Özellikler
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<object>), typeof(CustomLoadView), null, propertyChanged: ItemsSourcePropertyChanged, defaultBindingMode: BindingMode.OneTime);
        /// <summary>
        /// Runs as async void, so callers are not held up by the delay. The 750 ms wait happens
        /// only while the inner collection has never been given items. On later assignments the new
        /// list is shown immediately.
        /// </summary>
        private static async void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomLoadView control = (CustomLoadView)bindable;
            control.loading.IsLoading = true;
            control.collectionFrame.IsVisible = false;
            if (control.collection.ItemsSource.IsNull())
                await Task.Delay(750);
            IEnumerable<object> newItems = (IEnumerable<object>)newValue;
            control.collection.ItemsSource = newItems;
            control.loading.IsLoading = false;
            control.collectionFrame.IsVisible = true;
            // Count() enumerates the sequence. A null or empty result shows an empty collection
            // and raises neither the event nor the command.
            if (!newItems.IsNull() && newItems.Count() > 0)
            {
                if (control.DataLoadedChanged != null)
                    control.DataLoadedChanged?.Invoke();
                if (control.DataLoadedCommand != null && control.DataLoadedCommand.CanExecute(null))
                    control.DataLoadedCommand.Execute(null);
            }
        }

        public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create("DataTemplate", typeof(DataTemplate), typeof(CustomLoadView), null, propertyChanged: DataTemplateChanged, defaultBindingMode: BindingMode.OneTime);
        private static void DataTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomLoadView control = (CustomLoadView)bindable;
            // The template is passed straight to the inner collection, so setting it after the
            // items arrive still changes how they are rendered.
            control.collection.ItemTemplate = (DataTemplate)newValue;
        }

        public static readonly BindableProperty LoadMaxCountProperty = BindableProperty.Create("LoadMaxCount", typeof(int), typeof(CustomLoadView), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: LoadMaxCountChanged);
        private static void LoadMaxCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            _ = (CustomLoadView)bindable;
        }

        /// <summary>
        /// The binding is TwoWay so that the reset to false in Collection_Scrolled flows back to
        /// the bound source. The source can then signal completion by writing true again.
        /// </summary>
        public static readonly BindableProperty LoadCountRequestCompletedProperty = BindableProperty.Create("LoadCountRequestCompleted", typeof(bool), typeof(CustomLoadView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: LoadCountRequestCompletedChanged);
        private static void LoadCountRequestCompletedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomLoadView control = (CustomLoadView)bindable;
            // Only true has an effect. A false value leaves the more-items indicator running, so
            // the user cannot trigger a second request while one is pending.
            if ((bool)newValue)
                control.loadCountLoading.IsLoading = false;
        }

        public static readonly BindableProperty LoadRequestCommandProperty = BindableProperty.Create("LoadRequestCommand", typeof(ICommand), typeof(CustomLoadView), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty DataLoadedCommandProperty = BindableProperty.Create("DataLoadedCommand", typeof(ICommand), typeof(CustomLoadView), defaultBindingMode: BindingMode.OneWay);
        #endregion

        #region Olaylar
        public event LoadRequestDelegate LoadRequestChanged;
        public event DataLoadedDelegate DataLoadedChanged;
        #endregion

        #region Kurucular
        /// <summary>
        /// InitializeComponent creates the named children (loading, collectionFrame, collection,
        /// loadCountLoading) that every handler below uses.
        /// </summary>
        public CustomLoadView()
        {
            InitializeComponent();
        }
        #endregion

        #region Olay Tetikçileri
        private void Collection_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Blocks a new request while one is pending or once the list has reached its limit.
            // For example, with LoadMaxCount 50 and 50 items, scrolling does nothing.
            if (loadCountLoading.IsLoading || ItemsSource.Count() >= LoadMaxCount)
                return;
            // Fires only when the very last item is visible. With 20 items, LastVisibleItemIndex
            // must be 19.
            if (e.LastVisibleItemIndex == ItemsSource.Count() - 1)
            {
                loadCountLoading.IsLoading = true;
                // Resetting to false first matters because a bindable property reports a change
                // only when its value differs. Without it, a later true from the source would not
                // clear the indicator.
                LoadCountRequestCompleted = false;
                if (LoadRequestChanged != null)
                    LoadRequestChanged?.Invoke();
                if (LoadRequestCommand != null && LoadRequestCommand.CanExecute(null))
                    LoadRequestCommand.Execute(null);
            }
        }
        #endregion
    }
}
