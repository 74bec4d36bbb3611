/*
 * Empty BoxView subtype that gives separators their own type, which styles can target.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomSeparator : BoxView
    {
    }
}
