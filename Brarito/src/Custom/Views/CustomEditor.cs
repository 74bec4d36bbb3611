/*
 * An Editor with no added members, giving editors a type of their own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomEditor : Editor
    {
    }
}
