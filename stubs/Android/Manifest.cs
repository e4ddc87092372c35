// Stands in for Android's Manifest.Permission names and for what the system reads from the installed app: its
// AndroidManifest.xml and its Resources/ (copied beside the app by the head's project), for the package name and
// version, the FileProvider's authority and paths, and the styles an activity's theme names.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    internal static class InstalledApp
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly Lazy<XDocument> manifest = new Lazy<XDocument>(() => Load("AndroidManifest.xml"));

        internal static XElement Manifest
        {
            get { return manifest.Value.Root; }
        }

        internal static string PackageName
        {
            get { return (string)Manifest.Attribute("package"); }
        }

        internal static string VersionName
        {
            get { return (string)Manifest.Attribute(AndroidNs + "versionName"); }
        }

        // A resource file by its reference, e.g. "@xml/file_paths" -> Resources/xml/file_paths.xml.
        internal static XElement Resource(string reference)
        {
            string[] parts = reference.TrimStart('@').Split('/');
            return Load(Path.Combine("Resources", parts[0], parts[1] + ".xml")).Root;
        }

        // Whether the app's values resources define the style, e.g. "@style/Theme.Main".
        internal static bool HasStyle(string reference)
        {
            string name = reference.Substring("@style/".Length);
            string values = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
            return Directory.Exists(values) && Directory.GetFiles(values, "*.xml")
                .SelectMany(file => XDocument.Load(file).Root.Elements("style"))
                .Any(style => (string)style.Attribute("name") == name);
        }

        private static XDocument Load(string relativePath)
        {
            string path = Path.Combine(AppContext.BaseDirectory, relativePath);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The app is not installed with its " + relativePath, path);
            }
            return XDocument.Load(path);
        }
    }
}
