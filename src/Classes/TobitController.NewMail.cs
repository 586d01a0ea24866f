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
            try
            {
                foreach (string archiveID in _archivesWithNotification.ToList())
                {
                    Archive archive = _davidAccount.ArchiveFromID(archiveID);
                    IArchiveNotifyItems items = new WaitingItems(archive.GetArchiveEntries(MessageItemFilter));
                    NewMailFromDavid(ref archive, ref items);
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                Misc.Logger.Error("TSLFC -> Fehler beim Übernehmen wartender Nachrichten", ex);
            }
            Misc.Logger.Info("TSLFC -> Wartende Nachrichten übernommen");
        }

        /// <summary>
        /// Die Einträge eines Archivs in der Form, in der der Server neue Nachrichten meldet
        /// </summary>
        private class WaitingItems : IArchiveNotifyItems
        {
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

            public MessageItem2 GetItem(int index)
            {
                return _items[index];
            }
        }

        public void NewMailFromDavid(ref Archive sourceArchive, ref IArchiveNotifyItems items)
        {
            Misc.Logger.Info("TSLFC -> Übernehme neue Nachrichten aus dem Archiv " + sourceArchive.DisplayName);
            Misc.Logger.Debug("TSLFC -> Übernehme neue Nachrichten aus dem Archiv " + sourceArchive.ID);
            Misc.Logger.Info("TSLFC -> Anzahl neuer Nachrichten = " + items.GetCount());

            for (int i = 0; i < items.GetCount(); i++)
            {
                var mi2 = items.GetItem(i);
                var afields = (Fields)mi2.Fields;

                var ffield = afields.Item("FileName");                    
                string ffilename = ffield.Value + ".001";  // Append 3-digit extension      

                if (ffield != null && System.Runtime.InteropServices.Marshal.IsComObject(ffield))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(ffield);
                    ffield = null;
                }
                if (afields != null && System.Runtime.InteropServices.Marshal.IsComObject(afields))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(afields);
                    afields = null;
                }
                if (mi2 != null && System.Runtime.InteropServices.Marshal.IsComObject(mi2))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mi2);
                    mi2 = null;
                }

                // Nachrichtenobjekt holen
                mi2 = sourceArchive.GetArchiveEntryByID(ffilename);
                var fields = (Fields)mi2.Fields;

                Misc.Logger.Info("TSLFC -> Nachricht " + (i + 1));
                Misc.Logger.Info("TSLFC -> Nachricht = " + mi2.Subject);

                // Für das Debug-Log die Header-Infos holen (Status, ErrorNo, SymNumber)
                var field4 = fields.Item("FileName");
                Misc.Logger.Debug(string.Format("TSLFC -> Nachricht = {0}.001", field4.Value));
                if (field4 != null && Marshal.IsComObject(field4))
                {
                    Marshal.ReleaseComObject(field4);
                    field4 = null;
                }

                var field3 = fields.Item("Status");
                var field = fields.Item("ErrorNo");
                var field2 = fields.Item("SymNumber");
                int i2 = field3.Value;
                Misc.Logger.Debug("TSLFC -> Status: " + i2);
                i2 = field.Value;
                Misc.Logger.Debug("TSLFC -> ErrorNo: " + i2);
                i2 = field2.Value;
                Misc.Logger.Debug("TSLFC -> SymNumber: " + i2);

                // Nachricht nur verarbeiten, wenn sie nicht markiert ist, die Status-Bits 32 und 2048 nicht gesetzt sind und der Fehlercode 0 ist
                if (field2.Value != _config.ZalvedorMarker && field2.Value != _config.ZalvedorNotMarker && (field3.Value & 32) != 32 && (field3.Value & 2048) != 2048 && field.Value == 0)
                {
                    // HTML holen, um die Nachricht auf die Neu-Markierung zu prüfen
                    var field5 = fields.Item("HTML");
                    string html = field5.Value;
                    bool bcontainsMarker = html.IndexOf(MsgNewTag, StringComparison.OrdinalIgnoreCase) != -1;
                    Archive archive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalOut);
                    bool flag = sourceArchive.ID.Equals(archive.ID);
                    if (archive != null && Marshal.IsComObject(archive))
                    {
                        Marshal.FinalReleaseComObject(archive);
                        archive = null;
                    }
                    if (_config.AutoTransferOutbox || bcontainsMarker || !flag)
                    {
                        switch (mi2.Type)
                        {
                            case DvItemTypes.DvEMailItem:
                            case DvItemTypes.DvFaxItem:
                            case DvItemTypes.DvSMSItem:
                            case DvItemTypes.DvVoiceItem:
                            case DvItemTypes.DvTMailItem:
                            case DvItemTypes.DvVideoItem:
                            case DvItemTypes.DvAudioItem:
                                Misc.Logger.Info("TSLFC -> Nachricht wird eingelesen");
                                SetInitNewMailText(sourceArchive, mi2);
                                var mailFromTobit = _mailReader.CreateFromMessageItem2(mi2, ref sourceArchive);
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
                    if (field5 != null && Marshal.IsComObject(field5))
                    {
                        Marshal.FinalReleaseComObject(field5);
                        field5 = null;
                    }
                }
                else
                {
                    Misc.Logger.Info("TSLFC -> Nachricht ignoriert (falscher Status oder bereits übertragen)");
                }

                //Release Handles
                if (field3 != null && Marshal.IsComObject(field3))
                {
                    Marshal.FinalReleaseComObject(field3);
                    field3 = null;
                }

                if (field != null && Marshal.IsComObject(field))
                {
                    Marshal.FinalReleaseComObject(field);
                    field = null;
                }

                if (field2 != null && Marshal.IsComObject(field2))
                {
                    Marshal.FinalReleaseComObject(field2);
                    field2 = null;
                }

                if (fields != null && Marshal.IsComObject(fields))
                {
                    Marshal.FinalReleaseComObject(fields);
                    fields = null;
                }

                if (mi2 != null && Marshal.IsComObject(mi2))
                {
                    Marshal.FinalReleaseComObject(mi2);
                    mi2 = null;
                }
            }
        }
    }
}
