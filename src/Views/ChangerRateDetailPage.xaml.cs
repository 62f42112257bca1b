/*
 * Shows one changer rate on a page whose bindings read from a ChangerRateDetailViewModel, either
 * passed in or built from fixed literal values. The close button pops the top modal page.
 */
using System;
using ObbeVan.Models;
using ObbeVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable InconsistentNaming

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangerRateDetailPage : ContentPage
    {
        private ChangerRateDetailViewModel _viewModel;

        public ChangerRateDetailPage(ChangerRateDetailViewModel viewModel)
        {
            InitializeComponent();

            // The view model is assigned after InitializeComponent, so the XAML controls already
            // exist when the binding context is applied.
            BindingContext = _viewModel = viewModel;
        }

        public ChangerRateDetailPage()
        {
            InitializeComponent();

            var changerRate = new RatesForDisplaying
            {
                ChangerName = "Changer 1",
                CurrencyGiveValue = 999,
                CurrencyReceiveValue = 9999,
                ChangerId = 999,
                Reserve = 999
            };

            // The two currencies (ids 1 and 2) are passed in the order the view model's
            // constructor takes them.
            _viewModel = new ChangerRateDetailViewModel(
                changerRate,
                new Currency {Id = 1, Name = "test_1"},
                new Currency {Id = 2, Name = "test_2"});

            BindingContext = _viewModel;
        }

        private void CloseButton_OnClicked(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pop completes.
            Navigation.PopModalAsync();
        }
    }
}
