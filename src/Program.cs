/*
 * Entry point that runs the DeviceCheck window on an STA thread, as WinForms requires. Any
 * exception escaping the window is logged and shown to the user with its innermost message.
 */
using System;
using System.Windows.Forms;

namespace SelmeNex.DeviceCheck
{
    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                Application.Run(new DeviceCheck());
            }
            catch (Exception e)
            {
                MessageBox.Show(Logger.LogError($@"Install the SelmeNex Framework before using this tool.
If this message continues, contact support.
Reason: {e.GetBaseException().Message}", e), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
