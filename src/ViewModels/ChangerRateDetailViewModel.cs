/*
 * Presents one exchanger's rate for a pair of currencies: formatted give, receive and reserve
 * amounts, feedback count colors, and commands that open the exchanger's details or rate page on
 * the site. The two currencies are fixed at construction and supply both the display names and the
 * ids in the rate links. As with the plain details view, a background check fills
 * IsEnglishVersionAvailable, which gates the English commands.
 */
using ObbeVan.Models;
using ObbeVan.Resx;
using ObbeVan.Services;
using ObbeVan.Shared;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObbeVan.ViewModels
{
    public class ChangerRateDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once in the constructor; _fromCurrency names the given amount, and _toCurrency names
        /// the received amount and the reserve.
        /// </summary>
        private readonly Currency _fromCurrency;
        private readonly Currency _toCurrency;
        private bool _isEnglishVersionAvailable;

        public RatesForDisplaying ChangerRateItem { get; set; }

        public Color PositiveFeedbackCountColor
        {
            get
            {
                if (ChangerRateItem.IsPositiveExists == true)
                {
                    return Color.Green;
                }
                return Color.Black;
            }
        }

        public Color NegativeFeedbackCountColor
        {
            get
            {
                if (ChangerRateItem.IsNegativeExists == true)
                {
                    return Color.Red;
                }
                return Color.Black;
            }
        }

        public bool IsEnglishVersionRequired
        {
            get
            {
                // Same rule as the details view: English culture or saved English, with
                // GetIsRKNSelected false and Russian not saved.
                if (AppResources.Culture.TwoLetterISOLanguageName.ToLower() == "en" || SavingAppProperties.GetLanguageSelected() == StringConstants.LanguageEnglish)
                {
                    if (!SavingAppProperties.GetIsRKNSelected() && SavingAppProperties.GetLanguageSelected() != StringConstants.LanguageRussian)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsEnglishVersionAvailable
        {
            get => _isEnglishVersionAvailable;
            set => SetProperty(ref _isEnglishVersionAvailable, value);
        }

        public string CurrencyGiveString
        {
            get
            {
                // Custom format with group separators, up to six decimals and a leading zero:
                // 1234.5 gives "1,234.5" and 0.5 gives "0.5".
                return String.Format("{0:####,0.######}", ChangerRateItem.CurrencyGiveValue) + " " + _fromCurrency.Name;
            }
        }
        public string CurrencyReceiveString
        {
            get
            {
                return String.Format("{0:####,0.######}", ChangerRateItem.CurrencyReceiveValue) + " " + _toCurrency.Name;
            }
        }
        public string Reserve
        {
            get
            {
                // Three sections for positive, negative and zero values, grouped with no decimals,
                // so 1234567.8 gives "1,234,568" and -1500 gives "-1,500" before the "(name)"
                // suffix; a value that rounds to zero uses the zero section and gives "0".
                // Separators follow the current culture.
                return String.Format("{0:##,#;-##,#;0}", ChangerRateItem.Reserve) + " (" + _toCurrency.Name + ")";
            }
        }

        /// <summary>
        /// Fire-and-forget: the constructor returns before the check ends, so the English commands
        /// stay unavailable until it reports true.
        /// </summary>
        private async void EnglishVersionSupportAdding()
        {
            IsEnglishVersionAvailable = await DependencyService.Get<ICommonPlatformDependentMethods>().CheckIsExsists(UrlConstants.DirectSiteChangerDetailsLinkStringEng(ChangerRateItem.ChangerId), 5000);
        }

        public ICommand MoreDetailsButtonCommand
        {
            get
            {
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerDetailsLinkString(this.ChangerRateItem.ChangerId)));
                });
            }
        }

        /// <summary>
        /// Unlike the details link, the rate page link carries both currency ids along with
        /// ChangerId.
        /// </summary>
        public ICommand GoToChangerButtonCommand
        {
            get
            {
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerRatesLinkString(this.ChangerRateItem.ChangerId, this._fromCurrency.Id, this._toCurrency.Id)));
                });
            }
        }
        public ICommand MoreDetailsEngButtonCommand
        {
            get
            {
                // Can run only while IsEnglishVersionAvailable is true; a new command is built on
                // every read.
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerDetailsLinkStringEng(ChangerRateItem.ChangerId)));
                }, () =>
                {
                    return IsEnglishVersionAvailable;
                });
            }
        }

        public ICommand GoToChangerEngButtonCommand
        {
            get
            {
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerRatesLinkStringEng(ChangerRateItem.ChangerId, this._fromCurrency.Id, this._toCurrency.Id)));
                }, () =>
                {
                    return IsEnglishVersionAvailable;
                });
            }
        }

        public ChangerRateDetailViewModel(RatesForDisplaying changer, Currency fromCurrency, Currency toCurrency)
        {

            this._fromCurrency = fromCurrency;
            this._toCurrency = toCurrency;
            Title = changer?.ChangerName;
            ChangerRateItem = changer;
            // Already false by default, so this SetProperty call changes nothing and raises no
            // event.
            IsEnglishVersionAvailable = false;
            // Runs after ChangerRateItem is set because the link is built from its ChangerId.
            EnglishVersionSupportAdding();
            
        }
    }
}
