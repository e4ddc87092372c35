/*
 * Stores files on Android shared storage and opens them in another app, asking for the storage
 * permission at run time when it is missing. OpenAsync and SaveAsync copy their arguments into
 * fields. They then either do the work at once, or register a handler on MainActivity's permission
 * event and request the permission, and the handler finishes the work from those fields. Save
 * writes a stream and OpenFile finds an existing file, both under a root folder chosen the same
 * way. Both then hand the file to a viewer through a FileProvider content URI and an ActionView
 * intent.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Java.IO;
using JalvoRix.Droid.Util;
using JalvoRix.Model;
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Xamarin.Forms;

[assembly: Dependency(typeof(Resources_Droid))]
namespace JalvoRix.Droid.Util
{
    /// <summary>
    /// Because the permission callback runs after OpenAsync or SaveAsync has returned, the pending
    /// request lives in instance fields. A second call before the callback overwrites them, so the
    /// callback then works on the later file.
    /// </summary>
    public class Resources_Droid: IResources
    {
        #region Public Properties

        /// <summary>
        /// Prefix for files bundled in the APK's assets folder.
        /// </summary>
        public string BaseUrl { get { return "file:///android_asset/"; } }

        public string ImageSource { get { return "";} }

        #endregion Public Properties

        #region Private Variables
        
        /// <summary>
        /// Name, MIME type and data of the latest open or save request, kept so that the permission
        /// handlers can finish it after the user answers.
        /// </summary>
        private string _fileName = string.Empty;
        private string _contentType = string.Empty;
        private MemoryStream _stream;
        /// <summary>
        /// Path of the last file written by Save.
        /// </summary>
        private string _filePath = string.Empty;
        private string _openError = string.Empty;
        #endregion Private Variables

        /// <summary>
        /// Attempts to open a previously saved file from the device storage.
        /// If everything is successful, it attempts to launch a supporting app installed on the device to
        /// view the file. 
        /// Returns an empty string, or why the file could not be opened if that is known before it returns.
        /// </summary>
        public async Task<string> OpenAsync(string filename, string contentType)
        {
            _fileName = filename;
            _contentType = contentType;
            // Cleared first so that a message from an earlier call is not returned again.
            _openError = string.Empty;

            // If you don't have READ_EXTERNAL_STORAGE permission you can't open, so request permission
            var readStoragePermission = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.ReadExternalStorage);
            // When permission must be requested, this returns at once with _openError still empty.
            // The file is opened later by HandleReadPermissionResult, and any error it records is
            // not seen by this call.
            if (readStoragePermission != Permission.Granted)
            {
                // Removing before adding keeps a single subscription, so repeated calls while a
                // request is pending do not open the file several times.
                MainActivity.OnPermissionResult -= HandleReadPermissionResult;
                MainActivity.OnPermissionResult += HandleReadPermissionResult;
                ActivityCompat.RequestPermissions(MainActivity.Activity,
                    new string[] { Android.Manifest.Permission.ReadExternalStorage },
                    MainActivity.PERMISSION_READ_EXTERNAL_STORAGE);
            }
            else
            {
                //don't ask permission; already have it. Work on the file.
                try
                {
                    OpenFile();
                }
                catch (Exception e)
                {
                    // OpenFile throws FileNotFoundException for a missing file and
                    // FileLoadException when no viewer can be started; only the message is
                    // returned.
                    _openError = e.Message;
                }
            }

            return _openError;
        }
        /// <summary>
        /// Attempts to save a file to persistent storage available to the user on android.
        /// </summary>
        public Task SaveAsync(string fileName, string contentType, MemoryStream stream)
        {
            _fileName = fileName;
            _contentType = contentType;
            _stream = stream;

            // If you don't have WRITE_EXTERNAL_STORAGE permission you can't save, so request permission
            var writeStoragePermission = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage);
            // As with OpenAsync, the save may happen after the returned task has completed, and
            // the path or empty string that Save returns is discarded in both branches.
            if (writeStoragePermission != Permission.Granted)
            {
                MainActivity.OnPermissionWriteStorageResult -= HandlePermissionResult;
                MainActivity.OnPermissionWriteStorageResult += HandlePermissionResult;
                ActivityCompat.RequestPermissions(MainActivity.Activity,
                    new string[] { Android.Manifest.Permission.WriteExternalStorage },
                    MainActivity.PERMISSION_WRITE_EXTERNAL_STORAGE);
            }
            else
            {
                //don't ask permission; already have it. Work on the file.
                Save(fileName, contentType, stream);
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// Replays the pending save from the fields; called by HandlePermissionResult once write
        /// permission is granted.
        /// </summary>
        public void SaveFile()
        {
            Save(_fileName, _contentType, _stream);
        }
        /// <summary>
        /// Writes the stream and tries to open the result in a viewer. It returns the file path, or
        /// an empty string if writing fails; a failure to start the viewer is only logged and the
        /// path is still returned.
        /// </summary>
        public string Save(string fileName, string contentType, MemoryStream stream)
        {
            string exception = string.Empty;
            string root = null;
            // Use Androids special folder
            if (Android.OS.Environment.IsExternalStorageEmulated)
            {
                // On emulated storage the root is the shared external storage directory; otherwise
                // the CommonApplicationData folder is used.
                root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }
            else
            {
                root = System.Environment.GetFolderPath(System.Environment.
                    SpecialFolder.CommonApplicationData);
            }

            // Example: "report" with "application/pdf" becomes "report.pdf". The check is
            // case-insensitive and matches ".pdf" anywhere in the name.
            if (contentType == "application/pdf" && !fileName.ToLower().Contains(".pdf"))
                fileName += ".pdf";
            // The folder follows the file name, not the content type: "report.pdf" goes to
            // /DtcScanReports and "trace.txt" to /LogFiles.
            string assetsPath = fileName.ToLower().Contains(".pdf") ? "/DtcScanReports" : "/LogFiles";

            // Ensure params are set for writing
            var directory = new Java.IO.File(root + assetsPath);

            // create directory
            directory.Mkdir();
            // Mkdir creates only the last folder level and leaves an existing folder as it is, so
            // the root must already exist.
            var file = new Java.IO.File(directory, fileName);

            //Set this as the file path name
            _filePath = file.Path;

            // Delete if and save it to the device
            if (file.Exists())
                file.Delete();

            try
            {
                // ToArray copies the whole MemoryStream regardless of its Position, so the file
                // always gets the full contents, replacing any earlier file of that name.
                using var os = new FileOutputStream(file);
                os.Write(stream.ToArray());
                os.Flush();
                os.Close();
                try
                {
                    file.SetReadable(true);
                    // The content URI plus GrantReadUriPermission lets the viewer read the file
                    // without needing file access of its own; the authority must match the app's
                    // FileProvider declaration.
                    Android.Net.Uri data = FileProvider.GetUriForFile(MainActivity.Activity, "com.CYMERIO.JalvoRix.fileprovider", file);
                    Intent newIntent = new Intent(Intent.ActionView);
                    // The MIME type comes from the _contentType field set by the latest OpenAsync
                    // or SaveAsync, not from this method's parameter.
                    newIntent.SetDataAndType(data, _contentType);
                    // NewTask is needed because the activity is started from the application
                    // context rather than from an activity.
                    newIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewDocument | ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(newIntent);
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("Droid Resource", "Exception launching file viewer" + e.Message);
                    string opendir = "Unable to launch file viewer. Please find your downloaded file at " + directory?.ToString();
                }
            }
            catch (Exception ex)
            {
                // The exception text is kept only locally; callers see just the empty return
                // value.
                exception = ex.ToString();
                return string.Empty;
            }
            return _filePath;
        }

        /// <summary>
        /// Searches android's external storage for emulated storage and determines
        /// the absolute path to the mapped directory.
        /// </summary>
        public string MapDirectoryToLocal(string subDirectory)
        {
            // Same root rule as Save and OpenFile. Example: with emulated storage and "LogFiles"
            // the result is the external storage path joined with "LogFiles"; a null argument
            // returns the root itself.
            string rootDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            if (Android.OS.Environment.IsExternalStorageEmulated)
            {
                rootDirectory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }
            if (subDirectory != null)
            {
                rootDirectory = System.IO.Path.Combine(rootDirectory, subDirectory);
            }
            return rootDirectory;
        }

        protected void HandlePermissionResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] results)
        {
            // Acts only on the write-storage request code; other permission results raised through
            // this event are ignored.
            if (requestCode == MainActivity.PERMISSION_WRITE_EXTERNAL_STORAGE && permissions.Length > 0)
            {
                for (int i = 0; i < permissions.Length; i++)
                {
                    var permission = permissions[i];

                    if (permission == Android.Manifest.Permission.WriteExternalStorage)
                    {
                        // permissions and results are parallel arrays, so the index pairs a name
                        // with its outcome; the length check guards against a shorter results
                        // array.
                        if (results.Length > i && results[i] == Permission.Granted)
                        {
                            // Unsubscribing on grant makes the save run once. After a denial the
                            // handler stays subscribed until the next SaveAsync re-registers it.
                            MainActivity.OnPermissionWriteStorageResult -= HandlePermissionResult;
                            SaveFile();
                            return;
                        }
                    }
                }
            }
        }
        protected void HandleReadPermissionResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] results)
        {
            if (requestCode == MainActivity.PERMISSION_READ_EXTERNAL_STORAGE && permissions.Length > 0)
            {
                for (int i = 0; i < permissions.Length; i++)
                {
                    var permission = permissions[i];

                    if (permission == Android.Manifest.Permission.ReadExternalStorage)
                    {
                        if (results.Length > i && results[i] == Permission.Granted)
                        {
                            // Same one-shot rule as the write handler. Errors from OpenFile land
                            // in _openError, which the next OpenAsync clears before it can return
                            // them.
                            MainActivity.OnPermissionResult -= HandleReadPermissionResult;
                            try
                            {
                                OpenFile();
                            }
                            catch (Exception e)
                            {
                                _openError = e.Message;
                            }
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the file named by the fields and opens it in a viewer, returning its path. Here
        /// the folder and the ".pdf" suffix follow the content type: "log1" with "application/pdf"
        /// is looked for as /DtcScanReports/log1.pdf, and with any other type as /LogFiles/log1.
        /// </summary>
        public string OpenFile()
        {
            string exception = string.Empty;

            // Use Androids special folder
            string root = string.Empty;
            if (Android.OS.Environment.IsExternalStorageEmulated)
            {
                root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }
            else
            {
                root = System.Environment.GetFolderPath(System.Environment.
                    SpecialFolder.CommonApplicationData);
            }

            String directoryName = "";
            var fn = "";
            if (_contentType == "application/pdf")
            {
                directoryName = "/DtcScanReports";
                fn = _fileName.ToLower().Contains(".pdf") ? _fileName : _fileName + ".pdf";
            }
            else
            {   
                directoryName = "/LogFiles";
                fn = _fileName;
            } 

            // Ensure params are set for reading
            var directory = new Java.IO.File(root+ directoryName);
           
            if (directory == null)
            {
                throw new System.IO.FileNotFoundException(directoryName + ": Folder does not exist");
            }

            var file = new Java.IO.File(directory, fn);

            // A missing file throws here, before any intent is built.
            if (!file.Exists())
            {
               throw new System.IO.FileNotFoundException(file.Name + ": File does not exist");
            }

            try
            {
                // Open the file in a supporting app
                file.SetReadable(true);
                Android.Net.Uri data = FileProvider.GetUriForFile(MainActivity.Activity, "com.CYMERIO.JalvoRix.fileprovider", file);
                Intent newIntent = new Intent(Intent.ActionView);
                newIntent.SetDataAndType(data, _contentType);
                newIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewDocument | ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(newIntent);
            }
            catch (Exception)
            {
                // Any failure while building or starting the intent, including no app handling the
                // type, is reported with this one message and the original exception is dropped.
                throw new FileLoadException("Unable to open file");
            }

            return file.Path;
        }
    }
}
