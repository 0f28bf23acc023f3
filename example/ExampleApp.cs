/*
 * Defines the app's persisted data, a list of kept item strings, and two pages whose labels show
 * the Summary of their view logic. HomeLogic builds a greeting from its "user" parameter and asks
 * to navigate to the view named "Details", passing the item under the "item" key that DetailsLogic
 * reads. DetailsLogic shows that item, asks a yes/no question through the same request channel,
 * and adds the item to the app's ExampleData on yes. ExampleApp installs that ExampleData as its
 * data context when it is constructed, and the cast in AskToKeepAsync relies on that.
 */
using System.Collections.Generic;
using System.Resources;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Zendanix.Belmerel.Shared;
using Zendanix.Belmerel.XF;

namespace ZendanixBelmerel.Example
{
    public class ExampleApp : XamarinFormsApplicationBase
    {
        private static readonly ResourceManager Strings = new ResourceManager("ZendanixBelmerel.Example.Strings", typeof(ExampleApp).Assembly);

        public ExampleApp()
        {
            DataContext = new ExampleData();
        }

        public override ResourceManager TranslationsResourceManager => Strings;
    }

    [DataContract]
    public class ExampleData : IApplicationDataContext
    {
        [DataMember]
        public List<string> KeptItems = new List<string>();

        /// <summary>
        /// DataContractSerializer does not run field initializers, so a saved state without
        /// KeptItems leaves the list null, and this check reports exactly that case.
        /// </summary>
        public bool CheckConsistency() => KeptItems != null;

        public void Clear() => KeptItems = new List<string>();
    }

    /// <summary>
    /// A page showing its logic's Summary.
    /// </summary>
    public abstract class SummaryPage : PageBase
    {
        private readonly Label _summary = new Label();

        protected SummaryPage(string defaultTitle)
        {
            Title = GetStringTranslation("Title", defaultTitle);
            // The binding is by name and resolves against the page's binding context; nameof gives
            // "Summary", which DetailsLogic also declares, so both pages can share this label.
            _summary.SetBinding(Label.TextProperty, nameof(HomeLogic.Summary));
            Content = _summary;
        }

        public string Text => _summary.Text;
    }

    [ViewRegistration("Home", DeviceFormEnum.Phone | DeviceFormEnum.DesktopPC, DevicePlatformEnum.AndroidPhone | DevicePlatformEnum.iOS | DevicePlatformEnum.Win32)]
    public class HomePage : SummaryPage
    {
        public HomePage() : base("Home") { }

        protected override ViewLogicBase CreateViewLogic() => new HomeLogic();
    }

    public class HomeLogic : ViewLogicBase
    {
        public string Summary { get; private set; }

        /// <summary>
        /// With the key left null, LoadDataAsync renders "Hello , you have 1 item.", because
        /// interpolating null gives an empty string.
        /// </summary>
        public override void Initialize() => Parameters["user"] = null;

        public override Task LoadDataAsync()
        {
            // The count is fixed text and does not read KeptItems.
            Summary = $"Hello {Parameters["user"]}, you have 1 item.";
            // Summary raises no change event itself, so without this call the bound label keeps
            // its earlier text.
            OnPropertyChanged(nameof(Summary));
            return Task.CompletedTask;
        }

        public Task OpenDetailsAsync(string item) => ViewActionRequestTarget(new NavigateToRequestArgs("Details", new Dictionary<string, string> { { "item", item } }));
    }

    [ViewRegistration("Details", DeviceFormEnum.Phone | DeviceFormEnum.DesktopPC, DevicePlatformEnum.AndroidPhone | DevicePlatformEnum.iOS | DevicePlatformEnum.Win32)]
    public class DetailsPage : SummaryPage
    {
        public DetailsPage() : base("Details") { }

        protected override ViewLogicBase CreateViewLogic() => new DetailsLogic();
    }

    public class DetailsLogic : ViewLogicBase
    {
        public string Summary { get; private set; }

        public override void Initialize() => Parameters["item"] = null;

        public override Task LoadDataAsync()
        {
            Summary = $"Item {Parameters["item"]}";
            OnPropertyChanged(nameof(Summary));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks the user and keeps the item in the app's data when the answer is yes.
        /// </summary>
        public async Task<bool> AskToKeepAsync()
        {
            var question = new MessageBoxRequestArgs(Summary, "Keep this item?", MessageButton.YesNo);
            // The answer is read afterwards from the same args object, so whoever handles the
            // request has to set question.Result before the returned task completes.
            await ViewActionRequestTarget(question);
            if (question.Result == MessageResult.Yes)
                ((ExampleData)XamarinFormsApplicationBase.Current.DataContext).KeptItems.Add(Parameters["item"]);
            return question.Result == MessageResult.Yes;
        }
    }
}
