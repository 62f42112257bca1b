/*
 * Code-behind for a page listing changers: all controls are bound by property name to the view
 * model from LoadImageViewModel.Instance, which also serves as the binding context.
 * Pull-to-refresh, the toolbar item and the search bar run that view model's commands. Picking a
 * row opens a modal detail page and then shows an interstitial ad.
 */
using ObbeVan.Contents;
using ObbeVan.Models;
using ObbeVan.Services;
using ObbeVan.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllChangersPage : ContentPage
    {
        LoadImageViewModel _viewModel;

        readonly IAdInterstitial _adInterstitial;

        public AllChangersPage()
        {
            InitializeComponent();

            _viewModel = LoadImageViewModel.Instance;
            BindingContext = _viewModel;

            _adInterstitial = DependencyService.Get<IAdInterstitial>();

            // Keeps the list exactly as tall as the page content each time the content resizes.
            this.Content.SizeChanged += (sender, args) => ChangersListView.HeightRequest = this.Content.Height;

            // The refresh spinner follows IsZipPackageDownloading, and pulling down runs
            // LoadImageButtonCommand.
            ChangersListView.SetBinding(ListView.IsRefreshingProperty, "IsZipPackageDownloading");
            ChangersListView.SetBinding(ListView.RefreshCommandProperty, "LoadImageButtonCommand");

            ToolbarUpdate.SetBinding(MenuItem.CommandProperty, "ToolbarUpdateButtonCommand");
            ToolbarUpdate.SetBinding(MenuItem.IsEnabledProperty, "ToolbarUpdateButtonEnabled");

            // Rows come from the search-filtered list, which the search bar's command and text
            // drive.
            ChangersListView.SetBinding(ListView.ItemsSourceProperty, "ChangersListAfterSearch");

            ChangersSearchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchInChangersList");
            ChangersSearchBar.SetBinding(SearchBar.TextProperty, "SearchText");

            ChangerLabel.SetBinding(Label.TextProperty, "ChangerLabelText");
            ReservesLabel.SetBinding(Label.TextProperty, "ReservesLabelText");
            BlLabel.SetBinding(Label.TextProperty, "BlLabelText");



        }

        private async void OnChangerSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var selectedChanger = args.SelectedItem as ChangerForDisplaying;
            if (selectedChanger == null)
                return;
            var list = sender as ListView;
            if (list != null)
            {
                // Clearing the selection lets the same row be picked again; the resulting
                // null-selection event is ignored by the check above.
                list.SelectedItem = null;
            }

            await Navigation.PushModalAsync(new NavigationPage(new ChangerDetailPage(new ChangerDetailViewModel(selectedChanger))));
            await Task.Delay(50);
            _adInterstitial.ShowAd();
        }




    }
}
