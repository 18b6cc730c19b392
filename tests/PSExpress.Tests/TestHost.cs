using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using PSExpress.Services;
using Windows.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSExpress.Tests
{
    /// <summary>Gives the test run a data folder of its own and reads what the host prints.</summary>
    internal static class TestHost
    {
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            Environment.SetEnvironmentVariable("PSEXPRESS_DATA", Path.Combine(Path.GetTempPath(), "psexpress-tests-" + Guid.NewGuid().ToString("N")));
        }

        private static readonly HttpClient client = new HttpClient();

        /// <summary>The stand-in services, started once on a free port, with the settings pointing the app at them.</summary>
        private static readonly Lazy<string> services = new Lazy<string>(() =>
        {
            WebApplication app = StandInServices.Start(0, SeedImages());
            string host = "localhost:" + new Uri(app.Urls.First()).Port;
            foreach (string key in new[] { "TRACKING_SERVER_URL", "MBOX_SERVER_URL", "GRAPH_SERVER_URL", "OZ_SERVER_URL", "IMS_SERVER_URL" })
                ApplicationData.Current.LocalSettings.Values[key] = host;
            return "https://" + host;
        });

        internal static string Services { get { return services.Value; } }

        /// <summary>Stand-in services of their own for the app's runs, which change what they hold.</summary>
        private static readonly Lazy<string> appServices = new Lazy<string>(() => "https://localhost:" + new Uri(StandInServices.Start(0, SeedImages()).Urls.First()).Port);

        internal static string AppServices { get { return appServices.Value; } }

        /// <summary>A 1x1 grey JPEG, the picture every seeded asset and test upload carries.</summary>
        internal static readonly byte[] Picture = Convert.FromBase64String("/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z");

        /// <summary>The Oz service's seed: 95 albums, more than a page, the first with 95 assets and the others with one.</summary>
        private static string SeedImages()
        {
            string root = Path.Combine(Path.GetTempPath(), "psexpress-seed-" + Guid.NewGuid().ToString("N"));
            for (int album = 0; album < 95; album++)
            {
                string folder = Directory.CreateDirectory(Path.Combine(root, "Album " + album.ToString("D3"))).FullName;
                for (int asset = 0; asset < (album == 0 ? 95 : 1); asset++)
                    File.WriteAllBytes(Path.Combine(folder, "photo" + asset.ToString("D3") + ".jpg"), Picture);
            }
            return root;
        }

        internal static JsonElement[] Get(string path)
        {
            return JsonSerializer.Deserialize<JsonElement[]>(client.GetStringAsync(Services + path).Result);
        }

        internal static string Printed(Action action)
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(original); }
            return output.ToString();
        }

        internal static void InCulture(string name, Action action)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(name);
            try { action(); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }

        internal static bool Eventually(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(15)) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
