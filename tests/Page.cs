using System;
using System.IO;
using System.Threading.Tasks;
using CefSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelmeNex.DeviceCheck.Tests
{
    /// <summary>
    /// Runs each test in a fresh working folder inside a fresh parent (where results.csv and the
    /// installer go), with standard output captured; restores both afterwards.
    /// </summary>
    public abstract class Page : IDisposable
    {
        private readonly string _previousFolder = Environment.CurrentDirectory;
        private readonly TextWriter _previousOut = Console.Out;
        private readonly StringWriter _output = new StringWriter();
        protected readonly string Parent = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected Page()
        {
            Directory.CreateDirectory(Path.Combine(Parent, "work"));
            Environment.CurrentDirectory = Path.Combine(Parent, "work");
            Console.SetOut(TextWriter.Synchronized(_output));
            typeof(Config).GetProperty(nameof(Config.Instance)).SetValue(null, null);
        }

        protected string Output => _output.ToString();

        /// <summary>
        /// Sends one call as the page does and returns "resolve: value" or "reject: value".
        /// </summary>
        protected static async Task<string> Send(DeviceCheckMessageBridge bridge, string message, string args = "")
        {
            var resolve = new Callback("resolve");
            var reject = new Callback("reject");
            bridge.SendMessage(message, args, resolve, reject);
            var timeout = Task.Delay(TimeSpan.FromSeconds(30));
            var settled = await Task.WhenAny(resolve.Value.Task, reject.Value.Task, timeout);
            Assert.NotSame(timeout, settled);
            return ((Task<string>) settled).Result;
        }

        public void Dispose()
        {
            Console.SetOut(_previousOut);
            Environment.CurrentDirectory = _previousFolder;
            Directory.Delete(Parent, true);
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
                Value.TrySetResult($"{_name}: {parms[0] ?? "null"}");
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }
    }
}
