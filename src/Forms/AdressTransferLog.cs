/*
 * The log window of the address transfer. The transfer job (TobitController.TransferAddressesJob)
 * gets this window as its data and calls AddLogEntry and SetFinished, possibly from another thread;
 * both run on the window's thread. The Abort button ends the dialog with DialogResult.Abort, which the
 * job checks before each address. SetFinished closes the window, so ShowDialog returns when the
 * transfer ends.
 */
namespace PelmeVo.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The worker thread calls AddLogEntry and SetFinished; the UI thread shows the form and closes
    /// it.
    /// </summary>
    public class AdressTransferLog : Form
    {
        private IContainer components;

        private ListBox Log;

        private Button Abort;

        /// <summary>
        /// Written by the worker and read on the UI thread; volatile makes each read see the newest
        /// value.
        /// </summary>
        private volatile bool finished;

        /// <summary>
        /// The archives that receive the addresses.
        /// </summary>
        public List<string> ArchiveIDs { get; set; }

        /// <summary>
        /// The thread that transfers the addresses.
        /// </summary>
        public Thread Worker { get; set; }

        public AdressTransferLog()
        {
            this.InitializeComponent();
        }

        public void AddLogEntry(string text)
        {
            // Once Abort was pressed, entries are dropped, so no Invoke is sent to a closing
            // window.
            if (this.DialogResult == DialogResult.Abort)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                // Invoke blocks the worker until the entry has been added on the UI thread.
                this.Invoke(new Action<string>(this.AddLogEntry), text);
                return;
            }
            this.Log.Items.Add(text);
            this.Log.TopIndex = this.Log.Items.Count - 1;
            // Forces a repaint at once so the entry shows while work goes on.
            this.Log.Update();
        }

        public void SetFinished()
        {
            // The flag is set first: if there is no handle yet, Shown reads it and closes the
            // window.
            this.finished = true;
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(new MethodInvoker(this.CloseWhenFinished));
            }
        }

        private void CloseWhenFinished()
        {
            // Calls Close only once the form is visible; the Shown handler covers the case where
            // the job ended earlier.
            if (this.finished && this.Visible)
            {
                this.Close();
            }
        }

        private void AdressTransferLog_Shown(object sender, EventArgs e)
        {
            this.CloseWhenFinished();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Log = new global::System.Windows.Forms.ListBox();
            this.Abort = new global::System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Log
            // 
            this.Log.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.Log.FormattingEnabled = true;
            this.Log.IntegralHeight = false;
            this.Log.Location = new global::System.Drawing.Point(0, 0);
            this.Log.Name = "Log";
            this.Log.Size = new global::System.Drawing.Size(484, 391);
            this.Log.TabIndex = 0;
            // 
            // Abort
            // 
            this.Abort.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.Abort.DialogResult = DialogResult.Abort;
            this.Abort.Location = new global::System.Drawing.Point(397, 397);
            this.Abort.Name = "Abort";
            this.Abort.Size = new global::System.Drawing.Size(75, 23);
            this.Abort.TabIndex = 1;
            this.Abort.Text = "Abbrechen";
            this.Abort.UseVisualStyleBackColor = true;
            // 
            // AdressTransferLog
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(484, 432);
            this.Controls.Add(this.Abort);
            this.Controls.Add(this.Log);
            this.Icon = global::PelmeVo.Properties.Resources.MainIcon;
            this.Name = "AdressTransferLog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Adressübertragung";
            this.Shown += new global::System.EventHandler(this.AdressTransferLog_Shown);
            this.ResumeLayout(false);
        }
    }
}
