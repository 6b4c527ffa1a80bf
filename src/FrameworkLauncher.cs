/*
 * Finds the first executable whose name contains "framework" in the parent of the working
 * directory and launches it. When none exists, the user is told with a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SelmeNex.DeviceCheck
{
    public static class FrameworkLauncher
    {
        public static string ReplayFolder => @"..\";

        public static IntPtr Run()
        {
            var installer = FrameworkInstaller;
            if (installer == null)
            {
                MessageBox.Show("SelmeNex Check not found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return IntPtr.Zero;
            }
            // The process starts with the installer's own folder as its working directory.
            // IntPtr.Zero is returned only when no installer was found.
            var installerProcess = Process.Start(new ProcessStartInfo
            {
                FileName = Path.GetFileName(installer),
                WorkingDirectory = Path.GetDirectoryName(installer)
            });
            return installerProcess.MainWindowHandle;
        }

        public static string FrameworkInstaller
        {
            get
            {
                // The folder is created if it is absent, so enumeration does not fail on a missing
                // directory. The search does not recurse into subfolders.
                if (!Directory.Exists(ReplayFolder))
                    Directory.CreateDirectory(ReplayFolder);

                return Directory
                    .EnumerateFiles(ReplayFolder, "*framework*.exe",
                        SearchOption.TopDirectoryOnly)
                    .FirstOrDefault();
            }
        }
    }
}
