/*
 * Loads mail entries from an archive into a list that callers read by index, by enumeration or
 * after sorting. Each constructor stores the archive and an optional date range, then reads at
 * once. Refresh empties both the list and the shared Misc.allMails dictionary before reading
 * again. Reading checks the license and builds a filter. Each accepted archive entry becomes a
 * Mail through MailReader and is recorded both here and in Misc.allMails by ID, with COM wrappers
 * released along the way.
 */
using Cobra.Common.MailManager.Interfaces;
using DvApi32;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelmeVo.Classes
{
    internal class Mails : IMails, IEnumerable<IMail>, IEnumerable
    {
        public int Count {
            get {
                return this.mails.Count;
            }
        }

        /// <summary>
        /// Reading only appends, so the list is emptied first. Clearing Misc.allMails affects every
        /// Mails instance, because the dictionary is static.
        /// </summary>
        public void Refresh()
        {
            if (this.mails == null) {
                this.mails = new List<Mail>();
            }
            else {
                this.mails.Clear();
            }
            Misc.allMails.Clear();
            this.readEMails();
        }

        public void Sort(Comparison<IMail> comparison)
        {
            this.mails.Sort(comparison);
        }

        /// <summary>
        /// Out-of-range indexes, negatives included, yield null instead of throwing.
        /// </summary>
        public IMail this[int index] {
            get {
                if (index >= 0 && index < this.mails.Count) {
                    return this.mails[index];
                }
                return null;
            }
        }

        public IEnumerator<IMail> GetEnumerator()
        {
            return this.mails.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.mails.GetEnumerator();
        }

        /// <summary>
        /// If the license check fails, only a message box appears and the list stays unchanged. Any
        /// exception is logged and swallowed, so mails added before the failure remain in the list.
        /// </summary>
        private void readEMails()
        {
            try {
                string text;
                if (!TobitController.CheckLicense(out text)) {
                    MessageBox.Show(text);
                }
                else if (this.archive != null) {
                    string entryFilter = TobitController.MessageItemFilter;
                    // from keeps DateTime.MinValue unless the three-argument constructor set it.
                    // When set, the filter spans midnight of the from day to 23:59:59 of the to
                    // day, with dates written month-day-year.
                    if (!this.from.Equals(DateTime.MinValue)) {
                        entryFilter += string.Format(" StatusTime=\"{0:MM-dd-yyyy} 00:00:00 - {1:MM-dd-yyyy} 23:59:59\"", this.from, this.to);
                    }
                    MessageItems2 archiveEntries = this.archive.GetArchiveEntries(entryFilter);
                    if (archiveEntries != null) {
                        MailReader mailReader = new MailReader();
                        Misc.Logger.Debug("TSLFC -> Anzahl E-Mails: " + archiveEntries.Count);
                        foreach (MessageItem2 messageItem in archiveEntries) {
                            Fields fields = (Fields)messageItem.Fields;
                            Field field = fields.Item("Status");
                            // Entries whose Status value is 32 or 2048 are skipped. Both branches
                            // release the Field and Fields COM wrappers before the entry is
                            // converted or dropped.
                            if (!(field.Value == 32 || field.Value == 2048)) {
                                if (field != null && Marshal.IsComObject(field)) {
                                    Marshal.ReleaseComObject(field);
                                    field = null;
                                }
                                if (fields != null && Marshal.IsComObject(fields)) {
                                    Marshal.ReleaseComObject(fields);
                                    fields = null;
                                }
                                Mail mail = mailReader.CreateFromMessageItem2(messageItem, ref this.archive);
                                if (mail != null) {
                                    this.mails.Add(mail);
                                    // The dictionary keeps the first mail seen for an ID, while
                                    // the list can still hold several mails with the same ID.
                                    if (!Misc.allMails.ContainsKey(mail.ID)) {
                                        Misc.allMails.Add(mail.ID, mail);
                                    }
                                }
                            }
                            else {
                                if (field != null && Marshal.IsComObject(field)) {
                                    Marshal.ReleaseComObject(field);
                                    field = null;
                                }
                                if (fields != null && Marshal.IsComObject(fields)) {
                                    Marshal.ReleaseComObject(fields);
                                    fields = null;
                                }
                            }
                        }
                    }
                    if (archiveEntries != null && Marshal.IsComObject(archiveEntries)) {
                        Marshal.ReleaseComObject(archiveEntries);
                    }
                }
            }
            catch (Exception ex) {
                Misc.Logger.Error("TSLFC -> Fehler beim Auslesen der E-Mails", ex);
            }
        }

        /// <summary>
        /// Adds to this list only, not to Misc.allMails.
        /// </summary>
        public void AddMail(Mail mail)
        {
            if (this.mails == null) {
                this.mails = new List<Mail>();
            }
            this.mails.Add(mail);
        }

        /// <summary>
        /// Field initializers run first, so from and to keep MinValue and MaxValue and no date
        /// filter is applied.
        /// </summary>
        public Mails(Archive archive)
        {
            this.archive = archive;
            this.readEMails();
        }

        public Mails(Archive archive, DateTime from, DateTime to)
        {
            this.archive = archive;
            this.from = from;
            this.to = to;
            this.readEMails();
        }

        private Archive archive;

        private DateTime from = DateTime.MinValue;

        private DateTime to = DateTime.MaxValue;

        private List<Mail> mails = new List<Mail>();
    }
}
