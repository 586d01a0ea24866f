/*
 * Lists, for each mail address, the cobra addresses found for it, each with a check box. OK copies
 * the checked cobra addresses into ChosenAddresses; Cancel ends the dialog with DialogResult.Cancel.
 */
namespace PelmeVo.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Cobra.Common.Database.Data;
    using PelmeVo.Classes;

    public class ChoseCobraAddress : Form
    {
        private IContainer components;

        private Label Hint;

        private TreeView Addresses;

        private Panel ButtonPanel;

        private Button OK;

        private Button Cancel;

        /// <summary>
        /// Stays empty unless OK was clicked.
        /// </summary>
        public List<Address> ChosenAddresses { get { return this.chosenAddresses; } }

        private List<Address> chosenAddresses = new List<Address>();

        /// <summary>
        /// Each key becomes a top-level node and each of its addresses a child node; autoConfig is
        /// not read here.
        /// </summary>
        public ChoseCobraAddress(Dictionary<string, List<Address>> addressesForChoise, AutoTransferConfiguration autoConfig)
        {
            this.InitializeComponent();
            foreach (var pair in addressesForChoise)
            {
                TreeNode mailAddressNode = this.Addresses.Nodes.Add(pair.Key);
                foreach (Address address in pair.Value)
                {
                    // The Tag holds the Address object that OK_Click reads back.
                    mailAddressNode.Nodes.Add(address.CaptionFull).Tag = address;
                }
                mailAddressNode.Expand();
            }
        }

        /// <summary>
        /// OK has DialogResult.OK, so the dialog closes after this handler has run.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            // Cleared first so that each click rebuilds the list from scratch.
            this.chosenAddresses.Clear();
            foreach (TreeNode mailAddressNode in this.Addresses.Nodes)
            {
                // Only child nodes are read, so ticking a mail address node alone chooses nothing.
                foreach (TreeNode addressNode in mailAddressNode.Nodes)
                {
                    if (addressNode.Checked)
                    {
                        // An address listed under two mail addresses and ticked in both places is
                        // added twice.
                        this.chosenAddresses.Add((Address)addressNode.Tag);
                    }
                }
            }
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
            this.Hint = new global::System.Windows.Forms.Label();
            this.Addresses = new global::System.Windows.Forms.TreeView();
            this.ButtonPanel = new global::System.Windows.Forms.Panel();
            this.OK = new global::System.Windows.Forms.Button();
            this.Cancel = new global::System.Windows.Forms.Button();
            this.ButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Hint
            // 
            this.Hint.Dock = DockStyle.Top;
            this.Hint.Name = "Hint";
            this.Hint.Padding = new Padding(3);
            this.Hint.Size = new global::System.Drawing.Size(484, 23);
            this.Hint.TabIndex = 0;
            this.Hint.Text = "Bitte wählen Sie zu jeder E-Mail-Adresse die cobra-Adressen aus:";
            // 
            // Addresses
            // 
            this.Addresses.CheckBoxes = true;
            this.Addresses.Dock = DockStyle.Fill;
            this.Addresses.Name = "Addresses";
            this.Addresses.TabIndex = 1;
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Controls.Add(this.Cancel);
            this.ButtonPanel.Controls.Add(this.OK);
            this.ButtonPanel.Dock = DockStyle.Bottom;
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Size = new global::System.Drawing.Size(484, 35);
            this.ButtonPanel.TabIndex = 2;
            // 
            // OK
            // 
            this.OK.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.OK.DialogResult = DialogResult.OK;
            this.OK.Location = new global::System.Drawing.Point(316, 6);
            this.OK.Name = "OK";
            this.OK.Size = new global::System.Drawing.Size(75, 23);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new global::System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.Cancel.DialogResult = DialogResult.Cancel;
            this.Cancel.Location = new global::System.Drawing.Point(397, 6);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new global::System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 1;
            this.Cancel.Text = "Abbrechen";
            this.Cancel.UseVisualStyleBackColor = true;
            // 
            // ChoseCobraAddress
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.Cancel;
            this.ClientSize = new global::System.Drawing.Size(484, 362);
            this.Controls.Add(this.Addresses);
            this.Controls.Add(this.Hint);
            this.Controls.Add(this.ButtonPanel);
            this.Icon = global::PelmeVo.Properties.Resources.MainIcon;
            this.Name = "ChoseCobraAddress";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Adressauswahl";
            this.ButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
