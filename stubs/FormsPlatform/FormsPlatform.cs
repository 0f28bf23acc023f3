// Stands in for the Xamarin.Forms platform a phone provides (Forms.Init and the renderers): it installs
// the platform services, the idiom and the system resources, marks pages and views as having a platform,
// and shows DisplayAlert by printing it and taking its answer from AlertAnswer.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Stub
{
    public static class FormsPlatform
    {
        // MessagingCenter keeps its subscribers weakly, so this one is held here.
        static readonly object AlertSubscriber = new object();
        static bool _resourcesRegistered;

        /// <summary>Answers each alert: true is the accept button, false the cancel button.</summary>
        public static Func<AlertArguments, bool> AlertAnswer { get; set; } = _ => true;

        /// <summary>Starts (or restarts) the platform; may be called again with another platform or idiom.</summary>
        public static void Init(string runtimePlatform, TargetIdiom idiom)
        {
            Device.PlatformServices = new StubPlatformServices(runtimePlatform);
            Device.SetIdiom(idiom);
            if (!_resourcesRegistered)
            {
                DependencyService.Register<ISystemResourcesProvider, EmptySystemResourcesProvider>();
                _resourcesRegistered = true;
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, OnAlert);
        }

        /// <summary>Marks root, its descendants and any later added ones as having a platform.</summary>
        public static void Attach(Element root)
        {
            Enable(root);
            root.DescendantAdded -= OnDescendantAdded;
            root.DescendantAdded += OnDescendantAdded;
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Enable(e.Element);
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (Element descendant in element.Descendants())
            {
                if (descendant is VisualElement v)
                    v.IsPlatformEnabled = true;
            }
        }

        static void OnAlert(Page page, AlertArguments args)
        {
            string buttons = args.Accept == null ? $"[{args.Cancel}]" : $"[{args.Accept}] [{args.Cancel}]";
            Console.WriteLine($"[Alert] {args.Title}: {args.Message} {buttons}");
            bool answer = AlertAnswer(args);
            Console.WriteLine($"[Alert] answer: {(answer ? args.Accept ?? args.Cancel : args.Cancel)}");
            args.SetResult(answer);
        }
    }

    public class EmptySystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
