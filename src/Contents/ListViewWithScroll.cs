/*
 * A ListView that stripes ViewCell backgrounds through XFGloss. It also exposes header and refresh
 * events, which outside code raises through its public methods.
 */
using System;
using XFGloss;
using Xamarin.Forms;

namespace ObbeVan.Contents
{
    public class ListViewWithScroll : ListView
    {
        /// <summary>
        /// Uses RetainElement caching unless another strategy is passed in.
        /// </summary>
        public ListViewWithScroll() : base(ListViewCachingStrategy.RetainElement)
        {

        }

        public ListViewWithScroll(ListViewCachingStrategy strategy) : base(strategy)
        {

        }

        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);

            var cell = content as ViewCell;

            // Even rows get WhiteSmoke and odd rows get White: index 0 is WhiteSmoke, index 1 is
            // White.
            if (cell != null)
                CellGloss.SetBackgroundColor(cell, ((index % 2) == 0 ? Color.WhiteSmoke : Color.White));
        }

        public event EventHandler<bool> ShouldShowHeader;
        public event EventHandler RefreshStarted;
        public event EventHandler RefreshEnded;

        public void OnRefreshStarted()
        {
            RefreshStarted?.Invoke(this, EventArgs.Empty);
        }

        public void OnRefreshEnded()
        {
            RefreshEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True asks listeners to show the header and false asks them to hide it; with no
        /// subscriber, nothing happens.
        /// </summary>
        public void Scrolled(bool isShouldShowHeader)
        {
            ShouldShowHeader?.Invoke(this, isShouldShowHeader);
        }
    }
}
