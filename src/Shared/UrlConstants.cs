/*
 * Builds the web and API addresses the app opens, choosing between the direct and mirror hosts on
 * each call from the stored mirror setting. Nothing is cached: the properties read saved settings
 * and the current resource culture every time, so a changed setting takes effect on the next call.
 */
using ObbeVan.Resx;
using ObbeVan.Services;

namespace ObbeVan.Shared
{
    public static class UrlConstants
    {
        private const string DirectSiteLinkString = "https://www.obbevan.ru/";
        /// <summary>
        /// Only the host suffix switches with IsEnglishVersion; the host name stays the same.
        /// </summary>
        private static string DirectSiteLinkLangDependString => $"https://www.obbevan.{(IsEnglishVersion ? "com" : "ru")}/";
        private const string DirectSiteLinkStringEng = "https://www.obbevan.com/";
        private const string MirrorSiteLinkString = "https://www.obbevan.net/";
        private const string DirectApiLinkString = "https://api.obbevan.ru/info.zip";
        private const string MirrorApiLinkString = "https://api.obbevan.net/info.zip";
        public const string PrivacyPolicyUrl = "https://privacy.example/app-privacy-policy";
        public const string GooglePlayDeveloperLink = "market://dev?id=Sample+Studio";
        public const string BrowserDeveloperLink = "https://play.google.com/store/apps/developer?id=Sample+Studio";

        private static bool IsMirrorRequired => SavingAppProperties.GetIsRKNSelected();

        /// <summary>
        /// True when either the resource culture is English or the saved choice is English, so an
        /// English culture counts as English even when the saved choice is Russian.
        /// </summary>
        private static bool IsEnglishVersion => AppResources.Culture.TwoLetterISOLanguageName.ToLower() == "en" || SavingAppProperties.GetLanguageSelected() == StringConstants.LanguageEnglish;
        
        /// <summary>
        /// A non-null OBBEVAN_API_LINK environment variable overrides both the mirror and direct
        /// API addresses.
        /// </summary>
        public static string ApiLink() => System.Environment.GetEnvironmentVariable("OBBEVAN_API_LINK") ?? (IsMirrorRequired ? MirrorApiLinkString : DirectApiLinkString);

        public static string SiteLink() => IsMirrorRequired ? MirrorSiteLinkString : DirectSiteLinkLangDependString;

        public static string DirectSiteTwoStepChangeLinkString(int from, int to) => $"{(IsMirrorRequired ? MirrorSiteLinkString : DirectSiteLinkLangDependString)}index.php/?mt=twostep&from={from}&to={to}";

        /// <summary>
        /// Changer detail and click links use the fixed direct base, not the language-dependent
        /// one. The Eng variants always use the international host and ignore the mirror setting.
        /// </summary>
        public static string DirectSiteChangerDetailsLinkString(int changerId) => $"{(IsMirrorRequired ? MirrorSiteLinkString : DirectSiteLinkString)}info.php?id={changerId}";
        public static string DirectSiteChangerDetailsLinkStringEng(int changerId) => $"{DirectSiteLinkStringEng}info.php?id={changerId}";

        public static string DirectSiteChangerLinkString(int changerId) => $"{(IsMirrorRequired ? MirrorSiteLinkString : DirectSiteLinkString)}click.php?id={changerId}";
        public static string DirectSiteChangerLinkStringEng(int changerId) => $"{DirectSiteLinkStringEng}click.php?id={changerId}";

        public static string DirectSiteChangerRatesLinkString(int changerId, int from, int to) =>
            $"{(IsMirrorRequired ? MirrorSiteLinkString : DirectSiteLinkString)}click.php?id={changerId}&from={@from}&to={to}";
        public static string DirectSiteChangerRatesLinkStringEng(int changerId, int from, int to) =>
            $"{DirectSiteLinkStringEng}click.php?id={changerId}&from={@from}&to={to}";
    }
}
