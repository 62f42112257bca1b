using System;
using System.Text;
using System.Threading;
using ObbeVan.PhonePlatform;
using ObbeVan.Services;
using Xamarin.Forms;

namespace ObbeVan.Host
{
    /// <summary>
    /// Does what a phone platform's LoadApplication(new App()) does, on the stand-in platform; the
    /// main thread then serves as the platform's until Ctrl+C or until standard input closes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, args) =>
            {
                args.Cancel = true;
                stop.Cancel();
            };
            new Thread(() =>
            {
                while (Console.In.Read() != -1)
                {
                }
                stop.Cancel();
            }) { IsBackground = true }.Start();

            Start();
            PhonePlatform.PhonePlatform.Current.Run(stop.Token);
        }

        public static App Start()
        {
            // The data files are windows-1251, which a phone's runtime has built in.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            PhonePlatform.PhonePlatform.Init();
            DependencyService.RegisterSingleton<ISQLite>(new SQLiteService());
            DependencyService.RegisterSingleton<ILocalize>(new Localize());
            DependencyService.RegisterSingleton<ICommonPlatformDependentMethods>(new CommonPlatformDependentMethods());
            DependencyService.RegisterSingleton<IAdInterstitial>(new AdInterstitialStandIn());
            DependencyService.RegisterSingleton<IConsent>(new ConsentStandIn());

            var app = new App();
            PhonePlatform.PhonePlatform.Current.Show(app);
            return app;
        }
    }
}
