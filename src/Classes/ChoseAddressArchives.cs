/*
 * Fills a multi-select tree with the given mail folders and all their subfolders when the form
 * loads, keying each node by its folder's archive ID. Clicking OK copies the keys of the selected
 * nodes into ArchiveIDs, and Abort empties that list. Both buttons close the dialog through their
 * DialogResult, so the caller reads ArchiveIDs afterwards.
 */
namespace PelmeVo.Classes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// This form is used to select the adress archives, that are used for customer retrival.
    /// </summary>
    public class ChoseAddressArchives : Form
    {
        private MailFolders mailFolders;

        private IContainer components;

        private global::CodersLab.Windows.Controls.TreeView TransferAddressFolders;

        private Button OK;

        private Button Abort;

        public List<string> ArchiveIDs { get { return this.archiveIDs; } }

        /// <summary>
        /// Only OK_Click adds to it and only Abort_Click clears it, so a reused instance keeps IDs
        /// from earlier OK clicks.
        /// </summary>
        private List<string> archiveIDs = new List<string>();

        private HashSet<string> readArchives = new HashSet<string>();

        public ChoseAddressArchives(MailFolders mailFolders)
        {
            this.InitializeComponent();
            this.mailFolders = mailFolders;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.TransferAddressFolders.SelectedNodes)
            {
                // Name is the key given to Nodes.Add, which is the archive ID. Two selected
                // folders of one archive therefore add the same ID twice.
                this.archiveIDs.Add(node.Name);
            }
        }

        private void ChoseAddressArchives_Load(object sender, EventArgs e)
        {
            // add the root nodes - the archives
            foreach (MailFolder rootFolder in this.mailFolders)
            {
                TreeNode archiveNode = this.TransferAddressFolders.Nodes.Add(rootFolder.Archive.ID, rootFolder.Name);
                this.readMailFolders(rootFolder, archiveNode);
            }
        }

        /// <summary>
        /// Read in all of the folders recursivle.
        /// </summary>
        /// <param name="parentMailFolder">Parent folder.</param>
        /// <param name="parentNode">Parent node.</param>
        private void readMailFolders(MailFolder parentMailFolder, TreeNode parentNode)
        {
            foreach (MailFolder subfolder in parentMailFolder.Folders)
            {
                // When a subfolder's archive ID is in readArchives, that subfolder and its whole
                // subtree are left out of the tree.
                if (!this.readArchives.Contains(subfolder.Archive.ID))
                {
                    TreeNode addressArchiveNode = parentNode.Nodes.Add(subfolder.Archive.ID, subfolder.Name);
                    this.readMailFolders(subfolder, addressArchiveNode);
                }
            }
        }

        private void Abort_Click(object sender, EventArgs e)
        {
            this.ArchiveIDs.Clear();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChoseAddressArchives));
            this.TransferAddressFolders = new global::CodersLab.Windows.Controls.TreeView();
            this.OK = new global::System.Windows.Forms.Button();
            this.Abort = new global::System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // TransferAddressFolders
            // 
            this.TransferAddressFolders.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.TransferAddressFolders.Location = new global::System.Drawing.Point(0, 0);
            this.TransferAddressFolders.Name = "TransferAddressFolders";
            this.TransferAddressFolders.SelectionBackColor = global::System.Drawing.SystemColors.Highlight;
            this.TransferAddressFolders.SelectionMode = global::CodersLab.Windows.Controls.TreeViewSelectionMode.MultiSelect;
            this.TransferAddressFolders.Size = new global::System.Drawing.Size(537, 391);
            this.TransferAddressFolders.TabIndex = 0;
            // 
            // OK
            // 
            this.OK.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Right)));
            this.OK.DialogResult = DialogResult.OK;
            this.OK.Location = new global::System.Drawing.Point(369, 397);
            this.OK.Name = "OK";
            this.OK.Size = new global::System.Drawing.Size(75, 23);
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new global::System.EventHandler(this.OK_Click);
            // 
            // Abort
            // 
            this.Abort.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.Abort.DialogResult = DialogResult.Abort;
            this.Abort.Location = new global::System.Drawing.Point(450, 397);
            this.Abort.Name = "Abort";
            this.Abort.Size = new global::System.Drawing.Size(75, 23);
            this.Abort.TabIndex = 2;
            this.Abort.Text = "Abbrechen";
            this.Abort.UseVisualStyleBackColor = true;
            this.Abort.Click += new global::System.EventHandler(this.Abort_Click);
            // 
            // ChoseAddressArchives
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(537, 432);
            this.Controls.Add(this.Abort);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.TransferAddressFolders);
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ChoseAddressArchives";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Archive für die Adressen";
            this.Load += new global::System.EventHandler(this.ChoseAddressArchives_Load);
            this.ResumeLayout(false);
        }
    }
}
