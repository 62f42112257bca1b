/*
 * Binds the list, toolbar, pickers and header labels to the shared LoadImageViewModel instance, so
 * the rates state lives in that view model rather than in the page. Whenever both currency pickers
 * hold a selection, their names are copied to the labels and the view model reloads the rates list
 * from the database for the two currency ids. Tapping a rate row opens a modal detail page and
 * then shows an interstitial ad. The floating button opens the saved-directions page, which hands
 * a chosen pair back through a callback that sets both pickers. Reversing swaps the pickers so
 * that the reload runs once, for the swapped pair.
 */
using ObbeVan.Contents;
using ObbeVan.Models;
using ObbeVan.Services;
using ObbeVan.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExchangeCurrenciesPage : ContentPage
    {
        /// <summary>
        /// Taken from the Instance singleton, so any other code using that instance sees the same
        /// rates list and selections.
        /// </summary>
        private readonly LoadImageViewModel _viewModel;
        private readonly IAdInterstitial _adInterstitial;
        /// <summary>
        /// Blocks a second saved-list page while one push is in progress: it is cleared before the
        /// modal await and set again once the push completes.
        /// </summary>
        private bool _canOpenSavedList = true;

        public ExchangeCurrenciesPage()
        {
            InitializeComponent();

            _viewModel = LoadImageViewModel.Instance;
            BindingContext = _viewModel;

            _adInterstitial = DependencyService.Get<IAdInterstitial>();

            {
                // Pull-to-refresh runs the load command, and the spinner stays visible while the
                // zip package download flag is true.
                RatesListView.SetBinding(ListView.IsRefreshingProperty, nameof(LoadImageViewModel.IsZipPackageDownloading));
                RatesListView.SetBinding(ListView.RefreshCommandProperty, nameof(LoadImageViewModel.LoadImageButtonCommand));
                RatesListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(LoadImageViewModel.RatesList));
            }

            {
                ToolbarUpdate.SetBinding(MenuItem.CommandProperty, nameof(LoadImageViewModel.ToolbarUpdateButtonCommand));
                ToolbarUpdate.SetBinding(MenuItem.IsEnabledProperty, nameof(LoadImageViewModel.ToolbarUpdateButtonEnabled));
            }

            {
                // ** Page header start
                FromCy.SetBinding(BindablePicker.ItemsSourceProperty, nameof(LoadImageViewModel.CurrenciesList));
                FromCy.SetBinding(BindablePicker.SelectedItemProperty, nameof(LoadImageViewModel.FromCySelectedItem));

                // The labels and the reverse button share the load button's enabled flag, so
                // currency changes are disabled whenever loading is disabled.
                FromCyLabel.SetBinding(IsEnabledProperty, nameof(LoadImageViewModel.IsLoadImageButtonEnabled));

                ToCy.SetBinding(BindablePicker.ItemsSourceProperty, nameof(LoadImageViewModel.CurrenciesList));
                ToCy.SetBinding(BindablePicker.SelectedItemProperty, nameof(LoadImageViewModel.ToCySelectedItem));

                ToCyLabel.SetBinding(IsEnabledProperty, nameof(LoadImageViewModel.IsLoadImageButtonEnabled));

                ReverseButton.SetBinding(IsEnabledProperty, nameof(LoadImageViewModel.IsLoadImageButtonEnabled));

                //***** Sort/header start

                ChangersLabel.SetBinding(Label.TextProperty, nameof(LoadImageViewModel.ChangersLabelText));

                CurrencyLabel.SetBinding(Label.TextProperty, nameof(LoadImageViewModel.CurrencyLabelText));

                ReserveLabel.SetBinding(Label.TextProperty, nameof(LoadImageViewModel.ReserveLabelText));

                //***** Sort/header end
                // ** Page header end
            }

            // Both pickers share one handler, so a change in either one reloads the rates for the
            // current pair.
            FromCy.SelectedIndexChanged += OnCurrencySelectedIndexChanged;
            ToCy.SelectedIndexChanged += OnCurrencySelectedIndexChanged;

            FloatingActionButtonAdd.Clicked += FloatingActionButton_OnClicked;
            RatesListView.ShouldShowHeader += OnShouldShowFloatingButton;
        }  

        /// <summary>
        /// Show and Hide are posted to the main thread whichever thread raises ShouldShowHeader,
        /// since view changes must run on the UI thread.
        /// </summary>
        private void OnShouldShowFloatingButton(object sender, bool isShouldShow)
        {
            if (isShouldShow)
            {
                Device.BeginInvokeOnMainThread(() => FloatingActionButtonAdd.Show(true));
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => FloatingActionButtonAdd.Hide(true));
            }
        }

        private async void OnCurrencySelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // While either picker has no selection, for example while the lists are first filled,
            // no reload happens.
            if (FromCy.SelectedItem == null || ToCy.SelectedItem == null)
                return;

            FromCyLabel.Text = ((Currency)FromCy.SelectedItem).Name;
            ToCyLabel.Text = ((Currency)ToCy.SelectedItem).Name;

            var leftCyId = ((Currency)FromCy.SelectedItem).Id;
            var rightCyId = ((Currency)ToCy.SelectedItem).Id;

            await LoadImageViewModel.Instance.UpdateRatesListFromDBAsync(leftCyId, rightCyId);
        }

        private async void OnChangerSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (!(args.SelectedItem is RatesForDisplaying selectedChanger))
                return;

            if (sender is ListView listView)
            {
                // Clearing the selection lets the same row be tapped again. The null selection
                // re-raises this handler, and the type check above returns at once.
                listView.SelectedItem = null;
            }

             await Navigation.PushModalAsync(new NavigationPage(new ChangerRateDetailPage(new ChangerRateDetailViewModel(
                selectedChanger,
                (Currency)FromCy.SelectedItem,
                (Currency)ToCy.SelectedItem))));
            // Waits 50 ms after the modal push completes before the ad is shown.
            await Task.Delay(50);
            _adInterstitial.ShowAd();
        }

        private async void FloatingActionButton_OnClicked(object sender, EventArgs e)
        {
            // Opens the saved list only when both pickers hold currencies, no other push is
            // pending and loading is enabled.
            if (FromCy.SelectedItem is Currency leftItemSource &&
                ToCy.SelectedItem is Currency rightItemSource &&
                _canOpenSavedList &&
                _viewModel.IsLoadImageButtonEnabled)
            {
                _canOpenSavedList = false;
                await Navigation.PushModalAsync(new NavigationPage(
                    new SavedDirectionsPage(
                        new SavedDirectionsViewModel(leftItemSource, rightItemSource, SetCurrenciesFromSaved))));

                _canOpenSavedList = true;
            }
        }

        private void FromCyLabel_OnClicked(object sender, EventArgs e)
        {
            FromCy.Focus();
        }

        private void ToCyLabel_OnClicked(object sender, EventArgs e)
        {
            ToCy.Focus();
        }

        /// <summary>
        /// Called back from SavedDirectionsViewModel. Each assignment that changes a picker raises
        /// the shared handler, so the first reload may pair the new from currency with the old to
        /// currency.
        /// </summary>
        private void SetCurrenciesFromSaved(Currency fromCurrency, Currency toCurrency)
        {            
            FromCy.SelectedItem = fromCurrency;
            ToCy.SelectedItem = toCurrency;
        }       

        private void ReverseExchange_OnTapped(object sender, EventArgs e)
        {
            if (FromCy.SelectedItem == null ||
                ToCy.SelectedItem == null)
                          
                return;

            // The old from item is kept because FromCy is overwritten before ToCy is set.
            var tempFrom = FromCy.SelectedItem;

            // With the handler detached, only the ToCy assignment triggers a reload. For example,
            // USD→EUR becomes EUR→USD with one query instead of a first one for EUR→EUR.
            FromCy.SelectedIndexChanged -= OnCurrencySelectedIndexChanged;

            FromCy.SelectedItem = ToCy.SelectedItem;

            FromCy.SelectedIndexChanged += OnCurrencySelectedIndexChanged;

            ToCy.SelectedItem = tempFrom;
        }
    }
}
