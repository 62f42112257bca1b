/*
 * Builds the exchange page's whole view tree in code instead of XAML: a title view with two
 * tappable currency labels on either side of a reverse arrow, a refresh toolbar item, two hidden
 * currency pickers, a panel for two-step exchanges, and a rates list under a sortable header with
 * a floating button. Small static helpers give labels, pickers and tap areas the same fonts and
 * application-resource colors. InitializeComponent assigns every named field and hooks taps, row
 * selection and the row template to the page's own handlers. Everything else binds by path to the
 * inherited BindingContext, so the view model must expose IsDirectChange, DoubleChangeMessage,
 * Rate, OnDoubleChangeClicked and the three header sort commands.
 */
using System;
using ObbeVan.Contents;
using ObbeVan.Models;
using ObbeVan.Shared;
using ObbeVan.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    public partial class ExchangeCurrenciesPage : ContentPage
    {
        /// <summary>
        /// Every view field is assigned once in InitializeComponent, so each is null until that
        /// method has run.
        /// </summary>
        PickerLabel FromCyLabel;
        Image ReverseButton;
        PickerLabel ToCyLabel;
        ToolbarItem ToolbarUpdate;
        BindablePicker FromCy;
        BindablePicker ToCy;
        Grid HiddingHeader;
        Label ChangersLabel;
        BoxView ChangersSort;
        Label CurrencyLabel;
        BoxView CurrencySort;
        Label ReserveLabel;
        BoxView ReserveSort;
        ListViewWithScroll RatesListView;
        FloatingActionButtonView FloatingActionButtonAdd;

        /// <summary>
        /// ProvideValue is given a null service provider, so TranslateExtension must not rely on
        /// one.
        /// </summary>
        static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        static Color ResourceColor(string key)
        {
            // The cast throws if the key is missing or the resource is not a Color.
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Star widths share out the space left after Auto columns by weight: in the title grid, 45
        /// / Auto / 45 gives each currency label half of whatever the arrow image leaves.
        /// </summary>
        static ColumnDefinition StarColumn(double weight)
        {
            return new ColumnDefinition { Width = new GridLength(weight, GridUnitType.Star) };
        }

        /// <summary>
        /// Header labels are bold, white, 13-point and vertically centred, and only their column is
        /// set here; callers adjust margin and alignment on the returned label.
        /// </summary>
        static Label CreateHeaderLabel(string textKey, int column)
        {
            var label = new Label
            {
                Text = Translate(textKey),
                TextColor = ResourceColor("WhiteTextColor"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// A transparent BoxView fills the whole header cell and is added after that cell's label,
        /// so it sits on top and the full cell, not just the text, takes the sort tap.
        /// </summary>
        static BoxView CreateSortArea(string commandPath, int column)
        {
            var area = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(area, column);
            var tap = new TapGestureRecognizer();
            // The command is bound by path against the inherited BindingContext, so the view model
            // must expose a command with this name.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            area.GestureRecognizers.Add(tap);
            return area;
        }

        /// <summary>
        /// Both pickers come from this one method, so they share texts and style; they start hidden
        /// and are never shown by this layout code.
        /// </summary>
        static BindablePicker CreateCurrencyPicker()
        {
            var picker = new BindablePicker
            {
                Title = Translate("SelectCurr"),
                SearchPlaceholder = Translate("CurrSearchPlaceholder"),
                NothingFoundPlaceholder = Translate("CurrSearchNothing"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                TextColor = ResourceColor("MainGrayColor"),
                IsVisible = false,
                IsEnabled = true
            };
            // Both pickers show the Name property of each item.
            picker.SetValue(BindablePicker.DisplayPropertyProperty, "Name");
            return picker;
        }

        /// <summary>
        /// The tap recognizer calls the given handler, so each label needs its own handler for its
        /// side of the exchange.
        /// </summary>
        static PickerLabel CreateCurrencyLabel(int column, EventHandler onTapped)
        {
            var label = new PickerLabel
            {
                Text = Translate("SelectCurr"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                TextColor = ResourceColor("MainGrayColor")
            };
            Grid.SetColumn(label, column);
            var tap = new TapGestureRecognizer();
            tap.Tapped += onTapped;
            label.GestureRecognizers.Add(tap);
            return label;
        }

        /// <summary>
        /// The page is built in code, so every named field is assigned here, and RatesListView must
        /// exist before the constructor sets its RefreshCommand.
        /// </summary>
        void InitializeComponent()
        {
            var titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(titleGrid, 0);
            Grid.SetColumn(titleGrid, 0);
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(StarColumn(45));
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(StarColumn(45));

            FromCyLabel = CreateCurrencyLabel(0, FromCyLabel_OnClicked);
            titleGrid.Children.Add(FromCyLabel);

            ReverseButton = new Image
            {
                HeightRequest = 40,
                WidthRequest = 50,
                Source = "from_to_arrow.png",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(ReverseButton, 1);
            var reverseTap = new TapGestureRecognizer();
            reverseTap.Tapped += ReverseExchange_OnTapped;
            ReverseButton.GestureRecognizers.Add(reverseTap);
            titleGrid.Children.Add(ReverseButton);

            ToCyLabel = CreateCurrencyLabel(2, ToCyLabel_OnClicked);
            titleGrid.Children.Add(ToCyLabel);

            NavigationPage.SetTitleView(this, titleGrid);

            ToolbarUpdate = new ToolbarItem
            {
                Icon = "baseline_refresh_white.png",
                Order = ToolbarItemOrder.Primary
            };
            ToolbarItems.Add(ToolbarUpdate);

            var content = new StackLayout();

            FromCy = CreateCurrencyPicker();
            content.Children.Add(FromCy);

            ToCy = CreateCurrencyPicker();
            content.Children.Add(ToCy);

            var doubleChangeLayout = new StackLayout();
            var directChangeTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsDirectChange"),
                Value = "True"
            };
            directChangeTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            doubleChangeLayout.Triggers.Add(directChangeTrigger);

            var doubleChangeMessage = new Label
            {
                Margin = new Thickness(0, 40, 0, 10),
                FontSize = 15,
                TextColor = ResourceColor("MainGrayColor"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            doubleChangeMessage.SetBinding(Label.TextProperty, "DoubleChangeMessage");
            doubleChangeLayout.Children.Add(doubleChangeMessage);

            var doubleChangeButton = new Button
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = Translate("DoubleButton"),
                BackgroundColor = ResourceColor("MainGreenColor"),
                TextColor = ResourceColor("WhiteTextColor")
            };
            doubleChangeButton.SetBinding(Button.CommandProperty, "OnDoubleChangeClicked");
            doubleChangeLayout.Children.Add(doubleChangeButton);

            content.Children.Add(doubleChangeLayout);

            var ratesContainer = new HiddingHeaderListView();
            ratesContainer.SetBinding(VisualElement.IsVisibleProperty, "IsDirectChange");

            HiddingHeader = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                BackgroundColor = ResourceColor("MainGrayColor")
            };
            HiddingHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            HiddingHeader.ColumnDefinitions.Add(StarColumn(34));
            HiddingHeader.ColumnDefinitions.Add(StarColumn(25));
            HiddingHeader.ColumnDefinitions.Add(StarColumn(23));
            HiddingHeader.ColumnDefinitions.Add(StarColumn(18));

            ChangersLabel = CreateHeaderLabel("Changer", 0);
            ChangersLabel.Margin = new Thickness(10, 0, 0, 0);
            HiddingHeader.Children.Add(ChangersLabel);

            ChangersSort = CreateSortArea("OnChangersSortClicked", 0);
            HiddingHeader.Children.Add(ChangersSort);

            CurrencyLabel = CreateHeaderLabel("Rate", 1);
            CurrencyLabel.HorizontalOptions = LayoutOptions.Center;
            CurrencyLabel.HorizontalTextAlignment = TextAlignment.Center;
            CurrencyLabel.Margin = new Thickness(0, 10, 0, 10);
            HiddingHeader.Children.Add(CurrencyLabel);

            CurrencySort = CreateSortArea("OnCurrencySortClicked", 1);
            HiddingHeader.Children.Add(CurrencySort);

            ReserveLabel = CreateHeaderLabel("Reserve", 2);
            ReserveLabel.HorizontalTextAlignment = TextAlignment.Center;
            HiddingHeader.Children.Add(ReserveLabel);

            ReserveSort = CreateSortArea("OnReserveSortClicked", 2);
            HiddingHeader.Children.Add(ReserveSort);

            var feedbackLabel = CreateHeaderLabel("FeedbackInHeader", 3);
            feedbackLabel.LineBreakMode = LineBreakMode.TailTruncation;
            feedbackLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            feedbackLabel.HorizontalTextAlignment = TextAlignment.Center;
            HiddingHeader.Children.Add(feedbackLabel);

            ratesContainer.HiddingHeader = HiddingHeader;

            RatesListView = new ListViewWithScroll(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = ListViewSelectionMode.Single,
                SeparatorColor = ResourceColor("Primary"),
                IsPullToRefreshEnabled = true
            };
            RatesListView.SetBinding(ListView.ItemsSourceProperty, "Rate");
            RatesListView.ItemSelected += OnChangerSelected;
            RatesListView.ItemTemplate = new DataTemplate(LoadRateTemplate);

            ratesContainer.ListViewForHeader = RatesListView;

            FloatingActionButtonAdd = new FloatingActionButtonView { IsVisible = true };
            FloatingActionButtonAdd.SetValue(FloatingActionButtonView.ImageNameProperty, "sharp_star_border.png");
            FloatingActionButtonAdd.SetValue(FloatingActionButtonView.ColorNormalProperty, ResourceColor("MainGreenColor"));
            FloatingActionButtonAdd.SetValue(FloatingActionButtonView.ColorPressedProperty, ResourceColor("DarkMainGreenColor"));
            FloatingActionButtonAdd.SetValue(FloatingActionButtonView.ColorRippleProperty, Color.FromRgb(117, 206, 53));
            FloatingActionButtonAdd.SetValue(FloatingActionButtonView.HasShadowProperty, true);
            FloatingActionButtonAdd.SetValue(FloatingActionButtonView.SizeProperty, FloatingActionButtonSize.Normal);
            AbsoluteLayout.SetLayoutFlags(FloatingActionButtonAdd, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(FloatingActionButtonAdd, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            ratesContainer.FloatingButton = FloatingActionButtonAdd;

            content.Children.Add(ratesContainer);

            Content = content;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
