using System.Xml.Serialization;
using Brarito.Helpers;
using Brarito.Model;
using Brarito.Module.Animation;
using Brarito.Module.Firebase;
using Brarito.Module.InApp;
using Brarito.Pattern.Client.Dialers;
using Brarito.Pattern.Client.Dialogs;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePopup
    {
        PlayerViewModel data;
        /// <summary>
        /// Stores the given player without a null check before building the view.
        /// </summary>
        public ProfilePopup ( PlayerViewModel param )
        {
            data = param;
            // Builds the XAML rows, whose tap binds to this popup's ReadMoreCommand and passes the
            // tapped row layout as the parameter.
            InitializeComponent();
        }
    }
}
