/*
 * The address choice of ChoseCobraAddress with the mail shown above it (as in
 * AskBeforeTramsferPreview), for the transfer with message preview.
 */
namespace PelmeVo.Forms
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Cobra.Common.Database.Data;
    using PelmeVo.Classes;

    public class ChoseCobraAdressPreview : ChoseCobraAddress
    {
        private TextBox MailText;

        public ChoseCobraAdressPreview(Dictionary<string, List<Address>> addressesForChoise, AutoTransferConfiguration autoConfig, TobitController controller, Mail mail)
            : base(addressesForChoise, autoConfig)
        {
            // Creates MailText, so it must run before the next line sets its text; it runs after
            // the base constructor, so the client size it sets replaces any size the base form
            // set.
            this.InitializeComponent();
            this.MailText.Text = AskBeforeTramsferPreview.GetMailText(mail);
            // Appends the subject to the fixed title, e.g. subject "Rechnung" gives "Adressauswahl
            // für die Nachricht Rechnung".
            this.Text = "Adressauswahl für die Nachricht " + mail.Subject;
        }

        private void InitializeComponent()
        {
            this.MailText = new global::System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // MailText
            // 
            this.MailText.Dock = DockStyle.Top;
            this.MailText.Multiline = true;
            this.MailText.Name = "MailText";
            this.MailText.ReadOnly = true;
            this.MailText.ScrollBars = ScrollBars.Both;
            this.MailText.Size = new global::System.Drawing.Size(584, 280);
            this.MailText.TabIndex = 3;
            this.MailText.WordWrap = false;
            // 
            // ChoseCobraAdressPreview
            // 
            this.ClientSize = new global::System.Drawing.Size(584, 562);
            this.Controls.Add(this.MailText);
            this.Name = "ChoseCobraAdressPreview";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
