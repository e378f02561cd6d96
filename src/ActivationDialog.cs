/*
 * Shows a modal form where the user types an activation code next to a read-only ID built from the
 * settings' serial number and license level. The constructor creates one ProgramSettings instance;
 * the Load handler reads it to fill the code and the ID, and the Activate click checks the code
 * through it and saves it. A non-empty message passed in is shown by a timer once the form has
 * loaded.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;

namespace welbeRex
{
    public class ActivationDialog : Form
    {
        /// <summary>
        /// Held until the timer tick; an empty or null message means no message box and the timer
        /// never starts.
        /// </summary>
        readonly string m_Message;
        readonly ProgramSettings m_Settings;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.TextBox txtActivationCode;
        private System.Windows.Forms.Label lblActivationCode;
        private System.Windows.Forms.TextBox txtExpressID;
        private System.Windows.Forms.Label lblExpressID;
        private System.Windows.Forms.Timer timerMessage;

        internal string ActivationCode { set { txtActivationCode.Text = value; } }

        internal ActivationDialog(string message)
        {
            m_Message = message;
            m_Settings = new ProgramSettings();
            InitializeComponent();
        }

        private void ActivationDialog_Load(object sender, System.EventArgs e)
        {
            ActivationCode = m_Settings.ActivationCode;
            // The caption from the resources is used as a format string, with the application name
            // as argument 0.
            Text = string.Format(Text, m_Settings.ApplicationName);
            bool activationReady = false;
            try
            {
                // If the ID cannot be built, the exception text takes its place and Activate stays
                // disabled, so Enter falls to Cancel.
                txtExpressID.Text = Utilities.ExpressID(m_Settings.ExpressSerialNumber, m_Settings.ExpressLicenseLevel);
                activationReady = true;
            }
            catch (Exception ex)
            {
                txtExpressID.Text = ex.Message;
            }
            btnActivate.Enabled = activationReady;
            AcceptButton = activationReady ? btnActivate : btnCancel;
            // Initialize the timer for displaying Message. 
            // The timer will run 1/10 seconds after the form has loaded
            if (!string.IsNullOrEmpty(m_Message))
            {
                timerMessage.Start();
            }
        }

        private void btnActivate_Click(object sender, System.EventArgs e)
        {
            try
            {
                Cursor oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                Thread.Sleep(2500);
                Cursor.Current = oldCursor;
                // Load throws on a malformed, mismatched or expired code, which skips Save and the
                // close; the catch shows the message and puts focus back in the code box.
                m_Settings.Load(txtActivationCode.Text);
                m_Settings.Save();
                MessageBox.Show("The program has been successfully activated.", Text);
                // Setting DialogResult on a modal form closes it and returns OK to the caller.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                txtActivationCode.Focus();
                MessageBox.Show(ex.Message, Text);
            }
        }
        
        private void timerMessage_Tick(object sender, EventArgs e)
        {
            // Stopped before the modal box opens, so a later tick cannot open a second copy while
            // the first is still showing.
            timerMessage.Stop();
            MessageBox.Show(m_Message, Text);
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationDialog));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnActivate = new System.Windows.Forms.Button();
            this.txtActivationCode = new System.Windows.Forms.TextBox();
            this.lblActivationCode = new System.Windows.Forms.Label();
            this.txtExpressID = new System.Windows.Forms.TextBox();
            this.lblExpressID = new System.Windows.Forms.Label();
            this.timerMessage = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnActivate
            // 
            resources.ApplyResources(this.btnActivate, "btnActivate");
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // txtActivationCode
            // 
            resources.ApplyResources(this.txtActivationCode, "txtActivationCode");
            this.txtActivationCode.Name = "txtActivationCode";
            // 
            // lblActivationCode
            // 
            resources.ApplyResources(this.lblActivationCode, "lblActivationCode");
            this.lblActivationCode.Name = "lblActivationCode";
            // 
            // txtExpressID
            // 
            resources.ApplyResources(this.txtExpressID, "txtExpressID");
            this.txtExpressID.Name = "txtExpressID";
            this.txtExpressID.ReadOnly = true;
            this.txtExpressID.TabStop = false;
            // 
            // lblExpressID
            // 
            resources.ApplyResources(this.lblExpressID, "lblExpressID");
            this.lblExpressID.Name = "lblExpressID";
            // 
            // timerMessage
            // 
            this.timerMessage.Tick += new System.EventHandler(this.timerMessage_Tick);
            // 
            // ActivationDialog
            // 
            this.AcceptButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(235, 242, 249);
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnActivate);
            this.Controls.Add(this.txtActivationCode);
            this.Controls.Add(this.lblActivationCode);
            this.Controls.Add(this.txtExpressID);
            this.Controls.Add(this.lblExpressID);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ActivationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ActivationDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
