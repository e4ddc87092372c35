/*
 * The app's Android entry activity. On creation it stores itself in a static field, sets a fixed
 * screen orientation from the device type and the estimated screen width, and subscribes to
 * orientation messages from a view model. It then starts a rotation listener, initializes
 * Xamarin.Essentials, Forms, Material and the ZXing scanner, and loads the Forms App. Permission
 * results go first to Xamarin.Essentials and the base class, then are routed by request code to
 * the scanner's handler or to one of two static events.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Android;
using Application = Android.App.Application;

namespace JalvoRix.Droid
{

    /// <summary>
    /// Because ScreenSize and Orientation are declared as handled changes, Android does not
    /// recreate the activity on rotation, so OnCreate and its subscriptions run once per activity
    /// instance.
    /// </summary>
    [Activity(MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize, Exported = true, HardwareAccelerated = true, Theme = "@style/Theme.Main")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        #region OnPermissionResult :

        /// <summary>
        /// Permission code for access external storage
        /// </summary>
        public const int PERMISSION_WRITE_EXTERNAL_STORAGE = 234;

        /// <summary>
        /// Permission code for read storage
        /// </summary>
        public const int PERMISSION_READ_EXTERNAL_STORAGE = 235;

        /// <summary>
        /// Permission code for camera access
        /// </summary>
        public const int PERMISSION_REQUEST_CAMERA = 101;

        /// <summary>
        /// Event happens on request permission result
        /// </summary>
        public static event Action<int, string[], Permission[]> OnPermissionResult;
        public static event Action<int, string[], Permission[]> OnPermissionWriteStorageResult;

        /// <summary>
        /// Method invokes when acivity returns permission result
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials must see every result so that its own pending permission requests
            // can complete, whatever the request code.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only camera and write-storage codes have their own branch; a read-storage result
            // (235) or any other code goes to OnPermissionResult.
            switch (requestCode)
            {
                case PERMISSION_REQUEST_CAMERA:
                    PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                    break;
                case PERMISSION_WRITE_EXTERNAL_STORAGE:
                    OnPermissionWriteStorageResult?.Invoke(requestCode, permissions, grantResults);
                    break;
                default:
                    OnPermissionResult?.Invoke(requestCode, permissions, grantResults);
                    break;
            }

        }

        /// <summary>
        /// Tracks the display's reported rotation rather than the raw sensor angle, so the
        /// orientation argument is ignored and events follow what the screen actually shows.
        /// </summary>
        private class RotationListener : Android.Views.OrientationEventListener
        {
            Activity _activity;
            private Android.Views.SurfaceOrientation _lastRotation;

            public RotationListener(Activity context) : base(context)
            {
                this._activity = context;
                _lastRotation = _activity.WindowManager.DefaultDisplay.Rotation;
            }

            public override void OnOrientationChanged(int orientation)
            {
                var currentRotation = _activity.WindowManager.DefaultDisplay.Rotation;

                // The sensor reports small angle changes continuously, so events are raised only
                // when the display rotation differs from the last one seen.
                if (_lastRotation != currentRotation)
                {
                    OnDeviceRotated?.Invoke(currentRotation);

                    // A flip is a 180-degree change: Rotation0 to Rotation180 raises both events,
                    // while Rotation0 to Rotation90 raises only OnDeviceRotated.
                    if ((_lastRotation == Android.Views.SurfaceOrientation.Rotation0 && currentRotation == Android.Views.SurfaceOrientation.Rotation180)
                        || (_lastRotation == Android.Views.SurfaceOrientation.Rotation180 && currentRotation == Android.Views.SurfaceOrientation.Rotation0))
                    {
                        OnDeviceFlipped?.Invoke(currentRotation);
                    }
                    else if ((_lastRotation == Android.Views.SurfaceOrientation.Rotation90 && currentRotation == Android.Views.SurfaceOrientation.Rotation270)
                      || (_lastRotation == Android.Views.SurfaceOrientation.Rotation270 && currentRotation == Android.Views.SurfaceOrientation.Rotation90))
                    {
                        OnDeviceFlipped?.Invoke(currentRotation);
                    }
                   
                    // Storing the new rotation makes the next comparison relative to this one, so
                    // a single turn raises its events once.
                    _lastRotation = _activity.WindowManager.DefaultDisplay.Rotation;
                }
            }
        }

        /// <summary>
        /// Held in a static field so the enabled listener stays referenced after OnCreate returns.
        /// </summary>
        private static RotationListener _rotationListener;
        public static event Action<Android.Views.SurfaceOrientation> OnDeviceRotated, OnDeviceFlipped;
        #endregion OnPermissionResult :
        public const double MAX_PHONE_SCREEN_SIZE_IN_INCHES = 6.5;

        private static Activity _activity;
        /// <summary>
        /// Null until OnCreate has run.
        /// </summary>
        public static Activity Activity => _activity;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            _activity = this;

            var windowManager = GetSystemService(Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            var displayMetrics = new Android.Util.DisplayMetrics();
            windowManager.DefaultDisplay.GetMetrics(displayMetrics);
            // Width in pixels divided by horizontal dots per inch gives the physical width in
            // inches, not the diagonal: for example 1080 px / 420 dpi is about 2.57 inches.
            var phoneScreenSizeInch = displayMetrics.WidthPixels / displayMetrics.Xdpi;

            Xamarin.Essentials.Platform.Init(this, bundle);

            // Phones whose width is at most 6.5 inches follow the sensor in portrait; tablets and
            // anything wider are locked to landscape.
            if (Xamarin.Essentials.DeviceInfo.Idiom == Xamarin.Essentials.DeviceIdiom.Phone && (phoneScreenSizeInch <= MAX_PHONE_SCREEN_SIZE_IN_INCHES))
            {
                RequestedOrientation = ScreenOrientation.SensorPortrait;
            }
            else
            {
                RequestedOrientation = ScreenOrientation.Landscape;
            }

            // These messages from SandboxPageViewModel override the initial choice: one forces
            // landscape, the other forces portrait.
            MessagingCenter.Subscribe<JalvoRix.Views.SandboxPageViewModel>(this, "allowLandScapePortrait", (sender) =>
            {
                RequestedOrientation = ScreenOrientation.Landscape;
            });

            MessagingCenter.Subscribe<JalvoRix.Views.SandboxPageViewModel>(this, "preventLandScape", (sender) =>
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            });

            _rotationListener = new RotationListener(this);
            // If the device cannot report orientation, the listener is never enabled and the
            // rotation events never fire.
            if(_rotationListener.CanDetectOrientation())
            {
                _rotationListener.Enable();
            }


            // Forms and Material must be initialized before LoadApplication creates the App.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Forms.FormsMaterial.Init(this, bundle);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);

            var version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            LoadApplication(new App());

        }
    }
}
