/*
 * Persists app settings as key/value entries in Application.Current.Properties, the Xamarin.Forms
 * dictionary that SavePropertiesAsync writes to storage. Each setting has a Set method that
 * updates the dictionary and then saves it. Each also has a Get method that falls back to a fixed
 * default when the key is absent or holds something unusable. Booleans are stored as their
 * ToString text and read back case-insensitively, the currency selections as raw ints, and the
 * saved directions as a JSON string. The Set methods are async void, so callers cannot await the
 * save, but the entry changes before the first await and a following Get already sees it.
 */
using System;
using System.Collections.ObjectModel;
using ObbeVan.Models;
using ObbeVan.Shared;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ObbeVan.Services
{
    // https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/app-lifecycle?tabs=windows#manage-properties
    public static class SavingAppProperties
    {
        /// <summary>
        /// These are dictionary keys, so renaming one leaves values already saved under the old key
        /// unreadable by the Get methods.
        /// </summary>
        private const string DataDate = "DataDate";
        private const string FromCurrencySelected = "FromCurrencySelected";
        private const string ToCurrencySelected = "ToCurrencySelected";
        private const string IsAlwaysDownloadNew = "IsAlwaysDownloadNew";
        private const string IsRKNSelected = "IsRKNSelected";
        private const string LangSelected = "LangSelected";
        private const string SavedDirections = "SavedDirections";
        private const string IsInEea = "IsInEea";
        private const string IsConsentAsked = "IsConsentAsked";
        private const string IsConsentProvided = "IsConsentProvided";



        /// <summary>
        /// Serializes the whole list each time, replacing the earlier JSON; Direction's opt-in
        /// attributes decide which properties are written.
        /// </summary>
        public static async void SetSavedDirectionsAsync(ObservableCollection<Direction> list)
        {
            Application.Current.Properties[SavedDirections] = JsonConvert.SerializeObject(list);
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Returns null both when nothing was saved and when the stored text cannot be read as the
        /// list, so callers need their own empty fallback.
        /// </summary>
        public static ObservableCollection<Direction> GetSavedDirections()
        {
            if (Application.Current.Properties.ContainsKey(SavedDirections))
            {
                try
                {
                    var savedDir = JsonConvert.DeserializeObject<ObservableCollection<Direction>>(Application.Current.Properties[SavedDirections].ToString());
                    // DeserializeObject gives null for a stored JSON null literal, which also ends
                    // in the null return below.
                    if (savedDir != null)
                    {
                        return savedDir;
                    }
                }
                catch (Exception e)
                {
                    // Any deserialization exception is swallowed, so unreadable stored text
                    // behaves like having no saved list.
                    return null;
                }
            }
            return null;
        }



        /// <summary>
        /// Stores the text unchanged; blank text is accepted here but reads back as
        /// StringConstants.LanguageAuto.
        /// </summary>
        public static async void SetLanguageSelectedAsync(string lang)
        {
            Application.Current.Properties[LangSelected] = lang;
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// A missing key, a non-string value, or empty or whitespace-only text all yield
        /// StringConstants.LanguageAuto.
        /// </summary>
        public static string GetLanguageSelected()
        {
            if (Application.Current.Properties.ContainsKey(LangSelected))
            {
                if (Application.Current.Properties[LangSelected] is string selected)
                {
                    if (!string.IsNullOrEmpty(selected) && !string.IsNullOrWhiteSpace(selected))
                        return selected;
                }
            }
            return StringConstants.LanguageAuto;
        }


        public static async void SetIsConsentProvidedAsync(bool isConsentProvided)
        {
            // bool.ToString gives "True" or "False"; the getter lowercases before comparing, so
            // either case reads back correctly.
            Application.Current.Properties[IsConsentProvided] = isConsentProvided.ToString();
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Unlike the other flag getters, this one defaults to true when nothing usable is stored.
        /// </summary>
        public static bool GetIsConsentProvided()
        {
            if (Application.Current.Properties.ContainsKey(IsConsentProvided))
            {
                if (Application.Current.Properties[IsConsentProvided] is string provided)
                {
                    // Any text other than "true" in some letter case, for example "yes", reads as
                    // false.
                    if (!string.IsNullOrEmpty(provided) && !string.IsNullOrWhiteSpace(provided))
                        return provided.ToLower() =="true";
                }
            }
            return true;
        }

        public static async void SetIsConsentAskedAsync(bool isConsentAsked)
        {
            Application.Current.Properties[IsConsentAsked] = isConsentAsked.ToString();
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Defaults to false until a value has been stored.
        /// </summary>
        public static bool GetIsConsentAsked()
        {
            if (Application.Current.Properties.ContainsKey(IsConsentAsked))
            {
                if (Application.Current.Properties[IsConsentAsked] is string asked)
                {
                    if (!string.IsNullOrEmpty(asked) && !string.IsNullOrWhiteSpace(asked))
                        return asked.ToLower() == "true";
                }
            }
            return false;
        }


        public static async void SetIsInEeaAsync(bool isInEea)
        {
            Application.Current.Properties[IsInEea] = isInEea.ToString();
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Uses the same string-to-bool parsing as the consent flags; a missing, non-string or
        /// blank value gives false, as in the two getters below.
        /// </summary>
        public static bool GetIsInEea()
        {
            if (Application.Current.Properties.ContainsKey(IsInEea))
            {
                if (Application.Current.Properties[IsInEea] is string isInEea)
                {
                    if (!string.IsNullOrEmpty(isInEea) && !string.IsNullOrWhiteSpace(isInEea))
                        return isInEea.ToLower() == "true";
                }
            }
            return false;
        }


        public static async void SetIsRKNSelectedAsync(bool isRKNSelected)
        {
            Application.Current.Properties[IsRKNSelected] = isRKNSelected.ToString();
            await Application.Current.SavePropertiesAsync();
        }
        public static bool GetIsRKNSelected()
        {
            if (Application.Current.Properties.ContainsKey(IsRKNSelected))
            {
                if (Application.Current.Properties[IsRKNSelected] is string isRKNSelected)
                {
                    if (!string.IsNullOrEmpty(isRKNSelected) && !string.IsNullOrWhiteSpace(isRKNSelected))
                        return isRKNSelected.ToLower() == "true";
                }
            }
            return false;
        }


        public static async void SetIsAlwaysDownloadNewAsync(bool isAlwaysDownloadNew)
        {
            Application.Current.Properties[IsAlwaysDownloadNew] = isAlwaysDownloadNew.ToString();
            await Application.Current.SavePropertiesAsync();
        }
        public static bool GetIsAlwaysDownloadNew()
        {
            if (Application.Current.Properties.ContainsKey(IsAlwaysDownloadNew))
            {
                if (Application.Current.Properties[IsAlwaysDownloadNew] is string isAlwaysDownloadNew)
                {
                    if (!string.IsNullOrEmpty(isAlwaysDownloadNew) && !string.IsNullOrWhiteSpace(isAlwaysDownloadNew))
                        return isAlwaysDownloadNew.ToLower() == "true";
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the text as given; no date parsing happens here or in GetDataDate.
        /// </summary>
        public static async void SetDataDateAsync(string date)
        {
            Application.Current.Properties[DataDate] = date;
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Returns null rather than an empty string when nothing usable is stored.
        /// </summary>
        public static string GetDataDate()
        {
            if (Application.Current.Properties.ContainsKey(DataDate))
            {
                if (Application.Current.Properties[DataDate] is string date)
                {
                    if (!string.IsNullOrEmpty(date) && !string.IsNullOrWhiteSpace(date))
                        return date;
                }
            }
            return null;
        }


        /// <summary>
        /// Stores the int itself rather than a string, unlike the flags; the getter depends on this
        /// through its is int check.
        /// </summary>
        public static async void SetFromCurrencySelectedAsync(int index)
        {
            Application.Current.Properties[FromCurrencySelected] = index;
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Has three outcomes: null when the key was never written, the stored int when one is
        /// present, and 0 when the key holds a value that is not an int.
        /// </summary>
        public static int? GetFromCurrencySelected()
        {
            if (Application.Current.Properties.ContainsKey(FromCurrencySelected))
            {
                if (Application.Current.Properties[FromCurrencySelected] is int fromCurrencySelected)
                {
                    return fromCurrencySelected;
                }
                // A present but non-int value falls back to index 0, which callers cannot tell
                // apart from a stored 0.
                return 0;
            }
            return null;
        }


        public static async void SetToCurrencySelectedAsync(int index)
        {
            Application.Current.Properties[ToCurrencySelected] = index;
            await Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Mirrors GetFromCurrencySelected for the target currency, with the same null, int and 0
        /// outcomes.
        /// </summary>
        public static int? GetToCurrencySelected()
        {
            if (Application.Current.Properties.ContainsKey(ToCurrencySelected))
            {
                if (Application.Current.Properties[ToCurrencySelected] is int toCurrencySelected)
                {
                    return toCurrencySelected;
                }
                return 0;
            }
            return null;
        }
    }
}
