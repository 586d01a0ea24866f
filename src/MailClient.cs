/*
 * Adapts the CRM's mail-manager interface to an external mail system by forwarding every operation
 * to one TobitController instance and reporting the outcome back to the host. Each public
 * operation wraps the controller call in a try/catch, logs any exception, and shows an error box
 * whenever the call failed or returned false, so callers receive false, null or an empty string
 * instead of an exception. Settings arrive as a serialized string through ActiveConfig and are
 * shared by reference with the controller and the static Misc.Configuration. Reading IsAvailable
 * initializes the controller and hooks its NewMail event, which is then raised to the host through
 * Sent; Dispose unhooks and releases all of this.
 */
using Cobra.Common.MailManager.Interfaces;

using System;
using System.Windows.Forms;
using System.Collections.Generic;

using PelmeVo.Config;
using PelmeVo.Classes;
using System.Drawing.Printing;

namespace PelmeVo
{
    public class MailClient : IMailClient, IDisposable
    {
        #region IDisposable

        private bool IsDisposed { get; set; }

        /// <summary>
        /// Standard dispose pattern: managed cleanup runs only when called from Dispose(), and the
        /// flag is set in finally so that even a cleanup that throws part-way leaves the instance
        /// marked disposed and a second call does nothing.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (isDisposing)
                    {
                        _configuration = null;
                        // The handler is detached before the controller is disposed, so no NewMail
                        // event can reach this instance once disposal has begun.
                        _zalvedorController.NewMail -= AssignNewMail;
                        _zalvedorController.Dispose();
                        _zalvedorController = null;
                        // The static configuration and the static mail list are shared
                        // process-wide, so they are reset here together with the instance fields.
                        Misc.Configuration = null;

                        if (Misc.allMails != null) { Misc.allMails.Clear(); }
                    }
                }
            }
            finally
            {
                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer doing unmanaged work, but suppressing it keeps the pattern
            // complete if a derived or later finalizer is added.
            GC.SuppressFinalize(this);

        }

        #endregion IDisposable

        private Configuration _configuration;
        /// <summary>
        /// Created eagerly with the instance, so every member can call it without a null check
        /// until Dispose sets it to null.
        /// </summary>
        private TobitController _zalvedorController = new TobitController();

        public string ActiveConfig
        {
            set
            {
                try
                {
                    // If deserialization throws, none of the three references below is changed and
                    // the previous settings stay active; only the error is logged and shown.
                    _configuration = Configuration.Deserialization(value);
                    Misc.Configuration = _configuration;
                    _zalvedorController.Configuration = _configuration;
                }
                catch (Exception ex)
                {
                    Misc.Logger.Error("TSLFC => Fehler beim Setzen der Konfiguration", ex);
                    MessageBox.Show("Es ist ein Fehler beim Übernehmen der Einstellungen aufgetreten!", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        //erstellt eine neue E-Mail, ruft Template auf, wenn vorhanden
        public IMail CreateMail(List<string> to, string addressID)
        {
            IMail mail = null;
            bool mailCreated = false;
            try
            {
                // The controller reports success through its return value and delivers the new
                // mail through the out parameter.
                mailCreated = _zalvedorController.CreateNewMailFromTemplate(to, addressID, out mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Erstellen der E-Mail", ex);
            }
            // Covers both a false result and an exception, since mailCreated stays false when
            // the call throws; any partly filled out value is discarded so the host never gets a
            // mail that failed to build.
            if (!mailCreated)
            {
                MessageBox.Show("Die E-Mail konnte nicht erstellt werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                mail = null;
            }
            
            return mail;
        }

        //löscht die angegebene E-Mail
        public void DeleteMail(IMail mail)
        {
            bool mailDeleted = false;
            try
            {
                // Both a false return and an exception lead to the same error box below; the
                // method itself never signals failure to the caller.
                mailDeleted = _zalvedorController.DeleteMail(mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Löschen einer E-Mail", ex);
            }

            if (!mailDeleted)
            {
                MessageBox.Show("Die E-Mail konnte nicht aus David gelöscht werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //zeigt die angegebene E-Mail an
        public void DisplayMail(IMail mail)
        {
            bool mailDisplayed = false;
            try
            {
                mailDisplayed = _zalvedorController.OpenMail(mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Anzeigen einer E-Mail", ex);
            }

            if (!mailDisplayed)
            {
                MessageBox.Show("Die E-Mail konnte nicht angezeigt werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //prüft, ob die übergebene Mail bereits Übertragen wurde
        public bool IsMailMarked(IMail mail)
        {
            bool mailAlreadyMarked = false;
            try
            {
                // Static controller call; unlike the other operations, a failure shows no message
                // and simply yields false, so an error reads the same as "not yet marked".
                mailAlreadyMarked = TobitController.CheckMailMark(mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Auslesen der Markierung einer E-Mail", ex);
            }
            return mailAlreadyMarked;
        }

        //legt fest welche Accounts zur verfügung stehen
        public IMailAccounts Accounts { get { return new MailAccounts(); } }

        //Legt den MailBuffer fest
        public IMailBuffer MailBuffer { set { _zalvedorController.MailBuffer = value; } }

        //Markiert eine Mail als Übertragen damit sie nicht doppelt übernommen wird
        public bool MarkMail(IMail mail)
        {
            bool mailMarked = false;
            try
            {
                // Marking records that the mail has already been transferred, which IsMailMarked
                // later checks to avoid importing it twice.
                mailMarked = _zalvedorController.MarkMail(mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Markieren einer E-Mail", ex);
            }
            if (!mailMarked)
            {
                MessageBox.Show("Die E-Mail konnte nicht als Übertragen markiert werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return mailMarked;
        }

        //sendet eine Mail, ohne sie anzuzeigen
        public bool SendMail(IMail mail)
        {
            // Sends directly without opening the mail first; errors are handled by the overload.
            return SendMail(mail, false, false);
        }

        // Ereignis, wenn eine neue Mail angekommen ist
        public event MailSentEventHandler Sent;


        //prüft, ob die Schnittstelle den angegebenen Rückgabewert unterstützt. Hat für die Schnittstelle keine Relevanz
        public bool Supports(Supported supported)
        {
            // Tells the host which optional features to offer: server and user profiles and both
            // WebDAV profiles are refused, every other listed feature is accepted, and any value
            // not listed falls to the default and is refused.
            switch (supported)
            {
                case Supported.DisplayMail:
                    return true;
                case Supported.FtpUserProfile:
                    return true;
                case Supported.GetMailByID:
                    return true;
                case Supported.MailBuffer:
                    return true;
                case Supported.MarkAsUploaded:
                    return true;
                case Supported.MultipleAccounts:
                    return true;
                case Supported.Pop3ServerProfile:
                    return true;
                case Supported.Pop3UserProfile:
                    return true;
                case Supported.SaveMail:
                    return true;
                case Supported.ServerProfiles:
                    return false;
                case Supported.SmtpServerProfile:
                    return true;
                case Supported.SmtpUserProfile:
                    return true;
                case Supported.UploadMail:
                    return true;
                case Supported.UserProfiles:
                    return false;
                case Supported.WebDavServerProfile:
                    return false;
                case Supported.WebDavUserProfile:
                    return false;
                default:
                    return false;
            }
        }

        // Sendet eine Mail, oder öffnet die Mail und übergibt das Sendeereignis an Cobra
        public bool SendMail(IMail mail, bool displayMail, bool showModalInOutlook = false)
        {
            bool mailSentOrAccepted = false;

            try
            {
                // displayMail picks the path: true opens the mail for the user, false sends it at
                // once; in both cases the controller sets up its notification, and the result is
                // "sent or accepted" rather than a confirmed delivery.
                mailSentOrAccepted = displayMail ? _zalvedorController.OpenMailAndSetNotification(mail) : _zalvedorController.SendMailAndSetNotification(mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Öffnen oder Versenden einer E-Mail", ex);
            }
            if (!mailSentOrAccepted)
            {
                MessageBox.Show("Die E-Mail konnte nicht geöffnet bzw. versendet werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return mailSentOrAccepted;
        }

        //speichert die Mail als Datei und gibt den Namen zurück
        public string SaveMail(IMail mail)
        {
            string mExportName = string.Empty;
            bool mailSaved = false;
            try
            {
                // The export name comes back through the out parameter; if the call throws it
                // stays empty and the empty string is returned after the error box.
                mailSaved = TobitController.SaveMail(mail, out mExportName);
                Misc.Logger.Debug("TSLFC -> Datei = " + mExportName);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC -> Fehler beim Speicher der Nachricht als Datei.", ex);
            }

            if (!mailSaved)
            {
                MessageBox.Show("Die E-Mail konnte nicht gespeichert werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return mExportName;
        }

        //gibt die E-Mail mit der definierten ID zurück
        public IMail GetMailByID(string mailID)
        {
            Mail mail = null;
            bool retrievedMail = false;
            try
            {
                // On a false result the out value is returned unchanged after the error box; on an
                // exception it stays null.
                retrievedMail = _zalvedorController.GetMailFromID(mailID, out mail);
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Auslesen einer E-Mail", ex);
            }
            if (!retrievedMail)
            {
                MessageBox.Show("Die E-Mail konnte nicht ausgelesen werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return mail;
        }

        // gibt die Konfiguration aus dem Control zurück
        public string GetConfigFromControl(Control ctrl)
        {
            string serialConfig = string.Empty;
            try
            {
                // A null control is skipped and an empty string returned; a control of another
                // type makes the cast throw, which is logged and also yields an empty string.
                if (ctrl != null)
                {
                    SystemConfig config = (SystemConfig)ctrl;
                    serialConfig = config.getConfiguration();
                    // Applying the string through ActiveConfig means the control's settings become
                    // active at once and are also shared with the controller and Misc.
                    ActiveConfig = serialConfig;
                }
            }
            catch (Exception ex)
            {
                Misc.Logger.Error("TSLFC => Fehler beim Auslesen der Konfiguration aus dem Control", ex);
            }
            return serialConfig;
        }

        //prüft ist die Applikation erreichbar (IxnoTo ist installiert)
        public bool IsAvailable
        {
            get
            {
                bool Result = false;
                try
                {
                    // Initialization doubles as the availability check: only a successful start
                    // counts as available.
                    Result = _zalvedorController.Initialize();
                }
                catch (Exception ex)
                {
                    Misc.Logger.Error("TSLFC => Fehler beim Initialisieren", ex);
                }

                // Subscribing only after a successful start means new mails are forwarded to the
                // host only from then on, so IsAvailable has to be read before arrivals can be
                // delivered.
                if (Result) _zalvedorController.NewMail += AssignNewMail;

                return Result;
            }
        }

        //prüft ist die Applikation aktiv (Zalvedor.David wird ausgeführt)
        public bool IsRunning
        {
            get
            {
                // Always reports the application as running; no check is made.
                return true;
            }
        }

        //wird ausgelöst, wenn eine neue Mail angekommen ist
        private void AssignNewMail(Mail mail)
        {
            // Mails are forwarded only when one was delivered and the host has subscribed to Sent;
            // otherwise the mail is dropped with a debug note.
            if (mail != null && Sent != null)
            {
                if (Misc.Logger.IsDebugEnabled)
                {
                    // Bei der Übergabe an Cobra das gesamte Loggingergebnis von Zalvedor immer erzeugen
                    // das wurde zwar bereits in der NewMail.cs erzeugt.
                    // Aber nach einem Speichervorgang an den David-Nachrichten wird aber die E-Mail erneut übergeben
                    // und das erste Log steht dann unter umständen nicht mehr zur Verfügung
                    // (wurde von Zalvedor so geliefert, ein NETSend oda FaxSend übergibt cobra nichts, nicht mal im log)
                    Misc.Logger.Debug("TSLFC -> Übergebe NAchricht an cobra");
                    Misc.Logger.Debug("TSLFC -> Type = " + mail.Type);
                    Misc.Logger.Debug("TSLFC -> Adreesid = " + mail.AddressID);
                    Misc.Logger.Debug("TSLFC -> Mail = " + mail.Subject);
                    Misc.Logger.Debug("TSLFC -> From = " + mail.From);
                    string text = string.Empty;
                    // Recipients are joined with no separator, e.g. To = ["a@x", "b@y"] logs as
                    // "a@xb@y".
                    mail.To.ForEach(t => text += t);
                    Misc.Logger.Debug("TSLFC -> An = " + text);
                    text = string.Empty;
                    mail.BCC.ForEach(t => text += t);
                    Misc.Logger.Debug("TSLFC -> BCC = " + text);
                    text = string.Empty;
                    mail.CC.ForEach(t => text += t);
                    Misc.Logger.Debug("TSLFC -> CC = " + text);
                }

                // The host receives this client as sender together with the mail.
                Sent.Invoke(this, mail);
            }
            else
            {
                Misc.Logger.Debug("TSLFC -> Konnte nicht übergeben werden");
            }

        }

        /// <summary>
        /// Builds the log indent at three spaces per level, e.g. depth 2 gives six spaces and depth
        /// 0 an empty string.
        /// </summary>
        private static string Tabs(int depth)
        {
            string tabs = "";

            for (int i = 0; i < depth; i++) {
                tabs += "   ";
            }

            return tabs;
        }

        /// <summary>
        /// Walks the folder tree depth-first: each folder is logged, then its whole subtree at
        /// depth + 1, before the next sibling, so the indented log mirrors the tree; empty and null
        /// child lists are logged separately.
        /// </summary>
        private static void LogFolders(IMailFolders folders, int depth)
        {
            foreach (var item in folders)
            {
                // A root folder has no parent, so "null" is printed in place of the parent name.
                Misc.Logger.Debug(string.Format("{0}Depth={1}, ID={2}, Name={3}, DisplayName={4}, Parent={5}, Type={6}", Tabs(depth), depth, item.ID, item.Name, item.DisplayName, ((item.Parent == null) ? "null" : item.Parent.Name), item.Type));

                if (item.Folders != null)
                {
                    if (item.Folders.Count > 0) 
                    { 
                        LogFolders(item.Folders, depth + 1);
                    }
                    else
                    {
                        Misc.Logger.Debug(Tabs(depth) + "Childen = leer");
                    }
                }
                else
                {
                    Misc.Logger.Debug(Tabs(depth) + "Childen = null");
                }

            }
        }


        //gibt das Archiv des Benutzers zurück
        public IMailFolders MailFolders
        {
            get
            {
                IMailFolders Folders = null;
                bool foldersRead = false;
                try
                {
                    Folders = _zalvedorController.ReadMainFolders();
                    Misc.Logger.Debug("MailClient.MailFolders => Fertig");
                    // Success means only that the read did not throw; a null result still counts
                    // as filled, shows no error and is returned as null.
                    foldersRead = true;

                    if (Misc.Logger.IsDebugEnabled)
                    {
                        if (Folders != null)
                        {
                            // The full tree walk runs only when debug logging is on, because it
                            // logs every folder at every level.
                            LogFolders(Folders, 0);
                        }
                        else
                        {
                            Misc.Logger.Debug("Folders = null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Misc.Logger.Error("TSLFC => Fehler beim Auslesen der Archivstruktur", ex);
                }
                if (!foldersRead)
                {
                    MessageBox.Show("Die Archivstruktur konnte nicht ausgelesen werden.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Misc.Logger.Debug("MailClient.MailFolders => Rückgabe");

                return Folders;
            }
        }

        //übergibt das Control für die Konfiguration
        public Control CreateConfigControl(Cobra.Common.MailManager.Interfaces.Config config, string configs)
        {
            Misc.Logger.Info("TSLFC -> Erzeuge Dialog zur Konfiguration");
            Control configControl = null;
            try
            {
                // System and user settings both get the same SystemConfig control; any other value
                // leaves the result null without an error.
                switch (config)
                {
                    case Cobra.Common.MailManager.Interfaces.Config.SystemSettings:
                        Misc.Logger.Debug("TSLFC -> System-Konfiguration");
                        // The field is passed by ref so the control can replace the configuration
                        // object, and the folder tree is read fresh each time a control is built.
                        configControl = new SystemConfig(ref _configuration, _zalvedorController.ReadMainFolders(), _zalvedorController);
                        break;
                    case Cobra.Common.MailManager.Interfaces.Config.UserSettings:
                        Misc.Logger.Debug("TSLFC -> Benutzer-Konfiguration");
                        configControl = new SystemConfig(ref _configuration, _zalvedorController.ReadMainFolders(), _zalvedorController);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Es ist ein Fehler beim Erstellen der Konfigurationsoberfläche aufgetreten.", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Misc.Logger.Error("TSLFC -> Fehler beim Erstellen des Controls für die Konfiguration", ex);
            }
            return configControl;
        }
    }
}
