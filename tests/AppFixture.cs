using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObbeVan.PhonePlatform;
using ObbeVan.ViewModels;
using ObbeVan.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObbeVan.Tests
{
    /// <summary>
    /// The app started once as host/ starts it, on its own main thread, with its data folder in a
    /// fresh temporary folder and its data package served from 127.0.0.1 by the test itself.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public const string Currencies = "id;code;name\n1;USD;Dollar USD\n2;EUR;Euro EUR\n3;BTC;Bitcoin BTC\n4;ETH;Ethereum ETH\n5;RUB;Рубль RUB\n";
        public const string Changers = "1;FastSwap;f;12;150000\n2;Обменник Север;s;5;80000\n3;CoinPort;c;0;0\n";
        public const string Rates = "1;3;1;98000;1;12.5;0.120\n1;3;2;97500;1;3.2;3.45\n1;3;3;99000;1;40;0.0\n3;1;1;1;96000;250000;0.120\n3;1;3;1;95000;0;0.0\n1;2;2;1;0.92;80000;3.45\n";

        private readonly HttpListener _listener = new HttpListener();
        private readonly StringWriter _output = new StringWriter();

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("obbevan").FullName);
            // Links the app checks on the internet (the English pages) go nowhere from here.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9", true);
            Console.SetOut(TextWriter.Synchronized(_output));

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The app's loads block pool threads on database tasks; enough threads keep them quick.
            ThreadPool.SetMinThreads(32, 32);
            Port = FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            Task.Run(Serve);
            Package = StandardPackage;
            Environment.SetEnvironmentVariable("OBBEVAN_API_LINK", PackageLink);

            var started = new TaskCompletionSource<bool>();
            new Thread(() =>
            {
                Host.Program.Start();
                started.SetResult(true);
                PhonePlatform.PhonePlatform.Current.Run(CancellationToken.None);
            }) { IsBackground = true }.Start();
            started.Task.Wait();
            WaitUntil(() => LoadImageViewModel.Instance.RatesList?.Count > 0);
            StartOutput = Output;
        }

        public int Port { get; }

        public string PackageLink => $"http://127.0.0.1:{Port}/info.zip";

        /// <summary>The zip served at /info.zip; any other path answers 404.</summary>
        public byte[] Package { get; set; }

        public string StartOutput { get; }

        public static byte[] StandardPackage => BuildPackage(Currencies, Changers, Rates, "last_update=14.12.2026 10:00:00\n");

        public string Output => _output.ToString();

        public MainPage MainPage => (MainPage)Application.Current.MainPage;

        public static byte[] BuildPackage(string currencies, string changers, string rates, string info)
        {
            var windows1251 = Encoding.GetEncoding("windows-1251");
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    foreach (var (name, text) in new[] { ("bm_cy.dat", currencies), ("bm_exch.dat", changers), ("bm_rates.dat", rates), ("bm_info.dat", info) })
                    {
                        if (text == null)
                            continue;
                        using (var entry = archive.CreateEntry(name).Open())
                            entry.Write(windows1251.GetBytes(text));
                    }
                }
                return memory.ToArray();
            }
        }

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                using (var response = context.Response)
                {
                    if (context.Request.Url.AbsolutePath != "/info.zip")
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    response.OutputStream.Write(Package);
                }
            }
        }

        /// <summary>Runs on the app's main thread and waits for the answer.</summary>
        public static T OnMain<T>(Func<T> func)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(func).Result : func();
        }

        public static void OnMain(Action action)
        {
            OnMain(() =>
            {
                action();
                return 0;
            });
        }

        /// <summary>Waits until the condition, read on the main thread, holds.</summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 15)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!OnMain(condition))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The app did not come to the expected state.");
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits for the output printed from the mark on to contain the text.</summary>
        public string WaitForOutput(int mark, string text)
        {
            WaitUntil(() => Output.Substring(mark).Contains(text));
            return Output.Substring(mark);
        }

        /// <summary>Downloads the data package as the toolbar's update does, and waits for it.</summary>
        public void Download()
        {
            OnMain(() => LoadImageViewModel.Instance.ToolbarUpdateButtonCommand.Execute(null));
            WaitUntil(() => !LoadImageViewModel.Instance.IsZipPackageDownloading);
        }

        /// <summary>Serves the standard package again and downloads it.</summary>
        public void RestoreData()
        {
            Environment.SetEnvironmentVariable("OBBEVAN_API_LINK", PackageLink);
            Package = StandardPackage;
            Download();
            WaitUntil(() => LoadImageViewModel.Instance.ChangersList.Count == 3 && LoadImageViewModel.Instance.ChangersList.All(changer => changer.FeedbackPositive >= 0));
        }

        /// <summary>Restarts with stored data and closes the data-load popup that the start shows.</summary>
        public void RestartPastPopup()
        {
            Restart();
            WaitUntil(() => Popup != null);
            Click(OnMain(() => Popup.FindByName<Button>("CloseButton")));
        }

        /// <summary>
        /// The app closed and started again with the same data folder: the old pages disappear, a
        /// new App is shown as the start shows it. The view models live on in this process.
        /// </summary>
        public void Restart()
        {
            OnMain(() =>
            {
                var old = Application.Current.MainPage;
                old.SendDisappearing();
                // The old pages are gone with the old process: they no longer follow the view models.
                foreach (var page in Descendants(old).OfType<Page>().Append(old))
                    page.BindingContext = null;
                PhonePlatform.PhonePlatform.Current.Show(new App());
            });
        }

        public static Page ModalPage => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

        public static Page Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        public static void Activate(MenuItem item)
        {
            OnMain(() => ((IMenuItemController)item).Activate());
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void Tap(View view)
        {
            OnMain(() =>
            {
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(view);
            });
        }

        public static void Click(IButtonController button)
        {
            OnMain(button.SendClicked);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
