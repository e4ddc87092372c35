// Stands in for the Android system and the user around the app, and does their part only: it pairs the device
// stand-ins with the phone's Bluetooth, starts the server stand-ins (AutoAuth with one account, the cloud) and points
// the app's settings at them, launches the head's launcher activity, takes page calls (the EventObject JSON
// the page gives to NativeInterface.notifyCS) and host commands, and reports what the app hands to its page and to
// the system, one line each:
//   js <script>               a script the app evaluates in its page (notifyJS(...))
//   page <type> [<title>]     the page on screen, each time it changes
//   url <url>                 a URL a web view loads
//   file <mime type> <path>   a file the app hands to another app to view (through its FileProvider)
//   link <url>                a link the app hands to the browser
// Host commands: "#unplug <address>" (the device goes away: its Bluetooth link drops), "#network off|on", "#back"
// (the user presses the back button).
// The system grants every permission the app requests (answering through the activity's OnRequestPermissionsResult).
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Webkit;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Devices;
using JalvoRix.Model;
using JalvoRix.Util.CloudStorage;
using Servers;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class Host
    {
        public const string Elm327Name = "OBDII";
        public const string Elm327Address = "00:1D:A5:68:98:8B";
        public const string VciName = "BelroVio VCI";
        public const string VciAddress = "00:04:3E:5A:21:7C";
        public const string AutoAuthUsername = "technician@shop.example";
        public const string AutoAuthPassword = "gateway-2024";

        private const string HeadAssembly = "JalvoRix.Android";

        public Host()
        {
            Elm327 = new Elm327Adapter(Elm327Name, Elm327Address);
            Vci = new BelroVioVci(VciName, VciAddress);
            AutoAuth = new AutoAuthServer(AutoAuthUsername, AutoAuthPassword);
            Cloud = new CloudServer();
        }

        // A line for the page's side (see the list above).
        public event Action<string> Printed;

        // What went wrong while the app handled a page call or a command.
        public event Action<Exception> Failed;

        public Elm327Adapter Elm327 { get; }

        public BelroVioVci Vci { get; }

        public AutoAuthServer AutoAuth { get; }

        public CloudServer Cloud { get; }

        public Activity Activity { get; private set; }

        public void Start()
        {
            // The app's services and demo devices wait on thread-pool threads (Task.Delay(...).Wait()); with few cores
            // the pool would add threads slowly and page calls would queue behind them.
            ThreadPool.SetMinThreads(64, 64);
            BluetoothAdapter.DefaultAdapter.Pair(Elm327);
            BluetoothAdapter.DefaultAdapter.Pair(Vci);
            AutoAuth.Start();
            Cloud.Start();

            FormsAppCompatActivity.PageShown += page => Print("page " + page.GetType().FullName + (string.IsNullOrEmpty(page.Title) ? string.Empty : " " + page.Title));
            WebView.UrlLoaded += (webView, url) => Print("url " + url);
            WebView.ScriptEvaluated += (webView, script) => Print("js " + script);
            Context.StartActivityRequested += View;
            Launcher.OpenRequested += url => Print("link " + url);
            ActivityCompat.PermissionsRequested += Grant;

            Type launcher = Assembly.Load(HeadAssembly).GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var instrumentation = new Instrumentation();
            Activity = instrumentation.NewActivity(launcher);
            instrumentation.CallActivityOnCreate(Activity, null);

            // Once the app runs: before, Preferences would be kept in the host's folder rather than the app's.
            Preferences.Set(SecureGatewayManager.URL_KEY, AutoAuth.Url);
            Preferences.Set(CloudStorage.URL_KEY, Cloud.Url);
            // As on Android, the app's documents folder (SpecialFolder.MyDocuments) is its own files folder.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FileSystem.AppDataDirectory);
        }

        // Takes one line: a host command, or a page call made by the page shown last. The task completes when the app
        // is done with it (every async method it started has returned).
        public Task Dispatch(string line)
        {
            var call = new PageCall(e => Failed?.Invoke(e));
            if (line.StartsWith("#", StringComparison.Ordinal))
            {
                call.Run(() => Command(line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            else if (!string.IsNullOrWhiteSpace(line))
            {
                call.Run(() => WebView.Alive.Last().CallFromPage("NativeInterface", "notifyCS", line));
            }
            return call.Completion;
        }

        private void Command(string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case "unplug" when words.Length == 2:
                    if (!BluetoothAdapter.DefaultAdapter.Unplug(words[1]))
                    {
                        throw new ArgumentException("No paired device has the address " + words[1]);
                    }
                    break;
                case "network" when words.Length == 2 && (words[1] == "off" || words[1] == "on"):
                    Connectivity.Override = words[1] == "off" ? NetworkAccess.None : (NetworkAccess?)null;
                    break;
                case "back" when words.Length == 1:
                    Back();
                    break;
                default:
                    throw new ArgumentException("Unknown host command: #" + string.Join(" ", words) + " (#unplug <address>, #network off|on, #back)");
            }
        }

        // The back button: the page on top takes it, else the modal page on top is closed.
        private static void Back()
        {
            Xamarin.Forms.INavigation navigation = Xamarin.Forms.Application.Current.MainPage.Navigation;
            Xamarin.Forms.Page top = navigation.ModalStack.LastOrDefault() ?? Xamarin.Forms.Application.Current.MainPage;
            if (!top.SendBackButtonPressed() && navigation.ModalStack.Count > 0)
            {
                navigation.PopModalAsync();
            }
        }

        private void View(Intent intent)
        {
            if (intent.Action != Intent.ActionView)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            Java.IO.File file = FileProvider.GetFileForUri(intent.Data);
            Print(file != null ? "file " + intent.Type + " " + file.AbsolutePath : "link " + intent.Data);
        }

        private void Grant(Activity activity, string[] permissions, int requestCode)
        {
            foreach (string permission in permissions)
            {
                activity.PackageManager.GrantRuntimePermission(activity.PackageName, permission);
            }
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(permission => Permission.Granted).ToArray());
        }

        private void Print(string line)
        {
            Printed?.Invoke(line);
        }

        // The JavaBridge thread's view of one call: counts the async methods the call starts (async void ones report
        // to the synchronization context they start on) and the work posted back to it, runs posted work on the
        // thread pool, and hands on what they throw.
        private sealed class PageCall : SynchronizationContext
        {
            private readonly Action<Exception> failed;
            private readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            private int pending;

            public PageCall(Action<Exception> failed)
            {
                this.failed = failed;
            }

            public Task Completion
            {
                get { return done.Task; }
            }

            public void Run(Action action)
            {
                OperationStarted();
                Execute(state => action(), null);
                OperationCompleted();
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref pending);
            }

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref pending) == 0)
                {
                    done.TrySetResult(true);
                }
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                OperationStarted();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Execute(callback, state);
                    OperationCompleted();
                });
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                Execute(callback, state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            private void Execute(SendOrPostCallback callback, object state)
            {
                SynchronizationContext previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    failed(e);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }
}
