/*
 * Marks a mail as transferred in a DvApi32 archive, copies every database address into one or more
 * DvApi32 address archives, and puts marking behind a cached product license check. MarkMail calls
 * CheckLicense first. It then resolves the mail's archive, reads the entry's Filename field, and
 * reopens the entry named by that value plus ".001" to write the configured marker into SymNumber.
 * TransferAddresses starts TransferAddressesJob on an STA worker thread and shows the transfer log
 * dialog modally; the job reports progress into that log and calls SetFinished at the end. COM
 * objects taken from DvApi32 are released explicitly in both paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Cobra.Common;
using Cobra.Common.Database.Data;
using Cobra.Common.Database.Interfaces;
using static PelmeVo.Classes.Misc;
using DevExpress.Xpo;
using Cobra.Common.UnitOfWorkManagement;
using Cobra.Common.Database.Schema;
using System.Threading;
using PelmeVo.Forms;
using Cobra.Common.MailManager.Interfaces;
using IDNET.CLASSES.LICENSESERVER;

namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        /// <summary>
        /// Nachrichten Markierung in David
        /// </summary>
        public bool MarkMail(IMail mail)
        {
            Logger.Info("TSLFC -> Markiere Nachricht als übertragen");

            bool marked = false;
            var lizenzText = string.Empty;

            // CheckLicense caches its result in static state. If it fails, the error text is shown
            // in a message box and logged, no archive is touched, and marked stays false.
            if(CheckLicense(out lizenzText))
            {
                try
                {
                    // The archive ID is the directory part of mail.ID, so an ID of "A\B\C"
                    // resolves archive "A\B", and the full ID then selects the entry within it.
                    var archive = _davidAccount.ArchiveFromID(Path.GetDirectoryName(mail.ID));
                    var item = archive.GetArchiveEntryByID(mail.ID);
                    var fields = (DvApi32.Fields)item.Fields;

                    var field = fields.Item("Filename");

                    // The entry that actually gets marked is a second entry whose ID is this
                    // entry's Filename value with ".001" appended; for example, Filename "X" gives
                    // entry ID "X.001".
                    string filename = field.Value + ".001";

                    // The first entry and its field objects are released before the second lookup,
                    // so only archive is still held across both lookups.
                    if (field != null && Marshal.IsComObject(field)) {
                        Marshal.ReleaseComObject(field);
                        field = null;
                    }
                    if (item != null && Marshal.IsComObject(item))
                    {
                        Marshal.ReleaseComObject(item);
                        item = null;
                    }
                    if (fields != null && Marshal.IsComObject(fields))
                    {
                        Marshal.ReleaseComObject(fields);
                        fields = null;
                    }
                    // The ".001" entry is looked up in the same archive as the original entry.
                    item = archive.GetArchiveEntryByID(filename);

                    fields = (DvApi32.Fields)item.Fields;

                    var symNumberField = fields.Item("SymNumber");
                    // SymNumber receives _config.ZalvedorMarker, but nothing is persisted until
                    // the Save call below.
                    symNumberField.Value = _config.ZalvedorMarker;

                    // Save takes Missing.Value for both optional COM arguments. After it returns,
                    // the in-memory mail is flagged, and that cast requires mail to be the
                    // concrete Mail type.
                    item.Save(Missing.Value, Missing.Value);
                    ((Mail)mail).IsMarked = true;
                    // marked becomes true only after Save and the IsMarked assignment have both
                    // run, so an exception in the COM releases that follow still returns true.
                    marked = true;
                    if (symNumberField != null && Marshal.IsComObject(symNumberField))
                    {
                        Marshal.ReleaseComObject(symNumberField);
                        symNumberField = null;
                    }
                    if (fields != null && Marshal.IsComObject(fields))
                    {
                        Marshal.ReleaseComObject(fields);
                        fields = null;
                    }
                    if (item != null && Marshal.IsComObject(item))
                    {
                        Marshal.ReleaseComObject(item);
                        item = null;
                    }
                    if (archive != null && Marshal.IsComObject(archive))
                    {
                        Marshal.ReleaseComObject(archive);
                        archive = null;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the archive calls is logged and swallowed, and the method
                    // then returns the current value of marked instead of throwing.
                    Logger.Error("TSLFC -> Fehler beim Markieren der Nachricht als übertragen.", e);
                }
            }
            else
            {
                MessageBox.Show(lizenzText);
                Logger.Error("TSLFC -> Lizenzfehler = " + lizenzText);
            }

            Logger.Info("TSLFC -> Markiert = " + marked);
            return marked;
        }

        /// <summary>
        /// Worker body run by the thread that TransferAddresses starts; data must be the
        /// AdressTransferLog passed to Thread.Start. The first archive ID names the primary archive
        /// in which each address item is created, and every further ID names an archive the same
        /// item is also saved into.
        /// </summary>
        private void TransferAddressesJob(object data)
        {
            var transferLog = (AdressTransferLog)data;
            var archiveIDs = transferLog.ArchiveIDs;
            // A null or empty ID list only writes an info log line; this branch does not call
            // SetFinished.
            if (archiveIDs != null && archiveIDs.Count > 0)
            {
                // The address table is resolved by its combined name, and its field collection
                // decides which source columns are read. Both the field collection and the unit of
                // work are disposed when the job leaves these using blocks.
                var schema = CobraMain.Container.ResolveType<IDatabaseSchema>();
                var addressTableSchema = schema.GetTableByName("Adressen, ADDRESSES");

                using (var addressFieldCollection = addressTableSchema.FieldCollection)
                {
                    using (var unitOfWork = CobraMain.UnitOfWorkProvider.GetNewUnitOfWork(UnitOfWorkType.Basic))
                    {
                        // The archives after index 0 are opened into archives; with a single ID
                        // that list stays empty and only the primary save happens.
                        var archive = _davidAccount.ArchiveFromID(archiveIDs[0]);
                        var archives = new List<DvApi32.Archive>();
                        if (archiveIDs.Count >= 2)
                            for (var i = 1; i < archiveIDs.Count; i++)
                                archives.Add(_davidAccount.ArchiveFromID(archiveIDs[i]));

                        // If any target archive already holds items, the user is asked to confirm.
                        // Answering No finishes the log and sets DialogResult to Abort, which the
                        // loop checks before each address.
                        if (archive.AllItems.Count > 0 || archives.Any(archive1 => archive1.AllItems.Count > 0))
                        {
                            if (MessageBox.Show("Nicht alle ausgewählten Archive sind leer, sollen die Adressen dennoch übernommen werden?", "Adressübernahme", MessageBoxButtons.YesNo) == DialogResult.No)
                            {
                                transferLog.SetFinished();
                                transferLog.DialogResult = DialogResult.Abort;
                            }
                        }

                        // XPCursor reads every Address through the unit of work, and its Count is
                        // logged before iterating.
                        var addresses = new XPCursor(unitOfWork, typeof(Address));
                        transferLog.AddLogEntry($"Anzahl Adressen: {addresses.Count}");
                        foreach (Address address in addresses)
                        {
                            // Abort is checked once per address, so the transfer can only stop
                            // between records, never halfway through one.
                            if (transferLog.DialogResult == DialogResult.Abort)
                                break;
                            // Each address has its own try block, so a failing record is logged
                            // and the loop moves on to the next one.
                            try
                            {
                                var displayName = string.Empty;
                                // A fresh address item is created in the primary archive for every
                                // database address.
                                var newAddress = (DvApi32.AddressItem)archive.NewItem(DvApi32.DvItemTypes.DvAddressItem);

                                //EMail1
                                var field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("EMAIL0"));
                                // Each mapping looks up a schema field by its logical name. A
                                // missing field leaves the item property unassigned, and a null
                                // database value becomes an empty string.
                                if (field != null)
                                {
                                    newAddress.EMail = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //PhoneOffice
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("PHONE0"));
                                if (field != null)
                                {
                                    newAddress.PhoneOffice = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //ZipCode
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("ZIP0"));
                                if (field != null)
                                {
                                    newAddress.ZipCode = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //City
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("CITY0"));
                                if (field != null)
                                {
                                    newAddress.City = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Fax
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("FAX0"));
                                if (field != null)
                                {
                                    newAddress.FaxNumber = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //LastName
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("LASTNAME0"));
                                if (field != null)
                                {
                                    newAddress.LastName = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                    // The display name is built from the name fields: the last
                                    // name first, then the first name prefixed, then the company
                                    // appended after " - ". For last "L", first "F" and company
                                    // "C", the result is "F L - C".
                                    displayName = newAddress.LastName;
                                    displayName = displayName.Trim();
                                }

                                //FirstName
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("FIRSTNAME0"));
                                if (field != null)
                                {
                                    newAddress.FirstName = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                    // If the last name was empty or whitespace, the first name
                                    // alone becomes the display name.
                                    if (string.IsNullOrWhiteSpace(displayName))
                                        displayName = newAddress.FirstName;
                                    else
                                        displayName = $"{newAddress.FirstName} {displayName}";
                                    displayName = displayName.Trim();
                                }

                                //Company
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("COMPANY1"));
                                if (field != null)
                                {
                                    newAddress.Company = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                    // With no name at all, the company alone becomes the display
                                    // name; an empty company leaves a non-empty name unchanged.
                                    if (string.IsNullOrWhiteSpace(displayName))
                                        displayName = newAddress.Company;
                                    else if(!string.IsNullOrWhiteSpace(newAddress.Company))
                                        displayName = $"{displayName} - {newAddress.Company}";
                                }

                                //Salutation
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("TOPERSON0"));
                                if (field != null)
                                {
                                    newAddress.Salutation = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Title
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("TITLE0"));
                                if (field != null)
                                {
                                    newAddress.Title = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Birthday
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("BIRTHDAY0"));
                                if (field != null)
                                {
                                    newAddress.Birthday = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Street
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("STREET0"));
                                if (field != null)
                                {
                                    newAddress.Street = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //State
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("STATE0"));
                                if (field != null)
                                {
                                    newAddress.Country = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Country
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("COUNTRY1"));
                                if (field != null)
                                {
                                    newAddress.State = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //WebSite
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("INTERNET0"));
                                if (field != null)
                                {
                                    newAddress.WebSite = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //PhonePrivate
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("PRIVATEPHONE1"));
                                if (field != null)
                                {
                                    newAddress.PhonePrivate = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Wenn keine Private Nummer da ist, dann muss der Wert aus DIRECTPHONE0 übernommen werden, sofern vorhanden
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("DIRECTPHONE0"));
                                // DIRECTPHONE0 is copied only when PhonePrivate is still empty or
                                // whitespace after the PRIVATEPHONE1 mapping above.
                                if (field != null && string.IsNullOrWhiteSpace(newAddress.PhonePrivate))
                                {
                                    newAddress.PhonePrivate = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //PhoneMobile
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("MOBILEPHONE0"));
                                if (field != null)
                                {
                                    newAddress.PhoneMobile = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                //Notes
                                field = addressFieldCollection.FirstOrDefault(f => f.LogicalName.Equals("NOTES0"));
                                if (field != null)
                                {
                                    newAddress.Notes = address.GetValue(field) != null ? address.GetValue(field).ToString() : string.Empty;
                                }

                                // The display name goes into both the item and the transfer log,
                                // so an entry with no name parts shows an empty name in the log.
                                newAddress.DisplayName = displayName;
                                transferLog.AddLogEntry($"Übertrage Adresse: {displayName}");
                                // The same COM item is saved to the primary archive first and then
                                // to each further archive in list order.
                                newAddress.Save(archive, null);

                                //Speicherung in Teileverteilern
                                archives.ForEach(a => newAddress.Save(a, null));

                                // The item is released after its last save; if a save throws, this
                                // release is skipped for that record.
                                if (newAddress != null && Marshal.IsComObject(newAddress))
                                {
                                    Marshal.ReleaseComObject(newAddress);
                                    newAddress = null;
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error("TSLFC -> Fehler beim Überragen der Adresse", e);
                                // The error goes to the application log and also into the transfer
                                // log, where the dialog shows it.
                                transferLog.AddLogEntry($"Fehler! {e.Message}");
                            }
                        }
                        // SetFinished runs after the loop, including when the loop ended through
                        // Abort.
                        transferLog.SetFinished();

                        // The further archives and then the primary archive are released only
                        // after every address is done, because each newAddress.Save call needs
                        // them.
                        for (var i = 0; i < archives.Count; i++)
                        {
                            if (archives[i] != null && Marshal.IsComObject(archives[i]))
                            {
                                Marshal.ReleaseComObject(archives[i]);
                                archives[i] = null;
                            }
                        }
                        archives.Clear();

                        if (archive != null && Marshal.IsComObject(archive))
                        {
                            Marshal.ReleaseComObject(archive);
                            archive = null;
                        }
                    }
                }
            }
            else
            {
                Logger.Info("TSLFC -> Keine Adressen übertragen, da keine Archive angegeben wurden.");
            }
        }

        /// <summary>
        /// Runs the address transfer on a new STA thread while the log dialog is shown modally on
        /// the calling thread, and disposes the dialog when ShowDialog returns. The thread delegate
        /// hands its argument to TransferAddressesJob inside Invoker.ExecuteThreadSafe with
        /// _synchForm. The log is passed as Worker and also as the thread's start parameter.
        /// </summary>
        public void TransferAddresses(List<string> archiveIDs)
        {
            using (var transferLog = new AdressTransferLog())
            {
                transferLog.ArchiveIDs = archiveIDs;
                var thread = new Thread(data => Invoker.ExecuteThreadSafe(_synchForm, (Action)(() => TransferAddressesJob(data))));
                // The apartment state can only be set before Start is called.
                thread.SetApartmentState(ApartmentState.STA);
                transferLog.Worker = thread;
                thread.Start(transferLog);
                transferLog.ShowDialog();
            }
        }

        /// <summary>
        /// Tries a fixed sequence of product IDs on the shared _licenseCheck and returns true at
        /// the first success. _wasLicenseChecked marks that a check has run and _licenseOk records
        /// its outcome. Some IDs are accepted alone; others count only if a follow-up check of a
        /// second ID also passes. errortext holds the output of the last checkLicense call, or ""
        /// when the cached success path returns. ProductID is left at the last ID tried.
        /// </summary>
        public static bool CheckLicense(out string errortext)
        {
            errortext = "";
            if (!_wasLicenseChecked)
            {
                _wasLicenseChecked = true;
                _licenseCheck.ProductID = "BN"; //HKostenloseDemo
                // A single-ID check: if it passes, the license is accepted immediately.
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseOk = true;
                    return true;
                }
                _licenseCheck.ProductID = "AY"; //KDemoli
                // A paired check: when this first ID passes, BP is checked next. If BP fails, the
                // sequence continues with the next first ID rather than stopping.
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BP"; //KVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "AZ"; //KDemo
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BP"; //KVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "BG"; //KStandard
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BP"; //KVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "BH"; //KPlus
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BP"; //KVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "BO"; //KVollprogrammDemo
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseOk = true;
                    return true;
                }
                // From here on the pairs use BR as the follow-up ID, following the same pattern as
                // the BP pairs above.
                _licenseCheck.ProductID = "AW"; //MDemoli
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BR"; //MVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "AX"; //MDemo
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BR"; //MVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "BE"; //MStandard
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BR"; //MVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "BF"; //MPlus
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseCheck.ProductID = "BR"; //MVollprogramm
                    if (_licenseCheck.checkLicense(out errortext))
                    {
                        _licenseOk = true;
                        return true;
                    }
                }
                _licenseCheck.ProductID = "BQ"; //MVollprogrammDemo
                if (_licenseCheck.checkLicense(out errortext))
                {
                    _licenseOk = true;
                    return true;
                }
            }
            else //Es wurde schonmal überprüft
            {
                // A cached failure is never trusted. The flag is reset and the whole sequence runs
                // again through a recursive call, which takes the first branch, so the recursion
                // is only one level deep.
                if (!_licenseOk) //Wenn Lizenz nicht gültig war, kann auch Programmstatus geändert worden sein --> nochmal überprüfen
                {
                    _wasLicenseChecked = false;
                    return CheckLicense(out errortext);
                }
                else
                {
                    return true;
                }
            }
            // This line is reached only when every ID in the sequence has failed; errortext then
            // holds the last failure text.
            _licenseOk = false;
            return false;
        }
    }
}
