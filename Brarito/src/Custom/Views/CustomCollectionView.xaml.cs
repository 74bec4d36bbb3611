/*
 * Wraps an inner collection in a Grid that shows a loading indicator while a new item list is
 * applied, then reveals the list and notifies listeners when items arrived. Every scroll of the
 * inner collection is forwarded through ScrollChanged and ScrollCommand with a direction flag.
 * When ScrollButtonEnabled is set, the up and down buttons are faded and toggled by scroll
 * direction and position. Tapping those buttons plays an animation and jumps to the first or last
 * item of ItemsSource. The IsAnimationBusy flag lets only one fade pair run at a time in the
 * scroll handler.
 */
using Brarito.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomCollectionView : Grid
    {

        /// <summary>
        /// ItemsSource binds one time, and each new value reaches the inner collection only through
        /// ItemsSourcePropertyChanged, after a delay.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(CustomCollectionView), default(IEnumerable<object>), BindingMode.OneTime, propertyChanged: ItemsSourcePropertyChanged);
        /// <summary>
        /// Runs as async void, so SetValue returns before the delay ends. The loader is shown and
        /// the frame hidden before any await, which keeps the old list out of sight while waiting.
        /// </summary>
        private static async void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomCollectionView control = (CustomCollectionView)bindable;
            control.loading.IsLoading = true; control.collectionFrame.IsVisible = false;

            //ItemsSource set edilmeden önceki durum boş ise daha uzun, boş değil ise kısa bir süre yükleme animasyonu beklenir.
            //InputLoadingDisabled özelliğine true verildiği zaman yükleme animasyonu beklenmez.
            if (ExtensionManager.IsNull(control.collection.ItemsSource)) { await Task.Delay(750); }
            else if (!control.InputLoadingDisabled) { await Task.Delay(100); }

            var newItems = (IEnumerable<object>)newValue;
            control.collection.ItemsSource = newItems;
            control.loading.IsLoading = false;
            control.collectionFrame.IsVisible = true;
            //Eventler
            if (!ExtensionManager.IsNull(newItems) && newItems.Count() > 0)
            {
                // Both notifications fire only for a non-null list with at least one item, event
                // first. An empty list still hides the loader but raises nothing. The command gets
                // a null parameter and runs only if CanExecute(null) allows it.
                if (control.DataLoadedChanged != null)
                {
                    control.DataLoadedChanged?.Invoke();
                }
                if (control.DataLoadedCommand != null && control.DataLoadedCommand.CanExecute(null))
                {
                    control.DataLoadedCommand.Execute(null);
                }
            }
        }
        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }


        /// <summary>
        /// The template is copied straight to the inner collection's ItemTemplate on each change,
        /// with no loading step.
        /// </summary>
        public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create(nameof(DataTemplate), typeof(DataTemplate), typeof(CustomCollectionView), default(DataTemplate), BindingMode.OneTime, propertyChanged: DataTemplateChanged);
        private static void DataTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomCollectionView)bindable).collection.ItemTemplate = (DataTemplate)newValue;
        }
        public DataTemplate DataTemplate
        {
            get => (DataTemplate)GetValue(DataTemplateProperty);
            set => SetValue(DataTemplateProperty, value);
        }

        
        /// <summary>
        /// Turns on the scroll-driven up and down buttons. When it is false, Collection_Scrolled
        /// still forwards scroll notifications but leaves the buttons alone.
        /// </summary>
        public static readonly BindableProperty ScrollButtonEnabledProperty = BindableProperty.Create(nameof(ScrollButtonEnabled), typeof(bool), typeof(CustomCollectionView), null);
        public bool ScrollButtonEnabled
        {
            get => (bool)GetValue(ScrollButtonEnabledProperty);
            set => SetValue(ScrollButtonEnabledProperty, value);
        }


        /// <summary>
        /// Skips only the short 100 ms wait when items replace an existing source. It has no effect
        /// on the 750 ms wait before the first source.
        /// </summary>
        public static readonly BindableProperty InputLoadingDisabledProperty = BindableProperty.Create(nameof(InputLoadingDisabled), typeof(bool), typeof(CustomCollectionView), null, BindingMode.OneTime);
        public bool InputLoadingDisabled
        {
            get => (bool)GetValue(InputLoadingDisabledProperty);
            set => SetValue(InputLoadingDisabledProperty, value);
        }


        public delegate void DataLoadedDelegate();
        public event DataLoadedDelegate DataLoadedChanged;
        public static readonly BindableProperty DataLoadedCommandProperty = BindableProperty.Create(nameof(DataLoadedCommand), typeof(ICommand), typeof(CustomCollectionView), null);
        public ICommand DataLoadedCommand
        {
            get => (ICommand)GetValue(DataLoadedCommandProperty);
            set => SetValue(DataLoadedCommandProperty, value);
        }


        /// <summary>
        /// isUpScrolling is true only when the vertical delta is positive, so a zero delta reports
        /// false.
        /// </summary>
        public delegate void ScrollChangedDelegate(bool isUpScrolling);
        public event ScrollChangedDelegate ScrollChanged;

        public static readonly BindableProperty ScrollCommandProperty = BindableProperty.Create(nameof(ScrollCommand), typeof(ICommand), typeof(CustomCollectionView), null);
        public ICommand ScrollCommand
        {
            get => (ICommand)GetValue(ScrollCommandProperty);
            set => SetValue(ScrollCommandProperty, value);
        }



        /// <summary>
        /// Guards the fades in Collection_Scrolled. While one fade pair runs, later scroll events
        /// skip their fade but still set IsVisible on the buttons.
        /// </summary>
        private bool IsAnimationBusy { get; set; } = false;
        public CustomCollectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Waits for the tap animation, then scrolls to the first item without animation.
        /// ItemsSource must hold at least one item, since First throws on an empty sequence.
        /// </summary>
        private async void Up_Tapped(object sender, EventArgs e)
        {
            await (sender as View).PlayLowerAnimation();
            collection.ScrollTo(ItemsSource.First(), -1, ScrollToPosition.MakeVisible, false);
        }

        /// <summary>
        /// Mirrors Up_Tapped but targets the last item of ItemsSource.
        /// </summary>
        private async void Down_Tapped(object sender, EventArgs e)
        {
            await (sender as View).PlayLowerAnimation();
            collection.ScrollTo(ItemsSource.Last(), -1, ScrollToPosition.MakeVisible, false);
        }

        private async void Collection_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            ScrollChangedEvent(e);

            // Scroll notifications have already gone out at this point, so they are sent even when
            // the buttons are disabled.
            if (!ScrollButtonEnabled) { return; }
            // Card ilk sırada veya son sırada ise aşağı - yukarı buttonları gizlenir (ilk satır ,son satır)
            if (e.FirstVisibleItemIndex <= 0 || e.LastVisibleItemIndex == ItemsSource.Count() - 1)
            {
                // At either end of the list, both buttons fade to 0 and are hidden. For example,
                // with 20 items, a LastVisibleItemIndex of 19 takes this branch.
                if (!IsAnimationBusy)
                {
                    IsAnimationBusy = true;
                    await Task.WhenAll(up.FadeTo(0), down.FadeTo(0));
                    IsAnimationBusy = false;
                }
                up.IsVisible = false;
                down.IsVisible = false;

                return;
            }

            // Aşağı yukarı scroll işlemi gerçekleştiğinde olan işlemler
            if (e.VerticalDelta > 10) // Yukarı scroll
            {
                // A delta above 10, such as 25, shows the down button and fades the up button out.
                // Deltas from -10 to 10 change neither button.
                down.IsVisible = true;

                if (!IsAnimationBusy)
                {
                    IsAnimationBusy = true;
                    await Task.WhenAll(up.FadeTo(0), down.FadeTo(1));
                    IsAnimationBusy = false;
                }

                up.IsVisible = false;

            }

            if (e.VerticalDelta < -10) // Aşağı scroll
            {
                // A delta below -10 mirrors the branch above: the up button is shown and the down
                // button hidden.
                up.IsVisible = true;

                if (!IsAnimationBusy)
                {
                    IsAnimationBusy = true;
                    await Task.WhenAll(down.FadeTo(0), up.FadeTo(1));
                    IsAnimationBusy = false;
                }

                down.IsVisible = false;
            }
        }

        /// <summary>
        /// Derives the direction once and hands the same bool to the event and, if CanExecute
        /// accepts it, to the command.
        /// </summary>
        private void ScrollChangedEvent(ItemsViewScrolledEventArgs e)
        {
            bool isUpScrolling = e.VerticalDelta > 0;
            if (ScrollChanged != null) { ScrollChanged?.Invoke(isUpScrolling); }
            if (ScrollCommand != null && ScrollCommand.CanExecute(isUpScrolling)) { ScrollCommand.Execute(isUpScrolling); }
        }

    }
}
