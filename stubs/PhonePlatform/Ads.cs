// Stand-ins for the ad and consent services, which are not rebuilt: they print what they are asked.
// The consent form answers as for a user inside the EEA who agrees.
using System;
using System.Threading.Tasks;
using ObbeVan.Services;

namespace ObbeVan.PhonePlatform
{
    public sealed class AdInterstitialStandIn : IAdInterstitial
    {
        public void ShowAd()
        {
            Console.WriteLine("ad: interstitial shown");
        }

        public void SetConsent(bool isConsentProvided)
        {
            Console.WriteLine($"ad: consent {isConsentProvided}");
        }

        public void Initialize(bool isConsentProvided)
        {
            Console.WriteLine($"ad: initialized, consent {isConsentProvided}");
        }
    }

    public sealed class ConsentStandIn : IConsent
    {
        public Task InitConsentAsync(Action<bool, bool> onRequestedNpa, Action onError)
        {
            Console.WriteLine("consent: asked; inside the EEA, agreed");
            onRequestedNpa(true, true);
            return Task.CompletedTask;
        }
    }
}
