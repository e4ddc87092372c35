// Stands in for Android.Content and Android.Content.PM: Context (system services, starting activities, broadcasts),
// Intent, BroadcastReceiver, IntentFilter, and the package manager with the app's package info and the runtime
// permissions granted to it. Seams for the host (the system's part):
//  - Context.StartActivityRequested is handed every intent the app starts an activity with (no activity of the app
//    takes one here): the host opens the file or link; without it StartActivity fails as when no app can take it.
//  - PackageManager.GrantRuntimePermission records the user's grant, which CheckPermission reads afterwards.
// Broadcasts go at once, on the caller's thread, to every receiver registered for their action.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public static event Action<Intent> StartActivityRequested;

        public virtual PackageManager PackageManager
        {
            get { return PackageManager.Instance; }
        }

        public virtual string PackageName
        {
            get { return InstalledApp.PackageName; }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Any name other than the window service gives null in this stub, unlike Android,
            // which returns the matching system service for each service name it defines.
            return name == WindowService ? Android.Views.WindowManager.Instance : null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Action<Intent> system = StartActivityRequested;
            if (system == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            system(intent);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            return null;
        }

        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
            {
                // Only the action is matched; each receiver registered for it is collected under
                // the lock and run below.
                matching = receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            }
            foreach (BroadcastReceiver receiver in matching)
            {
                // Unlike Android, where SendBroadcast returns at once and receivers run later on
                // the app's main thread, each receiver here runs before SendBroadcast returns, so
                // an exception from one stops the rest and reaches the sender.
                receiver.OnReceive(this, intent);
            }
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        NewDocument = 0x00080000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out object value) && value is int number ? number : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
        }

        public override string ToString()
        {
            return "Intent { act=" + Action + (Data != null ? " dat=" + Data : string.Empty) + (Type != null ? " typ=" + Type : string.Empty) + " }";
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public void AddAction(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x0080,
        ScreenSize = 0x0400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        SensorPortrait = 7
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        private readonly HashSet<string> grantedPermissions = new HashSet<string>();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != InstalledApp.PackageName)
            {
                // This stub knows only the app's own package and throws for any other name,
                // whereas Android returns the info of any package installed on the device.
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { VersionName = InstalledApp.VersionName };
        }

        public Permission CheckPermission(string permName, string packageName)
        {
            lock (grantedPermissions)
            {
                // A permission counts as granted only after GrantRuntimePermission for this
                // package; Android also grants the manifest's install-time permissions when the
                // app is installed, which here read as Denied.
                return grantedPermissions.Contains(packageName + "/" + permName) ? Permission.Granted : Permission.Denied;
            }
        }

        public void GrantRuntimePermission(string packageName, string permissionName)
        {
            lock (grantedPermissions)
            {
                grantedPermissions.Add(packageName + "/" + permissionName);
            }
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
