using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Pattern.Client.Views;
using Brarito.VideoPlayerLibrary;
using Xamarin.Forms;

namespace Brarito.Shared
{
    public static class PagePropertyManager
    {
        #region Fields

        private static DownloadPopup activeDownload;

        #endregion Fields

        #region Properties

        /// <summary>
        /// One instance for the whole app; views bind to it.
        /// </summary>
        public static BillingManager BillingManager { get; } = new BillingManager();
        public static MainPageViewModel MainPageViewModel { get; set; }
        public static MainPage MainPage { get; set; }
        public static PlayerPage PlayerPage { get; set; }
        /// <summary>
        /// The last VideoPlayer created; it sets itself here.
        /// </summary>
        public static VideoPlayer ActivePlayer { get; set; }
        /// <summary>
        /// One DownloadPopup keeps the download queue for the whole app; it is made when first asked for.
        /// </summary>
        public static DownloadPopup ActiveDownload => activeDownload ??= new DownloadPopup();
        public static Shell Current => Shell.Current;

        #endregion Properties
    }
}
