// Stands in for the Android start-up calls of ZXing.Net.Mobile: MobileBarcodeScanner.Initialize, the Forms
// platform's Init and PermissionsHandler. The scanner view's renderer and camera (Camera.cs) need no application
// context and are registered by Forms.Init with the renderers exported, so the init calls have nothing to do.
// PermissionsHandler asks the system for the camera (with the request code the head routes back to it,
// MainActivity.PERMISSION_REQUEST_CAMERA) and completes the request with the answer the activity hands it.
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(global::Android.App.Application app)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        private const int CameraRequestCode = 101;

        private static TaskCompletionSource<bool> pending;

        // True once the camera is granted: at once when it already is, else when the user has answered.
        public static Task<bool> RequestPermissionsAsync(global::Android.App.Activity activity)
        {
            if (ContextCompat.CheckSelfPermission(activity, global::Android.Manifest.Permission.Camera) == Permission.Granted)
            {
                return Task.FromResult(true);
            }
            var request = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending = request;
            ActivityCompat.RequestPermissions(activity, new[] { global::Android.Manifest.Permission.Camera }, CameraRequestCode);
            return request.Task;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            Interlocked.Exchange(ref pending, null)?.TrySetResult(grantResults.Length > 0 && grantResults.All(result => result == Permission.Granted));
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
