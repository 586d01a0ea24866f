/*
 * Takes over messages already waiting in archives that have notification, treating them as if the
 * server had just reported them as new. InitNewMails copies each archive's filtered entries into
 * WaitingItems, a list-backed implementation of the server's notify-item interface, and passes it
 * to NewMailFromDavid. Both startup and live notifications therefore go through the same per-item
 * path. That path re-fetches each entry, checks its header fields, and passes suitable message
 * types to the mail reader and AssignNewMail. COM handles are explicitly released in every
 * iteration.
 */
using Cobra.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DvApi32;
namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        /// <summary>
        /// Die bereits wartenden Nachrichten der Archive mit Notification wie neue Nachrichten übernehmen
        /// </summary>
        private void InitNewMails()
        {
            Misc.Logger.Info("TSLFC -> Übernehme wartende Nachrichten");
            // The try covers the whole loop, so an exception in one archive stops the remaining
            // archives; it is logged and the method still returns normally.
            try
            {
                // ToList iterates a snapshot, so changes to the collection during processing don't
                // affect this loop.
                foreach (string archiveID in _archivesWithNotification.ToList())
                {
                    Archive archive = _davidAccount.ArchiveFromID(archiveID);
                    // MessageItemFilter limits which entries are taken over; wrapping them makes
                    // waiting entries look like a server notification.
                    IArchiveNotifyItems items = new WaitingItems(archive.GetArchiveEntries(MessageItemFilter));
                    NewMailFromDavid(ref archive, ref items);
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // Thread aborts are excluded by the filter, so they are neither caught nor logged
                // here.
                Misc.Logger.Error("TSLFC -> Fehler beim Übernehmen wartender Nachrichten", ex);
            }
            Misc.Logger.Info("TSLFC -> Wartende Nachrichten übernommen");
        }

        /// <summary>
        /// Die Einträge eines Archivs in der Form, in der der Server neue Nachrichten meldet
        /// </summary>
        private class WaitingItems : IArchiveNotifyItems
        {
            /// <summary>
            /// Filled once in the constructor, so GetCount and GetItem see a fixed set of entries.
            /// </summary>
            private readonly List<MessageItem2> _items = new List<MessageItem2>();

            public WaitingItems(MessageItems2 entries)
            {
                foreach (MessageItem2 entry in entries)
                {
                    _items.Add(entry);
                }
            }

            public int GetCount()
            {
                return _items.Count;
            }

            /// <summary>
            /// Zero-based; an index outside 0..GetCount()-1 throws ArgumentOutOfRangeException from
            /// the list.
            /// </summary>
            public MessageItem2 GetItem(int index)
            {
                return _items[index];
            }
        }

        /// <summary>
        /// Handles a batch of notify items from one archive: each entry is reloaded by ID, filtered
        /// on its header fields, and handed on if its type is a message type. Items that don't pass
        /// are logged and skipped, not removed.
        /// </summary>
        public void NewMailFromDavid(ref Archive sourceArchive, ref IArchiveNotifyItems items)
        {
            Misc.Logger.Info("TSLFC -> Übernehme neue Nachrichten aus dem Archiv " + sourceArchive.DisplayName);
            Misc.Logger.Debug("TSLFC -> Übernehme neue Nachrichten aus dem Archiv " + sourceArchive.ID);
            Misc.Logger.Info("TSLFC -> Anzahl neuer Nachrichten = " + items.GetCount());

            // GetCount is re-read on every pass; with WaitingItems it stays constant.
            for (int i = 0; i < items.GetCount(); i++)
            {
                var messageItem = items.GetItem(i);
                var entryFields = (Fields)messageItem.Fields;

                var entryFileNameField = entryFields.Item("FileName");                    
                string messageFileName = entryFileNameField.Value + ".001";  // Append 3-digit extension      

                // The notify item is only used for its FileName, so it is released before the
                // entry is reloaded by ID; for example, a FileName value X gives the ID X.001.
                if (entryFileNameField != null && Marshal.IsComObject(entryFileNameField))
                {
                    Marshal.FinalReleaseComObject(entryFileNameField);
                    entryFileNameField = null;
                }
                if (entryFields != null && Marshal.IsComObject(entryFields))
                {
                    Marshal.FinalReleaseComObject(entryFields);
                    entryFields = null;
                }
                if (messageItem != null && Marshal.IsComObject(messageItem))
                {
                    Marshal.FinalReleaseComObject(messageItem);
                    messageItem = null;
                }

                // Nachrichtenobjekt holen
                messageItem = sourceArchive.GetArchiveEntryByID(messageFileName);
                // These fields belong to the reloaded item and stay alive until the release block
                // at the end of the iteration.
                var fields = (Fields)messageItem.Fields;

                Misc.Logger.Info("TSLFC -> Nachricht " + (i + 1));
                Misc.Logger.Info("TSLFC -> Nachricht = " + messageItem.Subject);

                // Für das Debug-Log die Header-Infos holen (Status, ErrorNo, SymNumber)
                var fileNameField = fields.Item("FileName");
                Misc.Logger.Debug(string.Format("TSLFC -> Nachricht = {0}.001", fileNameField.Value));
                if (fileNameField != null && Marshal.IsComObject(fileNameField))
                {
                    Marshal.ReleaseComObject(fileNameField);
                    fileNameField = null;
                }

                // These three fields are used both for logging and for the filter below, and are
                // released only after it.
                var statusField = fields.Item("Status");
                var errorNoField = fields.Item("ErrorNo");
                var symNumberField = fields.Item("SymNumber");
                int headerValue = statusField.Value;
                Misc.Logger.Debug("TSLFC -> Status: " + headerValue);
                headerValue = errorNoField.Value;
                Misc.Logger.Debug("TSLFC -> ErrorNo: " + headerValue);
                headerValue = symNumberField.Value;
                Misc.Logger.Debug("TSLFC -> SymNumber: " + headerValue);

                // Nachricht nur verarbeiten, wenn sie nicht markiert ist, die Status-Bits 32 und 2048 nicht gesetzt sind und der Fehlercode 0 ist
                if (symNumberField.Value != _config.ZalvedorMarker && symNumberField.Value != _config.ZalvedorNotMarker && (statusField.Value & 32) != 32 && (statusField.Value & 2048) != 2048 && errorNoField.Value == 0)
                {
                    // HTML holen, um die Nachricht auf die Neu-Markierung zu prüfen
                    var htmlField = fields.Item("HTML");
                    string html = htmlField.Value;
                    // The search is case-insensitive, so the tag counts in any letter case
                    // anywhere in the HTML.
                    bool containsNewTag = html.IndexOf(MsgNewTag, StringComparison.OrdinalIgnoreCase) != -1;
                    // The personal outbox is compared by ID to decide whether outbox-specific
                    // rules apply.
                    Archive outboxArchive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalOut);
                    bool isOutboxArchive = sourceArchive.ID.Equals(outboxArchive.ID);
                    if (outboxArchive != null && Marshal.IsComObject(outboxArchive))
                    {
                        Marshal.FinalReleaseComObject(outboxArchive);
                        outboxArchive = null;
                    }
                    // Only outbox entries can be skipped here: an outbox message without the tag
                    // passes only if AutoTransferOutbox is set, while entries from any other
                    // archive always pass.
                    if (_config.AutoTransferOutbox || containsNewTag || !isOutboxArchive)
                    {
                        // Seven message types are read; calendar items, links and any other type
                        // are only logged as ignored.
                        switch (messageItem.Type)
                        {
                            case DvItemTypes.DvEMailItem:
                            case DvItemTypes.DvFaxItem:
                            case DvItemTypes.DvSMSItem:
                            case DvItemTypes.DvVoiceItem:
                            case DvItemTypes.DvTMailItem:
                            case DvItemTypes.DvVideoItem:
                            case DvItemTypes.DvAudioItem:
                                Misc.Logger.Info("TSLFC -> Nachricht wird eingelesen");
                                // SetInitNewMailText runs before the reader, so it is called for
                                // every message-type item, including ones the reader then returns
                                // null for.
                                SetInitNewMailText(sourceArchive, messageItem);
                                // sourceArchive is passed by reference, so the reader may replace
                                // the archive used afterwards; a null result means nothing is
                                // handed over.
                                var mailFromTobit = _mailReader.CreateFromMessageItem2(messageItem, ref sourceArchive);
                                if (mailFromTobit != null)
                                {
                                    Misc.Logger.Info("TSLFC -> Nachricht wird an cobra übergeben");
                                    AssignNewMail(mailFromTobit, sourceArchive);       
                                    mailFromTobit = null;
                                }

                                break;
                            case DvItemTypes.DvCalendarItem:
                            case DvItemTypes.DvLinkItem:
                            default:
                                Misc.Logger.Info("TSLFC -> Nachricht ignoriert (falscher Typ)");
                                break;
                        }
                    }
                    // htmlField exists only in this branch, so it is released here rather than in
                    // the common release block.
                    if (htmlField != null && Marshal.IsComObject(htmlField))
                    {
                        Marshal.FinalReleaseComObject(htmlField);
                        htmlField = null;
                    }
                }
                else
                {
                    Misc.Logger.Info("TSLFC -> Nachricht ignoriert (falscher Status oder bereits übertragen)");
                }

                //Release Handles
                if (statusField != null && Marshal.IsComObject(statusField))
                {
                    // FinalReleaseComObject drops the wrapper's reference count to zero, so none
                    // of these objects may be used after this point in the iteration.
                    Marshal.FinalReleaseComObject(statusField);
                    statusField = null;
                }

                if (errorNoField != null && Marshal.IsComObject(errorNoField))
                {
                    Marshal.FinalReleaseComObject(errorNoField);
                    errorNoField = null;
                }

                if (symNumberField != null && Marshal.IsComObject(symNumberField))
                {
                    Marshal.FinalReleaseComObject(symNumberField);
                    symNumberField = null;
                }

                if (fields != null && Marshal.IsComObject(fields))
                {
                    Marshal.FinalReleaseComObject(fields);
                    fields = null;
                }

                // The item is released last, after its field collection and fields.
                if (messageItem != null && Marshal.IsComObject(messageItem))
                {
                    Marshal.FinalReleaseComObject(messageItem);
                    messageItem = null;
                }
            }
        }
    }
}
