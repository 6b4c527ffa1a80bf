/*
 * Tests drive DeviceCheckMessageBridge the way the page does. Each Send passes it a message name,
 * an argument string and fresh resolve and reject callbacks, then waits up to 30 seconds for
 * either callback and returns its text. Page gives each test a fresh working folder, captured
 * output and a cleared Config.Instance, so results.csv and config.json start absent. The three
 * tests cover logging and rejection, the CSV that save-results appends and results reads back, and
 * the connection check against a local HTTP listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SelmeNex.DeviceCheck.Tests
{
    public class BridgeTests : Page
    {
        private int _firstMessages;
        private readonly DeviceCheckMessageBridge _bridge = new DeviceCheckMessageBridge(new DeviceCheckService());

        public BridgeTests()
        {
            _bridge.OnFirstMessageReceived = () => _firstMessages++;
        }

        [Fact]
        public async Task FirstCallIsSignalledOnceUnknownResolvesNullAndErrorsReject()
        {
            Assert.Equal("resolve: null", await Send("ping", "x"));
            Assert.Contains("ERROR Unhandled message: ping(x)", Output);

            // A blank argument is expected to reject, and the rejection text must match the error
            // line logged in Output.
            var rejected = await Send("save-results", " ");
            Assert.StartsWith("reject: Error occured while handling request save-results: ", rejected);
            Assert.Contains($"ERROR {rejected.Substring("reject: ".Length)}", Output);
            // Two calls were made, yet the first-message hook must have run only once.
            Assert.Equal(1, _firstMessages);
        }

        [Fact]
        public async Task SavedResultsAreAppendedWithTheMeasuredDetailsAndTheLastOneComesBack()
        {
            // With no results.csv yet, results resolves one entry with all fields empty, and the
            // file exists afterwards.
            Assert.Equal("resolve: [{\"school\":null,\"room\":null,\"device\":null,\"isReady\":false}]",
                await Send("results"));
            Assert.True(File.Exists(Path.Combine(Parent, "results.csv")));

            // The measured values are read back so that the expected CSV line can be built from
            // the same figures on any machine.
            var info = JObject.Parse((await Send("system-info")).Substring("resolve: ".Length));
            // No config.json here: the placeholder URL fails.
            Assert.Equal("resolve: {\"web\":false,\"connections\":{\"passed\":0,\"failed\":1}}", await Send("connection"));
            // The second entry has no device or isReady, so its row below has an empty device
            // column and ends in False.
            Assert.Equal("resolve: null", await Send("save-results",
                "[{\"school\":\"North\",\"room\":\"R1\",\"device\":\"PC-7\",\"isReady\":true},{\"school\":\"South\",\"room\":\"R2\"}]"));

            var screen = Screen.PrimaryScreen.Bounds;
            var processor = info["processor"];
            Assert.False(string.IsNullOrEmpty((string) processor["brand"]));
            // The columns run as screen, OS, processor, memory, storage, web status and connection
            // count. "Failed,0 / 1 connected" follows from the connection result above, which had
            // 0 passed and 1 failed.
            var measured = $"{screen.Width} x {screen.Height}px,{Environment.OSVersion.VersionString}," +
                           $"{processor["manufacturer"]} {processor["brand"]} {processor["speed"]}MHZ," +
                           $"{((long) info["memory"]["total"]).ByteSizeToHumanString()}," +
                           $"{((long) info["storage"]["total"]).ByteSizeToHumanString()},Failed,0 / 1 connected";
            Assert.Equal(new[] {$"North,R1,PC-7,{measured},True", $"South,R2,,{measured},False"},
                File.ReadAllLines(Path.Combine(Parent, "results.csv")));

            // Only the last row comes back, and its empty device column reads as null.
            Assert.Equal("resolve: [{\"school\":\"South\",\"room\":\"R2\",\"device\":null,\"isReady\":false}]",
                await Send("results"));
        }

        [Fact]
        public async Task ConnectionCountsReachableAndUnreachableUrlsFromConfig()
        {
            using (var server = new HttpListener())
            {
                var url = $"http://localhost:{FreePort()}/";
                server.Prefixes.Add(url);
                server.Start();
                // Answers every request with an empty response until the listener is disposed.
                _ = Task.Run(() =>
                {
                    while (true)
                        server.GetContext().Response.Close();
                });
                // config.json is read from the per-test working folder. The second URL uses
                // another free port with nothing listening, so exactly one connection fails. The
                // doubled braces are literal braces in the interpolated string.
                File.WriteAllText("config.json", $"{{\"web\":\"{url}\",\"connections\":[\"{url}\",\"http://localhost:{FreePort()}/\"]}}");

                Assert.Equal("resolve: {\"web\":true,\"connections\":{\"passed\":1,\"failed\":1}}", await Send("connection"));
            }
        }

        /// <summary>
        /// Sends one call as the page does and returns "resolve: value" or "reject: value".
        /// </summary>
        private async Task<string> Send(string message, string args = "")
        {
            var resolve = new Callback("resolve");
            var reject = new Callback("reject");
            _bridge.SendMessage(message, args, resolve, reject);
            // The 30-second delay only bounds the wait, and the NotSame check fails the test if
            // neither callback fired in time.
            var timeout = Task.Delay(TimeSpan.FromSeconds(30));
            var settled = await Task.WhenAny(resolve.Value.Task, reject.Value.Task, timeout);
            Assert.NotSame(timeout, settled);
            // The cast holds because the settled task is one of the two TaskCompletionSource
            // tasks, both Task<string>.
            return ((Task<string>) settled).Result;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose an unused port, which is freed again by Stop so the
            // caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private class Callback : IJavascriptCallback
        {
            private readonly string _name;
            public readonly TaskCompletionSource<string> Value = new TaskCompletionSource<string>();

            public Callback(string name)
            {
                _name = name;
            }

            public bool CanExecute => true;

            public Task ExecuteAsync(params object[] parms)
            {
                // TrySetResult keeps a second call from throwing, and a null first argument prints
                // as "null" to match the expected strings.
                Value.TrySetResult($"{_name}: {parms[0] ?? "null"}");
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }
    }
}
