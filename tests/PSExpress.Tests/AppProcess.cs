using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace PSExpress.Tests
{
    /// <summary>
    /// The app run from its start as its own process, on a data folder of its own, pointed at the
    /// stand-in services and driven by the host stand-in's input lines.
    /// </summary>
    internal sealed class AppProcess : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        /// <param name="offline">Runs the app in a network namespace of its own, which has no network.</param>
        internal AppProcess(string dataFolder = null, string file = null, string imsHost = null, bool offline = false)
        {
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "psexpress-app-" + Guid.NewGuid().ToString("N"));
            string host = new Uri(TestHost.AppServices).Authority;
            var start = new ProcessStartInfo(offline ? "unshare" : "dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            if (offline)
            {
                start.ArgumentList.Add("-n");
                start.ArgumentList.Add("dotnet");
            }
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PSExpress.dll"));
            foreach (string key in new[] { "OZ_SERVER_URL", "TRACKING_SERVER_URL", "GRAPH_SERVER_URL", "MBOX_SERVER_URL" })
            {
                start.ArgumentList.Add("--setting");
                start.ArgumentList.Add(key + "=" + host);
            }
            start.ArgumentList.Add("--setting");
            start.ArgumentList.Add("IMS_SERVER_URL=" + (imsHost ?? host));
            if (file != null) start.ArgumentList.Add(file);
            start.Environment["PSEXPRESS_DATA"] = DataFolder;
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        internal string DataFolder { get; private set; }

        internal string Output { get { lock (output) return output.ToString(); } }

        internal void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>Waits until the output holds the text.</summary>
        internal void Expect(string text)
        {
            Assert.True(TestHost.Eventually(() => Output.Contains(text)), "the app did not print \"" + text + "\":\n" + Output);
        }

        /// <summary>Asks for what is shown until it holds the text; returns that showing.</summary>
        internal string Shows(string text)
        {
            return Shows(shown => shown.Contains(text), text);
        }

        internal string Shows(Func<string, bool> seen, string what)
        {
            string shown = null;
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                int from = Output.Length;
                Send("show");
                Thread.Sleep(300);
                shown = Output.Substring(from);
                if (seen(shown)) return shown;
            }
            Assert.Fail("the app did not show " + what + ":\n" + shown);
            return shown;
        }

        /// <summary>Ends the input: the app is suspended and exits.</summary>
        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(30000)) process.Kill();
            process.WaitForExit();
        }
    }
}
