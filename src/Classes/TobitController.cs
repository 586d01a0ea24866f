/*
 * Keeps a groupware mail server's archives wired to a notification object so that new messages in
 * the personal inbox, the outbox, their subfolders and chosen folders can be transferred
 * automatically. Setting the configuration drives everything: it removes earlier registrations,
 * points the license check at the configured server, registers the notification on each selected
 * archive and starts a background thread for new mails. The archive IDs that were registered are
 * kept in one set, so a later configuration change or disposal can unregister exactly those
 * archives. Disposal stops the thread, removes tray icon and notifications, and releases the COM
 * objects.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;

using System.Runtime.InteropServices;


using Cobra.Common.Database.Schema;
using System.Text;

using System.Linq;
using Cobra.Common.Database.Data;

using System.Threading;
using System.IO;
using System.Drawing.Imaging;
using Cobra.Common.MailManager.Interfaces;
using Cobra.Common.Logging;
using IDNET.CLASSES.LICENSESERVER;

namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        #region member variables

        /// <summary>
        /// Tag wird ver. für nachrichten, welche bereits im david vorhanden sind
        /// </summary>
        public const string MsgTransferedTag = "<PELMEVO>";

        /// <summary>
        /// Tag welches verwendet wir für nachrichten, welche erst angelgt
        /// werden sollen
        /// </summary>
        private const string MsgNewTag = "<NEWPELMEVO>";

        /// <summary>
        /// guid platzhalter im mail (wenn es repliy, forward oder wiedervorlage gäbe
        /// </summary>
        private const string MsgMailGuid = "<MAIL.GUID=#>";

        /// <summary>
        /// Tag, das anzeigt, dass die Nachricht eine cobra-AdressID trägt
        /// </summary>
        public const string MsgAddressidHas = "<ADDRESSID.PELMEVO>";

        /// <summary>
        /// cobra-AdressID platzhalter im mail
        /// </summary>
        public const string MsgAddressidID = "<COBRA.ADDRESSID=#>";

        /// <summary>
        /// Filter für GetArchiveEntries, der die Nachrichten eines Archivs auswählt
        /// </summary>
        public static readonly string MessageItemFilter = "Type=\"Message\"";

        /// <summary>
        /// Client for the license server.
        /// </summary>
        private static LicenseCheck _licenseCheck;

        /// <summary>
        /// Indicates if the controller class was successfully initialized
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Object containing the David API automation interface.
        /// </summary>
        private DvApi32.DavidAPI _david = null;

        /// <summary>
        /// Indicates if a valid client license was already checked.
        /// </summary>
        private static bool _wasLicenseChecked = false;
        /// <summary>
        /// Stores the license check result.
        /// </summary>
        private static bool _licenseOk = false;
        /// <summary>
        /// The account that is used.
        /// </summary>
        private DvApi32.Account _davidAccount = null;
        /// <summary>
        /// The application's ID (used for David login)
        /// </summary>
        private string _davidApplication = null;
        /// <summary>
        /// The template file name
        /// </summary>
        private string _davidTemplateFile = null;
        /// <summary>
        /// The trash archive (intern für löschungen etc.)
        /// </summary>
        private DvApi32.Archive _archivTrash = null;

        /// <summary>
        /// The tray icon.
        /// </summary>        
        private NotifyIcon _trayIcon = null;
        /// <summary>
        /// Thread for initialization of new mails.
        /// </summary>
        private Thread _newMailInitThread;

        private SynchForm _synchForm;
        private MailReader _mailReader = new MailReader();

        /// <summary>
        /// IDs of the archives that currently carry the notification; RemoveAutoNotifications looks
        /// each one up again by ID, so the archive COM objects themselves can be released right
        /// after registering.
        /// </summary>
        private HashSet<string> _archivesWithNotification = new HashSet<string>();

        private DavidNotification _notification = new DavidNotification();

        private MailFolders _rootFolder;

        /// <summary>
        /// The {0} placeholders become Environment.NewLine; the body holds only an empty DIV and
        /// the same marker as MsgNewTag, so code that fills the template can find that marker and
        /// replace it.
        /// </summary>
        private readonly string _msgNewHTML = string.Format("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">{0}" +
                                                            "<HTML>" +
                                                            "<BODY leftMargin=5 topMargin=5>{0}" +
                                                            "<DIV>&nbsp;</DIV>" +
                                                            "<NEWPELMEVO>" +
                                                            "</BODY></HTML>", Environment.NewLine);

        private readonly List<NewDavidMailsEventHandler> _eventHandlers = new List<NewDavidMailsEventHandler>();

        private Dictionary<string, MailFolder> _readFolders = new Dictionary<string, MailFolder>();

        /// <summary>
        /// The StringBuilder is the usual P/Invoke form of a writable character buffer that the
        /// native function fills; the caller must give it enough capacity beforehand.
        /// </summary>
        [DllImport("dvapi32.dll", EntryPoint = "DVEmlFromMailItem")]
        private static extern long DVEmlFromMailItem(DvApi32.MailItem oMailItem, StringBuilder Path);

        #endregion

        #region properties

        /// <summary>
        /// Buffer to store the mail handles.
        /// </summary>
        public IMailBuffer MailBuffer { get; set; }

        /// <summary>
        /// Object containing the David API automation interface.
        /// </summary>
        public DvApi32.DavidAPI Tobit
        {
            get { return _david; }
        }


        /// <summary>
        /// Gets the account that is used.
        /// </summary>
        public DvApi32.Account DavidAccount
        {
            get { return _davidAccount; }
        }

        /// <summary>
        /// Indicates if the object was already disposed.
        /// </summary>
        private bool IsDisposed { get; set; }

        #endregion

        #region constructor

        /// <summary>
        ///  Instantiates a new controller class.
        /// </summary>        
        public TobitController()
        {
            _synchForm = new SynchForm();
            Misc.Logger.Info("TSLFC -> Erzeuge TobitController");
            // The thread is only created here, not started; OnConfigurationChanged starts it once
            // a configuration asks for automatic transfer.
            _newMailInitThread = new Thread(InitNewMails);
            // STA is set because the thread works with the mail server's COM automation objects;
            // the apartment state must be set before Start, or the call fails.
            _newMailInitThread.SetApartmentState(ApartmentState.STA);
            // Defaults to localhost; OnConfigurationChanged later overwrites Host and Port with
            // the configured license server.
            if (_licenseCheck == null)
            {
                _licenseCheck = new LicenseCheck("localhost", 6666, "81");
            }
            _newMailInitThread.Name = "TSLFC - Automatische Übernahme neuer Nachrichten";
        }

        ~TobitController()
        {
            // The finalizer path passes false, so managed members such as the form, tray icon and
            // thread are left alone and only notifications and COM references are handled.
            Dispose(false);
        }

        /// <summary>
        /// Releases all ressources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once everything has been cleaned up explicitly, the finalizer no longer needs to
            // run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up managed and native ressources.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            try
            {
                // The guard makes repeated Dispose calls no-ops; the finally block sets the flag
                // even if cleanup throws, so a failed disposal is not retried.
                if (!IsDisposed)
                {
                    if (isDisposing)
                    {
                        if (_newMailInitThread != null)
                        {
                            if (_newMailInitThread.IsAlive)
                            {
                                // Abort raises a ThreadAbortException inside InitNewMails, which
                                // ends a transfer that may still be running before the objects it
                                // uses are dropped.
                                _newMailInitThread.Abort();
                                _newMailInitThread.Join();
                            }
                            _newMailInitThread = null;
                        }
                        if (_synchForm != null)
                        {
                            _synchForm.Dispose();
                            _synchForm = null;
                        }

                        if (_trayIcon != null)
                        {
                            // Hiding the icon before disposing it removes it from the notification
                            // area at once instead of leaving a dead icon until the mouse passes
                            // over it.
                            _trayIcon.Visible = false;
                            _trayIcon.Dispose();
                            _trayIcon = null;
                        }

                        if (_notification != null)
                        {
                            // Unsubscribing drops the delegate that points to this instance, so
                            // the notification object no longer calls NewMailFromDavid.
                            _notification.NewMail -= NewMailFromDavid;
                        }

                        MailBuffer = null;
                        _mailReader = null;
                        _licenseCheck = null;
                        _rootFolder = null;
                    }
                    // The registrations are removed before the account is released, because the
                    // account is needed to look each archive up by ID.
                    RemoveAutoNotifications();
                    _archivesWithNotification = null;
                    _notification = null;

                    if (_david != null && Marshal.IsComObject(_david))
                    {
                        // FinalReleaseComObject sets the wrapper's reference count to zero however
                        // many times it was handed out, so the wrapper cannot be used afterwards
                        // and the field is cleared.
                        Marshal.FinalReleaseComObject(_david);
                        _david = null;
                    }
                    if (_davidAccount != null && Marshal.IsComObject(_davidAccount))
                    {
                        Marshal.FinalReleaseComObject(_davidAccount);
                        _davidAccount = null;
                    }
                    if (_archivTrash != null && Marshal.IsComObject(_archivTrash))
                    {
                        Marshal.FinalReleaseComObject(_archivTrash);
                        _archivTrash = null;
                    }
                }
            }
            finally
            {
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Unregisters the notification from every archive recorded in _archivesWithNotification;
        /// registration passes false to SetNotification and this removal passes true.
        /// </summary>
        private void RemoveAutoNotifications()
        {
            Misc.Logger.Debug("TSLFC -> Löse David-Notifications");
            Misc.Logger.Debug("TSLFC -> Anzahl Notifications = " + _archivesWithNotification.Count);
            foreach (string archiveID in _archivesWithNotification)
            {
                Misc.Logger.Debug("TSLFC -> Archive mit Notification = " + archiveID);
                // Each archive has its own try block, so an archive that was deleted or cannot be
                // reached is logged and the remaining ones are still unregistered.
                try
                {
                    DvApi32.Archive archive = _davidAccount.ArchiveFromID(archiveID);
                    archive.SetNotification(_notification, true);
                    if (archive != null && Marshal.IsComObject(archive))
                    {
                        // ReleaseComObject lowers the count by one and releases the wrapper
                        // obtained from ArchiveFromID in this pass of the loop.
                        Marshal.ReleaseComObject(archive);
                        archive = null;
                    }
                }
                catch(Exception ex)
                {
                    Misc.Logger.Error("TSLFC -> Fehler beim Entfernen der Notification", ex);
                }
            }
            // Clearing the set lets InitializeAutoNotifications start from an empty set, so it
            // records only what it registers itself.
            _archivesWithNotification.Clear();
        }

        private Configuration _config;
        /// <summary>
        /// Set the configuration containing stored settings.
        /// </summary>
        public Configuration Configuration
        {
            set
            {
                // The flag is true unless both values are null or the old one Equals the new one.
                // Example: null to X gives true; X to an equal X gives false; X to null gives true
                // unless X.Equals(null) returns true.
                bool isConfigChanged = (((_config != null || value != null)) && ((_config == null || !_config.Equals(value))));
                _config = value;
                Misc.Logger.Debug(String.Format("TSLFC -> Setze Konfiguration = {0}", !(_config == null)));
                if (isConfigChanged)
                {
                    // Setting null also triggers the handler; it then only stops the thread and
                    // removes notifications.
                    OnConfigurationChanged();
                }
            }
        }

        /// <summary>
        /// Einstellungen des assistenten haben sich geändert, alte notification abmelden
        /// weiter einstellungen vornehmen
        /// </summary>
        private void OnConfigurationChanged()
        {
            // A running transfer is stopped before its archives are unregistered, so it does not
            // keep working with the old settings.
            if (_newMailInitThread != null && _newMailInitThread.IsAlive)
            {
                _newMailInitThread.Abort();
            }
            RemoveAutoNotifications();

            Misc.Logger.Debug("TSLFC -> Initialisiere David-Notifications");

            if (_config != null)
            {
                // The license check is pointed at the configured server before any notifications
                // are set up.
                _licenseCheck.Host = _config.LicServerAddress;
                _licenseCheck.Port = _config.LicServerPort;
                InitializeAutoNotifications();
                if ((_config.AutoTransferInbox || _config.AutoTransferOutbox || _config.ArchivePathsForAutoTransfer.Count > 0))
                {
                    if (_david != null && _davidAccount != null)
                    {
                        // A Thread object can be started only once, so a new STA thread is created
                        // unless the current one has never been started (Unstarted) or is
                        // Suspended. Example: after an earlier run ended, its state is Stopped, so
                        // a new thread is created.
                        if (_newMailInitThread == null || (_newMailInitThread.ThreadState != ThreadState.Unstarted && _newMailInitThread.ThreadState != ThreadState.Suspended))
                        {
                            _newMailInitThread = new Thread(InitNewMails);
                            _newMailInitThread.SetApartmentState(ApartmentState.STA);
                        }
                        // Starting needs the API object and the account, because the thread works
                        // with the mail server; if either is null, no transfer runs.
                        _newMailInitThread.Start();
                    }
                }
            }
        }

        private void InitializeAutoNotifications()
        {
            // Removing the handler first makes this safe to call on every configuration change:
            // the handler stays subscribed exactly once, and NewMailFromDavid is not run twice per
            // message.
            _notification.NewMail -= new DavidNotification.NewDavidMailsEventHandler(NewMailFromDavid);
            _notification.NewMail += new DavidNotification.NewDavidMailsEventHandler(NewMailFromDavid);
            // Local set of archive IDs already covered by the inbox or outbox; it is used to skip
            // those IDs when registering the extra folders below.
            HashSet<string> coveredArchiveIDs = new HashSet<string>();
            if (_config.AutoTransferInbox)
            {
                Misc.Logger.Debug("TSLFC -> Setze Notification für Eingang");
                DvApi32.Archive inboxArchiv = _davidAccount.GetSpecialArchive(DvApi32.DvArchiveTypes.DvArchivePersonalIn);
                Misc.Logger.Debug("TSLFC -> Notification-Archive = " + inboxArchiv.ID);
                inboxArchiv.SetNotification(_notification, false);
                coveredArchiveIDs.Add(inboxArchiv.ID);
                _archivesWithNotification.Add(inboxArchiv.ID);

                if (_config.AutoTransferInboxSubfolders)
                {
                    Misc.Logger.Debug("TSLFC -> Setze Notification für Eingangsunterordner");
                    // The local set is passed by reference and is the same set used below to skip
                    // extra folders that are already covered.
                    ReadArchivesRec(inboxArchiv, ref coveredArchiveIDs);
                }

                // Only the wrapper is released; the registration remains on the server and is
                // found again through the ID recorded in _archivesWithNotification.
                if (inboxArchiv != null && Marshal.IsComObject(inboxArchiv))
                {
                    Marshal.ReleaseComObject(inboxArchiv);
                    inboxArchiv = null;
                }
            }
            if (_config.AutoTransferOutbox)
            {
                Misc.Logger.Debug("TSLFC -> Setze Notification für Ausgang");
                DvApi32.Archive outboxArchiv = _davidAccount.GetSpecialArchive(DvApi32.DvArchiveTypes.DvArchivePersonalOut);
                outboxArchiv.SetNotification(_notification, false);
                coveredArchiveIDs.Add(outboxArchiv.ID);
                _archivesWithNotification.Add(outboxArchiv.ID);
                if (_config.AutoTransferOutboxSubfolders)
                {
                    ReadArchivesRec(outboxArchiv, ref coveredArchiveIDs);
                }

                if (outboxArchiv != null && Marshal.IsComObject(outboxArchiv))
                {
                    Marshal.ReleaseComObject(outboxArchiv);
                    outboxArchiv = null;
                }
            }
            if (_config.AutoTransferMoreFolders)
            {
                Misc.Logger.Debug("TSLFC -> Setze Notification weitere Archive");
                foreach (string archivID in _config.ArchivePathsForAutoTransfer)
                {
                    DvApi32.Archive archiv;
                    archiv = _davidAccount.ArchiveFromID(archivID);
                    // A configured ID that no longer resolves to an archive is only logged, so one
                    // stale entry does not stop the other folders from being registered.
                    if (archiv != null)
                    {
                        // A folder that is also the inbox or outbox is skipped, so the
                        // notification is not set on it a second time.
                        if (!coveredArchiveIDs.Contains(archiv.ID))
                        {
                            archiv.SetNotification(_notification, false);
                            _archivesWithNotification.Add(archiv.ID);
                        }
                    }
                    else
                    {
                        Misc.Logger.Error("Notification nicht gesetzt. ArchiveID=" + archivID);
                    }
                    // Released in each pass of the loop, whether or not a notification was set, so
                    // no wrapper is left behind for any configured ID.
                    if (archiv != null && Marshal.IsComObject(archiv))
                    {
                        Marshal.ReleaseComObject(archiv);
                        archiv = null;
                    }
                }
            }
        }
        #endregion
    }
}
