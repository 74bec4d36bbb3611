/*
 * Shows a list of comments in a grid with a loading indicator, the list itself and a control for
 * writing a new comment. Setting ItemsSource hides the list behind the loader, waits 750 ms on the
 * first fill only, then shows the items and notifies listeners if there are any. Scrolling to the
 * last item asks the owner for more through LoadRequestChanged and LoadRequestCommand. The owner
 * ends that request by setting LoadCountRequestCompleted to true, which stops the bottom loader.
 * Tapping the write control either offers sign-in or opens a popup for a new comment.
 */
using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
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
    public partial class CustomCommentView : Xamarin.Forms.Grid
    {
        /// <summary>
        /// Each new source value runs the full reload sequence in ItemsSourcePropertyChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(CustomCommentView), default(IEnumerable<object>), propertyChanged: ItemsSourcePropertyChanged);

        /// <summary>
        /// The template is passed straight on to the inner collection's ItemTemplate.
        /// </summary>
        public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create(nameof(DataTemplate), typeof(DataTemplate), typeof(CustomCommentView), null, BindingMode.OneTime, propertyChanged: DataTemplateChanged);

        /// <summary>
        /// Cap on loaded items: with 20 items and a cap of 20, Collection_Scrolled makes no further
        /// request.
        /// </summary>
        public static readonly BindableProperty LoadMaxCountProperty = BindableProperty.Create(nameof(LoadMaxCount), typeof(int), typeof(CustomCommentView),propertyChanged: LoadMaxCountChanged);

        public static readonly BindableProperty WriteDisabledProperty = BindableProperty.Create(nameof(WriteDisabled), typeof(bool), typeof(CustomCommentView), defaultBindingMode: BindingMode.OneTime, propertyChanged: WriteDisabledChanged);

        /// <summary>
        /// TwoWay, because the view sets it to false when a request starts and the owner sets it to
        /// true when the request finishes.
        /// </summary>
        public static readonly BindableProperty LoadCountRequestCompletedProperty = BindableProperty.Create(nameof(LoadCountRequestCompleted), typeof(bool), typeof(CustomCommentView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: LoadCountRequestCompletedChanged);

        public static readonly BindableProperty LoadRequestCommandProperty = BindableProperty.Create(nameof(LoadRequestCommand), typeof(ICommand), typeof(CustomCommentView));

        public static readonly BindableProperty DataLoadedCommandProperty = BindableProperty.Create(nameof(DataLoadedCommand), typeof(ICommand), typeof(CustomCommentView));

        /// <summary>
        /// MainId and ContentId are copied into the new Comment that a tap creates.
        /// </summary>
        public static readonly BindableProperty MainIdProperty = BindableProperty.Create(nameof(MainId), typeof(int), typeof(CustomCommentView));

        public static readonly BindableProperty ContentIdProperty = BindableProperty.Create(nameof(ContentId), typeof(int), typeof(CustomCommentView));

        /// <summary>
        /// When true, the first fill shows its items without the 750 ms delay.
        /// </summary>
        public static readonly BindableProperty InputLoadingDisabledProperty = BindableProperty.Create(nameof(InputLoadingDisabled), typeof(bool), typeof(CustomCollectionView), defaultBindingMode: BindingMode.OneTime);

        private static async void ItemsSourcePropertyChanged(BindableObject bindable,object oldValue,object newValue)
        {
            var control = (CustomCommentView)bindable;
            control.loading.IsLoading = true;
            control.collectionFrame.IsVisible = false;

            // The inner collection has no source only on the first fill, so later replacements
            // skip the delay. Because the handler is async void, the steps below run after the
            // delay without blocking the caller.
            if(!control.InputLoadingDisabled && control.collection.ItemsSource.IsNull())
                await Task.Delay(750);

            var values = (IEnumerable<object>)newValue;
            control.collection.ItemsSource = values;
            
            control.loading.IsLoading = false;
            control.collectionFrame.IsVisible = true;
            
            // The write control appears only after the list is shown, and only if writing is
            // allowed.
            if(!control.WriteDisabled)
                control.comment.IsVisible = true;
            
            // For a null or empty list, neither the event nor the command fires.
            if (!values.IsNull() && values.Count() > 0)
            {
                if (control.DataLoadedChanged != null)
                    control.DataLoadedChanged?.Invoke();

                if (control.DataLoadedCommand != null && control.DataLoadedCommand.CanExecute(null))
                    control.DataLoadedCommand.Execute(null);
            }
        }

        private static void DataTemplateChanged(BindableObject bindable,object oldValue, object newValue)
        {
            var control = (CustomCommentView)bindable;                
            control.collection.ItemTemplate = (DataTemplate)newValue;
        }

        private static void LoadMaxCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomCommentView)bindable;
        }

        private static void WriteDisabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomCommentView)bindable;

            // The write control's visibility is always the inverse of WriteDisabled.
            control.comment.IsVisible = !(bool)newValue;
        }

        private static void LoadCountRequestCompletedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomCommentView)bindable;

            // Only true clears the bottom loader. False is set by Collection_Scrolled itself when
            // a request begins.
            if ((bool)newValue)
                control.loadCountLoading.IsLoading = false;
        }

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate DataTemplate
        {
            get { return (DataTemplate)GetValue(DataTemplateProperty); }
            set { SetValue(DataTemplateProperty, value); }
        }

        public int LoadMaxCount
        {
            get { return (int)GetValue(LoadMaxCountProperty); }
            set { SetValue(LoadMaxCountProperty, value); }
        }

        public bool WriteDisabled
        {
            get { return (bool)GetValue(WriteDisabledProperty); }
            set { SetValue(WriteDisabledProperty, value); }
        }

        public bool LoadCountRequestCompleted
        {
            get { return (bool)GetValue(LoadCountRequestCompletedProperty); }
            set { SetValue(LoadCountRequestCompletedProperty, value); }
        }

        public ICommand LoadRequestCommand
        {
            get { return (ICommand)GetValue(LoadRequestCommandProperty); }
            set { SetValue(LoadRequestCommandProperty, value); }
        }

        public ICommand DataLoadedCommand
        {
            get { return (ICommand)GetValue(DataLoadedCommandProperty); }
            set { SetValue(DataLoadedCommandProperty, value); }
        }

        public int MainId
        {
            get { return (int)GetValue(MainIdProperty); }
            set { SetValue(MainIdProperty, value); }
        }

        public int ContentId
        {
            get { return (int)GetValue(ContentIdProperty); }
            set { SetValue(ContentIdProperty, value); }
        }

        public bool InputLoadingDisabled
        {
            get { return (bool)GetValue(InputLoadingDisabledProperty); }
            set { SetValue(InputLoadingDisabledProperty, value); }
        }

        /// <summary>
        /// Events serve code-behind subscribers and commands serve bindings. When both are set,
        /// both fire.
        /// </summary>
        public delegate void LoadRequestDelegate();
        public event LoadRequestDelegate LoadRequestChanged;

        public delegate void DataLoadedDelegate();
        public event DataLoadedDelegate DataLoadedChanged;

        public CustomCommentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The press animation is awaited, so the popup opens only after it finishes.
        /// </summary>
        private async void Comment_Tapped(object sender, EventArgs e)
        {
            await (sender as View).PlayLowerAnimation();

            // Missing user info counts as signed out, so a sign-in prompt is shown. A signed-in
            // user instead gets a CommentPopup in New state, bound to the inner collection and
            // seeded with MainId and ContentId.
            if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
            {
                var messagePopup = new MessagePopup("Brarito","Google ile giriş yapmak istiyor musun ?",true,false,true,"Giriş Yap","img_login","Sonra","img_back");
                // Sign-in runs only when the user picks the popup's apply button.
                messagePopup.DialogClosed += async (bool isApply) =>
                {
                    if (isApply)
                        await AccountManager.UserAuth(false);
                };
                NavigationManager.PopupNavigate(messagePopup);
            }
            else
                NavigationManager.PopupNavigate(new CommentPopup(CommentManager.State.New,null,collection,null,new Comment() { MainId = MainId,ContentId = ContentId}));
        }

        private void Collection_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // This guard stops a second request while one is running, and stops all requests once
            // the cap is reached.
            if (loadCountLoading.IsLoading || ItemsSource.Count() >= LoadMaxCount)
                return;

            // A request fires only when the last item is visible. For example, with 10 items it
            // fires when LastVisibleItemIndex is 9.
            if (e.LastVisibleItemIndex == ItemsSource.Count() - 1)
            {
                // The loader and flag are set before notifying. A handler that finishes
                // synchronously and sets LoadCountRequestCompleted to true then clears the loader.
                // Setting them after the notification would undo that.
                loadCountLoading.IsLoading = true;
                LoadCountRequestCompleted = false;
                
                if (LoadRequestChanged != null)
                    LoadRequestChanged?.Invoke();

                if (LoadRequestCommand != null && LoadRequestCommand.CanExecute(null))
                    LoadRequestCommand.Execute(null);
            }
        }        
    }
}
