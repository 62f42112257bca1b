/*
 * Platform services for closing the app, showing short alerts, and checking whether a URL exists,
 * with a timeout that defaults to 5000.
 */
using System.Threading.Tasks;

namespace ObbeVan.Services
{
    public interface ICommonPlatformDependentMethods
    {
        void CloseApplication();

        void ShortAlert(string message);

        Task<bool> CheckIsExsists(string checkUrl, int timeout = 5000);
    }
}
