using ObbeVan.Data.Models;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExchangeCurrenciesPage : ContentPage
    {
        #region Constants

        private const int STATUSBAR_HEIGHT_IN_PX = 60;

        #endregion

        #region Service fields

        /// <summary>
        /// Static, so the collected currencies outlive the page and are shared by every instance;
        /// they are filled only while either list is empty and are never cleared, so currencies
        /// added to the cache later do not appear until the process restarts.
        /// </summary>
        private static readonly List<ExchangeCurrency> giveCurrencies = new List<ExchangeCurrency>();
        private static readonly List<ExchangeCurrency> receiveCurrencies = new List<ExchangeCurrency>();

        #endregion

        #region Constructor

        public ExchangeCurrenciesPage ()
        {
            InitializeComponent ();
            Init ();
        }

        #endregion

        #region Logic

        private void Init ()
        {
            contentView.Margin = new Thickness (DeviceDisplay.MainDisplayInfo.Width * 0.05, DeviceDisplay.MainDisplayInfo.Height * 0.05,
                                                DeviceDisplay.MainDisplayInfo.Width * 0.05, DeviceDisplay.MainDisplayInfo.Height * 0.05 + STATUSBAR_HEIGHT_IN_PX);
            // Rebuilds only when one of the lists is empty; if a changer offers give currencies
            // but no receive ones, every page opening scans again, and the Contains checks keep
            // that from adding duplicates.
            if(giveCurrencies.Count == 0 || receiveCurrencies.Count == 0)
            {
                foreach (BindingContextChange context in App.ChangeController.AllData)
                {
                    // Only rates whose changer name appears in App.ChangeController.AllData count,
                    // so a cached rate from a changer that is not listed there adds no currency.
                    IEnumerable<ExchangeCurrency> giveCurs = App.Cache.RateItems.Where (rate => rate.ChangerName.Equals (context.ChangerName)).Select (rate => rate.Give);
                    IEnumerable<ExchangeCurrency> receiveCurs = App.Cache.RateItems.Where (rate => rate.ChangerName.Equals (context.ChangerName)).Select (rate => rate.Receive);

                    foreach (ExchangeCurrency cur in giveCurs)
                    {
                        // Contains uses ExchangeCurrency equality; unless that type overrides
                        // Equals, two separate instances of the same currency both stay in the
                        // list.
                        if (!giveCurrencies.Contains (cur))
                            giveCurrencies.Add (cur);
                    }

                    foreach (ExchangeCurrency cur in receiveCurs)
                    {
                        if (!receiveCurrencies.Contains (cur))
                            receiveCurrencies.Add (cur);
                    }
                }
            }

            // Each picker gets a fresh copy, so it never holds the shared static list itself.
            List<ExchangeCurrency> buffGCur = GetBackCurrency (giveCurrencies);
            List<ExchangeCurrency> buffRCur = GetBackCurrency (receiveCurrencies);

            pickerGive.ItemsSource = buffGCur;

            // Selects the first item only when nothing is selected and the list is not empty; with
            // an empty list the picker stays at index -1.
            if (pickerGive.SelectedIndex == -1 && buffGCur.Count > 0)
                pickerGive.SelectedItem = buffGCur[0];

            pickerReceive.ItemsSource = buffRCur;

            if (pickerReceive.SelectedIndex == -1 && buffRCur.Count > 0)
                pickerReceive.SelectedItem = buffRCur[0];

            // ItemsSource was just set to a list that is never null, so this branch does not run
            // after the assignment above.
            if (pickerReceive.ItemsSource == null)
                pickerReceive.ItemsSource = new List<ExchangeCurrency> ();
        }

        /// <summary>
        /// Returns a new list holding the first occurrence of each item in its original order,
        /// using the same equality as Contains.
        /// </summary>
        private List<ExchangeCurrency> GetBackCurrency (List<ExchangeCurrency> files)
        {
            List<ExchangeCurrency> buff = new List<ExchangeCurrency> ();

            foreach (ExchangeCurrency item in files)
            {
                if (!buff.Contains (item))
                    buff.Add (item);
            }
            return buff;
        }

        #endregion

        #region Templates

        /// <summary>
        /// Builds one row with four star-width columns in the ratio 34:25:23:18; on a 100-unit row
        /// that gives the changer name 34, the two amounts 25, the reserve 23 and the reviews 18.
        /// </summary>
        private static ViewCell CreateRateCell ()
        {
            Grid grid = new Grid ();
            grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (40, GridUnitType.Star) });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (34, GridUnitType.Star) });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (25, GridUnitType.Star) });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (23, GridUnitType.Star) });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (18, GridUnitType.Star) });

            Label changerLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness (10, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13
            };
            changerLabel.SetBinding (Label.TextProperty, "ChangerName");
            changerLabel.SetDynamicResource (Label.TextColorProperty, "Primary");
            Grid.SetColumn (changerLabel, 0);
            grid.Children.Add (changerLabel);

            // Column 1 holds the give amount above the receive amount, split by a 1-unit rule in
            // the middle row.
            Grid currencyGrid = CreateSplitGrid (1);

            Label giveLabel = CreateCenteredLabel ("CurrencyGiveValueToString");
            giveLabel.SetDynamicResource (Label.TextColorProperty, "Primary");
            Grid.SetRow (giveLabel, 0);
            currencyGrid.Children.Add (giveLabel);

            currencyGrid.Children.Add (CreateSeparator ());

            Label receiveLabel = CreateCenteredLabel ("CurrencyReceiveValueToString");
            receiveLabel.SetDynamicResource (Label.TextColorProperty, "Primary");
            Grid.SetRow (receiveLabel, 2);
            currencyGrid.Children.Add (receiveLabel);

            grid.Children.Add (currencyGrid);

            Label reserveLabel = CreateCenteredLabel ("Reserve");
            reserveLabel.Margin = new Thickness (0, 10, 0, 10);
            reserveLabel.LineBreakMode = LineBreakMode.TailTruncation;
            Grid.SetColumn (reserveLabel, 2);
            grid.Children.Add (reserveLabel);

            // Column 3 holds the positive count above the negative count; their colours are bound
            // per item, not taken from the Primary resource.
            Grid feedbackGrid = CreateSplitGrid (3);

            Label positiveLabel = CreateCenteredLabel ("FeedbackPositive");
            positiveLabel.SetBinding (Label.TextColorProperty, "PositiveFeedbackCountColor");
            positiveLabel.FontAttributes = FontAttributes.Bold;
            Grid.SetRow (positiveLabel, 0);
            feedbackGrid.Children.Add (positiveLabel);

            Label negativeLabel = CreateCenteredLabel ("FeedbackNegative");
            negativeLabel.SetBinding (Label.TextColorProperty, "NegativeFeedbackCountColor");
            negativeLabel.FontAttributes = FontAttributes.Bold;
            Grid.SetRow (negativeLabel, 2);
            feedbackGrid.Children.Add (negativeLabel);

            feedbackGrid.Children.Add (CreateSeparator ());

            grid.Children.Add (feedbackGrid);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Builds three rows, star, 1 unit, star, so row 1 is only wide enough for a separator and
        /// rows 0 and 2 share the remaining height equally.
        /// </summary>
        private static Grid CreateSplitGrid (int column)
        {
            Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Grid.SetColumn (grid, column);
            grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });
            grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }

        private static Label CreateCenteredLabel (string path)
        {
            Label label = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 13
            };
            label.SetBinding (Label.TextProperty, path);
            return label;
        }

        private static BoxView CreateSeparator ()
        {
            BoxView separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
            // Row 1 is the 1-unit row of CreateSplitGrid, so a separator placed in any other grid
            // lands wherever that grid's row 1 happens to be.
            Grid.SetRow (separator, 1);
            Grid.SetColumnSpan (separator, 1);
            return separator;
        }

        #endregion
    }
}
