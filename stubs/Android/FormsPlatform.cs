// Stands in for Xamarin.Forms' Android platform (Forms.Init with the renderers the app exports, FormsMaterial,
// FormsAppCompatActivity, ViewRenderer, ElementChangedEventArgs) and for Xamarin.Essentials' Android Platform class.
// LoadApplication shows the application's main page and then every page pushed: each view of a page that has an
// exported renderer gets a new renderer (made with the activity as its context) and its OnElementChanged; a page
// popped has its renderers told their element is gone (OnElementChanged with no new element) and their native views
// disposed. Seam for the host: FormsAppCompatActivity.PageShown, the page on screen each time it changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }

        public Type Target { get; }
    }

    public static class Forms
    {
        private static readonly Dictionary<Type, Type> renderers = new Dictionary<Type, Type>();

        public static bool IsInitialized { get; private set; }

        // Registers the renderers the loaded assemblies export.
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            lock (renderers)
            {
                foreach (ExportRendererAttribute export in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>()))
                {
                    renderers[export.Handler] = export.Target;
                }
            }
            IsInitialized = true;
        }

        internal static Type RendererFor(Type viewType)
        {
            lock (renderers)
            {
                for (Type type = viewType; type != null; type = type.BaseType)
                {
                    if (renderers.TryGetValue(type, out Type renderer))
                    {
                        return renderer;
                    }
                }
                return null;
            }
        }
    }

    public static class FormsMaterial
    {
        // Would register the Material renderers: no view of the app asks for the Material visual.
        public static void Init(global::Android.Content.Context context, global::Android.OS.Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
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

    public interface IVisualElementRenderer : IDisposable
    {
        void SetElement(View element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        public void SetElement(View element)
        {
            TView oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Element != null)
                {
                    SetElement(null);
                }
                Control?.Dispose();
                Control = null;
            }
            base.Dispose(disposing);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private readonly Dictionary<Page, List<IVisualElementRenderer>> renderers = new Dictionary<Page, List<IVisualElementRenderer>>();
        private Application application;
        private Page shownPage;

        public static event Action<Page> PageShown;

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("Call Xamarin.Forms.Forms.Init() before LoadApplication()");
            }
            this.application = application;
            application.PagePushed += (sender, e) => Changed(e.Page, true);
            application.PagePopped += (sender, e) => Changed(e.Page, false);
            Changed(application.MainPage, true);
        }

        // Shows the page now on top and renders the page pushed, or removes the renderers of the page popped.
        private void Changed(Page page, bool pushed)
        {
            lock (renderers)
            {
                if (!pushed)
                {
                    Remove(page);
                }
                Page top = TopPage();
                while (top is NavigationPage navigationPage)
                {
                    top = navigationPage.CurrentPage;
                }
                if (top != shownPage)
                {
                    shownPage = top;
                    PageShown?.Invoke(top);
                }
                if (pushed)
                {
                    Render(page);
                }
            }
        }

        private Page TopPage()
        {
            IReadOnlyList<Page> modalStack = application.MainPage.Navigation.ModalStack;
            return modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : application.MainPage;
        }

        private void Render(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                foreach (Page stacked in navigationPage.Navigation.NavigationStack)
                {
                    Render(stacked);
                }
            }
            else if (page is ContentPage contentPage && !renderers.ContainsKey(page))
            {
                var pageRenderers = new List<IVisualElementRenderer>();
                renderers[page] = pageRenderers;
                Render(contentPage.Content, pageRenderers);
            }
        }

        private void Render(View view, List<IVisualElementRenderer> pageRenderers)
        {
            Type rendererType = view == null ? null : Forms.RendererFor(view.GetType());
            if (rendererType != null)
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, this);
                pageRenderers.Add(renderer);
                renderer.SetElement(view);
            }
            else if (view is Grid grid)
            {
                foreach (View child in grid.Children)
                {
                    Render(child, pageRenderers);
                }
            }
        }

        private void Remove(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                foreach (Page stacked in navigationPage.Navigation.NavigationStack)
                {
                    Remove(stacked);
                }
            }
            else if (renderers.TryGetValue(page, out List<IVisualElementRenderer> pageRenderers))
            {
                renderers.Remove(page);
                foreach (IVisualElementRenderer renderer in pageRenderers)
                {
                    renderer.Dispose();
                }
            }
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Gives Xamarin.Essentials the activity for its Android calls: the stand-in's Essentials reads this machine.
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }

        // Completes the permission requests Xamarin.Essentials makes itself: the app makes none.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
