// Stand-in for Mono.Android: only the Android types Brarito's Droid head calls; it records what it is told.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        ImmersiveSticky = 0x1000,
        LightStatusBar = 0x2000,
        LightNavigationBar = 0x10
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool KeepScreenOn { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>Records the bar colours; the flags live on DecorView.SystemUiVisibility.</summary>
    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context) => DecorView = new View(context);

        public View DecorView { get; }
        public Color StatusBarColor { get; private set; }
        public Color NavigationBarColor { get; private set; }

        /// <summary>
        /// The colour is only recorded and no bar changes, unlike Android, where the window's
        /// status bar takes this colour.
        /// </summary>
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);

        /// <summary>Reads #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.TrimStart('#') ?? "";
            // Only the hex forms are read here, so a colour name such as "red" throws, whereas
            // Android's Color.ParseColor also accepts a set of colour names.
            if (colorString == null || !colorString.StartsWith("#") || (hex.Length != 6 && hex.Length != 8))
                throw new ArgumentException("Unknown color: " + colorString);
            var argb = Convert.ToUInt32(hex, 16);
            return new Color((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, hex.Length == 6 ? (byte)255 : (byte)(argb >> 24));
        }

        public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        /// <summary>Stand-in record: the radii last set (x/y pairs from the top-left corner, clockwise).</summary>
        public float[] CornerRadii { get; private set; }

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
    }
}
