// Stands in for Xamarin.Essentials' Launcher and MainThread. Seam: Launcher.OpenRequested, the host's
// handler, is handed every link the app opens (the system's part); a link can be opened when it is an
// absolute URI and the host is there to take it. MainThread.BeginInvokeOnMainThread runs the action at
// once on the calling thread, as Device.BeginInvokeOnMainThread does.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static event Action<string> OpenRequested;

        public static Task<bool> CanOpenAsync(string uri)
        {
            return Task.FromResult(OpenRequested != null && Uri.TryCreate(uri, UriKind.Absolute, out _));
        }

        public static Task OpenAsync(string uri)
        {
            OpenRequested?.Invoke(uri);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }
}
