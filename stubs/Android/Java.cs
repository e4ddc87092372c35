// Stands in for the Java side of Xamarin.Android: Java.Lang.Object (the base of Android's objects), Java.IO's File
// and FileOutputStream over this machine's file system, Java.Util.UUID, and Java.Interop's [Export] attribute,
// which names the Java method a .NET method is exported as (the name a page calls it by).
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This stub holds no Java peer, so disposing it releases nothing; Xamarin.Android's
        /// Java.Lang.Object frees its JNI reference to the Java object when disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(File parent, string child)
        {
            Path = System.IO.Path.Combine(parent.Path, child);
        }

        public string Path { get; }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(Path); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path.TrimEnd('/')); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        // As java.io.File.mkdir: makes this one folder when its parent exists and it does not.
        public bool Mkdir()
        {
            string parent = System.IO.Path.GetDirectoryName(AbsolutePath);
            if (Exists() || parent == null || !Directory.Exists(parent))
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }

        // As java.io.File.delete: a file, or a folder that is empty.
        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
            {
                Directory.Delete(Path);
                return true;
            }
            return false;
        }

        // Gives the owner the right to read the file.
        public bool SetReadable(bool readable)
        {
            if (!Exists())
            {
                return false;
            }
            if (!OperatingSystem.IsWindows())
            {
                UnixFileMode mode = System.IO.File.GetUnixFileMode(Path);
                System.IO.File.SetUnixFileMode(Path, readable ? mode | UnixFileMode.UserRead : mode & ~UnixFileMode.UserRead);
            }
            return true;
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        public FileOutputStream(File file)
        {
            // A file that cannot be opened here throws the .NET FileStream exceptions, such as
            // DirectoryNotFoundException or UnauthorizedAccessException, where
            // java.io.FileOutputStream throws java.io.FileNotFoundException; as in Java, an
            // existing file is truncated.
            stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write);
        }

        public void Write(byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name)
        {
            return new UUID(Guid.Parse(name));
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
