/*
 * Markup extension that turns a resource key in Text into a localized string from the shared
 * resource manager, optionally wrapped by StringFormat. On iOS and Android each instance picks its
 * culture once when built, from the saved language or else the platform localizer.
 */
using ObbeVan.Resx;
using ObbeVan.Services;
using ObbeVan.Shared;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Built lazily once and shared by every instance; its base name, ResourceId, is the
        /// embedded resource's.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));
        readonly CultureInfo ci;
        const string ResourceId = "ObbeVan.Resx.AppResources";


        public string Text { get; set; }

        public string StringFormat { get; set; }


        public TranslateExtension()
        {
            // On other platforms ci stays null, and ResourceManager then looks up with the current
            // UI culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                string selectedLanguage = SavingAppProperties.GetLanguageSelected();
                if (selectedLanguage != null)
                {
                    // Russian maps to ru-RU and English to en-US; any other value, or none saved,
                    // falls through to the platform's own language.
                    switch (selectedLanguage)
                    {
                        case StringConstants.LanguageRussian:
                            ci = new CultureInfo("ru-RU");
                            return;
                        case StringConstants.LanguageEnglish:
                            ci = new CultureInfo("en-US");
                            return;
                    }
                }
                ci = DependencyService.Get<ILocalize>().GetLanguageForLocalization();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            var translation = ResMgr.Value.GetString(Text, ci);
            // A missing key shows the key itself instead of nothing.
            if (translation == null)
            {
                translation = Text;
            }

            // The translation fills {0}; for example a translation "Price" with StringFormat
            // "{0}:" gives "Price:".
            if (!string.IsNullOrWhiteSpace(StringFormat))
                return String.Format(StringFormat, translation);

            return translation;
        }
    }
}
