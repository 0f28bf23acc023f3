using System.Collections.Generic;
using System.Resources;
using System.Runtime.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendanixBelmerel.Tests
{
    /// <summary>
    /// The application class as an app writes it: its translations, its data and its own
    /// communication bag type.
    /// </summary>
    public class TestApp : XamarinFormsApplicationBase
    {
        private static readonly ResourceManager Strings = new ResourceManager("ZendanixBelmerel.Tests.Strings", typeof(TestApp).Assembly);

        public bool Debug;

        public TestApp()
        {
            DataContext = new TestData();
            AddToKnownTypes(typeof(TestBag));
        }

        public override ResourceManager TranslationsResourceManager => Strings;

        public override bool IsDebugMode => Debug;

        /// <summary>
        /// Starts the Forms stand-in and creates the app, as the platform's app class does.
        /// </summary>
        public static TestApp Start()
        {
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            return new TestApp();
        }
    }

    [DataContract]
    public class TestData : IApplicationDataContext
    {
        [DataMember]
        public List<string> Items = new List<string>();

        [DataMember]
        public bool Consistent = true;

        public bool CheckConsistency() => Consistent;

        public void Clear() => Items.Clear();
    }

    [DataContract]
    public class TestBag
    {
        [DataMember]
        public string Note;
    }
}
