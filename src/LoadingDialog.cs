/*
 * Shows a topmost notice form whose Close item in the system menu is greyed out through User32 in
 * the constructor. Its FormClosing handler sets the cancel flag from CancelAllowed, so whether a
 * close goes through depends on that field. On load the window keeps its horizontal position and
 * moves so that its top edge is 100 pixels from the top.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace welbeRex
{
    public class LoadingDialog : Form
    {
        const uint SC_CLOSE = 0xF060;
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_GRAYED = 0x00000001;

        internal bool CancelAllowed = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;

        public LoadingDialog()
        {            
            InitializeComponent();
            // Reading Handle creates the native window, so the system menu exists and can be
            // changed before the form is shown.
            EnableMenuItem(GetSystemMenu(Handle, false), SC_CLOSE, MF_GRAYED);
        }

        [DllImport("User32")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        [DllImport("User32")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        private void LoadingDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            e.Cancel = CancelAllowed;
        }

        private void LoadingDialog_Load(object sender, EventArgs e)
        {
            Location = new Point(Location.X, 100);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadingDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // LoadingDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(235, 242, 249);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadingDialog";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.LoadingDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoadingDialog_FormClosing);
            this.ResumeLayout(false);
        }

    }
}
