/*
 * A modal popup lets the user show the rate data already stored, download new data, or download
 * and also turn on the setting to always download new data. The back button and background taps
 * are ignored, so only its buttons or the close tap dismiss it. Each choice runs its view-model
 * call on the thread pool and then pops every open popup. Override hooks first hide the controls,
 * then slide and fade them in; on closing they fade out, the logo rises and the frame shrinks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using ObbeVan.ViewModels;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using static ObbeVan.Services.SavingAppProperties;
using ObbeVan.Resx;

namespace ObbeVan.Views
{
    public partial class DataLoadPage : PopupPage
    {
        public DataLoadPage()
        {
            InitializeComponent();

            // Background taps neither close the popup nor reach the page underneath it.
            CloseWhenBackgroundIsClicked = false;
            BackgroundInputTransparent = false;

            // When no date is stored, the label keeps its default text from the markup.
            var dataDate = GetDataDate();
            if (dataDate != null)
            {
                LoadDataText.Text = string.Format(AppResources.LoadDataText, "(GMT+3) " + dataDate);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the popup stays open.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();

            // A height of -1 lets the frame size to its content again, undoing the fixed height
            // that the hide animation leaves behind.
            FrameContainer.HeightRequest = -1;

            // These starting values are the reverse of the targets animated in
            // OnAppearingAnimationEndAsync; without animation the final values are set at once.
            if (IsAnimationEnabled)
            {
                DownloadDataButton.Scale = .3;
                DownloadDataButton.Opacity = 0;
                LoadDataButton.Scale = .3;
                LoadDataButton.Opacity = 0;
                AlwaysDownloadDataButton.Scale = .3;
                AlwaysDownloadDataButton.Opacity = 0;

                LoadDataText.TranslationX = -10;
                LoadDataText.Opacity = 0;
            }
            else
            {
                DownloadDataButton.Scale = 1;
                DownloadDataButton.Opacity = 1;
                LoadDataButton.Scale = 1;
                LoadDataButton.Opacity = 1;
                AlwaysDownloadDataButton.Scale = 1;
                AlwaysDownloadDataButton.Opacity = 1;

                LoadDataText.Opacity = 1;
                LoadDataText.TranslationX = 0;
            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled)
            {
                return;
            }

            // The text settles first, and only then do the three buttons grow in together.
            await Task.WhenAll(
                LoadDataText.TranslateTo(0, 0, 400, Easing.SpringOut),
                LoadDataText.FadeTo(1, 250));

            await Task.WhenAll(
                DownloadDataButton.ScaleTo(1, 250),
                DownloadDataButton.FadeTo(1, 250),
                LoadDataButton.ScaleTo(1, 250),
                LoadDataButton.FadeTo(1, 250),
                AlwaysDownloadDataButton.ScaleTo(1, 250),
                AlwaysDownloadDataButton.FadeTo(1, 250)
                );
            
        }

        protected override async Task OnDisappearingAnimationBeginAsync()
        {
            if (!IsAnimationEnabled)
            {
                return;
            }

            // Animate reports completion through a callback, so this task lets the method wait
            // until the frame has finished shrinking.
            var taskSource = new TaskCompletionSource<bool>();

            // The height is read before anything changes, because it is the start value of the
            // shrink.
            var currentHeight = FrameContainer.Height;

            await Task.WhenAll(
                LoadDataText.FadeTo(0, 250),
                LoadDataButton.FadeTo(0, 250),
                DownloadDataButton.FadeTo(0, 250),
                AlwaysDownloadDataButton.FadeTo(0, 250)
                );

            // The logo rises by the last button's height plus both margins, e.g. 50 + 10 + 5 moves
            // it up 65.
            await RatesLogoImage.TranslateTo(0, -(AlwaysDownloadDataButton.Height + AlwaysDownloadDataButton.Margin.Bottom + RatesLogoImage.Margin.Top), 100);

            // HeightRequest runs from the captured height down to 170 over 250 ms, then waits 300
            // ms more before completing the task.
            FrameContainer.Animate(
                "HideAnimation",
                d =>
                {
                    FrameContainer.HeightRequest = d;
                },
                currentHeight,
                170,
                length: 250,
                finished: async (d, b) =>
                {
                    await Task.Delay(300);

                    taskSource.TrySetResult(true);
                });

            await taskSource.Task;
        }

        private async void OnLoad(object sender, EventArgs e)
        {
            // DisplayRates runs off the UI thread, and the popups close only after it returns.
            await Task.Run(() =>
            {
                LoadImageViewModel.Instance.DisplayRates();
            });
            CloseAllPopup();
        }

        private async void OnDownload(object sender, EventArgs e)
        {
            await Task.Run(() =>
            {
                LoadImageViewModel.Instance.LoadImageButtonCommand.Execute(null);
            });
            CloseAllPopup();
        }

        private async void OnAlwaysDownloadNew(object sender, EventArgs e)
        {
            // The setting is turned on before the download starts.
            SettingsViewModel.Instance.IsAlwaysDownloadNewSelected = true;
            await Task.Run(() =>
            {
                LoadImageViewModel.Instance.LoadImageButtonCommand.Execute(null);
            });
            CloseAllPopup();
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        private async void CloseAllPopup()
        {
            // This pops every popup on the stack, animated, not just this page; callers cannot
            // await it.
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
