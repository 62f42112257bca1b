/*
 * Holds the user's settings for binding as a single shared instance, created when the class is
 * first used. The constructor loads each value from SavingAppProperties. Most setters write the
 * value back to storage on every assignment, changed or not, so loading also re-saves what was
 * read.
 */
using ObbeVan.Services;
using Xamarin.Forms;

namespace ObbeVan.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public static SettingsViewModel Instance { get; } = new SettingsViewModel();

        private string _languageSelected;
        private bool _isEea;
        private bool _isRKNSelected;
        private bool _isConsentProvided;
        private bool _isAlwaysDownloadNewSelected;

        public string LanguageSelected
        {
            get => _languageSelected;
            set
            {
                if (value != _languageSelected)
                {
                    _languageSelected = value;
                    OnPropertyChanged();
                }
                // Saves even when the value is unchanged, so the stored entry always matches the
                // last assignment.
                SavingAppProperties.SetLanguageSelectedAsync(value);
            }
        }
        public bool IsEea
        {
            get => _isEea;
            set
            {
                // Not persisted here, and raises PropertyChanged on every set, even when the value
                // is unchanged.
                _isEea = value;
                OnPropertyChanged();
            }
        }
        public bool IsRKNSelected
        {
            get => _isRKNSelected;
            set
            {
                if (value != _isRKNSelected)
                {
                    _isRKNSelected = value;
                    OnPropertyChanged();
                }
                SavingAppProperties.SetIsRKNSelectedAsync(value);
            }
        }
        public bool IsConsentProvided
        {
            get => _isConsentProvided;
            set
            {
                if (value != _isConsentProvided)
                {
                    _isConsentProvided = value;
                    OnPropertyChanged();
                }
                // Consent is pushed to the platform IAdInterstitial service on every set,
                // including the one in the constructor, so the ad service receives the stored
                // consent when this instance is created.
                DependencyService.Get<IAdInterstitial>().SetConsent(value);
                SavingAppProperties.SetIsConsentProvidedAsync(value);
            }
        }
        public bool IsAlwaysDownloadNewSelected
        {
            get => _isAlwaysDownloadNewSelected;
            set
            {
                if (value != _isAlwaysDownloadNewSelected)
                {
                    _isAlwaysDownloadNewSelected = value;
                    OnPropertyChanged();
                }
                SavingAppProperties.SetIsAlwaysDownloadNewAsync(value);
            }
        }

        public SettingsViewModel()
        {
            IsAlwaysDownloadNewSelected = SavingAppProperties.GetIsAlwaysDownloadNew();
            IsRKNSelected = SavingAppProperties.GetIsRKNSelected();
            LanguageSelected = SavingAppProperties.GetLanguageSelected();
            // An IAdInterstitial implementation must be registered with DependencyService by this
            // point, because the setter calls it directly.
            IsConsentProvided = SavingAppProperties.GetIsConsentProvided();
            IsEea = SavingAppProperties.GetIsInEea();
        }

        /// <summary>
        /// Re-reads consent and EEA state from storage so that bindings reflect values stored
        /// through SavingAppProperties after construction. Assigning consent here also re-sends it
        /// to the ad service and re-saves it.
        /// </summary>
        public void UpdateConsentItems()
        {
            IsConsentProvided = SavingAppProperties.GetIsConsentProvided();
            IsEea = SavingAppProperties.GetIsInEea();
        }
    }
}
