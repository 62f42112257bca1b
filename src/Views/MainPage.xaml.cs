/*
 * Serves as the app's main tabbed page: it shows the About tab on the very first launch, starts
 * data loading once when first shown, and exits on a quick double back press. On that first
 * appearance it opens the DataLoadPage popup if the stored tables exist with data and
 * always-download-new is off; otherwise it runs LoadImageViewModel's load command. While visible,
 * it listens for the view model's download-failure event and shows an alert.
 */
using ObbeVan.Services;
using ObbeVan.ViewModels;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Set in the constructor and cleared after the first OnAppearing, so the start-up load
        /// runs once even though OnAppearing fires on every reappearance.
        /// </summary>
        bool _isFirstAppearing;

        public MainPage()
        {
            InitializeComponent();
            _isFirstAppearing = true;
            if (Xamarin.Essentials.VersionTracking.IsFirstLaunchEver)
                CurrentPage = AboutPage;
        }

        long _lastPress = 0;
        protected override bool OnBackButtonPressed()
        {
			//Allow to press back button 2 times to exit
			long currentTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
			// A second press within 2000 ms of the last one exits; _lastPress starts at 0, so the
			// first press always only alerts.
			if (currentTime - _lastPress > 2000)
            {
				DependencyService.Get<ICommonPlatformDependentMethods>()?.ShortAlert(Resx.AppResources.BackToExit);
                _lastPress = currentTime;
			}
            else
            {
                DependencyService.Get<ICommonPlatformDependentMethods>()?.CloseApplication();
            }
            // Returning true consumes every back press, so the page never navigates back itself;
            // leaving happens only through CloseApplication.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the unsubscribe in OnDisappearing, so handlers on the shared instance
            // don't stack up across appear/disappear cycles.
            LoadImageViewModel.Instance.ZipPackageDownloadFailed += HandleSomethingFailed;
            if (_isFirstAppearing)
            {
                OnStartDataLoad();
                _isFirstAppearing = false;
            }
        }

        private async void OnStartDataLoad()
        {
            bool isAllTablesExist = await Models.DownloadedZipModelDatabase.IsTablesExistAndNotEmpty();

            if (isAllTablesExist && !Services.SavingAppProperties.GetIsAlwaysDownloadNew())
            {
                await PopupNavigation.Instance.PushAsync(new Views.DataLoadPage());
            }
            else
            {
                LoadImageViewModel.Instance.LoadImageButtonCommand.Execute(null);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LoadImageViewModel.Instance.ZipPackageDownloadFailed -= HandleSomethingFailed;
        }

        private void HandleSomethingFailed(object sender, string message)
        {
            // DisplayAlert touches the UI, so the alert is dispatched to the main thread whatever
            // thread raised the event.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(Resx.AppResources.SomeError, message, "ОК");
            });
        }
    }
}
