// Stands in for Xamarin.Essentials' FileSystem, Preferences and SecureStorage, kept in one app data folder of
// this machine. Seam: FileSystem.AppDataRoot, set by the host; by default <local application data, or the temp
// folder>/<name of the app's assembly>. In it: files/ (AppDataDirectory), cache/ (CacheDirectory),
// shared_prefs/preferences.json (Preferences) and secure_storage/secure_storage.json (SecureStorage; the
// stand-in has no key store, so its values are not encrypted).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static string appDataRoot;

        public static string AppDataRoot
        {
            get
            {
                if (appDataRoot != null)
                {
                    return appDataRoot;
                }
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, AppInfo.AppAssembly.GetName().Name);
            }
            set { appDataRoot = value; }
        }

        public static string AppDataDirectory
        {
            get { return Folder("files"); }
        }

        public static string CacheDirectory
        {
            get { return Folder("cache"); }
        }

        internal static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(AppDataRoot, name)).FullName;
        }
    }

    /// <summary>
    /// Only string values and no ContainsKey or Clear. Xamarin.Essentials' Preferences also takes
    /// other value types and a shared name.
    /// </summary>
    public static class Preferences
    {
        private static readonly KeyValueFile file = new KeyValueFile("shared_prefs", "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return file.Get(key) ?? defaultValue;
        }

        public static void Set(string key, string value)
        {
            file.Set(key, value);
        }

        public static void Remove(string key)
        {
            file.Set(key, null);
        }
    }

    /// <summary>
    /// There is no RemoveAll here, which Xamarin.Essentials' SecureStorage has.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly KeyValueFile file = new KeyValueFile("secure_storage", "secure_storage.json");

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(file.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            file.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            return file.Set(key, null);
        }
    }

    // String values by key in a JSON file under the app data root, read and written on each call.
    internal class KeyValueFile
    {
        private readonly string folder;
        private readonly string fileName;

        public KeyValueFile(string folder, string fileName)
        {
            this.folder = folder;
            this.fileName = fileName;
        }

        private string FilePath
        {
            get { return Path.Combine(FileSystem.Folder(folder), fileName); }
        }

        public string Get(string key)
        {
            lock (this)
            {
                return Read(FilePath).TryGetValue(key, out string value) ? value : null;
            }
        }

        // Sets the value, or removes the key when the value is null; tells whether the key was there.
        public bool Set(string key, string value)
        {
            lock (this)
            {
                string path = FilePath;
                Dictionary<string, string> values = Read(path);
                bool existed = values.ContainsKey(key);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(path, JsonSerializer.Serialize(values));
                return existed;
            }
        }

        private static Dictionary<string, string> Read(string path)
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }
    }
}
