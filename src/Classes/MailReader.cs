/*
 * Builds a Mail object from a DvApi32 archive entry (MessageItem2). CreateFromMessageItem2
 * switches on the entry's type, sets the mail type, and looks up the full typed item through the
 * Archive. It then calls the matching fax, voice or mail helper to copy recipients, times, sender,
 * body and attachments. If no recipient was found, it falls back to the entry's SRTo field and
 * then its RoutingID field. Finally it sets the message ID, the marked flag and the AddressID from
 * the entry's own Fields. Every COM wrapper obtained along the way is released with
 * Marshal.ReleaseComObject once its value has been copied out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cobra.Common.MailManager.Interfaces;
using DvApi32;
using static PelmeVo.Classes.Misc;

namespace PelmeVo.Classes
{
    /// <summary>
    /// Has no fields, so every method works only on its arguments and one instance can be reused
    /// for any number of items.
    /// </summary>
    internal class MailReader
    {
        /// <summary>
        /// Voice and audio items supply no body and no attachments, so the body is set to empty
        /// plain text and the attachment list is emptied. The recipient comes from voiceItem.To and
        /// the sender from voiceItem.Caller.
        /// </summary>
        private void setVoiceItemData(ref Mail mail, ref VoiceItem voiceItem, ref Archive archive)
        {
            mail.Subject = voiceItem.Subject;
            // Clearing first means a reused Mail keeps no recipients from an earlier item; only
            // voiceItem.To can be added further down.
            mail.To.Clear();
            mail.IsBodyHtml = false;
            mail.Body = string.Empty;

            Fields fields = voiceItem.Fields;
            Field field = fields.Item("StatusTime");
            // The COM value's ToString is parsed with DateTime.Parse without a format provider, so
            // the current culture's date format applies. The value must be read before the field
            // wrapper is released just below.
            mail.CreationDateTime = DateTime.Parse(field.Value.ToString());
            // Each wrapper is released as soon as its value is copied, so it does not keep the COM
            // object alive until garbage collection. The local is nulled so it cannot be touched
            // after release.
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
            field = fields.Item("SendTime");
            mail.SentDateTime = DateTime.Parse(field.Value.ToString());
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
            // The Fields collection is released only after both the StatusTime and SendTime
            // lookups, because both go through it.
            if (fields != null && Marshal.IsComObject(fields))
            {
                Marshal.ReleaseComObject(fields);
                fields = null;
            }
            // 1899-12-30 is the OLE Automation zero date and 1970-01-01 is the Unix epoch. Either
            // one is taken to mean no send time was recorded, so the creation time is used
            // instead.
            if (mail.SentDateTime.Equals(new DateTime(1899, 12, 30))
                || mail.SentDateTime.Equals(new DateTime(1970, 1, 1)))
            {
                mail.SentDateTime = mail.CreationDateTime;
            }
            if (!string.IsNullOrWhiteSpace(voiceItem.To))
            {
                mail.To.Add(voiceItem.To);
            }
            mail.From = voiceItem.Caller;

            // Leaves an empty, non-null list in every case, so code reading Attachments afterwards
            // can iterate without a null check.
            if (mail.Attachments == null)
            {
                mail.Attachments = new List<IAttachment>();
            }
            else
            {
                mail.Attachments.Clear();
            }
        }

        /// <summary>
        /// IsMarked becomes true when the entry's SymNumber field equals either of the two
        /// configured marker values, and false for any other value.
        /// </summary>
        private void SetIsMarked(ref Mail mail, ref Fields fields)
        {
            Field field = fields.Item("SymNumber");
            mail.IsMarked = field.Value == Misc.Configuration.ZalvedorMarker || field.Value == Misc.Configuration.ZalvedorNotMarker;
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
        }

        /// <summary>
        /// First fallback for the recipient in CreateFromMessageItem2. Any exception while reading
        /// is logged and yields an empty string, so a missing field never aborts the conversion.
        /// </summary>
        private string ReadSRTo(ref Fields fields)
        {
            string srTo = string.Empty;
            try
            {
                Field field = fields.Item("SRTo");
                srTo = field.Value;
                if (field != null && Marshal.IsComObject(field))
                {
                    Marshal.ReleaseComObject(field);
                    field = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TSLFC -> Fehler beim Auslesen von SRTo", ex);
            }
            return srTo;
        }

        /// <summary>
        /// Second fallback for the recipient, used only when SRTo also gave nothing. It follows the
        /// same rule: on failure it logs and returns an empty string.
        /// </summary>
        private string ReadRoutingID(ref Fields fields)
        {
            string routingId = string.Empty;
            try
            {
                Field field = fields.Item("RoutingID");
                routingId = field.Value;
                if (field != null && Marshal.IsComObject(field))
                {
                    Marshal.ReleaseComObject(field);
                    field = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TSLFC -> Fehler beim Lesen der RoutingID", ex);
            }
            return routingId;
        }

        /// <summary>
        /// Extracts the AddressID value from the entry's HTML text. Every path that finds no value,
        /// including any exception, leaves AddressID as an empty string rather than null.
        /// </summary>
        private void SetAddressID(ref Mail mail, string htmlText)
        {
            try
            {
                // A case-insensitive presence check for the marker text comes first, so the tag
                // search below runs only when the marker is present.
                if (htmlText.IndexOf(TobitController.MsgAddressidHas, StringComparison.OrdinalIgnoreCase) == -1)
                {
                    mail.AddressID = string.Empty;
                }
                else
                {
                    // Only the part of MsgAddressidID before its first '=' is searched for. If
                    // that constant had no '=', IndexOf would return -1, Substring would throw,
                    // and the catch would set an empty ID.
                    int tagStart = htmlText.IndexOf(TobitController.MsgAddressidID.Substring(0, TobitController.MsgAddressidID.IndexOf("=")), StringComparison.OrdinalIgnoreCase);
                    if (tagStart == -1)
                    {
                        mail.AddressID = string.Empty;
                    }
                    else
                    {
                        // The search for the closing '>' starts at the tag itself, so a '>'
                        // earlier in the HTML cannot end the tag.
                        int tagEnd = htmlText.IndexOf(">", tagStart, StringComparison.OrdinalIgnoreCase);
                        if (tagEnd == -1)
                        {
                            mail.AddressID = string.Empty;
                        }
                        else
                        {
                            string tag = htmlText.Substring(tagStart, tagEnd - tagStart + 1);
                            // Takes the text between the tag's first '=' and its first '>'. For a
                            // tag text of "name=4711>", '=' is at index 4 and '>' at 9, so the
                            // start is 5 and the length is 9 - 4 - 1 = 4, giving "4711".
                            mail.AddressID = tag.Substring(tag.IndexOf("=", StringComparison.OrdinalIgnoreCase) + 1, tag.IndexOf(">", StringComparison.OrdinalIgnoreCase) - tag.IndexOf("=", StringComparison.OrdinalIgnoreCase) - 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Fehler beim Lesen des Felds Cobra.AddressID", ex);
                mail.AddressID = string.Empty;
            }
        }

        /// <summary>
        /// Copies To, BCC and CC, the body, subject, times, sender and attachments from a MailItem.
        /// It is used for e-mail, T-Mail, SMS and video entries, and it reads mail.Type, so the
        /// caller must set Type before calling.
        /// </summary>
        private void setMailItemData(ref Mail mail, ref MailItem mailItem, ref Archive archive)
        {
            Addresses recipients = mailItem.Recipients;
            // The list is created with the recipient count as capacity only when missing, and is
            // then cleared, so an existing list is reused without keeping old entries.
            if (mail.To == null)
            {
                mail.To = new List<string>(recipients.Count);
            }
            mail.To.Clear();
            int i = 0;
            while (i < recipients.Count)
            {
                Address address = recipients.Item(i);
                // MAIL-type entries record each address's EMail. Every other type that reaches
                // here, such as SMS or video, records its SMSNumber instead.
                mail.To.Add((mail.Type == MailType.MAIL) ? address.EMail : address.SMSNumber);
                if (address != null && Marshal.IsComObject(address))
                {
                    Marshal.ReleaseComObject(address);
                    address = null;
                }
                i++;
            }
            if (recipients != null && Marshal.IsComObject(recipients))
            {
                Marshal.ReleaseComObject(recipients);
                recipients = null;
            }
            // The same local is reused for the BCC collection; this is possible only because the
            // To collection was already released above.
            recipients = mailItem.BCC;
            if (mail.BCC == null)
            {
                mail.BCC = new List<string>(recipients.Count);
            }
            mail.BCC.Clear();
            int j = 0;
            while (j < recipients.Count)
            {
                Address address = recipients.Item(j);
                mail.BCC.Add((mail.Type == MailType.MAIL) ? address.EMail : address.SMSNumber);
                if (address != null && Marshal.IsComObject(address))
                {
                    Marshal.ReleaseComObject(address);
                    address = null;
                }
                j++;
            }
            if (recipients != null && Marshal.IsComObject(recipients))
            {
                Marshal.ReleaseComObject(recipients);
                recipients = null;
            }
            // CC follows the same pattern as To and BCC: create if missing, clear, copy each
            // address, then release each wrapper.
            recipients = mailItem.CC;
            if (mail.CC == null)
            {
                mail.CC = new List<string>(recipients.Count);
            }
            mail.CC.Clear();
            int k = 0;
            while (k < recipients.Count)
            {
                Address address = recipients.Item(k);
                mail.CC.Add((mail.Type == MailType.MAIL) ? address.EMail : address.SMSNumber);
                if (address != null && Marshal.IsComObject(address))
                {
                    Marshal.ReleaseComObject(address);
                    address = null;
                }
                k++;
            }
            if (recipients != null && Marshal.IsComObject(recipients))
            {
                Marshal.ReleaseComObject(recipients);
                recipients = null;
            }
            FormattedText bodyText = mailItem.BodyText;
            // HTML bodies keep their HTMLText and every other text type uses PlainText, so Body
            // and IsBodyHtml always match each other.
            mail.IsBodyHtml = bodyText.Type == DvTextTypes.DvTextHTML;
            if (mail.IsBodyHtml)
            {
                mail.Body = bodyText.HTMLText;
            }
            else
            {
                mail.Body = bodyText.PlainText;
            }
            if (bodyText != null && Marshal.IsComObject(bodyText))
            {
                Marshal.ReleaseComObject(bodyText);
                bodyText = null;
            }
            mail.Subject = mailItem.Subject;
            // StatusTime arrives as an object. It is released only if it is actually a COM object,
            // so a plain boxed value just goes out of scope.
            object timeValue = mailItem.StatusTime;
            mail.CreationDateTime = DateTime.Parse(timeValue.ToString());
            if (timeValue != null && Marshal.IsComObject(timeValue))
            {
                Marshal.ReleaseComObject(timeValue);
                timeValue = null;
            }
            timeValue = mailItem.SendTime;
            mail.SentDateTime = DateTime.Parse(timeValue.ToString());
            // Only the OLE Automation zero date is treated as unset here; unlike the fax and voice
            // paths, a Unix-epoch send time is kept as it is.
            if (mail.SentDateTime.Equals(new DateTime(1899, 12, 30)))
            {
                mail.SentDateTime = mail.CreationDateTime;
            }
            if (timeValue != null && Marshal.IsComObject(timeValue))
            {
                Marshal.ReleaseComObject(timeValue);
                timeValue = null;
            }
            Address sender = mailItem.From;
            mail.From = sender.EMail;
            if (sender != null && Marshal.IsComObject(sender))
            {
                Marshal.ReleaseComObject(sender);
                sender = null;
            }
            // Attachment files are taken to sit in the directory of archive.ID. A trailing
            // backslash is ensured, so a folder "D:\arch" and file "a.pdf" give "D:\arch\a.pdf".
            string attachmentFolder = System.IO.Path.GetDirectoryName(archive.ID);
            if (!attachmentFolder.EndsWith("\\"))
            {
                attachmentFolder += "\\";
            }
            Attachments attachments = mailItem.Attachments;
            for (int l = 0; l < attachments.Count; l = l + 1)
            {
                DvApi32.Attachment attachment = attachments.Item(l);
                // Entries are appended to mail.Attachments without clearing it first, so the list
                // must already exist when this method runs.
                mail.Attachments.Add(new Attachment
                {
                    Caption = attachment.DisplayName,
                    FullFileName = attachmentFolder + attachment.FileName
                });
                if (attachment != null && Marshal.IsComObject(attachment))
                {
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }
            }
            if (attachments != null && Marshal.IsComObject(attachments))
            {
                Marshal.ReleaseComObject(attachments);
                attachments = null;
            }
        }

        /// <summary>
        /// Fax items carry no body, CC or BCC, so those are reset to empty. The recipient comes
        /// from faxItem.To and the sender from the SRFrom field of the fax's own Fields.
        /// </summary>
        private void setFaxItemData(ref Mail mail, ref FaxItem faxItem)
        {
            if (mail.To == null)
            {
                mail.To = new List<string>();
            }
            mail.To.Clear();
            if (!string.IsNullOrWhiteSpace(faxItem.To))
            {
                mail.To.Add(faxItem.To);
            }

            // This is the fax item's own Fields collection, separate from the archive entry's
            // Fields that CreateFromMessageItem2 holds. It stays open until SRFrom has been read.
            Fields fields = faxItem.Fields;
            Field field = fields.Item("StatusTime");
            mail.CreationDateTime = DateTime.Parse(field.Value.ToString());
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
            field = fields.Item("SendTime");
            mail.SentDateTime = DateTime.Parse(field.Value.ToString());
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
            // Same unset-date rule as for voice items: the OLE zero date or the Unix epoch is
            // replaced by the creation time.
            if (mail.SentDateTime.Equals(new DateTime(1899, 12, 30))
                || mail.SentDateTime.Equals(new DateTime(1970, 1, 1)))
            {
                mail.SentDateTime = mail.CreationDateTime;
            }
            mail.Subject = faxItem.Subject;
            mail.IsBodyHtml = false;
            mail.Body = string.Empty;

            if (mail.BCC == null)
            {
                mail.BCC = new List<string>();
            }
            mail.BCC.Clear();

            if (mail.CC == null)
            {
                mail.CC = new List<string>();
            }
            mail.CC.Clear();

            field = fields.Item("SRFrom");
            mail.From = field.Value;
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
            // Released last, after all three field lookups (StatusTime, SendTime, SRFrom) that
            // depend on it.
            if (fields != null && Marshal.IsComObject(fields))
            {
                Marshal.ReleaseComObject(fields);
                fields = null;
            }

            if (mail.Attachments == null)
            {
                mail.Attachments = new List<IAttachment>();
            }
            else
            {
                mail.Attachments.Clear();
            }
        }


        /// <summary>
        /// The ID is the entry's FileName with ".001" appended, so a FileName of "ABC" gives the ID
        /// "ABC.001".
        /// </summary>
        private void setMsgID(ref Mail mail, ref Fields fields)
        {
            Field field = fields.Item("FileName");
            mail.ID = field.Value + ".001";
            if (field != null && Marshal.IsComObject(field))
            {
                Marshal.ReleaseComObject(field);
                field = null;
            }
            Logger.Debug($"TSLFC -> ID = {mail.ID}");
        }

        /// <summary>
        /// Resolves the lightweight archive entry to its full typed item by passing the entry's _ID
        /// and the argument 34 to Archive.ItemFromID. Any exception is logged and turned into a
        /// null return, which the caller then casts.
        /// </summary>
        public MessageItem getMessageItemFromMessageItem2(ref MessageItem2 messageItem2, ref Archive archive)
        {
            MessageItem messageItem = null;
            Logger.Debug("TSLFC -> Wandle MessageItem2 in MessageItem um.");
            try
            {
                int itemId = messageItem2._ID;
                messageItem = archive.ItemFromID(itemId, 34);
                return messageItem;
            }
            catch (Exception ex)
            {
                Logger.Error("TSLFC -> Fehler beim umwandeln des Objekts.", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null when messageItem2 is null or its type matches none of the handled cases.
        /// Otherwise it returns a filled Mail.
        /// </summary>
        public Mail CreateFromMessageItem2(MessageItem2 messageItem2, ref Archive archive)
        {
            Logger.Debug("TSLFC -> Nachrichtendaten einlesen");
            Mail result = null;
            if (messageItem2 != null)
            {
                result = new Mail();
                // The entry's Fields are held across the whole switch because the recipient
                // fallbacks, ID, marker and AddressID steps all read from them. They are released
                // on both exit paths below.
                Fields fields = messageItem2.Fields;
                string fileExtension = string.Empty;
                MailItem mailItem = null;
                // Type is set before each helper runs, because setMailItemData chooses between
                // EMail and SMSNumber based on it.
                switch (messageItem2.Type)
                {
                    case DvItemTypes.DvFaxItem:
                        Logger.Debug("TSLFC -> Nachrichtentyp = Fax");
                        // fileExtension is used only to tell whether a known type was handled;
                        // when it stays empty, the method returns null further down.
                        fileExtension = ".tif";
                        result.Type = MailType.FAX;
                        FaxItem faxItem = (FaxItem)getMessageItemFromMessageItem2(ref messageItem2, ref archive);
                        setFaxItemData(ref result, ref faxItem);
                        if (faxItem != null && Marshal.IsComObject(faxItem))
                        {
                            Marshal.ReleaseComObject(faxItem);
                            faxItem = null;
                        }
                        break;
                    // Voice and audio entries share one path and both become VOICE_MAIL.
                    case DvItemTypes.DvVoiceItem:
                    case DvItemTypes.DvAudioItem:
                        Logger.Debug("TSLFC -> Nachrichtentyp = Audio");
                        fileExtension = ".wav";
                        result.Type = MailType.VOICE_MAIL;
                        VoiceItem voiceItem = (VoiceItem)getMessageItemFromMessageItem2(ref messageItem2, ref archive);
                        setVoiceItemData(ref result, ref voiceItem, ref archive);
                        if (voiceItem != null && Marshal.IsComObject(voiceItem))
                        {
                            Marshal.ReleaseComObject(voiceItem);
                            voiceItem = null;
                        }
                        break;
                    case DvItemTypes.DvEMailItem:
                    case DvItemTypes.DvTMailItem:
                        Logger.Debug("TSLFC -> Nachrichtentyp = E-Mail oder T-Mail");
                        fileExtension = ".eml";
                        result.Type = MailType.MAIL;
                        mailItem = (MailItem)getMessageItemFromMessageItem2(ref messageItem2, ref archive);
                        setMailItemData(ref result, ref mailItem, ref archive);
                        if (mailItem != null && Marshal.IsComObject(mailItem))
                        {
                            Marshal.ReleaseComObject(mailItem);
                            mailItem = null;
                        }
                        break;
                    // SMS entries are read as MailItem like e-mail, but with Type SMS, so
                    // recipients are taken from SMSNumber.
                    case DvItemTypes.DvSMSItem:
                        Logger.Debug("TSLFC -> Nachrichtentyp = SMS");
                        fileExtension = ".eml";
                        result.Type = MailType.SMS;
                        mailItem = (MailItem)getMessageItemFromMessageItem2(ref messageItem2, ref archive);
                        setMailItemData(ref result, ref mailItem, ref archive);
                        if (mailItem != null && Marshal.IsComObject(mailItem))
                        {
                            Marshal.ReleaseComObject(mailItem);
                            mailItem = null;
                        }
                        break;
                    // Video entries are also read as MailItem; since their Type is not MAIL, their
                    // recipients come from SMSNumber.
                    case DvItemTypes.DvVideoItem:
                        Logger.Debug("TSLFC -> Nachrichtentyp = Video");
                        fileExtension = ".avi";
                        result.Type = MailType.Video;
                        mailItem = (MailItem)getMessageItemFromMessageItem2(ref messageItem2, ref archive);
                        setMailItemData(ref result, ref mailItem, ref archive);
                        if (mailItem != null && Marshal.IsComObject(mailItem))
                        {
                            Marshal.ReleaseComObject(mailItem);
                            mailItem = null;
                        }
                        break;
                }
                // If the item itself gave no recipient, the entry's SRTo field is tried first.
                if (result.To.Count == 0)
                {
                    string srTo = ReadSRTo(ref fields);
                    if (!string.IsNullOrWhiteSpace(srTo))
                    {
                        result.To.Add(srTo);
                    }
                }

                // RoutingID is consulted only if SRTo also left To empty, so at most one fallback
                // recipient is added.
                if (result.To.Count == 0)
                {
                    string routingId = ReadRoutingID(ref fields);
                    if (!string.IsNullOrWhiteSpace(routingId))
                    {
                        result.To.Add(routingId);
                    }
                }
                // An unhandled type leaves fileExtension empty. The held Fields are released and
                // null is returned instead of a partly filled Mail.
                if (string.IsNullOrWhiteSpace(fileExtension))
                {
                    if (fields != null && Marshal.IsComObject(fields))
                    {
                        Marshal.ReleaseComObject(fields);
                    }
                    return null;
                }
                // ID and marker are taken from the entry's Fields, not from the typed item, so
                // they are set the same way for every type.
                setMsgID(ref result, ref fields);
                SetIsMarked(ref result, ref fields);

                // The entry's HTML field is the text searched for the AddressID tag; the field is
                // released only after SetAddressID has used its value.
                Field field = fields.Item("HTML");
                SetAddressID(ref result, field.Value);
                if (field != null && Marshal.IsComObject(field))
                {
                    Marshal.ReleaseComObject(field);
                    field = null;
                }
                if (fields != null && Marshal.IsComObject(fields))
                {
                    Marshal.ReleaseComObject(fields);
                    fields = null;
                }
            }
            // Logged on every path that reaches the end, including when messageItem2 was null and
            // result is still null.
            Logger.Debug("TSLFC -> Beende das Einlesen");
            return result;
        }
    }
}
