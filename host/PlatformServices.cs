/*
 * Implements the platform services the app looks up by interface. One service opens a SQLite
 * connection to a database file in the app's data folder. One reports and sets the culture. One
 * holds app-level helpers: exiting the process, a short alert printed to the console, and a check
 * that a URL answers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObbeVan.Services;
using SQLite;
using Xamarin.Essentials;

namespace ObbeVan.Host
{
    /// <summary>
    /// The database file in the app's data folder.
    /// </summary>
    public class SQLiteService : ISQLite
    {
        public SQLiteAsyncConnection GetConnection()
        {
            // A fresh data folder may not exist yet; CreateDirectory does nothing when it already
            // does.
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            return new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "ObbeVan.db3"));
        }
    }

    /// <summary>
    /// The device's culture, en-US where it names no language (as under LANG=C).
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// This is read once, when the class is first used, so a later SetLocale does not change
        /// what either getter returns.
        /// </summary>
        private static readonly CultureInfo DeviceCulture =
            CultureInfo.CurrentCulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;

        public CultureInfo GetCurrentCultureInfo()
        {
            return DeviceCulture;
        }

        public CultureInfo GetLanguageForLocalization()
        {
            return DeviceCulture;
        }

        /// <summary>
        /// The Default properties cover threads that have not set their own culture, and the two
        /// assignments to the calling thread cover it even if it has.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    public class CommonPlatformDependentMethods : ICommonPlatformDependentMethods
    {
        public void CloseApplication()
        {
            Environment.Exit(0);
        }

        public void ShortAlert(string message)
        {
            Console.WriteLine("toast: " + message);
        }

        /// <summary>
        /// This sends a HEAD request with the given timeout in milliseconds (5000 is five seconds)
        /// and returns true only for a 2xx status. Any exception, such as a malformed URL, a
        /// timeout or no connection, gives false.
        /// </summary>
        public async Task<bool> CheckIsExsists(string checkUrl, int timeout = 5000)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) })
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, checkUrl)))
                    return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
