/*
 * Platform consent setup that reports its outcome through a callback taking two flags or through
 * an error callback.
 */
using System;
using System.Threading.Tasks;

namespace ObbeVan.Services
{
    public interface IConsent
    {
        Task InitConsentAsync(Action<bool, bool> onRequestedNpa, Action onError);
    }
}
