// Stand-in for Rg.Plugins.Popup's PopupNavigation: keeps the popup stack; pages join the Application while shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => popupStack;

        /// <summary>
        /// The animate argument is ignored here, so pages appear and leave at once, whereas the
        /// library animates them when it is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (popupStack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");

            popupStack.Add(page);
            return OnMainThread(() =>
            {
                // Under the Application, DynamicResource/StaticResource and Application.Current reach the page.
                page.Parent = Application.Current;
                // Nothing is drawn: the page only gets its Parent and Appearing, whereas the
                // library also shows it in a native layer above the current page.
                page.SendAppearing();
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return Task.WhenAll(popupStack.AsEnumerable().Reverse().ToList().Select(page => RemovePageAsync(page, animate)));
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!popupStack.Remove(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");

            return OnMainThread(() =>
            {
                page.SendDisappearing();
                page.Parent = null;
            });
        }

        // Page work belongs to the UI thread: done at once there, posted to it from any other thread.
        static Task OnMainThread(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }

            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}
