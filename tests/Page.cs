using System;
using System.IO;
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

        public void Dispose()
        {
            Console.SetOut(_previousOut);
            Environment.CurrentDirectory = _previousFolder;
            Directory.Delete(Parent, true);
        }
    }
}
