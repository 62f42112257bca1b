/*
 * Builds in code the list row for one exchange rate. The row is a four-column grid: a name label,
 * then give and receive values stacked around a thin line, then the reserve, then positive and
 * negative feedback counts stacked the same way. The stacked columns use a three-row layout in
 * which rows 0 and 2 hold labels and row 1 holds the line. All text is bound to properties of the
 * row's binding context. Text colors follow the "Primary" resource, except the feedback counts,
 * whose colors are bound per item.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    public partial class ExchangeCurrenciesPage : ContentPage
    {
        #region Templates

        /// <summary>
        /// Each call builds a new view tree, so no two cells share views.
        /// </summary>
        private static ViewCell LoadRateTemplate ()
        {
            Grid grid = new Grid ();
            // With only one row, its star weight has nothing to be compared against, so the row
            // takes the full cell height.
            grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (40, GridUnitType.Star) });
            // The column weights 34, 25, 23 and 18 add up to 100, so each acts as a percentage of
            // the width. On a 300-unit width, before spacing, the columns get 102, 75, 69 and 54.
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

            // The helper places this grid in column 1 of the outer grid, so no column needs to be
            // set here.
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
            // Replaces the helper's default margin so the reserve column gets vertical padding
            // like the name label, and long values are cut off instead of wrapping.
            reserveLabel.Margin = new Thickness (0, 10, 0, 10);
            reserveLabel.LineBreakMode = LineBreakMode.TailTruncation;
            Grid.SetColumn (reserveLabel, 2);
            grid.Children.Add (reserveLabel);

            Grid feedbackGrid = CreateSplitGrid (3);

            Label positiveLabel = CreateCenteredLabel ("FeedbackPositive");
            // Binding the color, rather than using the theme resource, lets each item choose its
            // own color.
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
        /// Zero spacing keeps the 1-unit middle row flush against both labels. The two star rows
        /// share the remaining height equally: a height of 41 splits into 20, 1 and 20.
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

        /// <summary>
        /// Sets no text color; each caller chooses one.
        /// </summary>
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

        /// <summary>
        /// The height of 1 matches the 1-unit middle row of the split grid. A span of 1 equals the
        /// default.
        /// </summary>
        private static BoxView CreateSeparator ()
        {
            BoxView separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource (VisualElement.BackgroundColorProperty, "Primary");
            Grid.SetRow (separator, 1);
            Grid.SetColumnSpan (separator, 1);
            return separator;
        }

        #endregion
    }
}
