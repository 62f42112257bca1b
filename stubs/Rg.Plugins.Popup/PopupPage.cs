// Replacement for Rg.Plugins.Popup (not served here): a page shown above the app's pages by the
// popup stack in PopupNavigation, with the animation hooks that stack runs on push and pop.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public bool BackgroundInputTransparent { get; set; }

        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>Answers whether a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        protected internal virtual void OnAppearingAnimationBegin()
        {
        }

        protected internal virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        protected internal virtual Task OnDisappearingAnimationBeginAsync()
        {
            return Task.CompletedTask;
        }
    }
}
