/*
 * Entry point for a new mail found in an archive. It first checks the license. A mail without an
 * address ID is matched to a configuration keyed by its archive: "Eingang" for the inbox,
 * "Ausgang" for the outbox, otherwise the archive's ID. A mail that already has one uses the
 * "E-Mail versand" configuration and then has its template removed from the trash archive and from
 * MailBuffer. Each transfer runs in a nested unit of work created on the synch form's thread and
 * committed afterwards.
 */
using Cobra.Common;
using Cobra.Common.MailManager.Interfaces;
using Cobra.Common.UnitOfWorkManagement;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DvApi32;
using IDNET.CLASSES;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows.Forms;
using static PelmeVo.Classes.Misc;
using ColorTranslator = System.Drawing.ColorTranslator;
using MessageItem = DvApi32.MessageItem;

namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        private void AssignNewMail(Mail mail, Archive archive)
        {
            Logger.Debug("TSLFC -> Bereite Übernahme vor");

            string message;
            // A license failure shows and logs the message, aborts _newMailInitThread if it is
            // still running and transfers nothing.
            if (!CheckLicense(out message))
            {
                MessageBox.Show(message);
                Logger.Error("TSLFC -> Lizenzfehler = " + message);
                if (_newMailInitThread.IsAlive)
                {
                    _newMailInitThread.Abort();
                }
                return;
            }

            if (mail != null && string.IsNullOrWhiteSpace(mail.AddressID))
            {
                Logger.Debug("TSLFC -> Keine AdressID angegeben");
                string configurationID;

                CobraUnitOfWork uow = null;
                // The unit of work is created on the UI thread but used and disposed here, after
                // commit, by the using block.
                Invoker.ExecuteThreadSafe(_synchForm, new Action(() =>
                {
                    uow = CobraMain.UnitOfWorkProvider.GetNewUnitOfWork(UnitOfWorkType.NestedUnitOfWork);
                }));

                using (uow)
                {
                    var inboxArchive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalIn);

                    // Subfolders of the inbox count as inbox only when AutoTransferInboxSubfolders
                    // is set.
                    if (((string)archive.ID).Equals(inboxArchive.ID) ||
                        (_config.AutoTransferInboxSubfolders && IsChildrenArchive(ref archive, ref inboxArchive)))
                    {
                        configurationID = "Eingang";
                    }
                    else
                    {
                        var outboxArchive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalOut);

                        if (((string)archive.ID).Equals(outboxArchive.ID) ||
                            (_config.AutoTransferOutboxSubfolders && IsChildrenArchive(ref archive, ref outboxArchive)))
                        {
                            configurationID = "Ausgang";
                        }
                        else
                        {
                            // Any other archive is looked up by its own ID, so configurations for
                            // additional folders are keyed by archive ID.
                            configurationID = archive.ID;
                        }

                        // The special archive COM objects are released as soon as their IDs have
                        // been compared.
                        if (outboxArchive != null && Marshal.IsComObject(outboxArchive))
                        {
                            Marshal.FinalReleaseComObject(outboxArchive);
                            outboxArchive = null;
                        }
                    }

                    if (inboxArchive != null && Marshal.IsComObject(inboxArchive))
                    {
                        Marshal.FinalReleaseComObject(inboxArchive);
                        inboxArchive = null;
                    }

                    Logger.Debug("TSLFC -> KonfigurationID = " + configurationID);

                    AutoTransferConfiguration config;
                    // Lookup order: the computed key first. Failing that, for the outbox archive
                    // itself, "E-Mail versand". Otherwise the mail is only logged.
                    if (_config.AutoTransferConfigurations.TryGetValue(configurationID, out config))
                    {
                        AssignMailByConfig(mail, uow, config);
                    }
                    else if (((string)archive.ID).Equals(_davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalOut).ID) &&
                             _config.AutoTransferConfigurations.TryGetValue("E-Mail versand", out config))
                    {
                        AssignMailByConfig(mail, uow, config);
                    }
                    else
                    {
                        Logger.Error(
                            $"TSLFC -> Nachricht {mail.ID} nicht übernommen, da keine Konfiguration für die Übernahme gefunden wurde. ID = {configurationID}");
                    }
                    // Commits even when no configuration matched or the user cancelled inside
                    // AssignMailByConfig.
                    uow.CommitChanges();
                }
            }
            else
            {
                Logger.Debug("TSLFC -> Übernahme mit vorhandener AdressID");
                AutoTransferConfiguration config;
                // Without an "E-Mail versand" entry nothing is transferred, but the template is
                // still deleted below.
                if (_config.AutoTransferConfigurations.TryGetValue("E-Mail versand", out config))
                {
                    CobraUnitOfWork uow = null;
                    Invoker.ExecuteThreadSafe(_synchForm, new Action(() =>
                    {
                        uow = CobraMain.UnitOfWorkProvider.GetNewUnitOfWork(UnitOfWorkType.NestedUnitOfWork);
                    }));

                    using (uow)
                    {
                        AssignMailByConfig(mail, uow, config);
                        uow.CommitChanges();
                    }
                }

                try
                {
                    //Vorlage löschen
                    Guid mailGuid;
                    // The GUID links the mail to a MailBuffer entry whose Tag holds the ID of the
                    // template's trash-archive entry. That entry is deleted and released, then the
                    // buffer item is removed and deleted, all on the UI thread.
                    if (ReadMailGuid(mail, archive, out mailGuid))
                    {
                        if (MailBuffer != null)
                        {
                            Action deleteTmpMailItem = () =>
                            {
                                var bufferItem = MailBuffer.BufferedMails.FirstOrDefault(f => f.ID.Equals(mailGuid));
                                if (bufferItem != null)
                                {
                                    string entryId = bufferItem.Tag;
                                    var messageItem = _archivTrash.GetArchiveEntryByID(entryId);
                                    messageItem?.Delete();
                                    if (messageItem != null && Marshal.IsComObject(messageItem))
                                    {
                                        Marshal.ReleaseComObject(messageItem);
                                        messageItem = null;
                                    }
                                }

                                if (bufferItem != null)
                                {
                                    MailBuffer.Remove(bufferItem);
                                    bufferItem.Delete();
                                }
                            };
                            Invoker.ExecuteThreadSafe(_synchForm, deleteTmpMailItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TSLFC -> Fehler beim Löschen der Vorlage für die versendetet E-Mail.", ex);
                }
            }
        }
    }
}
