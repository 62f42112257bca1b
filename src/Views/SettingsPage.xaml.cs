/*
 * Runs the settings screen, bound to the shared SettingsViewModel instance. When that view model
 * reports an IsEea change, the consent section is added to or removed from the settings table. Row
 * taps flip their switches, the language picker writes its choice to a label, and a link opens the
 * developer page in the browser.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using ObbeVan.Shared;
using ObbeVan.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage {
        /// <summary>
        /// Keeps the consent section after it is removed from the table root, so it can be added
        /// back later.
        /// </summary>
        readonly TableSection _consentTableSection = null;

        public SettingsPage() {
            InitializeComponent();

            BindingContext = SettingsViewModel.Instance;

            SettingsViewModel.Instance.PropertyChanged += OnViewmodelPropertyChanged;

            _consentTableSection = ConsentTableSection;
        }

        void OnViewmodelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals(nameof(SettingsViewModel.IsEea), StringComparison.OrdinalIgnoreCase)) {
                // Reads the value by reflection from the sender; if the property is missing or not
                // a bool, isEea stays false and the section is hidden.
                var pr = sender.GetType().GetProperty(e.PropertyName);
                bool isEea = false;

                if (pr != null) {
                    var v = pr.GetValue(sender);
                    if (v is bool) {
                        isEea = (bool)v;
                    }
                }

                ShowConsent(isEea);
            }
        }

        void ShowConsent(bool isEea) {
            if (isEea == false) {
                // The Contains check avoids removing a section that is already gone.
                if (SettingsTable.Root.Contains(ConsentTableSection)) {
                    SettingsTable.Root.Remove(ConsentTableSection);
                }
                return;
            }

            // Prevents adding the section twice; it is appended at the end of the root, not at its
            // XAML position.
            if (_consentTableSection != null && SettingsTable.Root.Contains(_consentTableSection) == false) {
                SettingsTable.Root.Add(_consentTableSection);
            }
        }

        /// <summary>
        /// Tapping the row flips the switch, just as tapping the switch would.
        /// </summary>
        void AlwaysDownloadNewTap(object sender, EventArgs e) {
            AlwaysDownloadNewSwitch.IsToggled = !AlwaysDownloadNewSwitch.IsToggled;
        }

        void RKNTap(object sender, EventArgs e) {
            RKNSwitch.IsToggled = !RKNSwitch.IsToggled;
        }

        void ConsentTap(object sender, EventArgs e) {
            ConsentSwitch.IsToggled = !ConsentSwitch.IsToggled;
        }

        async void LanguageChangeTap(object sender, EventArgs e) {
            // Returns the chosen button text, the Cancel text, or null if dismissed; only the two
            // language strings change the label.
            string selectedAction = await DisplayActionSheet(null, Resx.AppResources.Cancel, null,
                           StringConstants.LanguageEnglish, StringConstants.LanguageRussian
                      );

            switch (selectedAction) {
                case StringConstants.LanguageRussian:
                    LanguageLabel.Text = selectedAction;
                    break;

                case StringConstants.LanguageEnglish:
                    LanguageLabel.Text = selectedAction;
                    break;
            }
        }

        async void MoreApps_OnTapped(object sender, EventArgs e) {
            // Opens the link only if the launcher reports it can; any exception, such as from an
            // invalid URI, ends the handler without effect.
            try {
                var uri = new Uri(UrlConstants.BrowserDeveloperLink);
                var success = await Xamarin.Essentials.Launcher.CanOpenAsync(uri);
                if (success) {
                    await Xamarin.Essentials.Launcher.OpenAsync(uri);
                }
            }
            catch (Exception) {
            }
        }
    }
}
