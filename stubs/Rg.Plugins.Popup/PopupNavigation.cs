// Replacement for Rg.Plugins.Popup (not served here): the popup stack. A push runs the page's
// appearing hooks, a pop its disappearing hooks (the animation skipped when not wanted), in order; the stack can be read, and Pushed tells
// the platform which page to show.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        event EventHandler<PopupPage> Pushed;

        Task PushAsync(PopupPage page);

        Task PopAllAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private sealed class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

            public event EventHandler<PopupPage> Pushed;

            public async Task PushAsync(PopupPage page)
            {
                _stack.Add(page);
                Pushed?.Invoke(this, page);
                page.OnAppearingAnimationBegin();
                page.SendAppearing();
                await page.OnAppearingAnimationEndAsync();
            }

            public async Task PopAllAsync(bool animate = true)
            {
                // The top page goes first; a page pushed while this runs is popped as well.
                while (_stack.Count > 0)
                {
                    var page = _stack[_stack.Count - 1];
                    if (animate)
                        await page.OnDisappearingAnimationBeginAsync();
                    page.SendDisappearing();
                    _stack.Remove(page);
                }
            }
        }
    }
}
