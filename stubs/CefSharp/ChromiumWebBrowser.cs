// Stand-in for CefSharp.WinForms' browser control: it renders nothing and runs no script. Once
// its handle exists it reads page calls from standard input, one a line, written as the page makes
// them: deviceCheck.sendMessage("results", "") calls the object registered as deviceCheck (method
// names ignore case), its IJavascriptCallback parameters printing "<name>: <value>";
// console.log("text") raises ConsoleMessage.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace CefSharp.WinForms
{
    public class CefSettings
    {
        public string CachePath { get; set; }
    }

    public class ChromiumWebBrowser : Control
    {
        private static readonly Regex Call = new Regex(@"^\s*(\w+)\.(\w+)\((.*)\)\s*;?\s*$");

        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public void Load(string url)
        {
            Address = url;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
        }

        /// <summary>
        /// Does nothing in this stub, whereas CefSharp's Reload reloads the current page and skips
        /// the cache when ignoreCache is true.
        /// </summary>
        public void Reload(bool ignoreCache)
        {
        }

        /// <summary>
        /// Opens nothing in this stub, whereas CefSharp opens the developer tools window for the
        /// page.
        /// </summary>
        public void ShowDevTools()
        {
        }

        public void ExecuteScriptAsync(string script)
        {
            // Prints the script to standard output instead of running it in the page's main frame
            // as CefSharp does.
            Console.WriteLine(script);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Load(Address);
            var input = Console.In;
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    Run(line);
            }) {IsBackground = true}.Start();
        }

        private void Run(string line)
        {
            try
            {
                var call = Call.Match(line);
                if (!call.Success)
                    throw new FormatException($"Unexpected input: {line}");
                string name = call.Groups[1].Value, member = call.Groups[2].Value;
                var args = JArray.Parse($"[{call.Groups[3].Value}]");
                if (name == "console" && member == "log")
                {
                    ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs(string.Join(" ", args)));
                    return;
                }
                if (!JavascriptObjectRepository.Objects.TryGetValue(name, out var target))
                    throw new MissingMemberException($"{name} is not defined");
                var method = target.GetType().GetMethods().FirstOrDefault(m =>
                    string.Equals(m.Name, member, StringComparison.OrdinalIgnoreCase))
                    ?? throw new MissingMemberException($"{name}.{member} is not a function");
                var parameters = method.GetParameters().Select((p, i) =>
                    p.ParameterType == typeof(IJavascriptCallback) ? new PrintingCallback(p.Name)
                    : i < args.Count ? args[i].ToObject(p.ParameterType) : null).ToArray();
                method.Invoke(target, parameters);
            }
            catch (Exception x)
            {
                ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs($"Uncaught Error: {x.GetBaseException().Message}"));
            }
        }

        private class PrintingCallback : IJavascriptCallback
        {
            private readonly string _name;

            public PrintingCallback(string name)
            {
                _name = name;
            }

            public bool CanExecute => true;

            public Task ExecuteAsync(params object[] parms)
            {
                Console.WriteLine($"{_name}: {string.Join(", ", parms.Select(p => p ?? "null"))}");
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }
    }
}
