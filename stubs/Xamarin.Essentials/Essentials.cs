// Stand-in for the device calls of Xamarin.Essentials: the served build throws
// NotImplementedInReferenceAssemblyException off a phone. The app's data folder lies under
// LocalApplicationData, the first launch is remembered there, the version is the running
// program's, and links open through Device.OpenUri, which the platform stand-in records.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ObbeVan");
    }

    public static class VersionTracking
    {
        // Read once a run, as on a phone: the whole first run counts as the first launch.
        private static readonly Lazy<bool> FirstLaunchEver = new Lazy<bool>(() =>
        {
            var mark = Path.Combine(FileSystem.AppDataDirectory, "first_launch");
            if (File.Exists(mark))
                return false;
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            File.WriteAllText(mark, AppInfo.VersionString);
            return true;
        });

        public static bool IsFirstLaunchEver => FirstLaunchEver.Value;
    }

    public static class AppInfo
    {
        public static string VersionString => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(Uri uri)
        {
            return Task.FromResult(uri.IsAbsoluteUri);
        }

#pragma warning disable CS0618 // Device.OpenUri is what the platform stand-in records.
        public static Task OpenAsync(Uri uri)
        {
            Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }
}
