/*
 * Sets up the app at start: on iOS and Android it picks the UI culture, then loads the main page
 * and passes the ad-consent state to the interstitial ad service. Consent is requested from the
 * platform only until a first answer is stored. After that, the saved answer is reused and the
 * settings view refreshes its consent items.
 */
using ObbeVan.Services;
using ObbeVan.ViewModels;
using ObbeVan.Views;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObbeVan.Resx;
using ObbeVan.Shared;

namespace ObbeVan
{
    public partial class App : Application
    {
        public App()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                // A saved English or Russian choice fixes the culture; any other value, such as
                // Auto, falls back to the culture the platform localize service reports.
                var ci = SavingAppProperties.GetLanguageSelected() switch
                {
                    StringConstants.LanguageRussian => new CultureInfo("ru-RU"),
                    StringConstants.LanguageEnglish => new CultureInfo("en-US"),
                    _ => DependencyService.Get<ILocalize>().GetLanguageForLocalization()
                };

                AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }

            InitializeComponent();

            DependencyService.Get<IAdInterstitial>().Initialize(false);

            MainPage = new MainPage();

            if (!SavingAppProperties.GetIsConsentAsked())
            {
                DependencyService.Get<IConsent>().InitConsentAsync((isEea, isConsentProvided) =>
                {
                    DependencyService.Get<IAdInterstitial>().SetConsent(isConsentProvided);
                    SavingAppProperties.SetIsConsentProvidedAsync(isConsentProvided);
                    SavingAppProperties.SetIsInEeaAsync(isEea);
                    SavingAppProperties.SetIsConsentAskedAsync(true);
                    SettingsViewModel.Instance.UpdateConsentItems();
                }, () =>
                {
                    // This path stores nothing and leaves the asked flag false, so consent is
                    // requested again on the next launch.
                    DependencyService.Get<IAdInterstitial>().SetConsent(true);
                    SettingsViewModel.Instance.UpdateConsentItems();
                });
            }
            else
            {
                DependencyService.Get<IAdInterstitial>().SetConsent(SavingAppProperties.GetIsConsentProvided());
                SettingsViewModel.Instance.UpdateConsentItems();
            }
        }
    }
}
