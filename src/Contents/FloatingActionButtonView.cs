/*
 * An ImageButton whose look follows bindable properties. ImageName sets the image source,
 * ColorNormal sets the background, and Size sets the width, height and corner radius together. The
 * Pressed and Released handlers switch the background between ColorPressed and ColorNormal. Show
 * and Hide scale the button between 1 and 0 over 150 ms and set IsVisible around the animation.
 */
using Xamarin.Forms;
using ObbeVan.Shared;

namespace ObbeVan.Contents
{
    /// <summary>
    /// A round button floating over a list: its image on its normal colour, the pressed colour
    /// while held. Show and Hide let it in and out of view.
    /// </summary>
    public class FloatingActionButtonView : ImageButton
    {
        /// <summary>
        /// The string becomes the Source through ImageSource's implicit conversion from a file
        /// name.
        /// </summary>
        public static readonly BindableProperty ImageNameProperty =
            BindableProperty.Create("ImageName", typeof(string), typeof(FloatingActionButtonView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((FloatingActionButtonView)bindable).Source = (string)newValue);

        /// <summary>
        /// The new colour is painted at once, even while the button is held, until the next
        /// Released sets it again.
        /// </summary>
        public static readonly BindableProperty ColorNormalProperty =
            BindableProperty.Create(nameof(ColorNormal), typeof(Color), typeof(FloatingActionButtonView), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((FloatingActionButtonView)bindable).BackgroundColor = (Color)newValue);

        public static readonly BindableProperty ColorPressedProperty =
            BindableProperty.Create(nameof(ColorPressed), typeof(Color), typeof(FloatingActionButtonView), Color.Default);

        public static readonly BindableProperty ColorRippleProperty =
            BindableProperty.Create("ColorRipple", typeof(Color), typeof(FloatingActionButtonView), Color.Default);

        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create("HasShadow", typeof(bool), typeof(FloatingActionButtonView), false);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(FloatingActionButtonSize), typeof(FloatingActionButtonView), FloatingActionButtonSize.Normal,
                propertyChanged: (bindable, oldValue, newValue) => ((FloatingActionButtonView)bindable).SetDiameter((FloatingActionButtonSize)newValue));

        public FloatingActionButtonView()
        {
            Margin = new Thickness(16);
            // The Size property's change handler does not run for its default value, Normal, so
            // the diameter is set here once. A later change to Size resizes the button through
            // that handler.
            SetDiameter(Size);
            // If ColorPressed was never set, a press paints Color.Default.
            Pressed += (sender, args) => BackgroundColor = ColorPressed;
            Released += (sender, args) => BackgroundColor = ColorNormal;
        }

        public Color ColorNormal
        {
            get => (Color)GetValue(ColorNormalProperty);
            set => SetValue(ColorNormalProperty, value);
        }

        public Color ColorPressed
        {
            get => (Color)GetValue(ColorPressedProperty);
            set => SetValue(ColorPressedProperty, value);
        }

        public FloatingActionButtonSize Size
        {
            get => (FloatingActionButtonSize)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        /// <summary>
        /// A hide interrupted by a show leaves the button in view.
        /// </summary>
        public async void Show(bool animate)
        {
            // IsVisible is set first so the growth from the current scale (0 after an animated
            // hide) can be seen.
            IsVisible = true;
            if (animate)
                await this.ScaleTo(1, 150);
            else
                Scale = 1;
        }

        public async void Hide(bool animate)
        {
            // ScaleTo returns true when its animation is cancelled, as a later ScaleTo on the same
            // button does; the hide then stops here. Without animation the button vanishes at once
            // and keeps its current scale.
            if (animate && await this.ScaleTo(0, 150))
                return;
            IsVisible = false;
        }

        private void SetDiameter(FloatingActionButtonSize size)
        {
            // Mini gives 40 and any other size gives 56. Half of that, 20 or 28, as the corner
            // radius makes the button a circle.
            var diameter = size == FloatingActionButtonSize.Mini ? 40 : 56;
            WidthRequest = diameter;
            HeightRequest = diameter;
            CornerRadius = diameter / 2;
        }
    }
}
