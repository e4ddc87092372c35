// Stands in for AndroidX.Core (ContextCompat, ActivityCompat, FileProvider) and Android.Net.Uri. The FileProvider
// serves the files under the roots its paths resource names (the provider's meta-data in the app's manifest), as
// content:// URIs. Seams for the host:
//  - ActivityCompat.PermissionsRequested: the system's permission dialog; the host answers it through the
//    activity's OnRequestPermissionsResult, as Android does;
//  - FileProvider.GetFileForUri: the file a content URI of the app's provider stands for, as an app given the URI
//    reads it through the provider (null when the URI is not one of them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return uriString;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return context.PackageManager.CheckPermission(permission, context.PackageName);
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        private const string ContentScheme = "content://";

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string path = Path.GetFullPath(file.Path);
            foreach (KeyValuePair<string, string> root in Roots(authority).OrderByDescending(r => r.Value.Length))
            {
                if (path.StartsWith(root.Value + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    IEnumerable<string> segments = new[] { root.Key }.Concat(path.Substring(root.Value.Length + 1).Split(Path.DirectorySeparatorChar));
                    return Android.Net.Uri.Parse(ContentScheme + authority + "/" + string.Join("/", segments.Select(System.Uri.EscapeDataString)));
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }

        public static Java.IO.File GetFileForUri(Android.Net.Uri uri)
        {
            string text = uri.ToString();
            if (!text.StartsWith(ContentScheme, StringComparison.Ordinal))
            {
                return null;
            }
            string[] segments = text.Substring(ContentScheme.Length).Split('/').Select(System.Uri.UnescapeDataString).ToArray();
            if (segments.Length < 3 || !Providers().Any(p => Authorities(p).Contains(segments[0])))
            {
                return null;
            }
            string root = Roots(segments[0]).FirstOrDefault(r => r.Key == segments[1]).Value;
            return root == null ? null : new Java.IO.File(Path.Combine(new[] { root }.Concat(segments.Skip(2)).ToArray()));
        }

        // The provider's roots by name: the folders its paths resource names (external-path: under external storage).
        private static IEnumerable<KeyValuePair<string, string>> Roots(string authority)
        {
            XElement provider = Providers().FirstOrDefault(p => Authorities(p).Contains(authority))
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            string paths = (string)provider.Elements("meta-data")
                .FirstOrDefault(m => (string)m.Attribute(Android.InstalledApp.AndroidNs + "name") == "android.support.FILE_PROVIDER_PATHS")?
                .Attribute(Android.InstalledApp.AndroidNs + "resource");
            return Android.InstalledApp.Resource(paths).Elements("external-path").Select(e => new KeyValuePair<string, string>(
                (string)e.Attribute("name"),
                Path.GetFullPath(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, (string)e.Attribute("path") ?? string.Empty)).TrimEnd(Path.DirectorySeparatorChar))).ToList();
        }

        private static IEnumerable<XElement> Providers()
        {
            return Android.InstalledApp.Manifest.Descendants("provider").Where(p => (string)p.Attribute(Android.InstalledApp.AndroidNs + "name") == "androidx.core.content.FileProvider");
        }

        private static string[] Authorities(XElement provider)
        {
            return ((string)provider.Attribute(Android.InstalledApp.AndroidNs + "authorities") ?? string.Empty).Split(';');
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static event Action<Activity, string[], int> PermissionsRequested;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            PermissionsRequested?.Invoke(activity, permissions, requestCode);
        }
    }
}
