/*
 * A header Grid sits over a scrolling list: it slides out of view when the list asks to hide it
 * and slides back when the list asks to show it. While the list refreshes, the header flips around
 * the X axis and is replaced by a "refreshing" banner. Children are built from the three bindable
 * properties on the first binding context change only, so those properties must be set before it.
 * The list's ShouldShowHeader event drives OnShouldShowHeader, and its RefreshStarted and
 * RefreshEnded events drive FlipHeader. Both use the header and _loadingStackLayout, and
 * OnShouldShowHeader also uses _isHeaderVisible.
 */
using System;
using Xamarin.Forms;

namespace ObbeVan.Contents
{
    internal class HiddingHeaderListView : AbsoluteLayout
    {
        /// <summary>
        /// Milliseconds for the slide out of view or back in.
        /// </summary>
        private const int HiddingSpeed = 70;
        /// <summary>
        /// Milliseconds for each half of a flip, so a full swap between header and banner takes 200
        /// ms.
        /// </summary>
        private const int FlippingSpeed = 100;

        public HiddingHeaderListView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // The header starts untranslated, so it is already shown and the flag must agree with
            // that.
            _isHeaderVisible = true;
        }

        public Grid HiddingHeader
        {
            get { return (Grid)GetValue(_hiddingHeader); }
            set { SetValue(_hiddingHeader, value); }
        }

        public ListViewWithScroll ListViewForHeader
        {
            get { return (ListViewWithScroll)GetValue(_listViewForHeader); }
            set { SetValue(_listViewForHeader, value); }
        }

        public FloatingActionButtonView FloatingButton
        {
            get { return (FloatingActionButtonView)GetValue(_floatingButton); }
            set { SetValue(_floatingButton, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The children are built at the first binding context change only.
            if (Children.Count > 0)
                return;

            // The list is added first so the header added after it is drawn above the list's top
            // rows.
            if (ListViewForHeader != null)
                Children.Add(CreateList());

            if (HiddingHeader != null)
            {
                Children.Add(CreateLoadingBunner());
                Children.Add(CreateHeader());
                if (FloatingButton != null)
                {
                    Children.Add(FloatingButton);
                }

                // The banner goes to the back of the stacking order, and the floating button goes
                // to the front so it stays above the header.
                LowerChild(_loadingStackLayout);
                RaiseChild(FloatingButton);
            }
        }

        private View CreateLoadingBunner()
        {
            // The banner starts turned -90 degrees around X, so it is edge-on, and hidden.
            // FlipHeader turns it to 0 when a refresh starts.
            _loadingStackLayout = new StackLayout
            {
                Children =
                {
                    new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition{ Height = GridLength.Star },
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                        },

                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,

                        Children =
                        {
                            new BoxView
                            {
                                // This height is read once, when the banner is built, unlike the
                                // banner's own height, which is bound below.
                                BackgroundColor  = (Color)Application.Current.Resources["DarkMainGreenColor"],
                                HeightRequest = HiddingHeader?.Height ?? 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            },
                            new Label
                            {
                                Text = ObbeVan.Resx.AppResources.Refreshing,
                                TextColor = (Color)Application.Current.Resources["WhiteTextColor"],
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(10),
                                FontSize = 13
                            }
                        }
                    }
                },
                RotationX = -90,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The banner takes this layout's width and the header's height, so it covers exactly
            // the area the header occupies.
            _loadingStackLayout.SetBinding(StackLayout.WidthRequestProperty, new Binding("Width") { Source = this });
            _loadingStackLayout.SetBinding(StackLayout.HeightRequestProperty, new Binding("Height") { Source = HiddingHeader });

            return _loadingStackLayout;
        }

        private View CreateHeader()
        {
            var result = new StackLayout
            {
                Children =
                {
                    HiddingHeader
                }
            };

            RaiseChild(result);
            return result;
        }

        private View CreateList()
        {
            StackLayout result = new StackLayout
            {
                Children =
                {
                    ListViewForHeader
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            // Hiding and flipping are wired only when a header exists, because both handlers act
            // on HiddingHeader.
            if (HiddingHeader != null)
            {
                ListViewForHeader.ShouldShowHeader += OnShouldShowHeader;
                // A placeholder of the header's size keeps the first rows from sitting under the
                // overlaid header; its height follows the header's, which is laid out later.
                var headerPlaceholder = new BoxView
                {
                    WidthRequest = HiddingHeader.Width
                };
                headerPlaceholder.SetBinding(BoxView.HeightRequestProperty, new Binding("Height") { Source = HiddingHeader });
                ListViewForHeader.Header = headerPlaceholder;

                // Each refresh swaps the header for the banner, and the header comes back when the
                // refresh ends.
                ListViewForHeader.RefreshStarted += (sender, args) => FlipHeader(true);
                ListViewForHeader.RefreshEnded += (sender, args) => FlipHeader(false);
            }

            // The list fills the whole layout, so the header lies over its top instead of pushing
            // it down.
            result.SetBinding(StackLayout.WidthRequestProperty, new Binding("Width") { Source = this });
            result.SetBinding(StackLayout.HeightRequestProperty, new Binding("Height") { Source = this });

            return result;
        }

        /// <summary>
        /// With true, the header turns to 90 degrees and is hidden, then the banner is shown and
        /// turns from -90 to 0. False runs the reverse. The second turn is not awaited, so the
        /// method returns as soon as that turn begins.
        /// </summary>
        private async void FlipHeader(bool isLoadingHeader)
        {
            if (isLoadingHeader)
            {
                await HiddingHeader.RotateXTo(90, FlippingSpeed, Easing.SinInOut);
                HiddingHeader.IsVisible = false;
                _loadingStackLayout.IsVisible = true;
                _loadingStackLayout.RotateXTo(0, FlippingSpeed, Easing.SinInOut);
            }
            else
            {
                await _loadingStackLayout.RotateXTo(-90, FlippingSpeed, Easing.SinInOut);
                _loadingStackLayout.IsVisible = false;
                HiddingHeader.IsVisible = true;
                HiddingHeader.RotateXTo(0, FlippingSpeed, Easing.SinInOut);
            }
        }

        /// <summary>
        /// In both branches, show ends up equal to value. When value repeats the last one it is
        /// read back from _lastShowValue; otherwise it is stored there first. _isHeaderVisible is
        /// changed before the await, so further events in the same direction during the slide start
        /// no second animation.
        /// </summary>
        private async void OnShouldShowHeader(object sender, bool value)
        {
            var hasValue = _lastShowValue.HasValue && _lastShowValue.Value == value;
            if (!hasValue)
            {
                _lastShowValue = value;
            }

            var show = hasValue ? _lastShowValue.Value : value;

            if (show && !_isHeaderVisible)
            {
                _isHeaderVisible = true;
                await HiddingHeader.TranslateTo(0, 0, HiddingSpeed);
            }
            else if (!show && _isHeaderVisible)
            {
                _isHeaderVisible = false;
                // Moving up by the header's full height puts it just out of view; for a height of
                // 56, it moves to y = -56.
                await HiddingHeader.TranslateTo(0, -HiddingHeader.Height, HiddingSpeed);
            }
        }

        /// <summary>
        /// No default value is given, so an unset property reads as null, which is the case
        /// OnBindingContextChanged checks for.
        /// </summary>
        private static BindableProperty _hiddingHeader =
          BindableProperty.Create("HiddingHeader", typeof(Grid), typeof(Grid));

        private static BindableProperty _listViewForHeader =
            BindableProperty.Create("ListViewForHeader", typeof(ListViewWithScroll), typeof(ListViewWithScroll));

        private static BindableProperty _floatingButton =
            BindableProperty.Create("FloatingButton", typeof(FloatingActionButtonView), typeof(FloatingActionButtonView));

        private bool _isHeaderVisible;
        /// <summary>
        /// Null until the first ShouldShowHeader event arrives.
        /// </summary>
        private bool? _lastShowValue;
        /// <summary>
        /// Created by CreateLoadingBunner and shown or hidden only by FlipHeader.
        /// </summary>
        private StackLayout _loadingStackLayout;
    }
}
