/*
 * Registers an Android renderer for every Xamarin.Forms Editor that keeps the stock native editor
 * but replaces its background with a transparent color.
 */
using Android.Content;
using Brarito.Custom.Controls;
using Brarito.Droid.Renderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer_Droid))]

namespace Brarito.Droid.Renderers
{
    public class CustomEditorRenderer_Droid : EditorRenderer
    {
        public CustomEditorRenderer_Droid(Context context) : base(context)
        {
        }

        #region Methods

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // Runs after the base call, which creates Control; the null-conditional skips it when
            // no native view exists.
            Control?.SetBackgroundColor(Color.Transparent);
        }

        #endregion
    }
}
