/*
 * Runs as xUnit tests in the "App" collection, sharing one AppFixture and its statically imported
 * helpers OnMain, WaitUntil, Click, BuildPackage and Popup. They check the rules underneath
 * downloading and displaying data: zip parsing and its fallbacks, database reload, the startup
 * download choice, saved properties, link building, URL conversion, header sort cycling, Direction
 * equality, the picker and row striping. Because the fixture and the view-model singletons persist
 * across tests, every test that changes stored data, settings, the environment or the sort state
 * puts it back in a finally block. This way later tests still see the fixture's known data and
 * sorting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObbeVan.Contents;
using ObbeVan.Models;
using ObbeVan.Resx;
using ObbeVan.Services;
using ObbeVan.Shared;
using ObbeVan.ViewModels;
using ObbeVan.Views;
using SQLite;
using Xamarin.Forms;
using XFGloss;
using Xunit;
using static ObbeVan.Tests.AppFixture;

namespace ObbeVan.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    [Collection("App")]
    public class RuleTests
    {
        private readonly AppFixture _app;

        public RuleTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// All view-model checks go through this single Instance, so state left behind by one test
        /// is seen by the next.
        /// </summary>
        private static LoadImageViewModel ViewModel => LoadImageViewModel.Instance;

        [Fact]
        public void DownloadedZipModel_ReadsWindows1251AndLeavesMissingEntriesEmpty()
        {
            // BuildPackage takes the currency, changer, rate and info entries in that order; a
            // null leaves an entry out, and the model then hands back StreamReader.Null for it
            // instead of null.
            var model = new DownloadedZipModel(BuildPackage("5;RUB;Рубль RUB\n", null, null, null));
            Assert.Equal("5;RUB;Рубль RUB", model.GetBmCyStream.ReadLine());
            Assert.Same(StreamReader.Null, model.GetBmExchStream);
            Assert.Same(StreamReader.Null, model.GetBmRatesStream);
            Assert.Same(StreamReader.Null, model.GetBmInfoStream);
            Assert.Throws<ArgumentNullException>(() => new DownloadedZipModel(null));
        }

        [Fact]
        public void Download_ParsesFeedbackWithItsFallbacksAndSkipsLinesWithoutAnId()
        {
            try
            {
                // Each file starts with a header row and holds one malformed row: the currency
                // with id x is dropped, leaving two currencies; changer 2 has non-numeric bl and
                // reserves; and the rate rows end in feedback fields that are hard to read.
                _app.Package = BuildPackage(
                    "id;code;name\n1;USD;Dollar USD\nx;BAD;Bad\n3;BTC;Bitcoin BTC\n",
                    "id;name;site;bl;reserves\n1;FastSwap;f;12;150000\n2;Обменник Север;s;x;y\n3;CoinPort;c;7;10\n",
                    "1;3;1;98000;1;12.5;3.120\n1;3;2;97500;1;3.2;7\n1;3;3;99000;1;40;a.5\n",
                    null);
                _app.Download();
                // The download finishes asynchronously, so the test polls until exactly the two
                // valid currencies are loaded.
                WaitUntil(() => ViewModel.CurrenciesList.Count == 2);
                Assert.Equal(new[] { "Dollar USD", "Bitcoin BTC" }, OnMain(() => ViewModel.CurrenciesList.Select(currency => currency.Name).ToList()));
                var changers = OnMain(() => ViewModel.ChangersList.ToDictionary(changer => changer.Name));
                Assert.Equal(3, changers.Count);
                // Feedback comes from the last field of each rate row, split at the dot into
                // negative and positive counts: 3.120 gives (3, 120), 7 with no dot gives (-1,
                // -1), and a.5 gives (-1, 5), so any part that can't be read falls back to -1.
                Assert.Equal((3, 120), (changers["FastSwap"].FeedbackNegative, changers["FastSwap"].FeedbackPositive));
                Assert.Equal((-1, -1), (changers["Обменник Север"].FeedbackNegative, changers["Обменник Север"].FeedbackPositive));
                Assert.Equal((-1, 5), (changers["CoinPort"].FeedbackNegative, changers["CoinPort"].FeedbackPositive));
                // Unreadable bl and reserves become 0 instead of causing the changer row to be
                // skipped.
                Assert.Equal((0, 0), (changers["Обменник Север"].Bl, changers["Обменник Север"].Reserves));
                // No info file: the data date stays the one of the earlier package.
                Assert.Equal("14.12.2026 10:00:00", OnMain(SavingAppProperties.GetDataDate));
            }
            finally
            {
                // RestoreData puts the fixture's original data back, so the next test starts from
                // the same set.
                _app.RestoreData();
            }
        }

        [Fact]
        public async Task InsertAllDownloadedData_ClearsTheTableAndInsertsAgainAfterAConstraintFailure()
        {
            try
            {
                // Changer 1 already exists, so a plain insert hits a constraint; the result shows
                // that the table was cleared and refilled, leaving only the renamed row.
                await DownloadedZipModelDatabase.InsertAllDownloadedData(new List<Changer> { new Changer { Id = 1, Name = "Renamed" } });
                var db = DependencyService.Get<ISQLite>().GetConnection();
                Assert.Equal(new[] { "Renamed" }, (await db.Table<Changer>().ToListAsync()).Select(changer => changer.Name));
            }
            finally
            {
                _app.RestoreData();
            }
        }

        [Fact]
        public async Task IsTablesExistAndNotEmpty_IsFalseForAnEmptyOrAMissingTable()
        {
            var db = DependencyService.Get<ISQLite>().GetConnection();
            try
            {
                // Three states are checked in turn: a filled table gives true, an emptied table
                // gives false, and a dropped table also gives false instead of throwing.
                Assert.True(await DownloadedZipModelDatabase.IsTablesExistAndNotEmpty());
                await db.ExecuteAsync("DELETE FROM Rates");
                Assert.False(await DownloadedZipModelDatabase.IsTablesExistAndNotEmpty());
                await db.ExecuteAsync("DROP TABLE Rates");
                Assert.False(await DownloadedZipModelDatabase.IsTablesExistAndNotEmpty());
            }
            finally
            {
                // The dropped table is created again before RestoreData refills it, and the
                // assertion after the finally block confirms the database is full again.
                await db.CreateTableAsync<Rate>();
                _app.RestoreData();
            }
            Assert.True(await DownloadedZipModelDatabase.IsTablesExistAndNotEmpty());
        }

        [Fact]
        public void StartupLoad_WithAlwaysDownloadChosenDownloadsWithoutThePopup()
        {
            try
            {
                // After a restart with no saved choice, the DataLoadPage popup appears; tapping
                // always-download must both load the new package and store the setting.
                _app.Restart();
                WaitUntil(() => Popup is DataLoadPage);
                _app.Package = BuildPackage(Currencies, Changers, Rates, "last_update=16.12.2026 09:00:00\n");
                Click(OnMain(() => Popup.FindByName<Button>("AlwaysDownloadDataButton")));
                WaitUntil(() => Popup == null && SavingAppProperties.GetDataDate() == "16.12.2026 09:00:00");
                Assert.True(OnMain(SavingAppProperties.GetIsAlwaysDownloadNew));

                _app.Package = BuildPackage(Currencies, Changers, Rates, "last_update=17.12.2026 09:00:00\n");
                // Output only grows, so its current length marks where this restart's log begins;
                // the second restart must then download without writing any popup line.
                var mark = _app.Output.Length;
                _app.Restart();
                WaitUntil(() => SavingAppProperties.GetDataDate() == "17.12.2026 09:00:00" && !ViewModel.IsZipPackageDownloading);
                Assert.DoesNotContain("popup:", _app.Output.Substring(mark));
            }
            finally
            {
                // The saved always-download choice is turned off through the settings view model
                // on the main thread, so the next startup shows the popup again.
                OnMain(() => SettingsViewModel.Instance.IsAlwaysDownloadNewSelected = false);
                _app.RestoreData();
            }
        }

        [Fact]
        public void SavingAppProperties_GiveDefaultsAndReadBackWhatTheySave()
        {
            OnMain(() =>
            {
                var properties = Application.Current.Properties;
                // The real properties are copied before clearing and written back and saved in
                // finally, so the app's own settings survive this test.
                var kept = new Dictionary<string, object>(properties);
                try
                {
                    properties.Clear();
                    // With nothing stored, consent is the one flag that defaults to true; language
                    // defaults to Auto and the rest default to false or null.
                    Assert.True(SavingAppProperties.GetIsConsentProvided());
                    Assert.False(SavingAppProperties.GetIsConsentAsked() || SavingAppProperties.GetIsInEea()
                                 || SavingAppProperties.GetIsRKNSelected() || SavingAppProperties.GetIsAlwaysDownloadNew());
                    Assert.Equal("Auto", SavingAppProperties.GetLanguageSelected());
                    Assert.Null(SavingAppProperties.GetDataDate());
                    Assert.Null(SavingAppProperties.GetFromCurrencySelected());
                    Assert.Null(SavingAppProperties.GetSavedDirections());

                    // Bad stored values are tolerated: a blank language falls back to Auto, FALSE
                    // is read case-insensitively, a currency id stored as a string reads as 0, and
                    // broken JSON yields null instead of an exception.
                    properties["LangSelected"] = " ";
                    properties["IsConsentProvided"] = "FALSE";
                    properties["FromCurrencySelected"] = "3";
                    properties["SavedDirections"] = "{broken";
                    Assert.Equal("Auto", SavingAppProperties.GetLanguageSelected());
                    Assert.False(SavingAppProperties.GetIsConsentProvided());
                    Assert.Equal(0, SavingAppProperties.GetFromCurrencySelected());
                    Assert.Null(SavingAppProperties.GetSavedDirections());

                    // The setters are named Async, but the getters see their values immediately.
                    SavingAppProperties.SetIsRKNSelectedAsync(true);
                    SavingAppProperties.SetToCurrencySelectedAsync(5);
                    SavingAppProperties.SetLanguageSelectedAsync("Русский");
                    Assert.True(SavingAppProperties.GetIsRKNSelected());
                    Assert.Equal(5, SavingAppProperties.GetToCurrencySelected());
                    Assert.Equal("Русский", SavingAppProperties.GetLanguageSelected());
                }
                finally
                {
                    properties.Clear();
                    foreach (var pair in kept)
                        properties[pair.Key] = pair.Value;
                    Application.Current.SavePropertiesAsync();
                }
            });
        }

        [Fact]
        public void UrlConstants_FollowTheMirrorSettingAndTheLanguage()
        {
            OnMain(() =>
            {
                var culture = AppResources.Culture;
                // Clearing the variable makes ApiLink use its built-in address; finally sets it
                // back to the fixture's PackageLink for later downloads.
                Environment.SetEnvironmentVariable("OBBEVAN_API_LINK", null);
                try
                {
                    Assert.Equal("https://api.obbevan.ru/info.zip", UrlConstants.ApiLink());
                    Assert.Equal("https://www.obbevan.com/", UrlConstants.SiteLink());
                    // Under Auto, the resource culture picks the site that links point to;
                    // choosing English explicitly overrides a Russian culture for SiteLink.
                    AppResources.Culture = new CultureInfo("ru-RU");
                    Assert.Equal("https://www.obbevan.ru/index.php/?mt=twostep&from=1&to=4", UrlConstants.DirectSiteTwoStepChangeLinkString(1, 4));
                    SavingAppProperties.SetLanguageSelectedAsync(StringConstants.LanguageEnglish);
                    Assert.Equal("https://www.obbevan.com/", UrlConstants.SiteLink());

                    // The mirror setting moves both the API and site links to the mirror host,
                    // while the English details link stays on its fixed host.
                    SavingAppProperties.SetIsRKNSelectedAsync(true);
                    Assert.Equal("https://api.obbevan.net/info.zip", UrlConstants.ApiLink());
                    Assert.Equal("https://www.obbevan.net/", UrlConstants.SiteLink());
                    Assert.Equal("https://www.obbevan.net/click.php?id=2&from=1&to=3", UrlConstants.DirectSiteChangerRatesLinkString(2, 1, 3));
                    Assert.Equal("https://www.obbevan.com/info.php?id=2", UrlConstants.DirectSiteChangerDetailsLinkStringEng(2));
                }
                finally
                {
                    AppResources.Culture = culture;
                    Environment.SetEnvironmentVariable("OBBEVAN_API_LINK", _app.PackageLink);
                    SavingAppProperties.SetIsRKNSelectedAsync(false);
                    SavingAppProperties.SetLanguageSelectedAsync(StringConstants.LanguageAuto);
                }
            });
        }

        [Fact]
        public void WorkWithWebUtils_MakesAnAsciiUrlKeepingHttpsOrNull()
        {
            // An ASCII https link passes unchanged, a bare internationalized host gets http and
            // punycode, and an empty host gives null here but makes StringToUrl throw.
            Assert.Equal("https://www.obbevan.ru/info.php?id=1", WorkWithWebUtils.StringToUrlPath("https://www.obbevan.ru/info.php?id=1"));
            Assert.Equal("http://xn--90aiufb.xn--p1ai/", WorkWithWebUtils.StringToUrlPath("обмен.рф"));
            Assert.Null(WorkWithWebUtils.StringToUrlPath("https://"));
            Assert.Throws<ArgumentNullException>(() => WorkWithWebUtils.StringToUrl("https://"));
        }

        [Fact]
        public void HeaderCommands_CycleTheirColumnAndMarkOnlyIt()
        {
            try
            {
                OnMain(() =>
                {
                    // The fixture leaves BlDec active, so the first changer click gives
                    // ChangerInc, the second ChangerDec, and the third wraps back to ChangerInc.
                    ViewModel.OnChangerSortClicked.Execute(null);
                    ViewModel.OnChangerSortClicked.Execute(null);
                    Assert.Equal(UtilsForChangersSort.SortBy.ChangerDec, UtilsForChangersSort.CurrentSorting);
                    ViewModel.OnChangerSortClicked.Execute(null);
                    Assert.Equal(UtilsForChangersSort.SortBy.ChangerInc, UtilsForChangersSort.CurrentSorting);
                    // Bl sorting starts descending, so two clicks end on BlInc; only the active
                    // column's label carries an arrow.
                    ViewModel.OnBlSortClicked.Execute(null);
                    ViewModel.OnBlSortClicked.Execute(null);
                    Assert.Equal(UtilsForChangersSort.SortBy.BlInc, UtilsForChangersSort.CurrentSorting);
                    Assert.Equal(new[] { "Exchanger", "BL ▲", "More reserves" },
                        new[] { UtilsForChangersSort.CHANGER.GetString(), UtilsForChangersSort.BL.GetString(), UtilsForChangersSort.RESERVES.GetString() });

                    ViewModel.OnReserveSortClicked.Execute(null);
                    Assert.Equal(UtilsForCurrenciesSort.SortBy.ReserveDec, UtilsForCurrenciesSort.CurrentSorting);
                    ViewModel.OnReserveSortClicked.Execute(null);
                    ViewModel.OnChangersSortClicked.Execute(null);
                    ViewModel.OnChangersSortClicked.Execute(null);
                    Assert.Equal(new[] { "Exchanger ▼", "Rate", "Reserve" },
                        new[] { UtilsForCurrenciesSort.CHANGERS.GetString(), UtilsForCurrenciesSort.CURRENCY.GetString(), UtilsForCurrenciesSort.RESERVE.GetString() });
                    // With None, no column label carries an arrow.
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.None;
                    Assert.Equal("Exchanger", UtilsForCurrenciesSort.CHANGERS.GetString());
                });
            }
            finally
            {
                OnMain(() =>
                {
                    // The fixture's BlDec and CurrencyDec sorts are restored and the lists sorted
                    // again; the wait covers the asynchronous sort until both label texts show the
                    // down arrow again.
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.BlDec;
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.CurrencyDec;
                    ViewModel.SortChangersListAsync();
                    ViewModel.SortRatesListAsync();
                });
                WaitUntil(() => ViewModel.BlLabelText == "BL ▼" && ViewModel.CurrencyLabelText == "Rate ▼");
            }
        }

        [Fact]
        public void Direction_RoundTripsThroughJsonAndComparesByItsCurrencies()
        {
            var direction = new Direction(new Currency { Id = 1, Name = "Dollar USD" }, new Currency { Id = 3, Name = "Bitcoin BTC" });
            var json = JsonConvert.SerializeObject(new[] { direction });
            // The JSON also holds the computed DirectionToString, which joins both currency names
            // with an arrow.
            Assert.Contains("\"DirectionToString\":\"Dollar USD ► Bitcoin BTC\"", json);
            var read = JsonConvert.DeserializeObject<Direction[]>(json).Single();
            // Equality and hash follow both currencies in order, including their names: a reversed
            // pair or a renamed currency is different, while two null directions are equal.
            Assert.Equal(direction, read);
            Assert.Equal(direction.GetHashCode(), read.GetHashCode());
            Assert.NotEqual(direction, new Direction(direction.To, direction.From));
            Assert.NotEqual(direction, new Direction(new Currency { Id = 1, Name = "Dollar" }, direction.To));
            Assert.Equal(new Direction(null, null), new Direction(null, null));
        }

        [Fact]
        public void BindablePicker_SelectsByAnEqualItemAndShowsTheDisplayProperty()
        {
            OnMain(() =>
            {
                var items = new List<Currency> { new Currency { Id = 1, Name = "Dollar USD" }, new Currency { Id = 3, Name = "Bitcoin BTC" } };
                // DisplayProperty is matched without regard to case, so name reads each item's
                // Name.
                var picker = new BindablePicker { DisplayProperty = "name", ItemsSource = items };
                Assert.Equal(new[] { "Dollar USD", "Bitcoin BTC" }, picker.Items);

                // SelectedItem is matched by equality, not by reference; an item that isn't in the
                // list leaves the index unchanged, and with no ItemsSource the index is -1.
                picker.SelectedItem = new Currency { Id = 3, Name = "Bitcoin BTC" };
                Assert.Equal(1, picker.SelectedIndex);
                picker.SelectedItem = new Currency { Id = 9, Name = "Monero XMR" };
                Assert.Equal(1, picker.SelectedIndex);
                picker.SelectedIndex = 0;
                Assert.Same(items[0], picker.SelectedItem);

                picker.ItemsSource = null;
                picker.SelectedItem = items[1];
                Assert.Equal(-1, picker.SelectedIndex);

                // An item whose display property is null is shown as an empty string.
                picker.ItemsSource = new List<Currency> { new Currency { Id = 2 } };
                Assert.Equal(new[] { "" }, picker.Items);
            });
        }

        [Fact]
        public void ListViewWithScroll_StripesItsRows()
        {
            // The second tab's root page holds ChangersListView; the gloss backgrounds of its
            // first two templated cells show that rows alternate WhiteSmoke, then White.
            var page = OnMain(() => ((NavigationPage)_app.MainPage.Children[1]).RootPage);
            var cells = OnMain(() =>
            {
                var list = page.FindByName<ListViewWithScroll>("ChangersListView");
                return ((ITemplatedItemsView<Cell>)list).TemplatedItems.Take(2).Select(cell => (Color)cell.GetValue(CellGloss.BackgroundColorProperty)).ToList();
            });
            Assert.Equal(new[] { Color.WhiteSmoke, Color.White }, cells);
        }
    }
}
