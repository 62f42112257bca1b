/*
 * Platform access to the current culture and the localization culture, and a way to set the
 * locale.
 */
using System.Globalization;

namespace ObbeVan.Services
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        CultureInfo GetLanguageForLocalization();

        void SetLocale(CultureInfo ci);

    }
}
