/*
 * Shows one changer's details by binding a view model to the page, either one passed in or one
 * built from a fixed changer, and closes itself by popping the modal stack.
 */
using System;
using ObbeVan.ViewModels;
using ObbeVan.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangerDetailPage : ContentPage
    {
        private ChangerDetailViewModel _viewModel;

        public ChangerDetailPage(ChangerDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = _viewModel = viewModel;
        }

        /// <summary>
        /// Without a view model, a hard-coded changer is wrapped so the bindings still have data.
        /// </summary>
        public ChangerDetailPage()
        {
            InitializeComponent();

            var changer = new ChangerForDisplaying
            {
                Name = "Changer 1",
                Bl = 999,
                Id = 999,
                Reserves = 999
            };

            _viewModel = new ChangerDetailViewModel(changer);
            BindingContext = _viewModel;

        }

        private void CloseButton_OnClicked(object sender, EventArgs e)
        {
            // This only closes the page if it was pushed with a modal push.
            Navigation.PopModalAsync();
        }
    }
}
