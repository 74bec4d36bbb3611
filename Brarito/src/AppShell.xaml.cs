/*
 * Builds the app shell and registers each detail page as a route named after its class. Route
 * registration is global, so a page class left out of this list cannot be reached by name from
 * anywhere in the app. Routes are registered when the shell is constructed, which comes before any
 * navigation through it.
 */
using Brarito.Pattern.Client.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Adding a page means adding one line here with nameof, so that the route string and the
        /// class name cannot drift apart.
        /// </summary>
        public AppShell()
        {
            InitializeComponent();
            // Pages opened by NavigationManager.PageNavigate(route); the route is the class name.
            Routing.RegisterRoute(nameof(AnimePage), typeof(AnimePage));
            Routing.RegisterRoute(nameof(PlayerPage), typeof(PlayerPage));
            Routing.RegisterRoute(nameof(CommentPage), typeof(CommentPage));
            Routing.RegisterRoute(nameof(FlowPage), typeof(FlowPage));
            Routing.RegisterRoute(nameof(ProfilePage), typeof(ProfilePage));
            Routing.RegisterRoute(nameof(UserSettingsPage), typeof(UserSettingsPage));
            Routing.RegisterRoute(nameof(SubscriptionAboutPage), typeof(SubscriptionAboutPage));
            Routing.RegisterRoute(nameof(AboutPage), typeof(AboutPage));
            Routing.RegisterRoute(nameof(ListsPage), typeof(ListsPage));
            Routing.RegisterRoute(nameof(SearchPage), typeof(SearchPage));
            Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
            Routing.RegisterRoute(nameof(NotificationPage), typeof(NotificationPage));
        }
    }
}
