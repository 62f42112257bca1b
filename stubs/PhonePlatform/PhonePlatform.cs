// Stand-in for the phone's Xamarin.Forms platform (no platform that runs here is served). It gives
// Device.PlatformServices as an Android phone would: one main thread that runs what is posted to
// it, timers and a ticker so that animations run to their end, Application.Properties kept in a
// file in the app's data folder, and system resources. It marks the pages it shows (the main page
// and its children, modal pages, popups) so that their alerts reach it, prints each alert (and
// acknowledges it), each action sheet with its choices (left open for whoever answers it), each
// page that comes to the front and each link opened. Nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObbeVan.PhonePlatform
{
    public sealed class PhonePlatform : IPlatformServices
    {
        private readonly BlockingCollection<Action> _mainQueue = new BlockingCollection<Action>();
        private readonly Thread _mainThread = Thread.CurrentThread;

        public static PhonePlatform Current { get; private set; }

        /// <summary>
        /// Sets the platform up; the calling thread becomes the main thread, and serves as such from
        /// the moment it calls Run.
        /// </summary>
        public static void Init()
        {
            Current = new PhonePlatform();
            Device.PlatformServices = Current;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(Current));
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            MessagingCenter.Subscribe<Page, AlertArguments>(Current, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                alert.SetResult(alert.Accept != null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Current, Page.ActionSheetSignalName, (page, sheet) =>
                Console.WriteLine($"action sheet: {sheet.Title}: {string.Join(" | ", sheet.Buttons)} [{sheet.Cancel}]"));
            PopupNavigation.Instance.Pushed += (sender, popup) => Current.BringToFront(popup, "popup");
        }

        /// <summary>
        /// What LoadApplication does: the app's pages are shown and it starts; then its main page
        /// appears.
        /// </summary>
        public void Show(Application application)
        {
            MarkShown(application.MainPage);
            Console.WriteLine("main page: " + string.Join(" | ", application.MainPage.LogicalChildren.OfType<Page>().Select(page => page.Title)));
            application.ModalPushed += (sender, args) => BringToFront(args.Modal, "modal page");
            application.SendStart();
            application.MainPage.SendAppearing();
        }

        /// <summary>
        /// Serves the main thread until the token is cancelled or the application quits.
        /// </summary>
        public void Run(CancellationToken token)
        {
            try
            {
                foreach (var action in _mainQueue.GetConsumingEnumerable(token))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("unhandled exception: " + e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void BringToFront(Page page, string kind)
        {
            MarkShown(page);
            var shown = (page as IPageContainer<Page>)?.CurrentPage ?? page;
            Console.WriteLine($"{kind}: {shown.GetType().Name} {shown.Title}");
        }

        private static void MarkShown(Page page)
        {
            page.IsPlatformEnabled = true;
            foreach (var child in page.LogicalChildren.OfType<Page>())
                MarkShown(child);
        }

        public bool IsInvokeRequired => Thread.CurrentThread != _mainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            _mainQueue.Add(action);
        }

        public Ticker CreateTicker()
        {
            return new MainThreadTicker(this);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The phone platform stand-in keeps no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("open: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // A tick already queued when the callback declines must not call it again.
            var stopped = false;
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (stopped || callback())
                    return;
                stopped = true;
                timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            _mainQueue.CompleteAdding();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly PhonePlatform _platform;

            public MainThreadContext(PhonePlatform platform)
            {
                _platform = platform;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _platform.BeginInvokeOnMainThread(() => d(state));
            }
        }

        /// <summary>
        /// Sends the animation frames on the main thread, about sixty a second, while any runs.
        /// </summary>
        private sealed class MainThreadTicker : Ticker
        {
            private readonly PhonePlatform _platform;
            private Timer _timer;

            public MainThreadTicker(PhonePlatform platform)
            {
                _platform = platform;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _platform.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Application.Properties in the app's data folder, so that they outlive a restart.
        /// </summary>
        private sealed class PropertiesFile : IDeserializer
        {
            private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

            private static string PathName => Path.Combine(FileSystem.AppDataDirectory, "properties.xml");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(PathName))
                    return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(PathName))
                    return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                using (var stream = File.Create(PathName))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        private sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }
    }
}
