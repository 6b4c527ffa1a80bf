/*
 * Wraps a ChromiumWebBrowser, forwards navigation, reload, script and dev-tools calls to it, and
 * exposes it as a WinForms control. The constructor subscribes to the browser's console and
 * address events, so page output and navigation are written to the Logger.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace SelmeNex.DeviceCheck
{
    public class ChromeBrowser
    {
        private readonly ChromiumWebBrowser _browser;
        public string Address => _browser.Address;

        public Control BrowserControl => _browser;

        public void ShowDevTools()
        {
            _browser.ShowDevTools();
        }

        public void Reload(bool clearCache)
        {
            _browser.Reload(clearCache);
        }

        public void Load(string url)
        {
            _browser.Load(url);
        }

        public void ExecuteScriptAsync(string script)
        {
            _browser.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Console messages containing any of these substrings are dropped before logging. The
        /// match is case-sensitive.
        /// </summary>
        private readonly string[] IgnoredLogs = new[]
        {
            "String resource is missing",
            "missing string resources",
        };

        public ChromeBrowser(ChromiumWebBrowser browser)
        {
            _browser = browser;
            _browser.ConsoleMessage += OnConsoleMessage;
            _browser.AddressChanged += OnAddressChanged;
        }


        private void OnAddressChanged(object sender, AddressChangedEventArgs e)
        {
            Logger.LogInfo($"Address changed: {e.Address}");
        }

        /// <summary>
        /// Ignored messages return early. For the rest, the log level comes from a case-insensitive
        /// search for "error": "Uncaught TypeError" is logged as an error and "ready" as info.
        /// </summary>
        private void OnConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            if (IgnoredLogs.Any(ignored => e.Message.Contains(ignored)))
                return;

            var formatMessage = $"Console: {e.Message}";
            if (formatMessage.ToLower().Contains("error"))
                Logger.LogError(formatMessage);
            else
                Logger.LogInfo(formatMessage);
        }

        public void Dispose()
        {
            _browser?.Dispose();
        }
    }
}
