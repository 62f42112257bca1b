/*
 * Presents one exchanger's details: feedback count colors, commands that open its pages on the
 * site, and English variants of those commands. On construction it starts a background check of
 * whether the English details page exists; when that finishes, IsEnglishVersionAvailable is set
 * and raises PropertyChanged, and that value gates the English commands. IsEnglishVersionRequired
 * decides from the resource culture and saved settings whether the English variants apply at all.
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
    public class ChangerDetailViewModel : BaseViewModel
    {
        private bool _isEnglishVersionAvailable;

        public ChangerForDisplaying ChangerItem { get; set; }

        /// <summary>
        /// Green only when IsPositiveExists is true; any other value gives black.
        /// </summary>
        public Color PositiveFeedbackCountColor
        {
            get 
            {
                if(ChangerItem.IsPositiveExists == true)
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
                if (ChangerItem.IsNegativeExists == true)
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
                // True only when the resource culture is English or English is the saved language,
                // and also GetIsRKNSelected is false and Russian is not saved; for example an
                // English culture with Russian saved gives false.
                if(AppResources.Culture.TwoLetterISOLanguageName.ToLower() == "en" || SavingAppProperties.GetLanguageSelected() == StringConstants.LanguageEnglish)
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

        /// <summary>
        /// Runs fire-and-forget from the constructor, so the constructor returns before the check
        /// ends and IsEnglishVersionAvailable stays false until then.
        /// </summary>
        private async void EnglishVersionSupportAdding()
        {
            IsEnglishVersionAvailable = await DependencyService.Get<ICommonPlatformDependentMethods>().CheckIsExsists(UrlConstants.DirectSiteChangerDetailsLinkStringEng(ChangerItem.Id), 5000);
        }

        /// <summary>
        /// Each read of these command properties builds a new Command around ChangerItem.Id.
        /// </summary>
        public ICommand MoreDetailsButtonCommand
        {
            get
            {
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerDetailsLinkString(this.ChangerItem.Id)));
                });
            }
        }

        public ICommand GoToChangerButtonCommand
        {
            get
            {
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerLinkString(this.ChangerItem.Id)));
                });
            }
        }
        public ICommand MoreDetailsEngButtonCommand
        {
            get
            {
                // The second lambda lets the command run only while IsEnglishVersionAvailable is
                // true.
                return new Command(() =>
                {
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerDetailsLinkStringEng(ChangerItem.Id)));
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
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(UrlConstants.DirectSiteChangerLinkStringEng(ChangerItem.Id)));
                }, () =>
                {
                    return IsEnglishVersionAvailable;
                });
            }
        }

        public ChangerDetailViewModel(ChangerForDisplaying changer = null)
        {
            Title = changer?.Name;
            ChangerItem = changer;
            // Started last so ChangerItem is already set when the link is built from its Id.
            EnglishVersionSupportAdding();
        }
    }
}
