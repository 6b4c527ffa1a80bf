using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

namespace SelmeNex.DeviceCheck
{
    public class ReplayChromeBrowserDeviceCheckFactory
    {
        /// <summary>
        /// Initializes CEF on first use, cachePath "" keeping its cache in memory; the bridge is
        /// bound for the page's script as deviceCheck.
        /// </summary>
        public ChromeBrowser Create(string url, string cachePath, DeviceCheckMessageBridge bridge)
        {
            if (!Cef.IsInitialized)
                Cef.Initialize(new CefSettings {CachePath = cachePath});
            var browser = new ChromiumWebBrowser(url) {Dock = DockStyle.Fill};
            browser.JavascriptObjectRepository.Register("deviceCheck", bridge, true);
            return new ChromeBrowser(browser);
        }
    }
}
