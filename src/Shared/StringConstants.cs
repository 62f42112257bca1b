/*
 * Holds fixed strings: the language names stored as the user's choice, and the Android ad unit and
 * publisher ids.
 */
namespace ObbeVan.Shared
{
    public sealed class StringConstants
    {
        public const string LanguageEnglish = "English";
        public const string LanguageRussian = "Русский";
        public const string LanguageAuto = "Auto";
        public const string AndroidAdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
        public const string AndroidPubId = "pub-XXXXXXXXXXXXXXXX";
    }
}
