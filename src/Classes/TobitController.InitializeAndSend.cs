/*
 * Connects the controller to the DvApi32 API and handles creating and sending drafts. Initialize
 * creates the API object by CLSID, logs on, caches the trash archive, the application path and the
 * template path, and shows a tray icon. The other methods use _davidAccount, _notification and
 * _archivesWithNotification, so they depend on a successful Initialize. ReadArchivesRec registers
 * _notification once per archive ID across a subtree, and SendMailAndSetNotification does the same
 * for the personal out archive before sending. Creating and sending both check the license first
 * and report their outcome through a bool result. NewMail forwards subscriptions to a private
 * event and filters out duplicate handlers.
 */
#region Usings

using Cobra.Common.Logging;
using Cobra.Common.MailManager;
using Cobra.Common.MailManager.Interfaces;
using DvApi32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using PelmeVo.Classes;
using System.IO;
using DevExpress.Xpo;
using Microsoft.Win32;
using System.Windows.Forms;

#endregion Usings

namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        /// <summary>
        /// Walks all descendants of parentArchive depth first. Each archive whose ID is not yet in
        /// readArchives gets _notification set and its ID recorded both there and in
        /// _archivesWithNotification. An ID already present is skipped together with its whole
        /// subtree, so no archive is visited twice. Each child archive and the collection are
        /// released after use, so the caller keeps ownership only of parentArchive.
        /// </summary>
        private void ReadArchivesRec(DvApi32.Archive parentArchive, ref HashSet<string> readArchives)
        {
            var archives = parentArchive.Archives;

            for (var i = 0; i < archives.Count; i++)
            {
                var currentArchive = archives.Item(i);

                Misc.Logger.Debug("TSLFC -> Notification-Archiv = " + currentArchive.ID);

                if (!readArchives.Contains(currentArchive.ID))
                {
                    Misc.Logger.Debug("TSLFC -> Notification wird gesetzt");
                    currentArchive.SetNotification(_notification, false);
                    readArchives.Add(currentArchive.ID);
                    _archivesWithNotification.Add(currentArchive.ID);
                    ReadArchivesRec(currentArchive, ref readArchives);
                }
                else
                {
                    Misc.Logger.Debug("TSLFC -> Notification ist bereits gesetzt");
                }

                if (currentArchive != null && Marshal.IsComObject(currentArchive))
                {
                    Marshal.ReleaseComObject(currentArchive);
                    currentArchive = null;
                }
            }

            if (archives != null && Marshal.IsComObject(archives))
            {
                Marshal.ReleaseComObject(archives);
                archives = null;
            }
        }

        #region private Methoden

        #endregion private Methoden

        #region public Methoden

        /// <summary>
        /// Once _isInitialized is true, this returns true without touching the API again. A failed
        /// attempt leaves _isInitialized false, so the next call starts over from scratch.
        /// </summary>
        public bool Initialize()
        {
            Misc.Logger.Info("TSLFC -> ZalvedorController wird initialisiert");
            var result = false;

            if (!_isInitialized)
            {
                try
                {
                    // The API object is created from a fixed CLSID, so its COM server must be
                    // registered on the machine. If creation throws, the catch below turns that
                    // into a false result.
                    _david = (DvApi32.DavidAPI)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("524D5913-F081-44DE-91DA-4C6F86BE5506")));

                    Misc.Logger.Info($"TSLFC -> Zalvedor API geladen = {_david != null}");

                    _david.LoginOptions = DvApi32.DvLoginOptions.DvLoginForceAsyncDuplicate;

                    try
                    {
                        // Logs on with empty credentials and the NOAUTH option. A failure is
                        // logged with a hint and rethrown, and the outer catch then makes the
                        // result false.
                        _davidAccount = _david.Logon("", "", "", "", "", "NOAUTH");
                    }
                    catch (Exception exLogin)
                    {
                        Misc.Logger.Error("TSLFC => Fehler beim Login an Zalvedor. Eventuell kein automatischer Login am Zalvedor.", exLogin);
                        throw;
                    }

                    Misc.Logger.Info($"TSLFC -> Anmeldung an Zalvedor = {_davidAccount != null}");
                    Misc.Logger.Info("TSLFC -> Archiv = " + _davidAccount.ServerName);
                    Misc.Logger.Info("TSLFC -> Lade David-Papierkorb");
                    // The trash archive is kept for the controller's lifetime. ReadFolderHirachy
                    // compares folder IDs with it, and the open methods look entries up through
                    // it.
                    _archivTrash = _davidAccount.GetSpecialArchive(DvApi32.DvArchiveTypes.DvArchivePersonalTrash);
                    Misc.Logger.Debug("TSLFC -> Papierkorb = " + _archivTrash.ID);
                    _davidApplication = GetDavidOpenPath();
                    Misc.Logger.Debug("TSLFC -> Pfad zur David = " + _davidApplication);
                    _davidTemplateFile = GetDavidTemplateFile();
                    Misc.Logger.Debug($"TSLFC -> David-Vorlage = {_davidTemplateFile}");

                    // Success depends only on a non-blank application path, which the open methods
                    // start as a process. A missing template path does not fail initialization.
                    result = !string.IsNullOrWhiteSpace(_davidApplication);
                    // Any existing icon is disposed before a new one is made, so at most one icon
                    // from this controller stays visible.
                    _trayIcon?.Dispose();
                    _trayIcon = new NotifyIcon()
                    {
                        Text = "IxnoTo Link for cobra 2018",
                        Icon = Properties.Resources.MainIcon,
                        Visible = true
                    };
                    _trayIcon.MouseClick += new MouseEventHandler(TrayIconMouseClick);
                }
                catch (Exception ex)
                {
                    Misc.Logger.Error("TSLFC -> Fehler beim Initialisieren vom ZalvedorController", ex);
                }
            }
            else
            {
                Misc.Logger.Info("TSLFC -> Schnittstelle ist bereit initialisiert.");
                result = true;
            }

            Misc.Logger.Info($"TSLFC -> Initialisierung = {result}");
            _isInitialized = result;
            return result;
        }

        /// <summary>
        /// A click shows the balloon only when both its text and its title are non-blank. The value
        /// 500 is the timeout argument of ShowBalloonTip.
        /// </summary>
        private void TrayIconMouseClick(object sender, MouseEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_trayIcon.BalloonTipText) && !string.IsNullOrWhiteSpace(_trayIcon.BalloonTipTitle))
            {
                _trayIcon.ShowBalloonTip(500);
            }
        }

        #endregion public Methoden

        public delegate void NewDavidMailsEventHandler(Mail mail);

        /// <summary>
        /// The backing delegate behind the private newMail event. Handlers reach it only through
        /// the public NewMail accessors.
        /// </summary>
        private NewDavidMailsEventHandler _newMailHandler;

        private event NewDavidMailsEventHandler newMail
        {
            add
            {
                _newMailHandler += value;
            }

            remove
            {
                _newMailHandler -= value;
            }
        }

        /// <summary>
        /// _eventHandlers records each delegate that was added, so adding an equal delegate a
        /// second time is ignored. Remove always calls through; for a delegate never added, neither
        /// the event nor the list changes.
        /// </summary>
        public event NewDavidMailsEventHandler NewMail
        {
            add
            {
                if (!_eventHandlers.Contains(value))
                {
                    newMail += value;
                    Misc.Logger.Debug("TSLFC -> Event hinzugeügt");
                    _eventHandlers.Add(value);
                }
            }

            remove
            {
                newMail -= value;
                _eventHandlers.Remove(value);
            }
        }

        /// <summary>
        /// Returns true when GetNewDraft yields a non-blank message ID. In that case mail holds a
        /// Mail with that ID, To, AddressID and the draft's HTML body; otherwise mail stays null. A
        /// new Guid goes to GetNewDraft and is also stored in a saved MailBuffer record whose Tag
        /// is the draft ID, which links the two.
        /// </summary>
        public bool CreateNewMailFromTemplate(List<string> to, string addressID, out IMail mail)
        {
            Misc.Logger.Info("TSLFC -> Erzeuge neue Nachricht aus David-Vorlage");

            if (to != null)
            {
                to.ForEach(f => Misc.Logger.Debug($"TSLFC -> Neue Nachricht - An = {f}"));
            }

            Misc.Logger.Debug($"TSLFC -> Neue Nachricht - Cobra-AddressID = {addressID}");

            var result = false;
            mail = null;
            var licErr = string.Empty;
            // A license failure shows the message in a dialog, logs it and returns false without
            // touching the API.
            if (CheckLicense(out licErr))
            {
                try
                {
                    var mailFromDraft = new Mail()
                    {
                        To = to,
                        AddressID = addressID
                    };

                    var guid = Guid.NewGuid();
                    Misc.Logger.Debug($"TSLFC -> Neue Nachricht - Guid = {guid}");

                    var bodyText = string.Empty;
                    var davidNewMessageId = GetNewDraft(addressID, guid, to, out bodyText);

                    Misc.Logger.Debug($"TSLFC -> ID der neuen Nachricht = {davidNewMessageId}");

                    if (!string.IsNullOrWhiteSpace(davidNewMessageId))
                    {
                        mailFromDraft.ID = davidNewMessageId;

                        // The ID was checked as non-blank just above, so result is true here and
                        // the later if assigns mail.
                        result = !string.IsNullOrWhiteSpace(davidNewMessageId);

                        var mbi = MailBuffer.Create(DateTime.Now);
                        mbi.ID = guid;
                        mbi.Tag = davidNewMessageId;
                        mbi.Save();

                        mailFromDraft.IsBodyHtml = true;
                        mailFromDraft.Body = bodyText;

                        if (result)
                        {
                            mail = mailFromDraft;
                        }
                    }
                    else
                    {
                        Misc.Logger.Error("TSLFC -> Fehler beim Erstellen einer neuen Nachricht aus der Vorlage");
                    }
                }
                catch (Exception ex)
                {
                    Misc.Logger.Error("TSLFC -> Fehler beim erzeugen einer neuen E-Mail auf der Vorlage", ex);
                }
            }
            else
            {
                MessageBox.Show(licErr);
                Misc.Logger.Error($"TSLFC -> Lizenzfehler = {licErr}");
            }

            Misc.Logger.Info($"TSLFC -> Nachricht erzeugt = {result}");
            return result;
        }

        /// <summary>
        /// Sends the message whose ID is mail.ID. When mail.Body is non-empty, the stored message
        /// first gets that body as HTML and mail.Subject as its subject, and it is saved.
        /// Notification on the personal out archive is registered only once per controller, tracked
        /// by _archivesWithNotification. Exceptions inside the try are logged and make the method
        /// return false.
        /// </summary>
        public bool SendMailAndSetNotification(IMail mail)
        {
            Misc.Logger.Info("TSLFC -> Versende Nachricht");
            Misc.Logger.Debug($"TSLFC -> Nachricht = {mail.ID}");

            var result = false;

            var licErr = "";
            if (CheckLicense(out licErr))
            {
                try
                {
                    // Only the ID is compared here. The archive fetched for this check is a
                    // separate object from the one fetched below to register notification.
                    if (!_archivesWithNotification.Contains(_davidAccount.GetSpecialArchive(DvApi32.DvArchiveTypes.DvArchivePersonalOut).ID))
                    {
                        Misc.Logger.Debug("TSLFC -> Setzte Notification für Ausgang");
                        var outboundArchiv = _davidAccount.GetSpecialArchive(DvApi32.DvArchiveTypes.DvArchivePersonalOut);
                        outboundArchiv.SetNotification(_notification, false);
                        _archivesWithNotification.Add(outboundArchiv.ID);

                        if (outboundArchiv != null && Marshal.IsComObject(outboundArchiv))
                        {
                            Marshal.ReleaseComObject(outboundArchiv);
                            outboundArchiv = null;
                        }
                    }

                    var archive = _davidAccount.ArchiveRoot;
                    var davidMailEntry = archive.GetArchiveEntryByID(mail.ID);

                    if (!string.IsNullOrEmpty(mail.Body))
                    {
                        // _mailReader turns the archive entry into a mail item so that its body
                        // and subject can be edited and saved.
                        var davidMail = _mailReader.getMessageItemFromMessageItem2(ref davidMailEntry, ref archive) as DvApi32.MailItem;

                        // Nachricht ergänzen
                        var body = davidMail.BodyText;
                        body.HTMLText = mail.Body;

                        davidMail.Subject = mail.Subject;
                        davidMail.Save(Missing.Value, Missing.Value);

                        if (body != null && Marshal.IsComObject(body))
                        {
                            Marshal.FinalReleaseComObject(body);
                            body = null;
                        }

                        if (davidMail != null && Marshal.IsComObject(davidMail))
                        {
                            Marshal.FinalReleaseComObject(davidMail);
                            davidMail = null;
                        }

                        if (davidMailEntry != null && Marshal.IsComObject(davidMailEntry))
                        {
                            Marshal.FinalReleaseComObject(davidMailEntry);
                            davidMailEntry = null;
                        }

                        // davidMailEntry was finally released just above, so a new entry is
                        // fetched by the same ID for Send.
                        davidMailEntry = archive.GetArchiveEntryByID(mail.ID);
                    }

                    davidMailEntry.Send();
                    // result becomes true only after Send returns, and the releases that follow do
                    // not change it.
                    result = true;

                    if (archive != null && Marshal.IsComObject(archive))
                    {
                        Marshal.ReleaseComObject(archive);
                        archive = null;
                    }

                    if (davidMailEntry != null && Marshal.IsComObject(davidMailEntry))
                    {
                        Marshal.ReleaseComObject(davidMailEntry);
                        davidMailEntry = null;
                    }
                }
                catch (Exception ex)
                {
                    Misc.Logger.Error($"TSLFC -> Fehler beim Sender der Mail {mail.ID}", ex);
                }
            }
            else
            {
                MessageBox.Show(licErr);
                Misc.Logger.Error($"TSLFC -> Lizenzfehler = {licErr}");
            }

            Misc.Logger.Info($"TSLFC -> Versendet = {result}");

            return result;
        }
    }
}
