// Stands in for the Android app model (Android.App, Android.Accounts): the app's context, activities
// and the chooser they start, and the accounts on the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stub;

namespace Android.App
{
    public static class Application
    {
        /// <summary>The running app's context.</summary>
        public static Context Context { get; } = new Context();
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        public virtual Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>Never called here: the stand-in does not recreate activities.</summary>
        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void Finish()
        {
        }

        /// <summary>
        /// Shows a chooser (the intent from Intent.CreateChooser): it prints what it offers, takes
        /// its answer from AndroidDevice.ChooserAnswer and delivers it to OnActivityResult.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Intent target = intent.Target;
            var streams = target.GetParcelableArrayListExtra(Intent.ExtraStream) ?? new List<IParcelable>();
            Console.WriteLine($"[Chooser] {intent.Title}: {target.Action} {target.MimeType} {string.Join(" ", streams)}");
            Result answer = AndroidDevice.ChooserAnswer(target);
            Console.WriteLine($"[Chooser] answer: {answer}");
            OnActivityResult(requestCode, answer, null);
        }

        internal void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public string Type { get; }
    }

    public class AccountManager : Java.Lang.Object
    {
        public static AccountManager Get(Context context)
        {
            return new AccountManager();
        }

        public Account[] GetAccounts()
        {
            return AndroidDevice.Accounts.ToArray();
        }

        public Account[] GetAccountsByType(string type)
        {
            return AndroidDevice.Accounts.Where(x => x.Type == type).ToArray();
        }
    }
}
