/*
 * Shows a mail (sender, recipients, subject and text; an HTML body as plain text) and asks whether
 * it is to be transferred to cobra. The buttons end the dialog with DialogResult.Yes or No.
 */
namespace PelmeVo.Forms
{
    using System.ComponentModel;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using PelmeVo.Classes;

    public class AskBeforeTramsferPreview : Form
    {
        private IContainer components;

        private TextBox MailText;

        private Label Question;

        private Button Yes;

        private Button No;

        public AskBeforeTramsferPreview(TobitController controller, Mail mail)
        {
            this.InitializeComponent();
            // The controller argument takes no part in building the text.
            this.MailText.Text = GetMailText(mail);
        }

        /// <summary>
        /// The header lines and the text of the mail, an HTML body without its tags.
        /// </summary>
        internal static string GetMailText(Mail mail)
        {
            var text = new StringBuilder();
            text.AppendLine("Von: " + mail.From);
            text.AppendLine("An: " + string.Join("; ", mail.To));
            // The Cc line is written only when there are CC addresses.
            if (mail.CC.Count > 0)
            {
                text.AppendLine("Cc: " + string.Join("; ", mail.CC));
            }
            text.AppendLine("Betreff: " + mail.Subject);
            text.AppendLine();
            // A null body becomes empty, so the regex calls never get null.
            string body = mail.Body ?? string.Empty;
            if (mail.IsBodyHtml)
            {
                // Removes these blocks together with their content; \1 makes the closing tag match
                // the opening one.
                body = Regex.Replace(body, @"<(head|style|script)[^>]*>.*?</\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // Line-break tags and the closing tags of blocks become newlines before all other
                // tags are removed.
                body = Regex.Replace(body, @"<(br|/p|/div|/tr|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
                // Entities are decoded only after the tags are stripped, so a decoded "<" is not
                // taken for a tag.
                body = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]*>", string.Empty));
            }
            // The multiline TextBox needs CRLF, so every bare LF is turned into one.
            text.Append(Regex.Replace(body, @"\r?\n", "\r\n"));
            return text.ToString();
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
            this.MailText = new global::System.Windows.Forms.TextBox();
            this.Question = new global::System.Windows.Forms.Label();
            this.Yes = new global::System.Windows.Forms.Button();
            this.No = new global::System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // MailText
            // 
            this.MailText.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.MailText.Location = new global::System.Drawing.Point(0, 0);
            this.MailText.Multiline = true;
            this.MailText.Name = "MailText";
            this.MailText.ReadOnly = true;
            this.MailText.ScrollBars = ScrollBars.Both;
            this.MailText.Size = new global::System.Drawing.Size(584, 391);
            this.MailText.TabIndex = 0;
            this.MailText.WordWrap = false;
            // 
            // Question
            // 
            this.Question.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.Question.AutoSize = true;
            this.Question.Location = new global::System.Drawing.Point(12, 402);
            this.Question.Name = "Question";
            this.Question.Size = new global::System.Drawing.Size(220, 13);
            this.Question.TabIndex = 1;
            this.Question.Text = "Soll die Nachricht übernommen werden?";
            // 
            // Yes
            // 
            this.Yes.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.Yes.DialogResult = DialogResult.Yes;
            this.Yes.Location = new global::System.Drawing.Point(416, 397);
            this.Yes.Name = "Yes";
            this.Yes.Size = new global::System.Drawing.Size(75, 23);
            this.Yes.TabIndex = 2;
            this.Yes.Text = "Ja";
            this.Yes.UseVisualStyleBackColor = true;
            // 
            // No
            // 
            this.No.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.No.DialogResult = DialogResult.No;
            this.No.Location = new global::System.Drawing.Point(497, 397);
            this.No.Name = "No";
            this.No.Size = new global::System.Drawing.Size(75, 23);
            this.No.TabIndex = 3;
            this.No.Text = "Nein";
            this.No.UseVisualStyleBackColor = true;
            // 
            // AskBeforeTramsferPreview
            // 
            this.AcceptButton = this.Yes;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.No;
            this.ClientSize = new global::System.Drawing.Size(584, 432);
            this.Controls.Add(this.No);
            this.Controls.Add(this.Yes);
            this.Controls.Add(this.Question);
            this.Controls.Add(this.MailText);
            this.Icon = global::PelmeVo.Properties.Resources.MainIcon;
            this.Name = "AskBeforeTramsferPreview";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Nachricht übernehmen?";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
