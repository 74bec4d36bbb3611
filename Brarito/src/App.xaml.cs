using Brarito.Pattern.Client.Views;
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Every XAML file is compiled at build time, also those whose class carries no attribute.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Brarito
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new LoadingPage();
        }

        protected override void OnSleep()
        {
            ApplicationManager.OnApplicationStateChange(false);
        }

        protected override void OnResume()
        {
            ApplicationManager.OnApplicationStateChange(true);
        }
    }
}
