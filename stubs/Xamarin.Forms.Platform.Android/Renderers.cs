// Stand-in for Xamarin.Forms.Platform.Android's renderer base classes: only what Brarito's Droid renderers use.
// SetElement wires the element's PropertyChanged to OnElementPropertyChanged and calls OnElementChanged.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using AndroidX.CardView.Widget;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The host's way to hand any renderer its element.</summary>
    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ContextExtensions
    {
        /// <summary>Device-independent units to pixels at the device's scaling factor, rounded up.</summary>
        public static float ToPixels(this Context self, double dp) => (float)Math.Ceiling(dp * Device.Info.ScalingFactor);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        /// <summary>
        /// The platform's renderer raises an ElementChanged event here, but this stub does nothing
        /// and offers no such event.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// The control is only stored, where the platform's renderer also adds it as this
        /// renderer's child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>
    /// This is a plain View, not an EditText as on the platform, so it holds no text, hint or
    /// keyboard state.
    /// </summary>
    public class FormsEditText : global::Android.Views.View
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : global::Android.Views.View
    {
        protected EntryRendererBase(Context context) : base(context) { }

        protected abstract TControl CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            base.OnElementChanged(e);
        }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl> where TControl : global::Android.Views.View
    {
        protected EditorRendererBase(Context context) : base(context) { }

        protected abstract TControl CreateNativeControl();

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            base.OnElementChanged(e);
        }
    }

    public class EditorRenderer : EditorRendererBase<FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
    /// <summary>A Frame drawn by the card view itself, on a GradientDrawable background.</summary>
    public class FrameRenderer : CardView, IVisualElementRenderer
    {
        public FrameRenderer(Context context) : base(context) { }

        protected CardView Control => this;

        protected Frame Element { get; set; }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (Frame)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<Frame>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            // The stub only installs an empty GradientDrawable, where the platform's renderer also
            // applies the Frame's background colour, corner radius, border and shadow.
            if (e.NewElement != null && !(Background is GradientDrawable))
                Background = new GradientDrawable();
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class FrameRenderer : FastRenderers.FrameRenderer
    {
        public FrameRenderer(Context context) : base(context) { }
    }
}
