/*
 * Shows a failure panel with a dark red heading and a clickable teal caption. Clicking the caption
 * starts the framework installer through FrameworkLauncher and then exits the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelmeNex.DeviceCheck
{
    public class CefNotFoundAlert : UserControl
    {
        private Label label1;
        private Label label2;
        private System.ComponentModel.IContainer components = null;

        public CefNotFoundAlert()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exit runs only after Run returns, so the installer has been started, or the not-found
        /// message box dismissed, before the application shuts down.
        /// </summary>
        private void label1_Click(object sender, EventArgs e)
        {
            FrameworkLauncher.Run();
            Application.Exit();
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
            label1 = new Label();
            label2 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 18.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.ForeColor = Color.FromArgb(7, 160, 173);
            label1.Location = new Point(100, 254);
            label1.Name = "label1";
            label1.Size = new Size(468, 29);
            label1.TabIndex = 0;
            label1.Text = "Run SelmeNex Framework Installer";
            label1.Click += label1_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 28.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label2.ForeColor = Color.DarkRed;
            label2.Location = new Point(108, 170);
            label2.Name = "label2";
            label2.Size = new Size(443, 44);
            label2.TabIndex = 1;
            label2.Text = "Embedded Chrome Failed";
            // 
            // CefNotFoundAlert
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "CefNotFoundAlert";
            Size = new Size(657, 466);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
