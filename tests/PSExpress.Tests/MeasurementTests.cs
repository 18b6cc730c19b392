/*
 * Drives the app's measurement code end to end against the local test services and checks what
 * they record. Each test calls the tracking helpers, the library, an mbox factory or a worker
 * directly, then polls the recorded hits or mbox requests until the expected one shows up. Hits
 * are filtered by the visitor ID stored in local settings, so hits sent by other app runs are
 * ignored. Several tests read and write shared local settings, so the test that switches tracking
 * off turns it back on in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Net.Http;
using PSExpress.Pages;
using VALMETRA.Measurement;
using Windows.Storage;
using Xunit;

namespace PSExpress.Tests
{
    public class MeasurementTests
    {
        /// <summary>The hits of this test run's visitor (the app runs of other tests are other visitors).</summary>
        private static JsonElement[] Hits(Func<string, bool> match)
        {
            // The visitor ID is read again on each call. If none has been stored yet, no hit can
            // belong to this run and an empty array is returned.
            object visitorId = ApplicationData.Current.LocalSettings.Values["VALMETRA_AppMeasurement_StoredDefaults_VisitorID"];
            if (visitorId == null) return new JsonElement[0];
            // The trailing ampersand keeps one ID from matching a longer one that starts with it:
            // vid=abc& is not contained in vid=abcd&.
            string visitor = "vid=" + visitorId + "&";
            // Hits of other visitors become default(JsonElement), whose ValueKind is Undefined,
            // and the Where drops them. The match function then sees each remaining query already
            // unescaped.
            return TestHost.Get("/hits").Select(h => Uri.UnescapeDataString(h.GetProperty("query").GetString()).Contains(visitor) ? h : default(JsonElement))
                .Where(h => h.ValueKind != JsonValueKind.Undefined && match(Uri.UnescapeDataString(h.GetProperty("query").GetString()))).ToArray();
        }

        /// <summary>
        /// Waits until at least one matching hit has arrived, then requires exactly one. Single
        /// throws if a second matching hit came, so a duplicate send fails the test.
        /// </summary>
        private static JsonElement ArrivedHit(Func<string, bool> match)
        {
            Assert.True(TestHost.Eventually(() => Hits(match).Length > 0));
            return Hits(match).Single();
        }

        /// <summary>
        /// xUnit creates a new instance for every test, so these checks and the measurement
        /// configuration run again before each one.
        /// </summary>
        public MeasurementTests()
        {
            Assert.NotNull(TestHost.Services);
            TrackingHelper.ConfigureAppMeasurement();
        }

        [Fact]
        public void ATrackedStateArrivesWithItsValues()
        {
            TrackingHelper.TrackCustomAppState("Main", "Camera");
            // The two arguments arrive joined as "Main: Camera" in the page name, which is what
            // the match looks for.
            JsonElement hit = ArrivedHit(q => q.Contains("pageName=Main: Camera"));

            string query = Uri.UnescapeDataString(hit.GetProperty("query").GetString());
            Assert.Equal("YOUR_REPORT_SUITE_ID", hit.GetProperty("reportSuites").GetString());
            Assert.Contains("ce=UTF-8", query);
            // The visitor ID must be exactly 36 lowercase hex characters, and the timestamp must
            // be digits only, each bounded by ampersands or the query's ends.
            Assert.Matches("(^|&)vid=[0-9a-f]{36}(&|$)", query);
            Assert.Matches("(^|&)ts=[0-9]+(&|$)", query);
            Assert.Contains("&c.&", query);
            Assert.Contains("a.OSVersion=Windows 8", query);
            // Only the prefix of the user agent is fixed. The rest may vary.
            Assert.StartsWith("Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2", hit.GetProperty("userAgent").GetString());
        }

        [Fact]
        public void TrackingSwitchedOffSendsNothingAndStaysOff()
        {
            try
            {
                // Switching off is stored as the boolean false under OmnitureEnabled. The
                // configuration call after it reads that setting back, so tracking must stay off.
                TrackingHelper.SwitchTracking(false);
                Assert.Equal(false, ApplicationData.Current.LocalSettings.Values["OmnitureEnabled"]);
                TrackingHelper.ConfigureAppMeasurement();
                Assert.False(TrackingHelper.isTracking());
                TrackingHelper.TrackCustomAppState("Main", "While off");
                // The state is checked on the thread pool, so it is left time to run while off.
                System.Threading.Thread.Sleep(500);
            }
            finally
            {
                // Tracking is restored even when an assertion above fails, because the setting
                // persists in local settings and would otherwise silence the later tests.
                TrackingHelper.SwitchTracking(true);
            }
            TrackingHelper.TrackCustomAppState("Main", "Back on");
            // The arrival of the later hit shows that sending works again. Only once it has
            // arrived is the absence of the earlier hit meaningful.
            ArrivedHit(q => q.Contains("pageName=Main: Back on"));
            Assert.Empty(Hits(q => q.Contains("While off")));
        }

        [Fact]
        public void SessionsSendLifecycleAndCountsAndAResumeIsNoNewSession()
        {
            // Two image-opened counts and one image-shared count are saved before the session
            // starts. The counts hit below must then carry c50=2 and c52=1, and no c51.
            TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGEOPENED);
            TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGEOPENED);
            TrackingHelper.SaveCountFor(TrackingHelper.PSXOMNITURECOUNTTYPE.IMAGESHARED);
            // The session starts under the German culture, yet the install date below must still
            // be numbers separated by slashes with a four-digit year.
            TestHost.InCulture("de-DE", TrackingHelper.StartSession);

            JsonElement lifecycle = ArrivedHit(q => q.Contains("pev2=VALMETRA BP Event"));
            string query = Uri.UnescapeDataString(lifecycle.GetProperty("query").GetString());
            Assert.Contains("pe=o", query);
            Assert.Matches("pageName=PSExpress/1.0.0.0 1.0 \\(1.0.0.0\\) Install", query);
            Assert.Contains("a.InstallEvent=InstallEvent", query);
            Assert.Contains("a.Launches=1", query);
            Assert.Matches("a.InstallDate=[0-9]+/[0-9]+/[0-9]{4}&", query);
            string counts = Uri.UnescapeDataString(ArrivedHit(q => q.Contains("c50=2")).GetProperty("query").GetString());
            Assert.Contains("c52=1", counts);
            Assert.DoesNotContain("c51=", counts);
            // Once the counts have been sent, the stored image-opened counter is reset to zero.
            Assert.Equal(0, ApplicationData.Current.LocalSettings.Containers["OMNITURESESSIONDATA"].Values["ImageOpened"]);

            TrackingHelper.StopSession();
            // The test waits for StopSession to write true under OMCK7 before starting again. This
            // makes the next StartSession a resume.
            Assert.True(TestHost.Eventually(() => ApplicationData.Current.LocalSettings.Values["OMCK7"] is true));
            TrackingHelper.StartSession();
            TrackingHelper.TrackCustomAppState("Main", "After resume");
            string after = Uri.UnescapeDataString(ArrivedHit(q => q.Contains("pageName=Main: After resume")).GetProperty("query").GetString());
            // After the resume no counts are sent again, and the only lifecycle hit is the one
            // from the first start.
            Assert.DoesNotContain("c50=", after);
            Assert.Single(Hits(q => q.Contains("pev2=VALMETRA BP Event")));
        }
    
        [Fact]
        public void MboxLoadsItsContentOrTheDefaultAndKeepsItsCookies()
        {
            // Only the offer mbox is given content on the service, so the other mbox must fall
            // back to its default.
            new HttpClient().PutAsync(TestHost.Services + "/mbox/offer", new StringContent("Spring sale")).Result.EnsureSuccessStatusCode();
            var factory = new MboxFactory("psx");
            string offer = null, other = null;
            MboxImpl offerBox = factory.Create("offer", content => offer = content);
            MboxImpl otherBox = factory.Create("other", content => other = content);
            offerBox.defaultContent = otherBox.defaultContent = "default";
            offerBox.Load();
            otherBox.Load();
            Assert.True(TestHost.Eventually(() => offer != null && other != null));
            Assert.Equal("Spring sale", offer);
            Assert.Equal("default", other);
            offer = null;
            offerBox.Load();
            // A second load of the same mbox must call back with its content again.
            Assert.True(TestHost.Eventually(() => offer == "Spring sale"));
            // The load from this unreachable server fails, so the callback must receive the
            // default content instead.
            MboxImpl unreachable = new MboxFactory("psx") { mboxServerURL = "https://127.0.0.1:1" }.Create("offer", content => other = content);
            unreachable.defaultContent = "unreachable";
            unreachable.Load();
            Assert.True(TestHost.Eventually(() => other == "unreachable"));

            factory.RecordEvent("offer");
            // Recording an event stores the response cookies as a string array under CookieJar.
            // The name=value part of the first cookie must be the mboxPC one.
            Assert.True(TestHost.Eventually(() => ApplicationData.Current.LocalSettings.Values["CookieJar"] is string[]));
            string visitor = ((string[])ApplicationData.Current.LocalSettings.Values["CookieJar"])[0].Split(';')[0];
            Assert.StartsWith("mboxPC=", visitor);
            factory.RecordEvent("offer");
            // The next event must send that stored cookie back, as the service's list of mbox
            // requests shows.
            Assert.True(TestHost.Eventually(() => TestHost.Get("/mbox-requests").Any(r => r.GetProperty("cookie").GetString().Contains(visitor))));

            factory.ClearCookies();
            Assert.Null(ApplicationData.Current.LocalSettings.Values["CookieJar"]);
        }

        [Fact]
        public void ContextDataValuesArriveWholeWhateverTheirTypeOrTheCulture()
        {
            TestHost.InCulture("de-DE", () => VALMETRA_Measurement.Instance.TrackAppState("Values", new Dictionary<string, object>
                { { "ratio", 1.5 }, { "size", 5000000000L }, { "shown", true }, { "tags", new List<string> { "a&b=c", "d,e" } } }));
            // The query is deliberately left escaped here, so the escaping of each value can be
            // checked.
            string query = ArrivedHit(q => q.Contains("pageName=Values")).GetProperty("query").GetString();
            // 1.5 stays 1.5 even though German formatting would write 1,5. The long value arrives
            // whole, the boolean as True, and the list items are joined by commas, with each
            // item's own &, = and , escaped.
            Assert.Contains("&ratio=1.5&size=5000000000&shown=True&tags=a%26b%3Dc,d%2Ce&", query);
        }

        private static bool HitArrived(string reportSuite)
        {
            // Unlike Hits, this ignores the visitor and finds a worker hit only by its report
            // suite, here queued or cleared.
            return TestHost.Eventually(() => TestHost.Get("/hits").Any(h => h.GetProperty("reportSuites").GetString() == reportSuite));
        }

        [Fact]
        public void AWorkerKeepsSendingAfterOfflineANoContentAnswerAndAClearedFailedSend()
        {
            // The worker is taken offline before queueing, so both requests wait. Bringing it
            // online must deliver them and leave the queue empty.
            var worker = new VALMETRA_Worker { trackOffline = true, offlineLimit = 10 };
            worker.TakeOffline();
            worker.Queue(new HttpRequestMessage(HttpMethod.Put, TestHost.Services + "/mbox/queued") { Content = new StringContent("Queued") });
            worker.Queue(new HttpRequestMessage(HttpMethod.Get, TestHost.Services + "/hit/queued"));
            worker.BringOnline(true);
            Assert.True(HitArrived("queued"));
            Assert.True(TestHost.Eventually(() => worker.TrackingSizeQueue() == 0));

            // A send that hangs while the queue is cleared, then fails; going offline waits for it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, read back from LocalEndpoint below.
            listener.Start();
            var cleared = new VALMETRA_Worker();
            // This listener accepts connections but never answers, so the request hangs once its
            // connection is accepted.
            cleared.Queue(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/hit/hangs"));
            // This check relies on /proc/self/fd. At this point, no open descriptor of this
            // process may point to the OfflineHits.txt file.
            Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => (new FileInfo(fd).LinkTarget ?? "").EndsWith("OfflineHits.txt"));
            // The queue is cleared while the accepted connection is still open. Disposing the
            // socket afterwards makes the hanging send fail.
            using (listener.AcceptSocket())
                cleared.ClearTrackingQueue();
            listener.Stop();
            // After the failed send, going offline and online again must leave the worker able to
            // deliver a new hit.
            cleared.TakeOffline();
            cleared.BringOnline(true);
            cleared.Queue(new HttpRequestMessage(HttpMethod.Get, TestHost.Services + "/hit/cleared"));
            Assert.True(HitArrived("cleared"));
        }
    }
}
