/*
 * Drives the running app through its pages' own controls and checks the results in the singleton
 * view model, in the saved app properties and in the text log that the shared fixture collects.
 * Each read or write of a page, control or view model goes through OnMain, and WaitUntil polls
 * until a condition holds. A test notes the log's length before an action and then reads only the
 * text written after that mark. Restart and RestartPastPopup rebuild the main page within the same
 * process. Tests that change data, settings or services put them back in a finally block, because
 * the next test starts from the same app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObbeVan.Contents;
using ObbeVan.Models;
using ObbeVan.Services;
using ObbeVan.ViewModels;
using ObbeVan.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static ObbeVan.Tests.AppFixture;

namespace ObbeVan.Tests
{
    /// <summary>
    /// One test a job, acting through the pages' own controls as a user would.
    /// </summary>
    [Collection("App")]
    public class JobTests
    {
        /// <summary>
        /// One fixture instance serves the whole "App" collection. The app, its data and its
        /// settings therefore carry over from test to test.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit passes in the collection's shared fixture.
        /// </summary>
        public JobTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// The same instance backs the currency page, so the tests read offers, the chosen pair and
        /// download flags from it.
        /// </summary>
        private static LoadImageViewModel ViewModel => LoadImageViewModel.Instance;

        /// <summary>
        /// A tab wrapped in a NavigationPage yields its root page, so callers can cast to the
        /// concrete page type. Any other child is returned as it is. The tab is read fresh on each
        /// call, so after a restart this returns the new page.
        /// </summary>
        private Page Tab(int index)
        {
            return OnMain(() => _app.MainPage.Children[index] is NavigationPage navigation ? navigation.RootPage : _app.MainPage.Children[index]);
        }

        /// <summary>
        /// Throws InvalidCastException if the first tab is not the currencies page.
        /// </summary>
        private ExchangeCurrenciesPage CurrenciesPage => (ExchangeCurrenciesPage)Tab(0);

        /// <summary>
        /// Takes a snapshot of the changer names in the displayed rate order. Callers compare it
        /// with SequenceEqual or Assert.Equal, so the order matters.
        /// </summary>
        private static List<string> Offers => OnMain(() => ViewModel.RatesList.Select(rate => rate.ChangerName).ToList());

        /// <summary>
        /// Collects the text of every Label under the element. A label without text adds a null
        /// entry.
        /// </summary>
        private static List<string> Texts(Element element)
        {
            return OnMain(() => Descendants(element).OfType<Label>().Select(label => label.Text).ToList());
        }

        /// <summary>
        /// Picks the pair in the two pickers, one after the other as a user does, and waits for its
        /// offers. Each pick loads offers on a worker thread, so the offers must stay put a while.
        /// </summary>
        private void SelectPair(string from, string to, params string[] offers)
        {
            // Fetches the page's pickers by name. The same objects are still valid after the index
            // changes below.
            var fromCy = Field<BindablePicker>(CurrenciesPage, "FromCy");
            var toCy = Field<BindablePicker>(CurrenciesPage, "ToCy");
            // A page made at a restart in this process finds the pair already chosen; the picks
            // below are then changes as on a fresh start.
            OnMain(() => fromCy.SelectedIndex = fromCy.Items.IndexOf(from) == fromCy.SelectedIndex ? -1 : fromCy.SelectedIndex);
            // The line above sets the index to -1 when the wanted currency is already shown. For
            // example, if from sits at index 0 and is selected, the index goes to -1 and then back
            // to 0 here. This assignment is therefore always a real change that starts a load.
            OnMain(() => fromCy.SelectedIndex = fromCy.Items.IndexOf(from));
            // Gives the load started by the first pick time to run before the second pick starts
            // its own.
            System.Threading.Thread.Sleep(200);
            OnMain(() => toCy.SelectedIndex = toCy.Items.IndexOf(to));
            // With no offers passed, this waits for an empty list.
            WaitForOffers(offers);
            // Confirms that the view model, and not only the list, ended on the requested pair.
            Assert.Equal(new[] { from, to }, OnMain(() => new[] { ViewModel.FromCySelectedItem.Name, ViewModel.ToCySelectedItem.Name }));
        }

        private static void WaitForOffers(params string[] offers)
        {
            // The list can match briefly and then be replaced by a later load. The second wait
            // after the pause makes such a replacement hold the test until the list matches again.
            WaitUntil(() => Offers.SequenceEqual(offers));
            System.Threading.Thread.Sleep(200);
            WaitUntil(() => Offers.SequenceEqual(offers));
        }

        /// <summary>Clicks the page's close toolbar item and waits for the modal page to go.</summary>
        private static void CloseModal(Page page)
        {
            // The close item is taken to be the page's first toolbar item.
            Activate(OnMain(() => page.ToolbarItems[0]));
            // ModalPage turns null once no modal page is open.
            WaitUntil(() => ModalPage == null);
        }

        private string OpenedBy(Action action)
        {
            // Only output written after this mark counts, so a link opened by an earlier test
            // cannot match.
            var mark = _app.Output.Length;
            action();
            var output = _app.WaitForOutput(mark, "open: ");
            return output.Substring(output.IndexOf("open: ") + 6).Split('\n')[0];
        }

        [Fact]
        public void Start_BuildsFourTabsOpensAboutFirstAndAsksConsentOnlyOnce()
        {
            var titles = OnMain(() => _app.MainPage.Children.Select(page => page.Title).ToList());
            // The second title stays the same in the Russian interface too, as the settings test
            // shows.
            Assert.Equal(new[] { "Currencies", "Открыть все обменники", "Settings", "About the app" }, titles);
            Assert.IsType<AboutPage>(OnMain(() => _app.MainPage.CurrentPage));
            // StartOutput holds the log of the first start only.
            Assert.Contains("ad: initialized, consent False", _app.StartOutput);
            Assert.Contains("consent: asked; inside the EEA, agreed", _app.StartOutput);
            Assert.True(OnMain(SavingAppProperties.GetIsConsentAsked));

            var mark = _app.Output.Length;
            // A restart reads the saved consent answer. The log after the mark shows the ad set up
            // with consent True and no second question.
            _app.RestartPastPopup();
            WaitUntil(() => Popup == null);
            var output = _app.Output.Substring(mark);
            Assert.DoesNotContain("consent: asked", output);
            Assert.Contains("ad: consent True", output);
        }

        [Fact]
        public void StartupLoad_DownloadsWithoutDataAndOffersStoredDataOnTheNextStart()
        {
            // The first start had no stored data, so it downloaded without showing the data popup.
            Assert.DoesNotContain("popup:", _app.StartOutput);
            // This is the date that came with the first download.
            Assert.Equal("14.12.2026 10:00:00", OnMain(SavingAppProperties.GetDataDate));

            // Restart, unlike RestartPastPopup, leaves the data popup open for this test.
            _app.Restart();
            WaitUntil(() => Popup is DataLoadPage);
            var popup = Popup;
            Assert.Equal("You are using data from (GMT+3) 14.12.2026 10:00:00.\nYou can update it in the settings.",
                OnMain(() => popup.FindByName<Label>("LoadDataText").Text));
            // Clearing the list means the wait below can only pass once the popup's load has
            // filled it again.
            OnMain(() => ViewModel.RatesList = new List<RatesForDisplaying>());
            Click(OnMain(() => popup.FindByName<Button>("LoadDataButton")));
            WaitUntil(() => Popup == null && ViewModel.RatesList.Count > 0);
        }

        [Fact]
        public void Download_RefillsTheListsAndAlertsOnBadAnswersAndFailures()
        {
            try
            {
                // The package served to the app adds one changer and one rate row to the base data
                // and carries a new update time.
                _app.Package = BuildPackage(Currencies, Changers + "4;QuickChange;q;20;1200000\n", Rates + "4;1;4;1;3520;120000;1.300\n", "last_update=15.12.2026 11:30:00\n");
                Activate(Field<ToolbarItem>(CurrenciesPage, "ToolbarUpdate"));
                // Waiting also for the download flag to drop ensures the saved date below has been
                // written.
                WaitUntil(() => ViewModel.ChangersListAfterSearch.Any(changer => changer.Name == "QuickChange") && !ViewModel.IsZipPackageDownloading);
                Assert.Equal("15.12.2026 11:30:00", OnMain(SavingAppProperties.GetDataDate));

                var list = Field<ListViewWithScroll>(CurrenciesPage, "RatesListView");
                // The API link points at a path the fixture's server does not have, which leads to
                // the "Invalid Url" alert.
                Environment.SetEnvironmentVariable("OBBEVAN_API_LINK", $"http://127.0.0.1:{_app.Port}/missing.zip");
                var mark = _app.Output.Length;
                OnMain(() => list.RefreshCommand.Execute(null));
                _app.WaitForOutput(mark, "alert: An error occurred.: Invalid Url [ОК]");

                // Nothing listens on a free port, so the connection fails and the app shows the
                // connection alert instead.
                Environment.SetEnvironmentVariable("OBBEVAN_API_LINK", $"http://127.0.0.1:{FreePort()}/info.zip");
                mark = _app.Output.Length;
                OnMain(() => list.RefreshCommand.Execute(null));
                _app.WaitForOutput(mark, "alert: An error occurred.: Check your internet connection [ОК]");
                // After a failure, the download flag and the toolbar button must be reset, or
                // later downloads would be blocked.
                WaitUntil(() => !ViewModel.IsZipPackageDownloading && ViewModel.ToolbarUpdateButtonEnabled);
            }
            finally
            {
                // Puts the original data back even when an assertion above fails, so later tests
                // see the three usual offers.
                _app.RestoreData();
            }
        }

        [Fact]
        public void CurrencyPair_ShowsSortedOffersIsKeptReversesAndOffersTheTwoStepLink()
        {
            // The offers are listed in the order the list shows them.
            SelectPair("Dollar USD", "Bitcoin BTC", "Обменник Север", "FastSwap", "CoinPort");
            Assert.Equal("Dollar USD", OnMain(() => Field<PickerLabel>(CurrenciesPage, "FromCyLabel").Text));

            // Reversing the pair also swaps the labels. The reversed pair has only two offers.
            Tap(Field<Image>(CurrenciesPage, "ReverseButton"));
            WaitForOffers("FastSwap", "CoinPort");
            Assert.Equal("Bitcoin BTC", OnMain(() => ViewModel.FromCySelectedItem.Name));
            Assert.Equal("Dollar USD", OnMain(() => Field<PickerLabel>(CurrenciesPage, "ToCyLabel").Text));

            // This pair has no direct offers, so SelectPair waits for an empty list.
            SelectPair("Dollar USD", "Ethereum ETH");
            var content = OnMain(() => ((StackLayout)CurrenciesPage.Content).Children);
            // The third child of the page's content is the two-step block. The fourth must be
            // hidden while the two-step block is shown.
            var twoStep = (StackLayout)content[2];
            WaitUntil(() => twoStep.IsVisible && !content[3].IsVisible);
            Assert.Contains("Dollar USD", OnMain(() => ((Label)twoStep.Children[0]).Text));
            // The link's from and to values match the FromCurrencySelected and ToCurrencySelected
            // values that the restart below finds saved.
            Assert.Equal("https://www.obbevan.com/index.php/?mt=twostep&from=1&to=4", OpenedBy(() => Click((Button)twoStep.Children[1])));

            _app.RestartPastPopup();
            // The page made at the start shows the two-step offer for the kept pair too.
            Assert.True(OnMain(() => ((StackLayout)CurrenciesPage.Content).Children[2].IsVisible));
            // The stored values are compared by Equals, so they must be boxed ints and not, for
            // example, longs or strings.
            Assert.Equal(new object[] { 1, 4 }, OnMain(() => new[] { Application.Current.Properties["FromCurrencySelected"], Application.Current.Properties["ToCurrencySelected"] }));
            // Leaves the page on a pair that has offers.
            SelectPair("Dollar USD", "Bitcoin BTC", "Обменник Север", "FastSwap", "CoinPort");
        }

        [Fact]
        public void SortOffers_ByEachHeaderShowsTheArrowOfTheOrder()
        {
            SelectPair("Dollar USD", "Bitcoin BTC", "Обменник Север", "FastSwap", "CoinPort");
            var page = CurrenciesPage;

            // The first tap on the rate header sorts ascending and puts CoinPort first.
            Tap(Field<BoxView>(page, "CurrencySort"));
            WaitUntil(() => Field<Label>(page, "CurrencyLabel").Text == "Rate ▲" && ViewModel.RatesList[0].ChangerName == "CoinPort");
            Assert.Equal(new[] { "CoinPort", "FastSwap", "Обменник Север" }, Offers);

            Tap(Field<BoxView>(page, "ChangersSort"));
            // Sorting by another header takes the arrow off the rate header.
            WaitUntil(() => Field<Label>(page, "ChangersLabel").Text == "Exchanger ▲" && Field<Label>(page, "CurrencyLabel").Text == "Rate");
            Assert.Equal(new[] { "CoinPort", "FastSwap", "Обменник Север" }, Offers);

            Tap(Field<BoxView>(page, "ReserveSort"));
            WaitUntil(() => Field<Label>(page, "ReserveLabel").Text == "Reserve ▼" && ViewModel.RatesList[0].ChangerName == "CoinPort");
            Assert.Equal(new[] { "CoinPort", "FastSwap", "Обменник Север" }, Offers);

            Tap(Field<BoxView>(page, "CurrencySort"));
            // A second tap on the same header flips the order, so Обменник Север comes first.
            WaitUntil(() => Field<Label>(page, "CurrencyLabel").Text == "Rate ▼" && ViewModel.RatesList[0].ChangerName == "Обменник Север");
        }

        [Fact]
        public void OfferDetail_OpensWithItsAmountsAndLinksThenAnAd()
        {
            SelectPair("Dollar USD", "Bitcoin BTC", "Обменник Север", "FastSwap", "CoinPort");
            var mark = _app.Output.Length;
            var list = Field<ListViewWithScroll>(CurrenciesPage, "RatesListView");
            // Setting SelectedItem acts as a tap on that row.
            OnMain(() => list.SelectedItem = ViewModel.RatesList.First(rate => rate.ChangerName == "FastSwap"));
            _app.WaitForOutput(mark, "ad: interstitial shown");
            Assert.Contains("modal page: ChangerRateDetailPage FastSwap", _app.Output.Substring(mark));
            // The page clears the selection after opening the detail. The same row can then be
            // chosen again, since selecting an already selected item raises no new selection
            // event.
            Assert.Null(OnMain(() => list.SelectedItem));

            // The detail page is the root of the modal NavigationPage.
            var detail = OnMain(() => ((NavigationPage)ModalPage).RootPage);
            var texts = Texts(detail);
            Assert.Contains("120", texts);
            Assert.Contains("98,000 Dollar USD", texts);
            Assert.Contains("1 Bitcoin BTC", texts);
            Assert.Contains("13 (Bitcoin BTC)", texts);
            // Each link button writes its own "open: " line, which OpenedBy reads back.
            Assert.Equal("https://www.obbevan.ru/click.php?id=1&from=1&to=3", OpenedBy(() => Click(OnMain(() => detail.FindByName<Button>("GoToChangerButton")))));
            Assert.Equal("https://www.obbevan.ru/info.php?id=1", OpenedBy(() => Click(OnMain(() => detail.FindByName<Button>("MoreDetailsButton")))));
            // The English pages are wanted here, but cannot be reached from this machine.
            var english = OnMain(() => detail.FindByName<Button>("GoToChangerEngButton"));
            // The English button is shown but stays disabled until the availability check reports
            // true.
            Assert.True(OnMain(() => english.IsVisible));
            Assert.False(OnMain(() => english.IsEnabled));
            // The check's answer may come after the page has bound its buttons.
            OnMain(() => ((ChangerRateDetailViewModel)detail.BindingContext).IsEnglishVersionAvailable = true);
            Assert.True(OnMain(() => english.IsEnabled));
            CloseModal(detail);
        }

        [Fact]
        public void SavedDirections_AreSavedChosenDeletedAndKept()
        {
            SelectPair("Dollar USD", "Bitcoin BTC", "Обменник Север", "FastSwap", "CoinPort");
            Click(Field<FloatingActionButtonView>(CurrenciesPage, "FloatingActionButtonAdd"));
            WaitUntil(() => ModalPage != null);
            var saved = (SavedDirectionsPage)OnMain(() => ((NavigationPage)ModalPage).RootPage);
            // Single fails unless the page has exactly one such button, which here is the save
            // button.
            var save = OnMain(() => Descendants(saved).OfType<NoCapsButton>().Single());
            Assert.Equal("Save this direction: Dollar USD ► Bitcoin BTC", OnMain(() => save.Text));
            Click(save);
            // Once the pair is saved, the save button is hidden for that same pair.
            Assert.False(OnMain(() => save.IsVisible));
            CloseModal(saved);

            SelectPair("Dollar USD", "Euro EUR", "Обменник Север");
            Click(Field<FloatingActionButtonView>(CurrenciesPage, "FloatingActionButtonAdd"));
            WaitUntil(() => ModalPage != null);
            saved = (SavedDirectionsPage)OnMain(() => ((NavigationPage)ModalPage).RootPage);
            var list = OnMain(() => saved.FindByName<ListView>("SavedDirectionsListView"));
            // Only the first pair is listed, because the second pair was never saved.
            Assert.Equal(new[] { "Dollar USD ► Bitcoin BTC" }, OnMain(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.SelectMany(cell => Texts(cell)).ToList()));
            // A tap on the first row closes the modal page and selects its saved pair.
            OnMain(() => list.NotifyRowTapped(0, null));
            WaitUntil(() => ModalPage == null);
            WaitForOffers("Обменник Север", "FastSwap", "CoinPort");
            Assert.Equal("Bitcoin BTC", OnMain(() => ViewModel.ToCySelectedItem.Name));

            _app.RestartPastPopup();
            // The saved direction survives the restart because it is kept in the app properties.
            Assert.Equal("Dollar USD ► Bitcoin BTC", OnMain(() => SavingAppProperties.GetSavedDirections().Single().DirectionToString));

            Click(Field<FloatingActionButtonView>(CurrenciesPage, "FloatingActionButtonAdd"));
            WaitUntil(() => ModalPage != null);
            saved = (SavedDirectionsPage)OnMain(() => ((NavigationPage)ModalPage).RootPage);
            list = OnMain(() => saved.FindByName<ListView>("SavedDirectionsListView"));
            // The row's first context action deletes the direction.
            Activate(OnMain(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems[0].ContextActions[0]));
            Assert.Empty(OnMain(SavingAppProperties.GetSavedDirections));
            Assert.Contains("No directions have been saved yet", Texts(saved));
            CloseModal(saved);
        }

        [Fact]
        public void AllExchangers_ListSearchAndSort()
        {
            var page = Tab(1);
            var list = OnMain(() => page.FindByName<ListViewWithScroll>("ChangersListView"));
            // Reads the names from the list's current ItemsSource, so each call sees the latest
            // search or sort.
            List<string> Shown() => OnMain(() => ((IEnumerable<ChangerForDisplaying>)list.ItemsSource).Select(changer => changer.Name).ToList());
            Assert.Equal(new[] { "FastSwap", "Обменник Север", "CoinPort" }, Shown());

            var search = OnMain(() => page.FindByName<SearchBar>("ChangersSearchBar"));
            // Lowercase "Север" matches the uppercase query, so the search ignores case.
            OnMain(() => search.Text = "СЕВ");
            WaitUntil(() => Shown().Count == 1);
            Assert.Equal(new[] { "Обменник Север" }, Shown());
            OnMain(() => search.Text = "");
            WaitUntil(() => Shown().Count == 3);

            Tap(OnMain(() => page.FindByName<BoxView>("ChangerSort")));
            // The sort order is set by header taps and does not follow the order shown before.
            WaitUntil(() => page.FindByName<Label>("ChangerLabel").Text == "Exchanger ▲" && Shown()[0] == "CoinPort");
            Assert.Equal(new[] { "CoinPort", "FastSwap", "Обменник Север" }, Shown());
            Tap(OnMain(() => page.FindByName<BoxView>("ReservesSort")));
            WaitUntil(() => page.FindByName<Label>("ReservesLabel").Text == "More reserves ▼" && Shown()[0] == "FastSwap");
            Assert.Equal(new[] { "FastSwap", "Обменник Север", "CoinPort" }, Shown());
            Tap(OnMain(() => page.FindByName<BoxView>("BlSort")));
            // Sorting by BL removes the exchanger arrow and leaves the order as it was.
            WaitUntil(() => page.FindByName<Label>("BlLabel").Text == "BL ▼" && page.FindByName<Label>("ChangerLabel").Text == "Exchanger");
            Assert.Equal(new[] { "FastSwap", "Обменник Север", "CoinPort" }, Shown());

            // The header's placeholder above the rows follows the header once it is laid out, and
            // a further binding context builds nothing again.
            var header = OnMain(() => (Grid)page.FindByName<Label>("ChangerLabel").Parent);
            // Laying the header out at height 40 sets the placeholder above the rows to the same
            // height.
            OnMain(() => header.Layout(new Rectangle(0, 0, 400, 40)));
            Assert.Equal(40, OnMain(() => ((BoxView)list.Header).HeightRequest));
            var container = OnMain(() =>
            {
                var fresh = new AllChangersPage();
                // Assigning the binding context again must not add a second set of children, which
                // the count of 3 below confirms.
                fresh.BindingContext = null;
                return (AbsoluteLayout)fresh.Content;
            });
            Assert.Equal(3, OnMain(() => container.Children.Count));
        }

        [Fact]
        public void ExchangerDetail_OpensWithItsLinksThenAnAd()
        {
            var page = Tab(1);
            var list = OnMain(() => page.FindByName<ListViewWithScroll>("ChangersListView"));
            var mark = _app.Output.Length;
            // Changer 2 is Обменник Север.
            OnMain(() => list.SelectedItem = ViewModel.ChangersListAfterSearch.First(changer => changer.Id == 2));
            _app.WaitForOutput(mark, "ad: interstitial shown");
            Assert.Contains("modal page: ChangerDetailPage Обменник Север", _app.Output.Substring(mark));

            var detail = OnMain(() => ((NavigationPage)ModalPage).RootPage);
            var texts = Texts(detail);
            Assert.Contains("$ 80,000", texts);
            Assert.Contains("45", texts);
            Assert.Equal("https://www.obbevan.ru/click.php?id=2", OpenedBy(() => Click(OnMain(() => detail.FindByName<Button>("GoToChangerButton")))));
            Assert.Equal("https://www.obbevan.ru/info.php?id=2", OpenedBy(() => Click(OnMain(() => detail.FindByName<Button>("MoreDetailsButton")))));
            var english = OnMain(() => detail.FindByName<Button>("MoreDetailsEngButton"));
            // The flag is set on the view model, as in the offer detail test.
            OnMain(() => ((ChangerDetailViewModel)detail.BindingContext).IsEnglishVersionAvailable = true);
            Assert.True(OnMain(() => english.IsEnabled));
            CloseModal(detail);
        }

        [Fact]
        public void Settings_AreKeptAndTheLanguageAppliesAtTheNextStart()
        {
            var page = (SettingsPage)Tab(2);
            var table = OnMain(() => page.FindByName<TableView>("SettingsTable"));
            // Selects a row through the table's model the same way a tap does. Section and row are
            // zero-based.
            void TapRow(int section, int row) => OnMain(() => ((ITableViewController)table).Model.RowSelected(section, row));

            // Each tap toggles the setting, so the second tap restores it.
            TapRow(0, 0);
            Assert.True(OnMain(SavingAppProperties.GetIsAlwaysDownloadNew));
            TapRow(0, 0);
            Assert.False(OnMain(SavingAppProperties.GetIsAlwaysDownloadNew));

            // The fourth row of the first section opens the store link.
            Assert.Equal("https://play.google.com/store/apps/developer?id=Sample+Studio", OpenedBy(() => TapRow(0, 3)));

            Assert.True(OnMain(() => table.Root.Contains(page.FindByName<TableSection>("ConsentTableSection"))));
            var mark = _app.Output.Length;
            // Turning consent off also updates the ad setting. The second tap turns consent back
            // on for later tests.
            TapRow(1, 0);
            Assert.False(OnMain(SavingAppProperties.GetIsConsentProvided));
            Assert.Contains("ad: consent False", _app.Output.Substring(mark));
            TapRow(1, 0);

            var subscriber = new object();
            // Answers every action sheet with "Русский", as if the user had picked it. The empty
            // title shows up in the log as ": :".
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (sender, sheet) => sheet.SetResult("Русский"));
            try
            {
                mark = _app.Output.Length;
                TapRow(0, 1);
                WaitUntil(() => page.FindByName<Label>("LanguageLabel").Text == "Русский");
                Assert.Contains("action sheet: : English | Русский [Cancel]", _app.Output.Substring(mark));
                Assert.Equal("Русский", OnMain(SavingAppProperties.GetLanguageSelected));
                // The tab titles keep their language until the next start.
                Assert.Equal("Currencies", OnMain(() => _app.MainPage.Children[0].Title));

                _app.RestartPastPopup();
                Assert.Equal(new[] { "Валюты", "Открыть все обменники", "Настройки", "О приложении" },
                    OnMain(() => _app.MainPage.Children.Select(tab => tab.Title).ToList()));
            }
            finally
            {
                // Removes the automatic answer so later action sheets are not answered for other
                // tests.
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
                // Returns the language to Auto and restarts, so later tests see English titles
                // again.
                OnMain(() => SettingsViewModel.Instance.LanguageSelected = "Auto");
                _app.RestartPastPopup();
            }
        }

        [Fact]
        public void About_ShowsTheVersionAndOpensTheSiteAndThePrivacyPolicy()
        {
            var page = Tab(3);
            // The version appears only inside formatted spans, so the spans are collected and not
            // the labels' plain text.
            var spans = OnMain(() => Descendants(page).OfType<Label>().Where(label => label.FormattedText != null).SelectMany(label => label.FormattedText.Spans).Select(span => span.Text).ToList());
            Assert.Contains(Xamarin.Essentials.AppInfo.VersionString, spans);
            var buttons = OnMain(() => Descendants(page).OfType<Button>().ToList());
            // The first button opens the site and the second opens the privacy policy.
            Assert.Equal("https://www.obbevan.com/", OpenedBy(() => Click(buttons[0])));
            Assert.Equal("https://privacy-policy.example/app-privacy-policy", OpenedBy(() => Click(buttons[1])));
        }

        [Fact]
        public void BackButton_FirstPressShowsBackToExitAndTheSecondClosesTheApp()
        {
            var mark = _app.Output.Length;
            // True means the app handled the press itself. The first press only shows the toast.
            Assert.True(OnMain(() => _app.MainPage.SendBackButtonPressed()));
            Assert.Contains("toast: Back to exit", _app.Output.Substring(mark));

            // The current platform service is kept so it can be put back afterwards.
            var platform = DependencyService.Get<ICommonPlatformDependentMethods>();
            var closing = new ClosingRecorder();
            // With the recorder in place, the second press asks the recorder to close the app, and
            // the test run keeps going.
            DependencyService.RegisterSingleton<ICommonPlatformDependentMethods>(closing);
            try
            {
                Assert.True(OnMain(() => _app.MainPage.SendBackButtonPressed()));
                Assert.True(closing.Closed);
            }
            finally
            {
                // Restores the original service even when an assertion above fails.
                DependencyService.RegisterSingleton(platform);
            }
        }

        /// <summary>Records the app's request to close instead of ending the test run.</summary>
        private sealed class ClosingRecorder : ICommonPlatformDependentMethods
        {
            /// <summary>
            /// Becomes true once the app asks to close.
            /// </summary>
            public bool Closed { get; private set; }

            public void CloseApplication() => Closed = true;

            /// <summary>
            /// Shows nothing and writes nothing to the log.
            /// </summary>
            public void ShortAlert(string message)
            {
            }

            /// <summary>
            /// Reports every URL as missing and never waits for the timeout.
            /// </summary>
            public Task<bool> CheckIsExsists(string checkUrl, int timeout = 5000) => Task.FromResult(false);
        }
    }
}
