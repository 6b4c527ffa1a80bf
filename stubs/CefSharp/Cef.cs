// Stand-in for CefSharp, which is Windows-only and not served here: only the members the program
// calls. It renders nothing and runs no script; ChromiumWebBrowser replays page calls typed on
// standard input.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(WinForms.CefSettings settings)
        {
            return IsInitialized = true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public interface IJavascriptCallback : IDisposable
    {
        bool CanExecute { get; }
        Task ExecuteAsync(params object[] parms);
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class JavascriptObjectRepository
    {
        internal readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync)
        {
            Objects[name] = objectToBind;
        }
    }
}
