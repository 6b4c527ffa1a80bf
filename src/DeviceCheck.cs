/*
 * Main window. On load it starts a looping progress bar and adds an embedded Chromium page bound
 * to a DeviceCheckMessageBridge. The page's first bridge message counts as proof that the browser
 * works and hides the progress bar. If building the browser throws, a CefNotFoundAlert is shown
 * instead. On closing, the bridge callback is replaced with a no-op, the timer and controls are
 * removed, and Chromium is shut down only if it had loaded.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CefSharp;

namespace SelmeNex.DeviceCheck
{
    public class DeviceCheck : Form
    {
        /// <summary>
        /// File URL of app/index.html next to the executing assembly. If the assembly directory
        /// cannot be resolved, the path becomes relative.
        /// </summary>
        public string DeviceCheckHtml = $"file:///{Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? "", @"app/index.html")}";
        private bool _hasChecked = false;
        private bool _hasCefLoaded = false;
        private Timer _progressUpdate;
        private ChromeBrowser _browser;
        private DeviceCheckMessageBridge _bridge;
        private ProgressBar pDeviceCheck;
        private System.ComponentModel.IContainer components = null;

        public DeviceCheck()
        {
            InitializeComponent();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceCheck));
            resources.ApplyResources(this, "$this");
        }

        private void DeviceCheck_Load(object sender, EventArgs e)
        {
            try
            {
                StartProgress();
                CheckCef(EndProgress);
            }
            catch (Exception ex)
            {
                Logger.LogError("While loading CEF", ex);
                var failure = new CefNotFoundAlert();
                Controls.Add(failure);

                EndProgress();
            }
        }

        private void DeviceCheck_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                CleanupCheckingProcess();
            }
            catch (Exception x)
            {
                Logger.LogError("While shutting down", x);
            }
        }

        private void StartProgress()
        {
            // The timer ticks every 250 ms and advances the bar by 10 modulo 100, so a value of 90
            // wraps to 0 and the bar loops. The timer disposes itself on the first tick after
            // EndProgress has set _hasChecked.
            _progressUpdate = new Timer {Interval = (int) TimeSpan.FromSeconds(0.25).TotalMilliseconds};
            _progressUpdate.Tick += (o, args) =>
            {
                pDeviceCheck.Invoke((Action) (() => { pDeviceCheck.Value = (pDeviceCheck.Value + 10) % 100; }));
                if (_hasChecked) _progressUpdate.Dispose();
            };
            _progressUpdate.Enabled = true;
            _progressUpdate.Start();
        }

        private void CleanupCheckingProcess()
        {
            if (_bridge != null)
            {
                // The no-op means a first message arriving during shutdown no longer marks CEF as
                // loaded or touches the progress bar.
                _bridge.OnFirstMessageReceived = () => { };
            }
            _progressUpdate?.Dispose();
            Controls.Clear();
            // Cef.Shutdown is called only when the page has proven that CEF loaded.
            if (_hasCefLoaded)
            {
                _browser?.Dispose();
                Cef.Shutdown();
            }
        }

        private void CheckCef(Action onLoaded)
        {
            var factory = new ReplayChromeBrowserDeviceCheckFactory();
            _bridge = new DeviceCheckMessageBridge(new DeviceCheckService());

            _browser = factory.Create(DeviceCheckHtml, "", _bridge);
            // Runs on the bridge's first message. CEF counts as loaded only if the browser control
            // is visible, and only then does the progress end.
            _bridge.OnFirstMessageReceived = () =>
            {
                if (_browser.BrowserControl.Visible)
                {
                    _hasCefLoaded = true;
                    onLoaded();
                }
            };
            Controls.Add(_browser.BrowserControl);
        }

        private void EndProgress()
        {
            pDeviceCheck.Invoke((Action)(() =>
            {
                _hasChecked = true;
                pDeviceCheck.Visible = false;
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pDeviceCheck = new ProgressBar();
            SuspendLayout();
            // 
            // pDeviceCheck
            // 
            pDeviceCheck.Location = new Point(239, 339);
            pDeviceCheck.Name = "pDeviceCheck";
            pDeviceCheck.Size = new Size(298, 23);
            pDeviceCheck.TabIndex = 2;
            // 
            // DeviceCheck
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 703);
            Controls.Add(pDeviceCheck);
            Name = "DeviceCheck";
            Text = "SelmeNex Check";
            FormClosing += DeviceCheck_FormClosing;
            Load += DeviceCheck_Load;
            ResumeLayout(false);
        }
    }
}
