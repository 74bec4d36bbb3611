/*
 * Registers an Android renderer for every Xamarin.Forms Entry that keeps the stock native text
 * field but replaces its background with a transparent color.
 */
using Android.Content;
using Brarito.Custom.Controls;
using Brarito.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer_Droid))]

namespace Brarito.Droid.Renderers
{
    public class CustomEntryRenderer_Droid : EntryRenderer
    {
        #region Constructors

        public CustomEntryRenderer_Droid(Context context) : base(context)
        {
        }

        #endregion

        #region Methods

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Runs after the base call, which creates Control; the null-conditional skips it when
            // no native view exists.
            Control?.SetBackgroundColor(Color.Transparent);
        }

        #endregion
    }
}
