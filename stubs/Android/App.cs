// Stands in for Android.App and Android.OS: the application context, Activity with the [Activity] attribute, the
// Instrumentation the system starts an activity through (seam for the host: NewActivity, CallActivityOnCreate),
// Bundle, the Build version of the phone (Android 11, API 30) and its storage. External storage is a folder of
// this machine: external_storage/ in the app data root (Xamarin.Essentials.FileSystem.AppDataRoot).
using System;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }

        public bool Exported { get; set; }

        public bool HardwareAccelerated { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Application Application
        {
            get { return (Application)global::Android.App.Application.Context; }
        }

        public IWindowManager WindowManager
        {
            get { return GetSystemService(WindowService).JavaCast<IWindowManager>(); }
        }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        internal void PerformCreate(Android.OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    public class Instrumentation : Java.Lang.Object
    {
        // Makes the activity as the system does: its theme must be one of the app's styles.
        public Activity NewActivity(Type activityClass)
        {
            string theme = activityClass.GetCustomAttribute<ActivityAttribute>()?.Theme;
            if (theme != null && !InstalledApp.HasStyle(theme))
            {
                throw new InvalidOperationException("Resources$NotFoundException: " + theme + " is not among the app's styles");
            }
            return (Activity)Activator.CreateInstance(activityClass);
        }

        public void CallActivityOnCreate(Activity activity, Android.OS.Bundle icicle)
        {
            activity.PerformCreate(icicle);
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IParcelable : IJavaObject
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // Always R (30) in this stub, unlike Android, where SdkInt is the device's real
                // API level.
                get { return BuildVersionCodes.R; }
            }
        }
    }

    public static class Environment
    {
        public static bool IsExternalStorageEmulated
        {
            // Always true in this stub; Android reports whether the device's storage is actually
            // emulated.
            get { return true; }
        }

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string folder = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataRoot, "external_storage");
                return new Java.IO.File(System.IO.Directory.CreateDirectory(folder).FullName);
            }
        }
    }
}
