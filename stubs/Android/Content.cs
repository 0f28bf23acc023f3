// Stands in for Android's content model (Android.Content, .Content.PM, Android.Database, Android.Net and
// AndroidX's FileProvider): the app's context, intents, package info, content-provider queries over
// AndroidDevice.Providers and content URIs for the app's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Stub;
using Android.Views;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string PowerService = "power";

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == WindowService)
                return new WindowManager();
            if (name == PowerService)
                return new PowerManager();
            // Any name but "window" or "power" gives null here, whereas Android also provides its
            // other system services.
            return null;
        }

        /// <summary>
        /// The sticky form only: gives the last sticky broadcast of the filter's action (null when
        /// there is none); the receiver is not registered.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return AndroidDevice.StickyBroadcasts.LastOrDefault(x => x.Action == filter.Action);
        }

        public virtual Java.IO.File FilesDir => AndroidDevice.Folder("files");

        public virtual Java.IO.File CacheDir => AndroidDevice.Folder("cache");

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual string PackageName => AndroidDevice.PackageName;

        public virtual Context ApplicationContext => Application.Context;

        public virtual ContentResolver ContentResolver => new ContentResolver();

        /// <summary>Creates the activity the intent names, hands it the intent and runs its OnCreate.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // The activity is created and its OnCreate runs synchronously inside this call, with
            // no saved state, and the intent's flags are ignored; Android starts the activity
            // later, through the system.
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Create(null);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearWhenTaskReset = 0x80000,
        NewTask = 0x10000000
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ExtraStream = "android.intent.extra.STREAM";

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An intent that starts the given activity class.</summary>
        public Intent(Context packageContext, Type type)
        {
            // The context is ignored; only the activity type is kept.
            Component = type;
        }

        internal string Action { get; }
        internal Type Component { get; }
        internal string MimeType { get; private set; }
        internal ActivityFlags Flags { get; private set; }
        internal Intent Target { get; private set; }
        internal string Title { get; private set; }

        /// <summary>Null until an extra is put.</summary>
        public Bundle Extras { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER") { Target = target, Title = title };
        }

        public Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            (Extras = Extras ?? new Bundle()).PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            (Extras = Extras ?? new Bundle()).PutStringArray(name, value);
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            (Extras = Extras ?? new Bundle()).Values[name] = new List<IParcelable>(value);
            return this;
        }

        public IList<IParcelable> GetParcelableArrayListExtra(string name)
        {
            return Extras?.Get<IList<IParcelable>>(name, null);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The provider's rows for the URI that the selection keeps, ordered by "column [ASC|DESC]",
        /// with the projected columns (all when null).
        /// </summary>
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            List<Dictionary<string, string>> table;
            if (!AndroidDevice.Providers.TryGetValue(uri.ToString(), out table))
                table = new List<Dictionary<string, string>>();
            IEnumerable<Dictionary<string, string>> rows = table.Where(x => Matches(x, selection, selectionArgs));
            if (!string.IsNullOrEmpty(sortOrder))
            {
                string[] order = sortOrder.Split(' ');
                rows = order.Length > 1 && order[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(x => Value(x, order[0]), StringComparer.Ordinal)
                    : rows.OrderBy(x => Value(x, order[0]), StringComparer.Ordinal);
            }
            string[] columns = projection ?? table.SelectMany(x => x.Keys).Distinct().ToArray();
            return new RowCursor(uri.ToString(), columns, rows.Select(r => columns.Select(c => Value(r, c)).ToArray()).ToList());
        }

        public Stream OpenInputStream(Uri uri)
        {
            byte[] bytes;
            if (!AndroidDevice.Content.TryGetValue(uri.ToString(), out bytes))
                throw new FileNotFoundException("No content at " + uri);
            return new MemoryStream(bytes, false);
        }

        /// <summary>
        /// The selection forms the platform writes: terms "column = ?" (taking the next argument) or
        /// "column = 'text'", joined by AND; null keeps every row.
        /// </summary>
        private static bool Matches(Dictionary<string, string> row, string selection, string[] args)
        {
            if (selection == null)
                return true;
            int next = 0;
            foreach (string term in selection.Split(new[] { " AND " }, StringSplitOptions.None))
            {
                int eq = term.IndexOf('=');
                string value = term.Substring(eq + 1).Trim();
                value = value == "?" ? args[next++] : value.Trim('\'');
                if (Value(row, term.Substring(0, eq).Trim()) != value)
                    return false;
            }
            return true;
        }

        private static string Value(Dictionary<string, string> row, string column)
        {
            string value;
            return row.TryGetValue(column, out value) ? value : null;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The package name and flags are ignored, and AndroidDevice.VersionName is returned
            // for any package, whereas Android throws NameNotFoundException for a package that is
            // not installed.
            return new PackageInfo { VersionName = AndroidDevice.VersionName };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    /// <summary>Rows of values in the order of the columns; a column that is not there has index -1.</summary>
    internal class RowCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<string[]> _rows;
        private readonly string _uri;
        private int _position = -1;

        public RowCursor(string uri, string[] columns, List<string[]> rows)
        {
            _columns = columns;
            _rows = rows;
            _uri = uri;
            AndroidDevice.OpenCursors.Add(uri);
        }

        public int Count => _rows.Count;

        public bool MoveToNext()
        {
            _position = Math.Min(_position + 1, _rows.Count);
            return _position < _rows.Count;
        }

        public int GetColumnIndex(string columnName)
        {
            return Array.IndexOf(_columns, columnName);
        }

        public string GetString(int columnIndex)
        {
            // A position before the first row or past the last makes the list throw
            // ArgumentOutOfRangeException, where Android's cursor throws
            // CursorIndexOutOfBoundsException.
            return _rows[_position][columnIndex];
        }

        public void Close()
        {
            // Removes one occurrence of this URI, so two open cursors on the same URI need two
            // closes before the URI leaves OpenCursors.
            AndroidDevice.OpenCursors.Remove(_uri);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// "content://authority/root/path" for a file under one of the roots the app's paths file
        /// declares (its files and cache folders); a file under neither is refused.
        /// </summary>
        public static Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            var roots = new Dictionary<string, string> { { "files", context.FilesDir.Path }, { "cache", context.CacheDir.Path } };
            foreach (var root in roots)
            {
                string prefix = root.Value + Path.DirectorySeparatorChar;
                if (file.Path.StartsWith(prefix, StringComparison.Ordinal))
                    return Uri.Parse($"content://{authority}/{root.Key}/{file.Path.Substring(prefix.Length).Replace('\\', '/')}");
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.Path);
        }
    }
}
