/*
 * Turns a Tobit message into a cobra contact and provides the lookups around it. CreateContact
 * derives a contact kind from the configured direction and the message type, and writes the
 * subject and a plain-text body into the contact notes. It then either stores the message as a DMS
 * document and links it, or, when that path does not complete, saves the contact on its own; in
 * both cases it marks the mail and reloads the contacts grid. ReadMessageAddresses collects the
 * sender or recipient addresses of a message, ReadCobraAddresses maps each of them to the address
 * records whose mail, fax or mobile fields hold it, and ReadMailGuid reads a Guid back out of a
 * stored message's HTML. ConvertHtmlToTextBody renders HTML on its own STA thread to get plain
 * text.
 */
using Cobra.Common.Contacts;
using Cobra.Common.Database.Data;
using Cobra.Common.Database.Interfaces;
using Cobra.Common.Database.Schema;
using Cobra.Common.DocumentManagement.Interfaces;
using Cobra.Common.GridControls.Interfaces;
using Cobra.Common.MailManager;
using Cobra.Common.MailManager.Interfaces;
using Cobra.Common.UnitOfWorkManagement;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using IDNET.CLASSES;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        /// <summary>
        /// Returns true when the parent's ID occurs anywhere inside the child's ID, as a plain
        /// substring test. For example, a parent "Root\Mail" and a child "Root\Mail\Old" give true,
        /// and so does an archive compared with itself. Any exception, such as a null ID, is logged
        /// and yields false.
        /// </summary>
        private static bool IsChildrenArchive(ref DvApi32.Archive children, ref DvApi32.Archive parent)
        {
            

            Cobra.Common.Misc.Logger.Debug("TSLFC -> Starte Überprüfung aus Unterordner");
            var result = false;
            try
            {


                Cobra.Common.Misc.Logger.Debug("TSLFC -> Ordner = " + parent.ID);
                Cobra.Common.Misc.Logger.Debug("TSLFC -> Unterordner = " + children.ID);
                string parentId = parent.ID, childrenId = children.ID;
                result = childrenId.Contains(parentId);
            }
            catch (Exception ex)
            {
                Cobra.Common.Misc.Logger.Error("TSLFC -> Fehler beim Überprüfen eines Unterordners", ex);
            }

            Cobra.Common.Misc.Logger.Debug("TSLFC -> Ist Unterordner = " + result);
            return result;
        }

        /// <summary>
        /// Reads back a Guid written into a stored message's HTML. The marker is the part of
        /// MsgMailGuid before its first '='. The Guid is the text between the first '=' after that
        /// marker and the next '&gt;'. Returns true and sets mailGuid only when that text is
        /// non-blank and parses; a parse error or a failed COM call is logged and gives false with
        /// Guid.Empty.
        /// </summary>
        private static bool ReadMailGuid(IMail mail, DvApi32.Archive archive, out Guid mailGuid)
        {
            

            Cobra.Common.Misc.Logger.Debug("TSLFC -> Starte auslesen von Guid in Nachricht");
            mailGuid = Guid.Empty;
            var result = false;
            try
            {
                var archiveEntry = archive.GetArchiveEntryByID(mail.ID);
                var fields = (DvApi32.Fields)archiveEntry.Fields;
                var htmlField = fields.Item("HTML");
                var html = (string)htmlField.Value;
                if (html.Contains(MsgMailGuid.Substring(0, MsgMailGuid.IndexOf("="))))
                {
                    var previousIndex = html.IndexOf(MsgMailGuid.Substring(0, MsgMailGuid.IndexOf("=")));
                    previousIndex = html.IndexOf("=", previousIndex);
                    var followingIndex = html.IndexOf(">", previousIndex);
                    // The start is one past '=' and the length is followingIndex - previousIndex -
                    // 1. So with '=' at index 10 and '>' at index 14, the characters at 11 to 13
                    // are taken.
                    var currentGuid = html.Substring(previousIndex + 1, followingIndex - previousIndex - 1);
                    if (!string.IsNullOrWhiteSpace(currentGuid))
                    {
                        mailGuid = Guid.Parse(currentGuid);
                        Cobra.Common.Misc.Logger.Debug("TSLFC -> Guid = " + currentGuid);
                        result = true;
                    }
                    else
                        Cobra.Common.Misc.Logger.Error("TSLFC -> Leere Guid");
                }
                // The COM wrappers are released innermost first: field, then field collection,
                // then entry.
                if ((htmlField != null) && Marshal.IsComObject(htmlField))
                    Marshal.ReleaseComObject(htmlField);
                if ((fields != null) && Marshal.IsComObject(fields))
                    Marshal.ReleaseComObject(fields);
                if ((archiveEntry != null) && Marshal.IsComObject(archiveEntry))
                    Marshal.ReleaseComObject(archiveEntry);
            }
            catch (Exception ex)
            {
                Cobra.Common.Misc.Logger.Error("TSLFC -> Fehler beim Auslesen der Guid der versendeten E-Mail", ex);
            }

            return result;
        }

        /// <summary>
        /// Creates one contact for the cobra address addressId from the mail, with a DMS document
        /// when possible and without one otherwise.
        /// </summary>
        public void CreateContact(int addressId, AutoTransferConfiguration autoConfig, IMail mail)
        {
            

            Cobra.Common.Misc.Logger.Debug("TSLFC -> Starte manuelle Erzeugung von Kontakt");
            Cobra.Common.Misc.Logger.Debug($"TSLFC -> AdressID ={addressId}");

            // Zero means no target address. A blank mail.AddressID also ends the call, and both
            // checks run before any contact object exists.
            if (addressId == 0)
                return;

            if (string.IsNullOrWhiteSpace(mail.AddressID))
                return;

            // Direction letter: "A" for outgoing, "E" for incoming and for any other setting.
            string type;
            switch (autoConfig.CobraContactType)
            {
                case CobraContactTyp.Eingang:
                    type = "E";
                    break;
                case CobraContactTyp.Ausgang:
                    type = "A";
                    break;
                default:
                    type = "E";
                    break;
            }

            // The kind combines medium and direction: an outgoing sent mail gives "EA" and an
            // incoming SMS "FE". Tobit faxes use "T" without the direction letter, and unlisted
            // types fall back to the mail kind.
            string kind;
            switch (mail.Type)
            {
                   
                case MailType.SMSIncoming:
                    kind = $"F{type}";
                    break;
                case MailType.Normal:
                case MailType.Sent:
                case MailType.Draft:
                    kind = $"E{type}";
                    break;
                case MailType.TobitFaxReceived:
                case MailType.TobitFaxOutgoing:
                    kind = "T";
                    break;
                default:
                    kind = $"E{type}";
                    break;
            }

            Cobra.Common.Misc.Logger.Debug($"TSLFC -> Kontaktyp = {kind}");

            // The contact lives in the default unit of work, which each later CommitChanges in
            // this method flushes.
            var contact = new Contact(Cobra.Common.CobraMain.UnitOfWorkProvider.DefaultUnitOfWork);
            contact.SetMemberValue("SUPERID", addressId);
            contact.SetMemberValue("ART", kind);

            // HTML bodies go through ConvertHtmlToTextBody so the notes hold plain text.
            var body = mail.IsBodyHtml ? ConvertHtmlToTextBody(mail.Body) : mail.Body;


            // Notes are the subject, a blank line, then the body; without a subject they hold the
            // body alone.
            var notes = new StringBuilder();
            {
                if (!string.IsNullOrEmpty(mail.Subject))
                {
                    notes.Append(mail.Subject);
                    notes.AppendLine();
                    notes.AppendLine();
                }
                notes.Append(body);
            }
            contact.SetMemberValue("NOTES0", notes.ToString());

            Cobra.Common.Misc.Logger.Debug($"TSLFC -> Kontaktbemerkung = {notes}");

            var dmsController = Cobra.Common.CobraMain.Container.ResolveType<IDmsController>();
            string fileName;

            var isDmsContactCreated = false;

            var databaseSchema = Cobra.Common.CobraMain.Container.ResolveType<IDatabaseSchema>();
            // DmsActive decides by kind whether a document file is stored. Its out fileName is
            // overwritten by SaveMail on the next line.
            if (dmsController.DmsActive(kind, out fileName))
            {
                Cobra.Common.Misc.Logger.Debug("TSLFC -> Speichere Nachricht für DMS");
                if (SaveMail(mail, out fileName))
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        Cobra.Common.Misc.Logger.Debug($"TSLFC -> Dateiname = {fileName}");

                        // Recipients are joined as "a;b;". When the result is longer than 120
                        // characters it is cut to 119 plus "...", so a 150-character list becomes
                        // 122 characters in the description.
                        var mailTo = new StringBuilder();
                        mail.To.ForEach(recipient => { mailTo.AppendFormat("{0};", recipient); });
                        var toMail = mailTo.ToString();
                        if (toMail.Length > 120)
                            toMail = toMail.Substring(0, 119) + "...";

                        var description = $"Von:\t{mail.From}\nAn:\t{toMail}\nBetreff:\t{mail.Subject}.";
                        Cobra.Common.Misc.Logger.Debug($"TSLFC -> Beschreibung = {description}");

                        // Created and modified dates are set to the mail's send time, not to the
                        // time of import.
                        contact.SetMemberValue("DATECREATE", mail.SentDateTime);
                        contact.SetMemberValue("DATEMODIFIED", mail.SentDateTime);
                        contact.QueryDateCreateFrom = mail.SentDateTime;
                        // This first commit persists the contact so that contact.ID exists when it
                        // is passed to AddFile below.
                        Cobra.Common.CobraMain.UnitOfWorkProvider.DefaultUnitOfWork.CommitChanges(); 

                        var table = databaseSchema.GetTableByName(",CONTACTS");
                        var field = databaseSchema.GetFieldByLogicalName(table, ",DOCUMENTREF1");

                        var documentRef =
                            dmsController.AddFile(kind, fileName, field, ExternalDocumentOption.SpeciifyFile,
                                contact.ID, description);
                        // The reference returned by the DMS is stored in DOCUMENTREF1, which needs
                        // a second commit.
                        contact.SetMemberValue("DOCUMENTREF1", documentRef);
                        Cobra.Common.CobraMain.UnitOfWorkProvider.DefaultUnitOfWork.CommitChanges();
                        isDmsContactCreated = true;

                        if (MarkMail(mail))
                            Cobra.Common.Misc.Logger.Debug("TSLFC -> Nachricht erfolgreich markiert");
                        else
                            Cobra.Common.Misc.Logger.Error("TSLFC -> Nachricht konnte nicht markiert werden");

                        // The saved file is only needed for the DMS import. Its attributes are
                        // reset to Normal so a read-only flag does not block deletion, and a
                        // failed delete is only logged.
                        try
                        {
                            Cobra.Common.Misc.Logger.Debug("TSLFC -> Lösche Datei");
                            File.SetAttributes(fileName, FileAttributes.Normal);
                            File.Delete(fileName);
                        }
                        catch (Exception ex)
                        {
                            Cobra.Common.Misc.Logger.Error("TSLFC -> Fehler beim Löschen der Datei", ex);
                        }
                    }
                    else
                    {
                        Cobra.Common.Misc.Logger.Error("TSLFC -> Kein Dateiname angeben für erstellte Datei");
                    }
                }
                else
                {
                    Cobra.Common.Misc.Logger.Error("TSLFC -> Nachricht konnte nicht als Datei erstellt werden");
                }
            }
            else
            {
                Cobra.Common.Misc.Logger.Debug("TSLFC -> Kein DMS aktiv");
            }

            // Reached when no DMS is active, or when saving or naming the file failed. The same
            // contact object is then saved without a document, linked to the address through the
            // contact controller and committed.
            if (!isDmsContactCreated)
            {
                Cobra.Common.Misc.Logger.Debug("Erzeuge Kontakt ohne Datei");
                var contactController = Cobra.Common.CobraMain.Container.ResolveType<IContactController>();
                contact.Save();

                contactController.AddContactToAddressQuery(contact.ID, addressId);

                Cobra.Common.CobraMain.UnitOfWorkProvider.DefaultUnitOfWork.CommitChanges();

                isDmsContactCreated = true;

                if (MarkMail(mail))
                    Cobra.Common.Misc.Logger.Debug("TSLFC -> Nachricht erfolgreich markiert");
                else
                    Cobra.Common.Misc.Logger.Error("TSLFC -> Nachricht konnte nicht markiert werden");
            }

            Cobra.Common.Misc.Logger.Debug("TSLFC -> Aktualisiere Anzeige");
            // A failed grid refresh is only logged and leaves the committed contact in place.
            try
            {
                var gridController = Cobra.Common.CobraMain.Container.ResolveType<IGridController>();
                gridController?.ReloadTableDataSources(TableInfo.Contacts.LogicalName, false);
            }
            catch (Exception ex)
            {
                Cobra.Common.Misc.Logger.Error("Fehler beim Aktualisieren des Grids", ex);
            }
        }

            /// <summary>
            /// Collects the addresses to look up in cobra. The incoming setting uses only the
            /// sender. Outgoing or any other setting uses the To list, then BCC and CC when
            /// enabled, in that order. Blank entries and exact, case-sensitive duplicates are
            /// skipped, so "A@x" and "a@x" both stay. A null mail gives an empty list.
            /// </summary>
            private static List<string> ReadMessageAddresses(IMail mail, AutoTransferConfiguration autoConfig)
        {
            Cobra.Common.Misc.Logger.Debug("TSLFC -> Starte lesen von Adressen");
            var messageAddresses = new List<string>();
            if (mail != null)
            {
                switch (autoConfig.CobraContactType)
                {

                    case CobraContactTyp.Eingang:
                        {
                            Cobra.Common.Misc.Logger.Debug("TSLFC -> Adressen für Typ Eingang");
                            // A blank sender leaves the list empty, so the later lookup finds
                            // nothing.
                            if (!string.IsNullOrWhiteSpace(mail.From))
                            {
                                Cobra.Common.Misc.Logger.Debug("TSLFC -> Sender = " + mail.From);
                                messageAddresses.Add(mail.From);

                               
                            }
                            else
                            {
                                Cobra.Common.Misc.Logger.Error("TSLFC -> Kein Sender angegeben");
                               
                            }
                            
                        }
                        break;

                    default:
                        {
                            Cobra.Common.Misc.Logger.Debug("TSLFC -> Adressen für Typ Ausgang oder Undefiniert");
                            mail.To.ForEach(address =>
                            {
                                if (!string.IsNullOrWhiteSpace(address) && !messageAddresses.Contains(address))
                                {
                                    Cobra.Common.Misc.Logger.Debug("TSLFC -> Empfänger = " + address);
                                    messageAddresses.Add(address);
                                }
                                else
                                {
                                    Cobra.Common.Misc.Logger.Error("TSLFC -> Doppelter oder leerer Empfänger = " +
                                                       address);
                                }
                            });
                            if (autoConfig.CheckBCC)
                                mail.BCC.ForEach(address =>
                                {
                                    if (!string.IsNullOrWhiteSpace(address) && !messageAddresses.Contains(address))
                                    {
                                        Cobra.Common.Misc.Logger.Debug("TSLFC -> BCC = " + address);
                                        messageAddresses.Add(address);
                                    }
                                    else
                                    {
                                        Cobra.Common.Misc.Logger.Error("TSLFC -> Doppelter oder leerer BCC = " +
                                                           address);
                                    }
                                });

                            if (autoConfig.CheckCC)
                                mail.CC.ForEach(address =>
                                {
                                    if (!string.IsNullOrWhiteSpace(address) && !messageAddresses.Contains(address))
                                    {
                                        Cobra.Common.Misc.Logger.Debug("TSLFC -> CC = " + address);
                                        messageAddresses.Add(address);
                                    }
                                    else
                                    {
                                        Cobra.Common.Misc.Logger.Error("TSLFC -> Doppelter oder leerer CC = " +
                                                           address);
                                    }
                                });
                        }
                        break;

                        
                }
            }
            else
                Cobra.Common.Misc.Logger.Error("TSLFC -> Fertig, da mail == null");

            return messageAddresses;
        }

        /// <summary>
        /// Maps each message address to the cobra address records that contain it. The fields
        /// searched are those of the address table whose Membership flags include the flag chosen
        /// from the mail type. The result is empty when there are no message addresses or no such
        /// fields. An address without a match still gets a key with an empty list.
        /// </summary>
        private Dictionary<string, List<Address>> ReadCobraAddresses(List<string> messageAddresses, IMail mail,
            CobraUnitOfWork uow)
        {
            Cobra.Common.Misc.Logger.Debug("TSLFC -> Starte cobra-Adressen einlesen");
            var cobraAddresses = new Dictionary<string, List<Address>>();
            if (messageAddresses.Count >= 1)
            {

                // Email is the starting value, so message types not listed in the switch are
                // searched in mail fields.
                FieldMemberShip mailFieldMembership = FieldMemberShip.Email;
                switch (mail.Type)
                {
                    case MailType.TobitFaxReceived:
                    case MailType.TobitFaxOutgoing:
                        mailFieldMembership = FieldMemberShip.Fax;
                        break;
                    case MailType.SMSIncoming:
                        mailFieldMembership = FieldMemberShip.Mobile;
                        break;
                    case MailType.Normal:
                    case MailType.Sent:
                    case MailType.Draft:
                        mailFieldMembership = FieldMemberShip.Email;
                        break;
                   
                }

                Cobra.Common.Misc.Logger.Debug($"TSLFC -> Suchfeldtyp = {mailFieldMembership}");

                // This is a bit test: a field counts when all bits of the chosen flag are set in
                // its Membership, so fields that carry further flags match as well.
                var mailFields = TableInfo.Addresses.FieldCollection.Where(f => (f.Membership & mailFieldMembership) == mailFieldMembership).ToList();
                Cobra.Common.Misc.Logger.Debug($"TSLFC -> Anzahl Suchfelder = {mailFields.Count}");


                if (Cobra.Common.Misc.Logger.IsDebugEnabled)
                    mailFields.ForEach(f => { Cobra.Common.Misc.Logger.Debug($"TSLFC -> Suchfeld = {f.FullName}"); });


                if (mailFields.Count > 0)
                {
                    // Dictionary.Add below throws on a repeated key, so the list must hold no
                    // repeats; ReadMessageAddresses already removes them.
                    messageAddresses.ForEach(messageAddress =>
                    {
                        Cobra.Common.Misc.Logger.Debug("TSLFC -> Suche für Adresse = " + messageAddress);
                        var currentCobraAddresses = new List<Address>();
                        // One OR filter is built per address, with a "field = ?" term for each
                        // search field and the address passed as the parameter. With two mail
                        // fields, a record matches when either field equals the address exactly.
                        var filter = new GroupOperator {OperatorType = GroupOperatorType.Or};

                        mailFields.ForEach(mailField =>
                        {
                            var filterArgument = $"{mailField.LogicalName} = ?";
                            var currentFilter =
                                CriteriaOperator.Parse(filterArgument, messageAddress);
                            filter.Operands.Add(currentFilter);

                        });
                        // The cursor loads matching Address objects through the given unit of
                        // work, and the Contains check keeps each record once.
                        var cursor = new XPCursor(uow, typeof(Address), filter);
                        foreach (Address foundAddress in cursor)
                        {
                            Cobra.Common.Misc.Logger.Debug("TSLFC -> cobra-Adresse gefunden = " + foundAddress.CaptionFull);
                            if (!currentCobraAddresses.Contains(foundAddress))
                                currentCobraAddresses.Add(foundAddress);
                        }

                        Cobra.Common.Misc.Logger.Debug(
                            $"TSLFC -> Anzahl cobra-Adressen für Adresse {messageAddress} = {currentCobraAddresses.Count}");
                        cobraAddresses.Add(messageAddress, currentCobraAddresses);
                    });
                }
                else
                    Cobra.Common.Misc.Logger.Debug("TSLFC -> Fertig, da keine Suchfelder");
            }
            else
                Cobra.Common.Misc.Logger.Debug("TSLFC -> Fertig, da keine Adressen aus Nachricht");

            return cobraAddresses;
        }


        /// <summary>
        /// Converts HTML to its rendered plain text by loading it into a WebBrowser control on a
        /// new STA thread, which the control requires. The caller blocks on the event until that
        /// thread finishes. A null or empty body returns an empty string without starting a thread.
        /// </summary>
        public static string ConvertHtmlToTextBody(string body)
        {
            Cobra.Common.Misc.Logger.Debug("TSLFC -> Starte Konvertierung vom HTML-Body zu Text");
            var textBody = string.Empty;
            using (AutoResetEvent trigger = new AutoResetEvent(false))
            {
                if (!string.IsNullOrEmpty(body))
                {
                    var converterThread = new Thread(delegate (object o)
                    {
                        using (var browser = new WebBrowser())
                        {
                            bool drawing = true;
                            browser.DocumentText = body;
                            // Only the completion event for the browser's own document URL ends
                            // the wait; events raised for frames inside it do not.
                            browser.DocumentCompleted += (object sender, WebBrowserDocumentCompletedEventArgs e) =>
                            {
                                if (e.Url == browser.Url) { drawing = false; }
                            };

                            // Messages are pumped with Application.DoEvents until loading
                            // completes or 10 seconds pass. After a timeout, the text is read from
                            // whatever has loaded.
                            DateTime start = DateTime.Now;
                            while (drawing && (DateTime.Now <= start.AddSeconds(10)))
                                Application.DoEvents();

                            if (browser.Document != null)
                            {
                                // The InnerText of the root HTML element is the visible text
                                // without tags.
                                textBody = browser.Document.GetElementsByTagName("HTML")[0].InnerText;
                            }
                        }
                        // Set runs after the browser is disposed and textBody is written, so
                        // WaitOne on the caller side returns with the result in place.
                        trigger.Set();
                    });
                    converterThread.SetApartmentState(ApartmentState.STA);
                    converterThread.Start();
                    trigger.WaitOne();
                }
            }
            Cobra.Common.Misc.Logger.Debug("TSLFC -> Text-Body = " + textBody);
            return textBody;
        }    
    }
}
