// Stands in for Android.Views, Android.Util and Android.Graphics as the head uses them: View and ViewGroup, the
// window manager with the phone's display (a 6.1" 1080x2340 portrait screen at 420 dpi, not rotating), the
// orientation listener (this machine has no orientation sensor), DisplayMetrics, and Log (written to stderr as
// logcat lines).
using System;
using Android.Content;

namespace Android.Views
{
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        // Nothing is drawn on this machine: the layer a view is drawn in changes nothing.
        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint)
        {
        }

        // Runs the action on the main thread: the host's main thread is the caller's (as Device.BeginInvokeOnMainThread).
        public bool Post(Action action)
        {
            action();
            return true;
        }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }

            public int Height { get; }
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManager Instance = new WindowManager();

        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation
        {
            get { return SurfaceOrientation.Rotation0; }
        }

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.Xdpi = 409.432f;
        }
    }

    public abstract class OrientationEventListener : Java.Lang.Object
    {
        protected OrientationEventListener(Context context)
        {
        }

        public abstract void OnOrientationChanged(int orientation);

        // No orientation sensor on this machine.
        public bool CanDetectOrientation()
        {
            return false;
        }

        // Listens to the orientation sensor when there is one: here there is none, so nothing is called.
        public void Enable()
        {
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public float Xdpi { get; set; }
    }

    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
    }
}
