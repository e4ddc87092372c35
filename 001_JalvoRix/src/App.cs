/*
 * Starts the app: keeps itself as the static Instance, takes the registered ILogger from the
 * DependencyService, and shows MainPage inside a NavigationPage.
 */
using JalvoRix.Shared;
using JalvoRix.Views;
using Xamarin.Forms;

namespace JalvoRix
{
    public class App : Application
    {
        public static App Instance { get; private set; }

        public ILogger SharedLog { get; set; }

        public App()
        {
            Instance = this;
            SharedLog = DependencyService.Get<ILogger>();

            MainPage = new NavigationPage(new MainPage());
        }
    }
}
