using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Stub;
using Xunit;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;
using Zendanix.Belmerel.XFDroidPlatform;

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

        public static TestApp Start(bool clean = true) => Start<TestApp>(clean);

        /// <summary>
        /// Starts the Forms stand-in with the Android implementation and creates the app, as the
        /// Android app class does; a clean start has empty local and temp folders.
        /// </summary>
        public static T Start<T>(bool clean = true) where T : TestApp, new()
        {
            // The previous app's frames end with it, as they do when its process ends.
            AppStateManager.Current.UnregisterFrame(Current?.RootFrame);
            GC.Collect();
            FormsPlatform.Init(Device.Android, TargetIdiom.Phone);
            DependencyService.Register<IBelmerelXFPlatformAbstraction, XFDroidImplementation>();
            var app = new T();
            if (clean)
            {
                foreach (string file in Directory.GetFiles(app.LocalFolder.FullPath).Concat(Directory.GetFiles(app.TempFolder.FullPath)))
                    File.Delete(file);
            }
            return app;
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
