/*
 * Downloads a zip data package from the API link, parses its text streams for currencies, exchange
 * rates and exchangers into model objects, and replaces the stored data with them before reloading
 * the display lists from the database. A download runs in a fixed order: busy flags set, HTTP GET,
 * stored data cleared, currencies then rates then exchangers inserted, then DisplayRates reloads
 * the lists and clears the busy flags. Sorting is driven by the static CurrentSorting values in
 * UtilsForChangersSort and UtilsForCurrenciesSort, which the header commands toggle and the sort
 * methods read. The exchanger list is kept twice, full and filtered by SearchText. Failures reach
 * subscribers through the ZipPackageDownloadFailed event as message text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using ObbeVan.Models;
using ObbeVan.Resx;
using ObbeVan.Services;
using ObbeVan.Shared;
using Xamarin.Forms;

namespace ObbeVan.ViewModels
{
    public class LoadImageViewModel : BaseViewModel
    {
        /// <summary>
        /// One shared instance; because the constructor is private, every caller works on the same
        /// lists, flags and selections.
        /// </summary>
        public static LoadImageViewModel Instance { get; } = new LoadImageViewModel();
        
        /// <summary>
        /// Expression-bodied, so each download asks UrlConstants.ApiLink for the address again.
        /// </summary>
        private string ZipPackageUrlString => UrlConstants.ApiLink();

        /// <summary>
        /// The client is built on first use with a 60-second timeout and then reused for every
        /// download.
        /// </summary>
        private readonly Lazy<HttpClient> _clientHolder = new Lazy<HttpClient>(() => CreateHttpClient(TimeSpan.FromSeconds(60)));

        private bool _isZipPackageDownloading;

        private bool _isLoadImageButtonEnabled;
        private ICommand _loadImageButtonTapped;

        private ICommand _initializeViewModelCommand;

        private ICommand _toolbarUpdateButtonTapped;
        private bool _toolbarUpdateButtonEnabled;

        /// <summary>
        /// Raised with a message when a download fails: the connection text for timeouts and
        /// request errors, the exception message for other errors, or "Invalid Url" for a non-200
        /// status.
        /// </summary>
        public event EventHandler<string> ZipPackageDownloadFailed;

        /// <summary>
        /// Built once and cached; it has no can-execute predicate, so the command itself does not
        /// follow the download flags.
        /// </summary>
        public ICommand LoadImageButtonCommand
        {
            get
            {
                if (_loadImageButtonTapped == null)
                    _loadImageButtonTapped = new Command(async () =>
                    {
                        await DownloadDataPackage(ZipPackageUrlString);
                    }
                    );

                return _loadImageButtonTapped;
            }
        }

        /// <summary>
        /// Unlike the load button command, this one's can-execute reads ToolbarUpdateButtonEnabled,
        /// which SetIsImageDownloading clears while a download runs.
        /// </summary>
        public ICommand ToolbarUpdateButtonCommand
        {
            get
            {
                if(_toolbarUpdateButtonTapped == null)
                    _toolbarUpdateButtonTapped = new Command(
                        async () =>
                        {
                            await DownloadDataPackage(ZipPackageUrlString);
                        },
                        () => ToolbarUpdateButtonEnabled);


                return _toolbarUpdateButtonTapped;
            }
        }

        /// <summary>
        /// Cached after first read; the constructor executes it once to set default sort modes and
        /// header labels.
        /// </summary>
        public ICommand InitializeViewModelCommand
        {
            get
            {
                if (_initializeViewModelCommand == null)
                    _initializeViewModelCommand = new Command(ExecuteInitializeViewModelCommand);

                return _initializeViewModelCommand;
            }
        }

        public bool IsZipPackageDownloading
        {
            get => _isZipPackageDownloading;
            set
            {
                SetProperty(ref _isZipPackageDownloading, value);
            }
        }
        
        /// <summary>
        /// ChangeCanExecute makes bound controls query the toolbar command's predicate again;
        /// without it the button would keep its previous enabled state. Reading
        /// ToolbarUpdateButtonCommand here also creates the command if it does not exist yet.
        /// </summary>
        public bool ToolbarUpdateButtonEnabled
        {
            get => _toolbarUpdateButtonEnabled;
            set
            {
                SetProperty(ref _toolbarUpdateButtonEnabled, value);
                ((Command)ToolbarUpdateButtonCommand).ChangeCanExecute();
            }
        }

        public bool IsLoadImageButtonEnabled
        {
            get => _isLoadImageButtonEnabled;
            set
            {
                SetProperty(ref _isLoadImageButtonEnabled, value);
            }
        }

        private Currency _fromCySelectedItem;
        /// <summary>
        /// The setter reads value.Id, so it needs a non-null currency; the id is saved without
        /// awaiting, and DoubleChangeMessage is notified because its text embeds this currency's
        /// name.
        /// </summary>
        public Currency FromCySelectedItem
        {
            get { return _fromCySelectedItem; }
            set { 
                SetProperty(ref _fromCySelectedItem, value);
                SavingAppProperties.SetFromCurrencySelectedAsync(value.Id);
                OnPropertyChanged(nameof(DoubleChangeMessage)); 
            }
        }

        private Currency _toCySelectedItem;
        /// <summary>
        /// Same pattern as FromCySelectedItem for the receiving side; neither setter reloads the
        /// rates list itself.
        /// </summary>
        public Currency ToCySelectedItem
        {
            get { return _toCySelectedItem; }
            set { 
                SetProperty(ref _toCySelectedItem, value); 
                SavingAppProperties.SetToCurrencySelectedAsync(value.Id);
                OnPropertyChanged(nameof(DoubleChangeMessage)); }
        }
        
        /// <summary>
        /// Joins three resource strings with the two selected names, each separated by a single
        /// space; a missing selection contributes an empty name.
        /// </summary>
        public string DoubleChangeMessage => AppResources.DoubleDesc1 + " "+ FromCySelectedItem?.Name + " "+ AppResources.DoubleDesc2 + " "+ ToCySelectedItem?.Name +" "+ AppResources.DoubleDesc3;
        /// <summary>
        /// Set by UpdateRatesListFromDBAsync only when the chosen pair has no direct rates and left
        /// unchanged otherwise; while it is empty, OnDoubleChangeClicked does nothing.
        /// </summary>
        private string _doubleChangeLink = string.Empty;

        /// <summary>
        /// Starts true and is recomputed on every rates load from whether any direct rate was
        /// found.
        /// </summary>
        private bool _isDirectChange = true;

        /// <summary>
        /// A new command is built on each read; it converts the stored link to a URI and opens it
        /// through Device.OpenUri.
        /// </summary>
        public ICommand OnDoubleChangeClicked =>
            new Command(() =>
            {
                if (_doubleChangeLink != string.Empty)
                    Device.OpenUri(WorkWithWebUtils.StringToUrl(_doubleChangeLink));
            });

        public bool IsDirectChange
        {
            get => _isDirectChange;
            set
            {
                SetProperty(ref _isDirectChange, value);
            }
        }

        private string _changerLabelText;
        
        public string ChangerLabelText
        {
            // Filled lazily from UtilsForChangersSort on first read, then reassigned by
            // InitChangersHeaderLabels each time the exchanger list is sorted.
            get => _changerLabelText ?? (_changerLabelText = UtilsForChangersSort.CHANGER.GetString());
            set { SetProperty(ref _changerLabelText, value); }
        }
        private string _blLabelText;
        public string BlLabelText
        {
            get => _blLabelText ?? (_blLabelText = UtilsForChangersSort.BL.GetString());
            set { SetProperty(ref _blLabelText, value); }
        }
        private string _reservesLabelText;
        public string ReservesLabelText
        {
            get => _reservesLabelText ?? (_reservesLabelText = UtilsForChangersSort.RESERVES.GetString());
            set { SetProperty(ref _reservesLabelText, value); }
        }

        /// <summary>
        /// Builds a new command on each read. Tapping the name column flips between ascending and
        /// descending, and coming from any other column starts at ascending: ChangerInc goes to
        /// ChangerDec, while BlDec goes to ChangerInc. The sort then runs on a pool thread without
        /// being awaited.
        /// </summary>
        public Command OnChangerSortClicked => new Command(() =>
        {
            switch (UtilsForChangersSort.CurrentSorting)
            {
                case UtilsForChangersSort.SortBy.ChangerInc:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.ChangerDec;
                    break;
                case UtilsForChangersSort.SortBy.ChangerDec:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.ChangerInc;
                    break;
                default:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.ChangerInc;
                    break;
            }
            SortChangersListAsync();
        });

        /// <summary>
        /// Same toggle for the Bl column, except that coming from another column starts at
        /// descending.
        /// </summary>
        public Command OnBlSortClicked => new Command(() =>
        {
            switch (UtilsForChangersSort.CurrentSorting)
            {
                case UtilsForChangersSort.SortBy.BlInc:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.BlDec;
                    break;
                case UtilsForChangersSort.SortBy.BlDec:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.BlInc;
                    break;
                default:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.BlDec;
                    break;
            }
            SortChangersListAsync();
        });

        /// <summary>
        /// Same toggle for the reserves column; from any other mode it starts at ReservesDec.
        /// </summary>
        public Command OnReservesSortClicked => new Command(() =>
        {
            switch (UtilsForChangersSort.CurrentSorting)
            {
                case UtilsForChangersSort.SortBy.ReservesInc:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.ReservesDec;
                    break;
                case UtilsForChangersSort.SortBy.ReservesDec:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.ReservesInc;
                    break;
                default:
                    UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.ReservesDec;
                    break;
            }
            SortChangersListAsync();
        });

        private string _changersLabelText;
        public string ChangersLabelText
        {
            get => _changersLabelText ?? (_changersLabelText = UtilsForCurrenciesSort.CHANGERS.GetString());
            set { SetProperty(ref _changersLabelText, value); }
        }
        private string _currencyLabelText;
        public string CurrencyLabelText
        {
            get => _currencyLabelText ?? (_currencyLabelText = UtilsForCurrenciesSort.CURRENCY.GetString());
            set { SetProperty(ref _currencyLabelText, value); }
        }
        private string _reserveLabelText;
        public string ReserveLabelText
        {
            get => _reserveLabelText ?? (_reserveLabelText = UtilsForCurrenciesSort.RESERVE.GetString());
            set { SetProperty(ref _reserveLabelText, value); }
        }

        /// <summary>
        /// Rate-list counterpart writing UtilsForCurrenciesSort.CurrentSorting; from another column
        /// the exchangers column starts ascending, while the currency and reserve columns start
        /// descending.
        /// </summary>
        public Command OnChangersSortClicked => new Command(() =>
        {
            switch (UtilsForCurrenciesSort.CurrentSorting)
            {
                case UtilsForCurrenciesSort.SortBy.ChangersInc:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.ChangersDec;
                    break;
                case UtilsForCurrenciesSort.SortBy.ChangersDec:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.ChangersInc;
                    break;
                default:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.ChangersInc;
                    break;
            }
            SortRatesListAsync();
        });

        /// <summary>
        /// Coming from another column gives CurrencyDec, which SortRatesList orders by ascending
        /// give/receive ratio.
        /// </summary>
        public Command OnCurrencySortClicked => new Command(() =>
        {
            switch (UtilsForCurrenciesSort.CurrentSorting)
            {
                case UtilsForCurrenciesSort.SortBy.CurrencyInc:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.CurrencyDec;
                    break;
                case UtilsForCurrenciesSort.SortBy.CurrencyDec:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.CurrencyInc;
                    break;
                default:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.CurrencyDec;
                    break;
            }
            SortRatesListAsync();
        });

        /// <summary>
        /// From any other mode this starts at ReserveDec, then flips on repeated taps.
        /// </summary>
        public Command OnReserveSortClicked => new Command(() =>
        {
            switch (UtilsForCurrenciesSort.CurrentSorting)
            {
                case UtilsForCurrenciesSort.SortBy.ReserveInc:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.ReserveDec;
                    break;
                case UtilsForCurrenciesSort.SortBy.ReserveDec:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.ReserveInc;
                    break;
                default:
                    UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.ReserveDec;
                    break;
            }
            SortRatesListAsync();
        });

        private List<ChangerForDisplaying> _changersList;
        /// <summary>
        /// Assigning also pushes the list through the ChangersListAfterSearch setter, so every new
        /// or re-sorted list is filtered again with the current search text.
        /// </summary>
        public List<ChangerForDisplaying> ChangersList
        {
            get => _changersList;
            set { 
                SetProperty(ref _changersList, value);
                ChangersListAfterSearch = _changersList;
            }
        }

        private List<RatesForDisplaying> _ratesList;

        private string _searchText = String.Empty;
        /// <summary>
        /// SearchText raises only this event with the new text; it does not go through the base
        /// class property notification.
        /// </summary>
        public event EventHandler<string> RaisePropertyChanged;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Equal text returns early, with no event and no refilter; null is stored as an
                // empty string, which clears the filter.
                if (_searchText == value)
                    return;
                _searchText = value ?? string.Empty;
                RaisePropertyChanged?.Invoke(this, SearchText);

                // The search command's predicate returns true, so every text change refilters.
                if (SearchInChangersList.CanExecute(null))
                {
                    SearchInChangersList.Execute(null);
                }
            }
        }

        private Command _searchInChangersList;

        /// <summary>
        /// Created on first read and cached in _searchInChangersList.
        /// </summary>
        public ICommand SearchInChangersList =>
            _searchInChangersList = _searchInChangersList ?? new Command(DoSearchInChangersListCommand,
                CanExecuteSearchCommand);

        /// <summary>
        /// Reassigning the full list makes the ChangersListAfterSearch setter filter it again; a
        /// null or empty ChangersList leaves the previous filtered list in place.
        /// </summary>
        private void DoSearchInChangersListCommand()
        {
            if (ChangersList != null && ChangersList.Any())
            {
                ChangersListAfterSearch = ChangersList;
            }
        }

        private bool CanExecuteSearchCommand()
        {
            return true;
        }

        private List<ChangerForDisplaying> _changersListAfterSearch;

        public List<ChangerForDisplaying> ChangersListAfterSearch
        {
            get => _changersListAfterSearch;
            // Null input throws when the copy is made.
            set
            {
                var items = new List<ChangerForDisplaying>(value);

                // Blank or whitespace-only text shows a copy of every item.
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    SetProperty(ref _changersListAfterSearch, items);
                }
                else
                {
                    // Case-insensitive substring match on Name, lowering both sides; the text "ex"
                    // keeps "Exchange" and "BestEx" and drops "Bank".
                    SetProperty(ref _changersListAfterSearch, new List<ChangerForDisplaying>(items.Where(i => i.Name.ToLower().Contains(SearchText.ToLower())).ToList()));
                }
            }
        }
        
        public List<RatesForDisplaying> RatesList
        {
            get => _ratesList;
            set
            {
                SetProperty(ref _ratesList, value);
            }
        }

        private List<Currency> _currenciesList;

        public List<Currency> CurrenciesList
        {
            get => _currenciesList;
            set {
                SetProperty(ref _currenciesList, value);
            }
        }

        /// <summary>
        /// The first access runs CreateHttpClient through the Lazy holder.
        /// </summary>
        private HttpClient Client => _clientHolder.Value;

        /// <summary>
        /// iOS and Android use the default handler; other platforms get a handler with automatic
        /// GZip decompression. Every client sends an Accept-Encoding header asking for gzip.
        /// </summary>
        private static HttpClient CreateHttpClient(TimeSpan timeout)
        {
            var client =
                Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                    ? new HttpClient()
                    : new HttpClient(new HttpClientHandler()
                    {
                        AutomaticDecompression = DecompressionMethods.GZip
                    });



            client.Timeout = timeout;


            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            return client;
        }

        /// <summary>
        /// Running the initializer here sets default sort modes and header labels before any
        /// binding reads them.
        /// </summary>
        private LoadImageViewModel()
        {
            InitializeViewModelCommand?.Execute(null);
        }

        /// <summary>
        /// Rate headers are set first, then exchanger headers; each step also picks a default sort
        /// mode when none is set.
        /// </summary>
        private void ExecuteInitializeViewModelCommand()
        {
            InitRatesHeaderLabels();
            InitChangersHeaderLabels();
        }

        /// <summary>
        /// Each stream equal to StreamReader.Null is skipped, so nothing of that kind is inserted
        /// after the stored data has been cleared. The busy flags stay on until DisplayRates
        /// finishes or a failure path clears them.
        /// </summary>
        private async Task DownloadDataPackage(string zipDataPackageUrl)
        {
            SetIsImageDownloading(true);

            try
            {
                // ConfigureAwait(false) lets the rest of the method run off the UI thread, which
                // is why flag changes go through SetIsImageDownloading.
                using (var httpResponse = await Client.GetAsync(zipDataPackageUrl).ConfigureAwait(continueOnCapturedContext: false))
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var fileData = await httpResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false);
                        var downloadedModel = new DownloadedZipModel(fileData);

                        // Only the first 50 characters of each line are checked. The first line
                        // containing "last_update=" has that marker removed and the rest saved as
                        // the data date, so "last_update=123" saves "123", and reading stops
                        // there.
                        if (downloadedModel.GetBmInfoStream != StreamReader.Null)
                        {
                            var sr = downloadedModel.GetBmInfoStream;
                            while (sr.ReadLine() is string currentString)
                            {
                                currentString = currentString.Substring(0,
                                    currentString.Length > 50 ? 50 : currentString.Length);
                                if (currentString.Contains("last_update="))
                                {
                                    currentString = currentString.Replace("last_update=", "");
                                    SavingAppProperties.SetDataDateAsync(currentString);
                                    break;
                                }
                            }
                        }
                        // Stored data is cleared before any new rows are parsed, so an exception
                        // in a later step leaves only the rows inserted up to that point.
                        await DownloadedZipModelDatabase.ClearDownloadedDataAsync();
                        var currenciesList = new List<Currency>();
                        if (downloadedModel.GetBmCyStream != StreamReader.Null)
                        {
                            var sr = downloadedModel.GetBmCyStream;
                            while (sr.ReadLine() is string currentString)
                            {
                                // Each currency line is cut to 50 characters and split on ';',
                                // with field 0 as an integer id and field 2 as the name;
                                // "12;x;Euro" gives Id 12 and Name "Euro". Lines whose id does not
                                // parse are skipped, and a parsed line with fewer than three
                                // fields throws into the catch block.
                                currentString = currentString.Substring(0,
                                    currentString.Length > 50 ? 50 : currentString.Length);
                                var lineSplitted = currentString.Split(';');
                                var id = ConvertStringToInt(lineSplitted[0]);
                                if (id != null)
                                {
                                    var currency = new Currency()
                                    {
                                        Id = id.Value,
                                        Name = lineSplitted[2]
                                    };
                                    currenciesList.Add(currency);
                                }
                            }

                            await DownloadedZipModelDatabase.InsertAllDownloadedData(currenciesList);
                        }

                        var ratesList = new List<Rate>();
                        if (downloadedModel.GetBmRatesStream != StreamReader.Null)
                        {
                            var sr = downloadedModel.GetBmRatesStream;
                            while (sr.ReadLine() is string currentString)
                            {
                                // Rate lines are not truncated. Fields 0 to 2 are the give
                                // currency, receive currency and exchanger ids, fields 3 and 4 are
                                // the give and receive amounts, field 5 is the reserve, and field
                                // 6 is the feedback.
                                var lineSplitted = currentString.Split(';');
                                // Feedback must be two parts separated by a single dot, so "3.17"
                                // gives negative 3 and positive 17. Any other shape gives -1 for
                                // both, and a part that does not parse gives -1 for that part
                                // alone.
                                var fbSplited = lineSplitted[6].Split('.');
                                int? fbNeg, fbPos;
                                if (fbSplited.Length != 2)
                                {
                                    fbNeg = -1;
                                    fbPos = -1;
                                }
                                else
                                {
                                    fbNeg = ConvertStringToInt(fbSplited[0]) ?? -1;
                                    fbPos = ConvertStringToInt(fbSplited[1]) ?? -1;
                                }

                                // Ids and amounts that do not parse become 0 instead of dropping
                                // the line; amounts use invariant culture, so "1.5" reads as one
                                // and a half on any device locale.
                                var update = new Rate
                                {
                                    CurrencyGiveId = ConvertStringToInt(lineSplitted[0]) ?? 0,
                                    CurrencyReceiveId = ConvertStringToInt(lineSplitted[1]) ?? 0,
                                    ChangerId = ConvertStringToInt(lineSplitted[2]) ?? 0,
                                    CurrencyGiveValue = ConvertStringToDouble(lineSplitted[3]) ?? 0,
                                    CurrencyReceiveValue = ConvertStringToDouble(lineSplitted[4]) ?? 0,
                                    Reserve = ConvertStringToDouble(lineSplitted[5]) ?? 0,
                                    FeedbackNegative = fbNeg.Value,
                                    FeedbackPositive = fbPos.Value
                                };
                                ratesList.Add(update);
                            }

                            await DownloadedZipModelDatabase.InsertAllDownloadedData(ratesList);
                        }

                        var changersList = new List<Changer>();
                        if (downloadedModel.GetBmExchStream != StreamReader.Null)
                        {
                            var sr = downloadedModel.GetBmExchStream;
                            while (sr.ReadLine() is string currentString)
                            {
                                // Exchanger line fields are id, name, an unused field, Bl and
                                // Reserves. Reserves is parsed as an integer, so "12.5" becomes 0.
                                var lineSplitted = currentString.Split(';');
                                var id = ConvertStringToInt(lineSplitted[0]);
                                if (id != null)
                                {
                                    var changer = new Changer()
                                    {
                                        Id = id.Value,
                                        Name = lineSplitted[1],
                                        Bl = ConvertStringToInt(lineSplitted[3]) ?? 0,
                                        Reserves = ConvertStringToInt(lineSplitted[4]) ?? 0
                                    };

                                    changersList.Add(changer);
                                }

                            }

                            await DownloadedZipModelDatabase.InsertAllDownloadedData(changersList);
                        }

                        // DisplayRates is async void and not awaited, so this method returns
                        // before the lists reload; DisplayRates clears the busy flags when it
                        // ends. The return skips the failure report below.
                        DisplayRates();


                        return;
                    }

                    // Any status other than 200, including other success codes, is reported as a
                    // failure and ends the busy state.
                    OnImageDownloadFailed("Invalid Url");
                    SetIsImageDownloading(false);
                }
            }
            catch(Exception ex)
            {
                // HttpClient timeouts surface as TaskCanceledException and network failures as
                // HttpRequestException; both map to the connection resource text.
                if (ex is TaskCanceledException || ex is HttpRequestException)
                {
                    OnImageDownloadFailed(AppResources.CheckConnection);
                }
                else
                {
                   OnImageDownloadFailed(ex.Message);
                }
                SetIsImageDownloading(false);
            }
        }

        /// <summary>
        /// Exchangers and currencies are reloaded first, and rates are loaded only when both
        /// selections already exist. When selections are made in the else branch, the setters save
        /// the ids but this pass ends without loading rates for them.
        /// </summary>
        public async void DisplayRates()
        {
            await UpdateChangersListFromDBAsync();
            await UpdateCurrenciesListFromDBAsync();

            if (FromCySelectedItem != null && ToCySelectedItem != null)
            {
                await UpdateRatesListFromDBAsync(FromCySelectedItem.Id, ToCySelectedItem.Id);
            }
            else
            {
                // With fewer than two currencies nothing is selected and no rates are loaded. Saved
                // ids not found in the list fall back to the first and second entries.
                if (CurrenciesList.Count >= 2)
                {
                    FromCySelectedItem = CurrenciesList.FirstOrDefault(c => c.Id == SavingAppProperties.GetFromCurrencySelected()) ?? CurrenciesList[0];
                    ToCySelectedItem = CurrenciesList.FirstOrDefault(c => c.Id == SavingAppProperties.GetToCurrencySelected()) ?? CurrenciesList[1];
                }
            }
            SetIsImageDownloading(false);
        }

        /// <summary>
        /// Runs on a pool thread, blocking it on the database task's Result. The copied list is
        /// then sorted in the current mode, and each assignment also refreshes the filtered list.
        /// </summary>
        public async Task UpdateChangersListFromDBAsync()
        {
            await Task.Run(() =>
            {
                ChangersList = new List<ChangerForDisplaying>(DownloadedZipModelDatabase.GetAllDownloadedChangersForDisplayingAsync().Result); 
                SortChangersList();
            });
        }

        /// <summary>
        /// Loads rates for the pair, sorts them, and sets IsDirectChange to whether any were found;
        /// with none found, the two-step link for the same pair is stored for
        /// OnDoubleChangeClicked.
        /// </summary>
        public async Task UpdateRatesListFromDBAsync(int fromCy, int toCy)
        {
            await Task.Run(() =>
                {
                    RatesList =
                        new List<RatesForDisplaying>(
                            DownloadedZipModelDatabase.GetRatesOfDirectionForDisplayingAsync(fromCy, toCy).Result);
                        SortRatesList();
                        IsDirectChange = RatesList.Any();
                        if (!IsDirectChange)
                        {
                            _doubleChangeLink = UrlConstants.DirectSiteTwoStepChangeLinkString(fromCy, toCy);
                        }
                }
            );
        }
        
        /// <summary>
        /// Defaults to BlDec when no mode is set; labels are reassigned on each call so header text
        /// follows the current mode.
        /// </summary>
        private void InitChangersHeaderLabels()
        {
            if (UtilsForChangersSort.CurrentSorting == UtilsForChangersSort.SortBy.None)
                UtilsForChangersSort.CurrentSorting = UtilsForChangersSort.SortBy.BlDec;

            ChangerLabelText = UtilsForChangersSort.CHANGER.GetString();
            BlLabelText = UtilsForChangersSort.BL.GetString();
            ReservesLabelText = UtilsForChangersSort.RESERVES.GetString();

        }

        /// <summary>
        /// Fire-and-forget: callers return at once while sorting runs on a pool thread.
        /// </summary>
        public async void SortChangersListAsync()
        {
            await Task.Run(
                () =>
                {
                    SortChangersList();
                }
            );
        }

        /// <summary>
        /// Each case assigns a new list, so the ChangersList setter runs and rebuilds the filtered
        /// list; the default case leaves both lists untouched.
        /// </summary>
        private void SortChangersList()
        {
            InitChangersHeaderLabels();

            if (ChangersList == null)
                return;

            switch (UtilsForChangersSort.CurrentSorting)
            {
                case UtilsForChangersSort.SortBy.ChangerInc:
                    ChangersList = new List<ChangerForDisplaying>(ChangersList?.OrderBy(x => x?.Name).ToList());
                    break;
                case UtilsForChangersSort.SortBy.ChangerDec:
                    ChangersList = new List<ChangerForDisplaying>(ChangersList?.OrderByDescending(x => x?.Name).ToList());
                    break;

                case UtilsForChangersSort.SortBy.BlInc:
                    ChangersList = new List<ChangerForDisplaying>(ChangersList?.OrderBy(x => x?.Bl).ToList());
                    break;
                case UtilsForChangersSort.SortBy.BlDec:
                    ChangersList = new List<ChangerForDisplaying>(ChangersList?.OrderByDescending(x => x?.Bl).ToList());
                    break;
                case UtilsForChangersSort.SortBy.ReservesInc:
                    ChangersList = new List<ChangerForDisplaying>(ChangersList?.OrderBy(x => x?.Reserves).ToList());
                    break;
                case UtilsForChangersSort.SortBy.ReservesDec:
                    ChangersList = new List<ChangerForDisplaying>(ChangersList?.OrderByDescending(x => x?.Reserves).ToList());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Defaults to CurrencyDec when no mode is set, matching the constructor's first call.
        /// </summary>
        private void InitRatesHeaderLabels()
        {
            if (UtilsForCurrenciesSort.CurrentSorting == UtilsForCurrenciesSort.SortBy.None)
                UtilsForCurrenciesSort.CurrentSorting = UtilsForCurrenciesSort.SortBy.CurrencyDec;

            ChangersLabelText = UtilsForCurrenciesSort.CHANGERS.GetString();
            CurrencyLabelText = UtilsForCurrenciesSort.CURRENCY.GetString();
            ReserveLabelText = UtilsForCurrenciesSort.RESERVE.GetString();

        }

        private void SortRatesList()
        {
            InitRatesHeaderLabels();
            if (RatesList == null)
                return;

            switch (UtilsForCurrenciesSort.CurrentSorting)
            {
                case UtilsForCurrenciesSort.SortBy.ChangersInc:
                    RatesList = new List<RatesForDisplaying>(RatesList?.OrderBy(x => x?.ChangerName).ToList());
                    break;
                case UtilsForCurrenciesSort.SortBy.ChangersDec:
                    RatesList = new List<RatesForDisplaying>(RatesList?.OrderByDescending(x => x?.ChangerName).ToList());
                    break;
                // CurrencyInc orders by descending give/receive ratio and CurrencyDec by ascending
                // ratio. With ratios 0.5 (give 1, receive 2) and 1.5 (give 3, receive 2),
                // CurrencyDec lists 0.5 first.
                case UtilsForCurrenciesSort.SortBy.CurrencyInc:
                    RatesList = new List<RatesForDisplaying>(RatesList?.OrderByDescending(x => x?.CurrencyGiveValue / x?.CurrencyReceiveValue).ToList());
                    break;
                case UtilsForCurrenciesSort.SortBy.CurrencyDec:
                    RatesList = new List<RatesForDisplaying>(RatesList?.OrderBy(x => x?.CurrencyGiveValue / x?.CurrencyReceiveValue).ToList());
                    break;
                case UtilsForCurrenciesSort.SortBy.ReserveInc:
                    RatesList = new List<RatesForDisplaying>(RatesList?.OrderBy(x => x?.Reserve).ToList());
                    break;
                case UtilsForCurrenciesSort.SortBy.ReserveDec:
                    RatesList = new List<RatesForDisplaying>(RatesList?.OrderByDescending(x => x?.Reserve).ToList());
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Fire-and-forget like SortChangersListAsync; the rates header commands call it after
        /// changing the mode.
        /// </summary>
        public async void SortRatesListAsync()
        {
            await Task.Run(
                () =>
                {
                    SortRatesList();
                }
            );
        }

        /// <summary>
        /// Replaces the currency list with a copy of the stored currencies, without sorting.
        /// </summary>
        public async Task UpdateCurrenciesListFromDBAsync()
        {
            await Task.Run(() =>
                {
                    CurrenciesList = new List<Currency>(DownloadedZipModelDatabase.GetAllCurrenciesAsync().Result);
                }
            );
        }
        
        /// <summary>
        /// Returns null instead of throwing for null, empty or non-integer text: "12" gives 12,
        /// while "1.5" gives null.
        /// </summary>
        private int? ConvertStringToInt(string intString)
        { 
            var intOut = 0;
            if (!int.TryParse(intString, out intOut))
            {
                return null;
            }
            return intOut;
        }

        /// <summary>
        /// NumberStyles.Number with invariant culture accepts a sign, surrounding whitespace, ','
        /// thousands separators and a '.' decimal point: "1,234.5" gives 1234.5, and "abc" gives
        /// null.
        /// </summary>
        private double? ConvertStringToDouble(string doubleString)
        {
            var doubleOut = 0.0;
            if (!double.TryParse(doubleString, NumberStyles.Number, CultureInfo.InvariantCulture, out doubleOut))
            {
                return null;
            }

            return doubleOut;
        }

        /// <summary>
        /// Posted to the main thread because callers may run on pool threads after
        /// ConfigureAwait(false); the flags change after this call returns. Busy true disables both
        /// buttons, and busy false enables them.
        /// </summary>
        private void SetIsImageDownloading(bool isImageDownloading)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsZipPackageDownloading = isImageDownloading;
                IsLoadImageButtonEnabled = !isImageDownloading;
                ToolbarUpdateButtonEnabled = !isImageDownloading;
            });
        }

        /// <summary>
        /// With no subscribers, the null-conditional invoke drops the message.
        /// </summary>
        private void OnImageDownloadFailed(string failureMessage)
        {
            ZipPackageDownloadFailed?.Invoke(this, failureMessage);
        }
    }
}
