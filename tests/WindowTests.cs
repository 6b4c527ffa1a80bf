/*
 * Tests the DeviceCheck window from start to close. Each test feeds page lines through standard
 * input, opens the form and pumps the message loop until the progress bar hides. It then checks
 * the form's setup or the log text in Output, which comes from Page. Every test relies on the
 * appended bridge call finishing within thirty seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Xunit;

namespace SelmeNex.DeviceCheck.Tests
{
    public class WindowTests : Page
    {
        /// <summary>
        /// Opens the window with the given page lines on the stand-in browser's standard input,
        /// ending with a call to the bridge, and waits for that call to hide the progress bar.
        /// </summary>
        private DeviceCheck Open(params string[] pageLines)
        {
            // The lines are joined with newlines so each is read as a separate input line. With no
            // arguments, only the bridge call is sent.
            Console.SetIn(new StringReader(string.Join("\n", pageLines.Concat(new[] {"deviceCheck.sendMessage(\"ping\", \"\")"}))));
            var form = new DeviceCheck();
            form.Show();
            var progress = form.Controls.OfType<ProgressBar>().Single();
            var clock = Stopwatch.StartNew();
            // DoEvents pumps WinForms messages so browser callbacks reach the UI thread. The
            // 30-second cap stops a hung page from blocking forever, and the assertion below turns
            // a timeout into a failure.
            while (progress.Visible && clock.Elapsed < TimeSpan.FromSeconds(30))
                Application.DoEvents();
            Assert.False(progress.Visible);
            return form;
        }

        [Fact]
        public void StartShowsThePageBesideTheExecutableAndTheFirstCallHidesTheProgressBar()
        {
            using (var form = Open())
            {
                Assert.Equal("SelmeNex Check", form.Text);
                Assert.Equal(DockStyle.Fill, form.Controls.OfType<ChromiumWebBrowser>().Single().Dock);
                var page = Path.Combine(Path.GetDirectoryName(typeof(DeviceCheck).Assembly.Location), "app", "index.html");
                Assert.True(File.Exists(page));
                Assert.Contains($"INFO Address changed: file:///{page}", Output);
            }
        }

        [Fact]
        public void ConsoleMessagesAreFilteredAndLoggedByLevel()
        {
            // The first message matches the filtered text and must leave no trace. Messages
            // starting with "Uncaught" log at ERROR, and the rest log at INFO.
            using (Open("console.log(\"String resource is missing: IDS_TITLE\")", "console.log(\"Uncaught Error: x\")", "console.log(\"page ready\")"))
            {
                Assert.DoesNotContain("String resource is missing", Output);
                Assert.Contains("ERROR Console: Uncaught Error: x", Output);
                Assert.Contains("INFO Console: page ready", Output);
            }
        }

        [Fact]
        public void ClosingDisposesTheBrowserAndShutsCefDown()
        {
            // The form is not in a using block because Close itself must dispose the browser.
            var form = Open();
            var browser = form.Controls.OfType<ChromiumWebBrowser>().Single();
            form.Close();
            Assert.True(browser.IsDisposed);
            Assert.False(Cef.IsInitialized);
            Assert.DoesNotContain("While shutting down", Output);
        }

        [Fact]
        public void InstallerIsTheFirstFrameworkExecutableInTheParentFolder()
        {
            // The parent folder starts with no installer. The text file is also written there, but
            // only the executable should be returned.
            Assert.Null(FrameworkLauncher.FrameworkInstaller);
            File.WriteAllText(Path.Combine(Parent, "framework.txt"), "");
            File.WriteAllText(Path.Combine(Parent, "setup-framework-4.exe"), "");
            Assert.Equal("setup-framework-4.exe", Path.GetFileName(FrameworkLauncher.FrameworkInstaller));
        }
    }
}
