// Stands in for Xamarin.Forms' Application, Page, ContentPage, NavigationPage and INavigation: a real page
// stack per NavigationPage and one modal stack per Application. A page's Navigation follows the page: it
// acts on the NavigationPage the page is in at the time of the call (as the page may be put in one later).
// Seams for the host stand-in:
//  - Application.PagePushed / Application.PagePopped: raised for every page pushed or popped, modal or not
//    (NavigationEventArgs.Page, .Modal), so the host can make and drop the renderers of what is shown;
//    the first page is Application.MainPage, read by the host when the application is loaded.
//  - Page.SendAppearing / SendDisappearing are called for pushed / popped pages (a NavigationPage passes them
//    on to its current page); Page.SendBackButtonPressed is the back button, for the host to press.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        private Page mainPage;
        private readonly List<Page> modalStack = new List<Page>();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public event EventHandler<NavigationEventArgs> PagePushed;
        public event EventHandler<NavigationEventArgs> PagePopped;

        public Page MainPage
        {
            get { return mainPage; }
            // A null page reaches mainPage.Parent and throws NullReferenceException here, whereas
            // Xamarin.Forms checks the value and throws ArgumentNullException.
            set
            {
                mainPage = value;
                mainPage.Parent = this;
            }
        }

        protected override IEnumerable<Element> LogicalChildren
        {
            get { return new Element[] { mainPage }; }
        }

        internal IReadOnlyList<Page> ModalStack
        {
            get { lock (modalStack) { return modalStack.ToList(); } }
        }

        /// <summary>
        /// The returned task has already completed when this returns, with the page's appearing and
        /// the PagePushed event already run, whereas in Xamarin.Forms the task waits on the
        /// platform's presentation of the page.
        /// </summary>
        internal Task PushModalAsync(Page page)
        {
            lock (modalStack)
            {
                modalStack.Add(page);
            }
            page.Parent = this;
            page.SendAppearing();
            PagePushed?.Invoke(this, new NavigationEventArgs(page, true));
            return Task.CompletedTask;
        }

        internal Task<Page> PopModalAsync()
        {
            Page page;
            lock (modalStack)
            {
                if (modalStack.Count == 0)
                {
                    throw new InvalidOperationException("PopModalAsync failed because the modal stack is empty.");
                }
                page = modalStack[modalStack.Count - 1];
                modalStack.RemoveAt(modalStack.Count - 1);
            }
            page.SendDisappearing();
            page.Parent = null;
            PagePopped?.Invoke(this, new NavigationEventArgs(page, true));
            return Task.FromResult(page);
        }

        internal void OnNavigationPagePushed(Page page)
        {
            PagePushed?.Invoke(this, new NavigationEventArgs(page, false));
        }

        internal void OnNavigationPagePopped(Page page)
        {
            PagePopped?.Invoke(this, new NavigationEventArgs(page, false));
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page, bool modal)
        {
            Page = page;
            Modal = modal;
        }

        public Page Page { get; }

        public bool Modal { get; }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }

        IReadOnlyList<Page> ModalStack { get; }

        Task PushAsync(Page page);

        Task PopToRootAsync();

        Task PushModalAsync(Page page);

        Task<Page> PopModalAsync();
    }

    public class Page : Element
    {
        private INavigation navigation;

        public string Title { get; set; }

        public INavigation Navigation
        {
            get { return navigation ?? (navigation = new PageNavigation(this)); }
        }

        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        /// <summary>
        /// This runs OnAppearing on every call, whereas Xamarin.Forms' SendAppearing skips a page
        /// that has already appeared and also raises the Appearing event, which this stub does not
        /// have.
        /// </summary>
        public void SendAppearing()
        {
            OnAppearing();
        }

        public void SendDisappearing()
        {
            OnDisappearing();
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        private class PageNavigation : INavigation
        {
            private readonly Page page;

            public PageNavigation(Page page)
            {
                this.page = page;
            }

            private NavigationPage NavigationPage
            {
                get
                {
                    for (Element element = page; element != null; element = element.Parent)
                    {
                        if (element is NavigationPage navigationPage)
                        {
                            return navigationPage;
                        }
                    }
                    return null;
                }
            }

            private NavigationPage RequiredNavigationPage
            {
                get { return NavigationPage ?? throw new InvalidOperationException("PushAsync and PopToRootAsync need the page to be in a NavigationPage."); }
            }

            public IReadOnlyList<Page> NavigationStack
            {
                get { return NavigationPage?.Stack ?? new Page[] { page }; }
            }

            public IReadOnlyList<Page> ModalStack
            {
                get { return Application.Current.ModalStack; }
            }

            public Task PushAsync(Page pushed)
            {
                return RequiredNavigationPage.PushAsync(pushed);
            }

            public Task PopToRootAsync()
            {
                return RequiredNavigationPage.PopToRootAsync();
            }

            public Task PushModalAsync(Page pushed)
            {
                return Application.Current.PushModalAsync(pushed);
            }

            public Task<Page> PopModalAsync()
            {
                return Application.Current.PopModalAsync();
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        private View content;

        public View Content
        {
            get { return content; }
            set
            {
                content = value;
                if (content != null)
                {
                    content.Parent = this;
                }
            }
        }

        protected override IEnumerable<Element> LogicalChildren
        {
            get { return new Element[] { content }; }
        }
    }

    public class NavigationPage : Page
    {
        private readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            stack.Add(root);
            root.Parent = this;
        }

        public Page RootPage
        {
            get { lock (stack) { return stack[0]; } }
        }

        public Page CurrentPage
        {
            get { lock (stack) { return stack[stack.Count - 1]; } }
        }

        internal IReadOnlyList<Page> Stack
        {
            get { lock (stack) { return stack.ToList(); } }
        }

        protected override IEnumerable<Element> LogicalChildren
        {
            get { return Stack; }
        }

        /// <summary>
        /// Only the pushed page gets SendAppearing and the page it covers gets no SendDisappearing,
        /// unlike Xamarin.Forms, where the covered page disappears. The task is already complete on
        /// return.
        /// </summary>
        public Task PushAsync(Page page)
        {
            lock (stack)
            {
                stack.Add(page);
            }
            page.Parent = this;
            page.SendAppearing();
            Application.Current?.OnNavigationPagePushed(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The page that becomes current after the pop gets no SendAppearing here, unlike
        /// Xamarin.Forms, where it appears again.
        /// </summary>
        public Task<Page> PopAsync()
        {
            Page page = null;
            lock (stack)
            {
                if (stack.Count > 1)
                {
                    page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                }
            }
            if (page != null)
            {
                Popped(page);
            }
            return Task.FromResult(page);
        }

        public Task PopToRootAsync()
        {
            List<Page> popped;
            lock (stack)
            {
                popped = stack.Skip(1).Reverse().ToList();
                stack.RemoveRange(1, stack.Count - 1);
            }
            foreach (Page page in popped)
            {
                Popped(page);
            }
            return Task.CompletedTask;
        }

        private void Popped(Page page)
        {
            page.SendDisappearing();
            page.Parent = null;
            Application.Current?.OnNavigationPagePopped(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
            {
                return true;
            }
            if (Stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }

        protected override void OnAppearing()
        {
            CurrentPage.SendAppearing();
        }

        protected override void OnDisappearing()
        {
            CurrentPage.SendDisappearing();
        }
    }
}
