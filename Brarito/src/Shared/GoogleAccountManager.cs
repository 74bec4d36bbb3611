/*
 * Wraps the platform Google sign-in, resolved through DependencyService, in awaitable calls. Login
 * starts the platform login, then polls every 250 ms until OnLoginComplete stores the user and
 * message and clears IsPopupActive.
 */
#region Namespaces

using System;
using System.Threading.Tasks;
using Brarito.Pattern.Client.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace Brarito.Shared
{
    public class GoogleAccountManager
    {
        #region Properties

        /// <summary>
        /// Shared between Login's polling loop and the callback that ends it.
        /// </summary>
        private bool IsPopupActive { get; set; }

        private string CurrentMessage { get; set; }

        private GoogleUser CurrentUser { get; set; }

        private IGoogleManager GoogleManager { get; }

        #endregion

        #region Constructor

        public GoogleAccountManager() => GoogleManager = DependencyService.Get<IGoogleManager>();

        #endregion

        #region Methods

        public async Task<(GoogleUser user, string message)> Login()
        {
            IsPopupActive = true;
            GoogleManager.Login(OnLoginComplete);

            while (IsPopupActive)
                await Task.Delay(250);

            return (CurrentUser, CurrentMessage);
        }

        /// <summary>
        /// Errors from the platform logout are ignored; after a one-second wait the result is true
        /// in every case.
        /// </summary>
        public async Task<bool> Logout()
        {
            try
            {
                GoogleManager.Logout();
            }
            catch { }

            await Task.Delay(1000);
            return true;
        }

        private void OnLoginComplete(GoogleUser user, string message)
        {
            CurrentUser = user;
            CurrentMessage = message;

            IsPopupActive = false;
        }

        #endregion
    }
}
