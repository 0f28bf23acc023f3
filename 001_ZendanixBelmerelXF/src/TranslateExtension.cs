/*
 * A XAML markup extension that looks up a translated string for its ID through the application,
 * with DefaultResult's text as the fallback; an empty or missing ID yields null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zendanix.Belmerel.XF
{
    [ContentProperty(nameof(ID))]
    public class TranslateExtension : IMarkupExtension
    {
        public string ID { get; set; }  
        public object DefaultResult { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(this.ID))
                return null;
            var defaultres = DefaultResult == null ? string.Empty : DefaultResult.ToString();
            return  XamarinFormsApplicationBase.Current.GetStringTranslation(ID, defaultres);
        }


    }
}
