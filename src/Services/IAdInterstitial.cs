/*
 * Platform contract for interstitial ads: initialize with consent, update consent, and show an ad.
 */
namespace ObbeVan.Services
{
    public interface IAdInterstitial
    {
        void ShowAd();

        void SetConsent(bool isConsentProvided);

        void Initialize(bool isConsentProvided);

    }
}
