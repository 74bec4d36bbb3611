// Stand-in for Xamarin.Forms' FormsAppCompatActivity: hosts the Application on the headless screen and runs its lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        static Dictionary<Type, Type> renderers;
        readonly ConditionalWeakTable<Element, object> rendered = new ConditionalWeakTable<Element, object>();
        Application application;
        Page page;
        bool started, asleep;

        protected FormsAppCompatActivity() { }

        internal static FormsAppCompatActivity Current { get; private set; }

        // The page the screen shows under the popups: the top modal page, else the main page (a Shell shows its current page).
        internal Page TopPage
        {
            get
            {
                var modal = page?.Navigation.ModalStack.LastOrDefault();
                return modal ?? (page is Shell shell ? shell.CurrentPage : page);
            }
        }

        internal Shell Shell => page as Shell;

        protected void LoadApplication(Application application)
        {
            Current = this;
            this.application = application;
            MainLoop.Current.Frame = Frame;
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && started)
                    Show(application.MainPage);
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application == null || started)
                return;
            started = true;
            application.SendStart();
            Show(application.MainPage);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!asleep)
                return;
            asleep = false;
            application.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (application == null || asleep)
                return;
            asleep = true;
            application.SendSleep();
        }

        // The top modal page or the page itself (a Shell pops its stack) may take the key; a modal is popped; else the activity ends.
        public override void OnBackPressed()
        {
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    page.Navigation.PopModalAsync();
                return;
            }
            if (page?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        void Show(Page next)
        {
            page?.SendDisappearing();
            page = next;
            if (next == null)
                return;
            next.SendAppearing();
            if (next is Shell shell)
            {
                shell.Navigated += (s, e) =>
                {
                    if (page == shell)
                        Realise(shell);
                };
                Realise(shell);
            }
        }

        // What the Shell's fragments do on Android: the visible ShellContent makes its page.
        static void Realise(Shell shell) => (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();

        // A frame: every element on screen gets its item views and, once, the renderer the app exports for its type.
        internal void Frame()
        {
            foreach (var root in Roots())
                foreach (var element in Screen.Elements(root))
                    if (!rendered.TryGetValue(element, out _))
                    {
                        var renderer = RendererFor(element.GetType()) is Type handler ? (IVisualElementRenderer)Activator.CreateInstance(handler, (Context)this) : null;
                        rendered.Add(element, renderer);
                        renderer?.SetElement((VisualElement)element);
                    }
            // An element that has left the app (its page popped, its popup closed) loses its renderer, as the platform disposes it.
            foreach (var entry in ((IEnumerable<KeyValuePair<Element, object>>)rendered).ToList())
                if (entry.Value is IDisposable renderer && !InApp(entry.Key))
                {
                    rendered.AddOrUpdate(entry.Key, null);
                    renderer.Dispose();
                }
        }

        static bool InApp(Element element) => Screen.Ancestors(element).Any(e => e is Application);

        internal IVisualElementRenderer RendererOf(Element element) => rendered.TryGetValue(element, out var renderer) ? renderer as IVisualElementRenderer : null;

        internal IEnumerable<Element> Roots()
        {
            if (TopPage != null)
                yield return TopPage;
            if (Shell?.FlyoutContent is View flyout)
                yield return flyout;
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                yield return popup;
        }

        // The nearest exported renderer along the element's type and its bases, as the platform's registrar picks it.
        static Type RendererFor(Type type)
        {
            if (renderers == null)
            {
                renderers = new Dictionary<Type, Type>();
                // ExportRenderer(typeof(element), typeof(renderer)) keeps the element type as HandlerType, the renderer as TargetType.
                var elementType = typeof(HandlerAttribute).GetProperty("HandlerType", BindingFlags.Instance | BindingFlags.NonPublic);
                var rendererType = typeof(HandlerAttribute).GetProperty("TargetType", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    foreach (var export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                        renderers[(Type)elementType.GetValue(export)] = (Type)rendererType.GetValue(export);
            }
            for (; type != null; type = type.BaseType)
                if (renderers.TryGetValue(type, out var handler))
                    return handler;
            return null;
        }
    }

    /// <summary>As the real platform's: the renderer made for an element on screen.</summary>
    public static class Platform
    {
        public static IVisualElementRenderer GetRenderer(VisualElement element) => FormsAppCompatActivity.Current?.RendererOf(element);
    }
}
