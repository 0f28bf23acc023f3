// Stands in for the state of the Android device and its OS that the platform reads through the
// Android APIs: a test (or the example) fills it. Folders are real directories under Root.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Stub
{
    public static class AndroidDevice
    {
        /// <summary>The device's storage: files, cache and sdcard folders are made under it.</summary>
        public static string Root { get; set; } = Path.Combine(Path.GetTempPath(), "AndroidStandIn");

        public static string PackageName { get; set; }

        public static string VersionName { get; set; }

        public static int Processors { get; set; }

        public static SurfaceOrientation Rotation { get; set; }

        public static DisplayMetrics Metrics { get; set; } = new DisplayMetrics();

        /// <summary>The last broadcast of each sticky action (e.g. the battery's), as Context.RegisterReceiver returns it.</summary>
        public static List<Intent> StickyBroadcasts { get; set; } = new List<Intent>();

        public static List<Account> Accounts { get; set; } = new List<Account>();

        /// <summary>The content providers' rows (column to value) per content URI.</summary>
        public static Dictionary<string, List<Dictionary<string, string>>> Providers { get; set; } = new Dictionary<string, List<Dictionary<string, string>>>();

        /// <summary>The content URI of each cursor a query handed out and nobody closed yet.</summary>
        public static List<string> OpenCursors { get; set; } = new List<string>();

        /// <summary>The bytes behind content URIs, e.g. contact photos.</summary>
        public static Dictionary<string, byte[]> Content { get; set; } = new Dictionary<string, byte[]>();

        /// <summary>The tags of the wake locks held now.</summary>
        public static List<string> HeldWakeLocks { get; set; } = new List<string>();

        /// <summary>Answers each chooser, given the intent it offers to the apps.</summary>
        public static Func<Intent, Result> ChooserAnswer { get; set; } = _ => Result.Ok;

        /// <summary>The status the process was asked to exit with, null while it runs.</summary>
        public static int? ExitStatus { get; set; }

        internal static Java.IO.File Folder(string name)
        {
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
