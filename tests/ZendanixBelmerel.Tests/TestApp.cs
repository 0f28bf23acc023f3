using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.XF;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// The application class as an app writes it.
    /// </summary>
    public class TestApp : XamarinFormsApplicationBase
    {
        public override ResourceManager TranslationsResourceManager => null;

        /// <summary>
        /// Starts the Forms stand-in and creates the app, as the platform's app class does.
        /// </summary>
        public static TestApp Start()
        {
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            return new TestApp();
        }
    }
}
