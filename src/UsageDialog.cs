/*
 * Shows a usage tree and the activation state in the caption. On load, the original caption is
 * kept as a format string. InitProgramSettings then reads a new ProgramSettings and fills in the
 * assembly version and a suffix for trial, expired or demonstration mode. The Activate button
 * opens an ActivationDialog and then reads the settings again, so the caption and the button show
 * any code that was just saved.
 */
using System.Windows.Forms;
using System;

namespace welbeRex
{
    public class UsageDialog : Form
    {
        string m_CaptionFormat;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbl01;
        private System.Windows.Forms.Label lbl02;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TreeView lstUsage;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        
        public UsageDialog()
        {
            InitializeComponent();
        }

        private void UsageDialog_Load(object sender, System.EventArgs e)
        {
            // Captured once, because InitProgramSettings overwrites Text on every call and later
            // calls need the pattern before formatting.
            m_CaptionFormat = Text;
            MinimumSize = Size; // Keeps this minimum size.
            lstUsage.FullRowSelect = true;
            lstUsage.Nodes[0].Expand();
            InitProgramSettings();
        }

        private void InitProgramSettings()
        {
            ProgramSettings programSettings = new ProgramSettings();
            // Visible when the program is not activated or the code expires; enabled only if an ID
            // was found, so an unactivated program with no ID gets a visible but disabled button.
            btnActivate.Visible = !programSettings.IsActivated || programSettings.IsExpiring;
            btnActivate.Enabled = programSettings.ExpressActivated && btnActivate.Visible;
            // Expiring and expired gives " - Trial mode (Expired)", activated without expiry gives
            // an empty suffix, and not activated gives " - Demonstration mode".
            Text = string.Format(m_CaptionFormat, Utilities.GetAssemblyVersion(GetType()), 
                programSettings.IsExpiring ? " - Trial mode" + (programSettings.IsExpired ? " (Expired)" : "")
                : programSettings.IsActivated ? "" : " - Demonstration mode");
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            new ActivationDialog(string.Empty).ShowDialog();
            // Runs whatever the dialog returned, since a new ProgramSettings reads back the file
            // that the dialog may have saved.
            InitProgramSettings();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsageDialog));
            this.lbl01 = new System.Windows.Forms.Label();
            this.lbl02 = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.lstUsage = new System.Windows.Forms.TreeView();
            this.btnActivate = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbl01
            // 
            resources.ApplyResources(this.lbl01, "lbl01");
            this.lbl01.Name = "lbl01";
            // 
            // lbl02
            // 
            resources.ApplyResources(this.lbl02, "lbl02");
            this.lbl02.Name = "lbl02";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lstUsage
            // 
            resources.ApplyResources(this.lstUsage, "lstUsage");
            this.lstUsage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstUsage.Name = "lstUsage";
            this.lstUsage.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
                ((System.Windows.Forms.TreeNode)(resources.GetObject("lstUsage.Nodes")))});
            this.lstUsage.ShowLines = false;
            // 
            // btnActivate
            // 
            resources.ApplyResources(this.btnActivate, "btnActivate");
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // UsageDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(235, 242, 249);
            this.CancelButton = this.btnOK;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.lstUsage);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lbl02);
            this.Controls.Add(this.lbl01);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UsageDialog";
            this.Load += new System.EventHandler(this.UsageDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
