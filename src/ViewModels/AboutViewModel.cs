/*
 * Backs the about page: sets the localized title, exposes the installed app version and offers two
 * commands that open an external page through the platform launcher. Each command first asks
 * whether the link can be opened and drops any exception, so a failed launch leaves the page
 * unchanged.
 */
using System;
using System.Windows.Input;
using ObbeVan.Resx;
using ObbeVan.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObbeVan.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = AppResources.About;
            OpenPrivPolicyCommand = new Command(async () =>
            {
                try
                {
                    // Nothing happens when CanOpenAsync reports that the link cannot be opened.
                    if (await Launcher.CanOpenAsync(new Uri("https://privacy-policy.example/app-privacy-policy"))) await Launcher.OpenAsync(new Uri("https://privacy-policy.example/app-privacy-policy"));
                }
                catch (Exception)
                {
                }
            });
            OpenObbeVanSiteCommand = new Command(async () =>
            {
                try
                {
                    if (await Launcher.CanOpenAsync(new Uri(UrlConstants.SiteLink()))) await Launcher.OpenAsync(new Uri(UrlConstants.SiteLink()));
                }
                catch (Exception)
                {
                }
            });
        }

        public string AppVersion
        {
            get
            {
                return AppInfo.VersionString;
            }
        }

        public ICommand OpenPrivPolicyCommand { get; }
        public ICommand OpenObbeVanSiteCommand { get; }
    }
}
