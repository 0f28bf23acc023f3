// Stands in for the platform services a Xamarin.Forms platform (Forms.Init on a phone) installs in
// Device.PlatformServices: everything runs at once on the calling thread, sizes are fixed numbers,
// and what a phone alone can do (hashes, streams, isolated storage, the ticker) is not supported.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Stub
{
    /// <summary>
    /// Implements the Forms platform services with fixed answers. BeginInvokeOnMainThread runs the
    /// action at once on the caller, the theme is always Light, every native view measures 100 by
    /// 20, and named colors are Color.Default. StartTimer ticks on thread-pool threads, not on a
    /// main thread.
    /// </summary>
    public class StubPlatformServices : IPlatformServices
    {
        /// <summary>The size every native view measures to.</summary>
        public static readonly Size NativeSize = new Size(100, 20);

        public StubPlatformServices(string runtimePlatform)
        {
            RuntimePlatform = runtimePlatform;
        }

        public string RuntimePlatform { get; }

        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public void BeginInvokeOnMainThread(Action action) => action();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Body: return 16;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Header: return 20;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(NativeSize);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Ticker CreateTicker() => throw new NotSupportedException("No ticker off-device.");

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }
}
