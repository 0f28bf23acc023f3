/*
 * Runs one file-sharing round trip. It reads a request id and file paths, turns each path into a
 * content URI through the app's file provider, and opens a system chooser. The outcome goes to
 * subscribers of a static event. Failures before the chooser opens are reported through that same
 * event and end the activity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using Android.OS;
using Zendanix.Belmerel.XF;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Java.IO;

namespace Zendanix.Belmerel.XFDroidPlatform
{
    [Activity(ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize))]
    public class ShareFilesActivity : Activity
    {
        public const string ExtraId = "id";
        public const string ExtraFilesToShare = "files";
        string[] _files;
        int _requestid;
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The "ran" flag marks that the chooser was already launched, so a recreated activity
            // restoring this bundle does not launch it again.
            outState.PutBoolean("ran", true);

            outState.PutInt(ExtraId, _requestid);
            outState.PutStringArray(ExtraFilesToShare, _files);

            base.OnSaveInstanceState(outState);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // We need to save state in the case that the android OS destroys this activity before
            // it finishes goind its job.
            Bundle b = savedInstanceState ?? Intent.Extras;
            // A fresh start reads the caller's intent extras, where "ran" is absent and so
            // defaults to false.
            bool ran = b.GetBoolean("ran", false);
            _requestid = b.GetInt(ExtraId, 0);
            _files = b.GetStringArray(ExtraFilesToShare);

            try
            {
                if (!ran)
                {
                    using (var intent = new Intent(Intent.ActionSendMultiple))
                    {
                        intent.SetType("*/*");

                        var attachments = new List<IParcelable>();
                        foreach (var file in _files)
                        {
                            var javaFile = new File(file);
                            javaFile.SetReadable(true);
                            // An empty authority aborts the whole share and reaches the catch
                            // block as a failure.
                            var internalFileUri = XamarinFormsApplicationBase.Current.GetAndroidFileProviderAuthorityName();
                            if (string.IsNullOrEmpty(internalFileUri))
                            {
                                throw new Exception("Android file provider authority name not supplied. Please override GetAndroidFileProviderAuthorityName function in your applciation object.");
                            }
                            var uri = FileProvider.GetUriForFile(this, internalFileUri, javaFile);

                            attachments.Add(uri);
                        }

                        intent.PutParcelableArrayListExtra(Intent.ExtraStream, attachments);
                        // Lets the receiving app read the content URIs.
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        intent.AddFlags(ActivityFlags.NewTask);
                        intent.AddFlags(ActivityFlags.ClearWhenTaskReset);

                        // The request id doubles as the request code, so OnActivityResult gets it
                        // back as requestCode.
                        StartActivityForResult(Intent.CreateChooser(intent, string.Empty), _requestid);
                    }
                }
            }
            catch (Exception ex)
            {
                OnFilesShared(new FilesSharedEventArgs(_requestid, ex));

                Finish();
            }
        }

        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Shared is reported true whatever the result code, using a new list copied from
            // _files.
            var e = new FilesSharedEventArgs(requestCode, true, new List<string>(_files));
            Finish();

            // Handlers run about 50 ms after Finish is called, not inside this callback.
            await Task.Delay(50);
            OnFilesShared(e);
        }

        public static event EventHandler<FilesSharedEventArgs> FilesShared;

        void OnFilesShared(FilesSharedEventArgs e)
        {
            // Raised with a null sender, so handlers can tell requests apart only by RequestId.
            FilesShared?.Invoke(null, e);
        }
    }
}
