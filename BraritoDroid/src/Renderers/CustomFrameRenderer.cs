/*
 * Renders the app's CustomFrame on Android with a separate radius for each corner. The base
 * AppCompat frame renderer builds the native view first. UpdateCornerRadius then reads the
 * element's CornerRadius, converts each corner from device-independent units to pixels and writes
 * them into the view's GradientDrawable background. This runs once when an element is attached,
 * and again whenever CornerRadius or a property named "CustomFrame" changes.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Brarito.Custom.Controls;
using Brarito.Droid.Renderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Brarito.Custom.Controls.CustomFrame), typeof(CustomFrameRenderer))]

namespace Brarito.Droid.Renderers
{
    public class CustomFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public CustomFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Control exists only after the base call, and both checks keep UpdateCornerRadius
            // from touching a missing view.
            if (e.NewElement != null && Control != null)
            {
                UpdateCornerRadius();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CustomFrame.CornerRadius) || e.PropertyName == "CustomFrame")
            {
                UpdateCornerRadius();
            }
        }

        private void UpdateCornerRadius()
        {
            // Only a GradientDrawable background can take per-corner radii; any other background
            // is left unchanged.
            if (Control.Background is GradientDrawable drawable)
            {
                var cornerRadius = (Element as CustomFrame)?.CornerRadius;

                // A null value means the element is not a CustomFrame, so nothing is applied.
                if (!cornerRadius.HasValue) return;

                float topLeftRadius = Context.ToPixels(cornerRadius.Value.TopLeft);
                float topRightRadius = Context.ToPixels(cornerRadius.Value.TopRight);
                float bottomLeftRadius = Context.ToPixels(cornerRadius.Value.BottomLeft);
                float bottomRightRadius = Context.ToPixels(cornerRadius.Value.BottomRight);

                // SetCornerRadii takes eight values, an x and y radius per corner, clockwise from
                // top-left; equal pairs give circular corners. For example, TopLeft 10 at density
                // 2 puts 20, 20 first.
                var radii = new float[] {
                topLeftRadius, topLeftRadius,
                topRightRadius, topRightRadius,
                bottomRightRadius, bottomRightRadius,
                bottomLeftRadius, bottomLeftRadius
            };

                drawable.SetCornerRadii(radii);
            }
        }
    }
}
