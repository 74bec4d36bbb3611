using Brarito.Pattern.Client.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Brarito.Shared
{
    public static class NavigationManager
    {
        #region Fields

        private static bool isLeaveRequest;

        public static event EventHandler BackButtonClicked;

        #endregion Fields

        #region Properties

        public static bool IsDisabledNavigationBack { get; set; }
        public static bool IsDisabledNavigationBackOther { get; set; }
        public static bool IsBackButtonEventNull => BackButtonClicked == null;
        public static List<Content> CurrentContentList { get; set; }
        public static Page CurrentPage => Shell.Current?.CurrentPage;
        public static PopupPage CurrentPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>
        /// Armed by the first back press on the main page; it lapses with the exit toast (2 s), so
        /// a later single press asks again instead of leaving.
        /// </summary>
        public static bool IsLeaveRequest
        {
            get => isLeaveRequest;
            set
            {
                isLeaveRequest = value;
                if (value)
                    Device.StartTimer(TimeSpan.FromSeconds(2), () => isLeaveRequest = false);
            }
        }

        #endregion Properties

        #region Methods

        public static void BackButtonClick() => BackButtonClicked?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// The parameter reaches the target's [QueryProperty("Query", "Query")].
        /// </summary>
        public static void PageNavigate(string route, string parameter = null) => Shell.Current.GoToAsync(parameter == null ? route : $"{route}?Query={Uri.EscapeDataString(parameter)}");

        public static void PageNavigateBack() => Shell.Current.GoToAsync("..");

        public static void PopupNavigate(PopupPage popup) => OnMainThread(() => PopupNavigation.Instance.PushAsync(popup));

        /// <summary>
        /// Removes this popup wherever it is in the stack; a popup already gone is left alone.
        /// </summary>
        public static void PopupNavigateBack(PopupPage popup) => OnMainThread(() => PopupNavigation.Instance.PopupStack.Contains(popup) ? PopupNavigation.Instance.RemovePageAsync(popup) : Task.CompletedTask);

        private static void OnMainThread(Func<Task> action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(() => action());
            else
                action();
        }

        #endregion Methods
    }
}
