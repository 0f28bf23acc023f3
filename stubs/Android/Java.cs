// Stands in for the Java runtime types Mono.Android binds (Java.Lang, Java.IO, Java.Util.Regex) on the device.
using System;
using Android.Runtime;
using Android.Stub;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        /// <summary>
        /// Does nothing, whereas Java.Lang.Object.Dispose releases the object's Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class JavaSystem
    {
        /// <summary>Records the status instead of ending the process that runs the stand-in.</summary>
        public static void Exit(int status)
        {
            Console.WriteLine($"[Java] exit({status})");
            AndroidDevice.ExitStatus = status;
        }
    }

    public class Runtime
    {
        public static Runtime GetRuntime()
        {
            return new Runtime();
        }

        public int AvailableProcessors()
        {
            return AndroidDevice.Processors;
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

        public string Path { get; }

        public bool SetReadable(bool readable)
        {
            // No permission is changed; the call only reports whether the path exists.
            return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        }
    }
}

namespace Java.Util.Regex
{
    public class Pattern : Java.Lang.Object
    {
        private readonly System.Text.RegularExpressions.Regex _regex;

        internal Pattern(string regex)
        {
            _regex = new System.Text.RegularExpressions.Regex("^(?:" + regex + ")$");
        }

        public Matcher Matcher(string input)
        {
            return new Matcher(_regex.IsMatch(input));
        }
    }

    public class Matcher : Java.Lang.Object
    {
        private readonly bool _matches;

        internal Matcher(bool matches)
        {
            _matches = matches;
        }

        /// <summary>Whether the whole input matches the pattern.</summary>
        public bool Matches()
        {
            return _matches;
        }
    }
}
