/*
 * Opens, reads, deletes and exports stored messages through the DvApi32 API, and loads the folder
 * tree once and caches it. The instance methods use the account, the trash archive and the
 * application path that Initialize sets up. Message IDs are treated as file paths, and the owning
 * archive is found from the directory part of the ID. OpenMail and OpenMailAndSetNotification read
 * the entry's RecNo field and start the application as a separate process positioned on that
 * record. SaveMail is static: it logs on through its own API instance, copies the message or an
 * EML export of it to a new temp file, and calls WriteTransferRegEntry.
 */
using System;
using System.Windows.Forms;
using DvApi32;
using Cobra.Common.MailManager.Interfaces;
using System.IO;
using System.Collections.Generic;
using static PelmeVo.Classes.Misc;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;

namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        //Wird genutzt um den Mail-Inhalt zu lesen
        public bool OpenMailAndSetNotification(IMail mail)
        {
            // When mail.Body is non-empty, the stored message gets a new HTML body first. The text
            // is mail.Body after PlaceNewLinkTag and PlaceCobraAddressID have rewritten it, plus
            // PlaceMailGuid when ReadMailGuid finds a Guid. mail.Body is updated to that same
            // text. The entry is then opened in the same way as OpenMail.
            Logger.Info("TSLFC -> Öffne Nachricht und setze Notification");
            Logger.Debug("TSLFC -> Nachricht = " + mail.ID);
            bool retVal = false;
            string message = string.Empty;
            if (CheckLicense(out message))
            {
                try
                {
                    // The out archive gets notification only once per controller, tracked by
                    // _archivesWithNotification. Here the same archive object is both checked and
                    // registered, and it is released whether or not it was registered.
                    Archive outboxArchive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalOut);
                    // Wenn in der archivesWithNotification nicht enthalten ist, dann wird den Dialog informiert
                    if (!_archivesWithNotification.Contains(outboxArchive.ID))
                    {
                        Logger.Debug("TSLFC -> Setzte Notification für Ausgang");
                        outboxArchive.SetNotification(_notification, false);
                        _archivesWithNotification.Add(outboxArchive.ID);
                    }
                    if(outboxArchive != null && Marshal.IsComObject(outboxArchive))
                    {
                        Marshal.ReleaseComObject(outboxArchive);
                        outboxArchive = null;
                    }
                    // The entry is looked up through the trash archive object using the full ID,
                    // while the owning archive comes from the directory part of the ID. Example:
                    // an ID of A\B\m1 gives the archive ID A\B.
                    MessageItem2 mi = _archivTrash.GetArchiveEntryByID(mail.ID);
                    Archive archiv = _davidAccount.ArchiveFromID(Path.GetDirectoryName(mail.ID));
                    if (!string.IsNullOrEmpty(mail.Body))
                    {
                        MailItem mitem = (MailItem)_mailReader.getMessageItemFromMessageItem2(ref mi, ref archiv);
                        FormattedText bodyText = mitem.BodyText;
                        string body = mail.Body;
                        PlaceNewLinkTag(ref body);
                        PlaceCobraAddressID(ref body, mail.AddressID);
                        Guid mailGuid;
                        if (ReadMailGuid(mail, archiv, out mailGuid))
                        {
                            PlaceMailGuid(ref body, mailGuid);
                        }
                        // The body text and the mail item are finally released right after Save.
                        // mi stays alive because its RecNo field is read below.
                        bodyText.HTMLText = body;
                        mail.Body = body;
                        mitem.Subject = mail.Subject;
                        mitem.Save();
                        if (bodyText != null && Marshal.IsComObject(bodyText))
                        {
                            Marshal.FinalReleaseComObject(bodyText);
                            bodyText = null;
                        }
                        if (mitem != null && Marshal.IsComObject(mitem))
                        {
                            Marshal.FinalReleaseComObject(mitem);
                            mitem = null;
                        }
                    }
                    // The RecNo value becomes the /POS argument of the started process, and
                    // archiv.ID is passed as the first argument.
                    Fields fields = (Fields)mi.Fields;
                    Field field = fields.Item("RecNo");
                    int pos = field.Value;
                    Logger.Debug("TSLFC -> RecNo = " + pos);
                    Logger.Debug("TSLFC -> Anwendung = " + _davidApplication);
                    // Um es komplett vom Explorer zu entkoppen wird ein seperater Process gestartet
                    Process.Start(_davidApplication, string.Format("{0} /POS={1} /SA=34 /I", archiv.ID, pos));
                    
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
                    if (mi != null && Marshal.IsComObject(mi))
                    {
                        Marshal.ReleaseComObject(mi);
                        mi = null;
                    }
                    if (archiv != null && Marshal.IsComObject(archiv))
                    {
                        Marshal.ReleaseComObject(archiv);
                        archiv = null;
                    }
                    // retVal is set only after the process has started and the objects have been
                    // released. An exception anywhere in the try leaves it false.
                    retVal = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("TSLFC -> Fehler beim Öffnen der Nachricht", ex);
                }
            }
            else
            {
                MessageBox.Show(message);
                Logger.Error("TSLFC -> Lizenzfehler = " + message);
            }
            Logger.Info("TSLFC -> Geöffnet = " + retVal);
            return retVal;
        }

        //Öffnen der Nachricht
        public bool OpenMail(IMail mail)
        {
            // Uses the same lookup and process start as OpenMailAndSetNotification, but with no
            // license check, no body update and no notification setup.
            Logger.Info("TSLFC -> Öffne Nachricht");
            Logger.Debug(string.Format("TSLFC -> Nachricht = {0}",mail.ID));
            bool retVal = false;
            try
            {
                // The entry comes from the trash archive object by full ID, and the archive from
                // the directory part of the ID. Its ID is the first process argument.
                MessageItem2 mi = _archivTrash.GetArchiveEntryByID(mail.ID);
                Archive archiv = _davidAccount.ArchiveFromID(Path.GetDirectoryName(mail.ID));
                Fields fields = (Fields)mi.Fields;
                Field field = fields.Item("RecNo");
                int pos = field.Value;
                Logger.Debug("TSLFC -> RecNo = " + pos);
                Logger.Debug("TSLFC -> Anwendung = " + _davidApplication);
                // Um es komplett vom Explorer zu entkoppen wird ein seperater Process gestartet
                Process.Start(_davidApplication, string.Format("{0} /POS={1} /SA=34 /I", archiv.ID, pos));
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
                if (archiv != null && Marshal.IsComObject(archiv))
                {
                    Marshal.ReleaseComObject(archiv);
                    archiv = null;
                }
                if (mi != null && Marshal.IsComObject(mi))
                {
                    Marshal.ReleaseComObject(mi);
                    mi = null;
                }
                retVal = true;
            }
            catch (Exception ex)
            {
                Logger.Error("TSLFC -> Fehler beim Öffnen der Nachricht", ex);
            }
            Logger.Info("TSLFC -> Geöffnet = " + retVal);
            return retVal;
        }

        // Lesen der Archivstruktur
        public MailFolders ReadMainFolders()
        {
            //Da die Archivstruktur durch Cobra nicht veränderbar ist, wird diese nur einmal eingelsen und danach im Speicher gehalten
            if (_rootFolder == null)
            {
                // The tree is read only while _rootFolder is null. _readFolders is created or
                // cleared before the walk, so ReadFolderHirachy starts with an empty ID cache.
                try
                {
                    if (_readFolders == null)
                        _readFolders = new Dictionary<string, MailFolder>();
                    _readFolders.Clear();
                    Logger.Info("TSLFC -> Alle Archive einlesen");
                    Archive personalArchive;
                    personalArchive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonal);
                    if (personalArchive != null)
                    {
                        MailFolder nullFolder = null;
                        // The top level passes a null parent, so top-level folders have a null
                        // Parent. ReadFolderHirachy releases the Archives collection it receives.
                        _rootFolder = ReadFolderHirachy(personalArchive.Archives, ref nullFolder);
                        if (personalArchive != null && Marshal.IsComObject(personalArchive))
                        {
                            Marshal.FinalReleaseComObject(personalArchive);
                            personalArchive = null;
                        }
                    }
                    else
                    {
                        Logger.Error("TSLFC -> Fehler beim Laden des persönlichen Archivs");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TSLFC -> Fehler beim Laden der Archivstruktur", ex);
                }
            }
            // _readFolders is cleared after every call, including cached calls, so it holds state
            // only during a single walk.
            if (_readFolders != null)
                _readFolders.Clear();
            else
                _readFolders = new Dictionary<string, MailFolder>();
            // If loading failed, _rootFolder stays null and an empty MailFolders is returned, so
            // the next call tries again.
            return _rootFolder != null ? _rootFolder : new MailFolders();
        }

        // Löscht eine EMail
        public bool DeleteMail(IMail mail)
        {
            // The archive is found from the directory part of mail.ID, and the item is loaded from
            // it with ItemFromID before Delete. retVal is set right after Delete returns. A
            // license failure shows a dialog and returns false.
            Logger.Info("TSLFC -> Lösche Nachricht");
            Logger.Debug("TSLFC -> Nachricht = " + mail.ID);
            string message;
            bool retVal = false;
            if (CheckLicense(out message))
            {
                try
                {
                    Archive archiv = _davidAccount.ArchiveFromID(Path.GetDirectoryName(mail.ID));
                    MessageItem mi = archiv.ItemFromID(mail.ID, 34);
                    mi.Delete();
                    retVal = true;
                    if (mi != null && Marshal.IsComObject(mi))
                    {
                        Marshal.ReleaseComObject(mi);
                        mi = null;
                    }
                    if (archiv != null && Marshal.IsComObject(archiv))
                    {
                        Marshal.ReleaseComObject(archiv);
                        archiv = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TSLFC -> Fehler beim Löschen der Nachricht", ex);
                }
            }
            else
            {
                MessageBox.Show(message);
                Logger.Error("TSLFC -> Lizenzfehler = " + message);
            }
            Logger.Info("TSLFC -> Nachricht gelöscht = " + retVal);
            return retVal;
        }

        // Erzeug aus der MessageItem2 eine Mail
        public bool GetMailFromID(string id, out Mail mail)
        {
            // mail is first looked up in Misc.allMails by id. Only on a miss is it built from the
            // archive entry through _mailReader.CreateFromMessageItem2, and the entry and archive
            // are then released.
            mail = null;
            Logger.Info("TSLFC -> Auslesen einer Nachricht");
            Logger.Debug("TSLFC -> Nachricht = " + id);
            bool retVal = false;
            try
            {
                if(Misc.allMails == null)
                {
                    Logger.Error("TSLFC.GetMailFromID => allMails = null");
                }
                if (!Misc.allMails.TryGetValue(id, out mail))
                {
                    if(_davidAccount == null)
                    {
                        Logger.Error("TSLFC.GetMailFromID => _davidAccount = null");
                    }
                    Logger.Debug("TSLFC.GetMailFromID => Archivepath = " + Path.GetDirectoryName(id));
                    Archive archiv = _davidAccount.ArchiveFromID(Path.GetDirectoryName(id));
                    if(archiv == null)
                    {
                        Logger.Error("TSLFC.GetMailFromID => archive = null");
                    }
                    MessageItem2 messageItem2 = archiv.GetArchiveEntryByID(id);
                    if(messageItem2 == null)
                    {
                        Logger.Error("TSLFC.GetMailFromID => messageItem2 = null");
                    }
                    if (_mailReader == null)
                    {
                        Logger.Error("TSLFC.GetMailFromID => _mailReader = null");
                    }
                    mail = _mailReader.CreateFromMessageItem2(messageItem2, ref archiv);
                    if(mail == null)
                    {
                        Logger.Error("TSLFC.GetMailFromID => mail = null");
                    }
                    if (messageItem2 != null && Marshal.IsComObject(messageItem2))
                    {
                        Marshal.ReleaseComObject(messageItem2);
                        messageItem2 = null;
                    }
                    if (archiv != null && Marshal.IsComObject(archiv))
                    {
                        Marshal.ReleaseComObject(archiv);
                        archiv = null;
                    }
                }
                // True for a cache hit or a successful build. An exception during the build is
                // logged, and the method then returns false.
                retVal = mail != null;
            }
            catch(Exception ex)
            {
                Logger.Error("TSLFC -> Fehler beim Auslesen der Nachricht", ex);
            }
            return retVal;
        }

        // Speichern einer EMail als EML
        public static bool SaveMail(IMail mail, out string filename)
        {
            // Being static, this method does not use the controller's account. It logs on with its
            // own API instance and releases the account and the API at the end. Types ename and
            // eform are exported to EML through DVEmlFromMailItem. wav, fax, fax_cvr and avi use
            // the file at mail.ID directly. Any other type leaves sourceFilename empty, so nothing
            // is copied and the result is false.
            Logger.Info("TSLFC -> Mail als EML speichern");
            filename = string.Empty;
            Logger.Debug("TSLFC -> Nachricht = " + mail.ID);
            string message = string.Empty;
            bool retVal = false;
            if (CheckLicense(out message))
            {
                try
                {
                    string extension = string.Empty;
                    string sourceFilename = string.Empty;

                    //Erstellt eine Instanz auf die Tobit DavidAPI ohne solange zu warten bis David Start/Explorer gestartet wird
                    //Dadurch gehen die Tobit API Operationen wesentlich schneller
                    DvApi32.DavidAPI davidApi = new DavidAPI();
                    davidApi.LoginOptions = DvLoginOptions.DvLoginForceAsyncDuplicate;
                    DvApi32.Account davidAccount = davidApi.Logon("", "", "", "", "", "NOAUTH");
                    Archive archiv = davidAccount.ArchiveFromID(Path.GetDirectoryName(mail.ID));
                    MessageItem mi = archiv.ItemFromID(mail.ID, 34);
                    switch (mail.Type)
                    {
                        case MailType.ename:
                        case MailType.eform:
                            extension = ".eml";
                            //EML-Datei erzeugen
                            MailItem mitem = (MailItem)mi;
                            // DVEmlFromMailItem fills this buffer, and after a nonzero return its
                            // contents are used as the path of the file to copy. A zero return
                            // leaves sourceFilename empty.
                            StringBuilder emlFilename = new System.Text.StringBuilder(260);
                            try
                            {
                                if (DVEmlFromMailItem(mitem, emlFilename) != 0)
                                {
                                    Logger.Debug("TSLFC -> Nachricht in EML umgewandelt");
                                    Logger.Debug("TSLFC -> Nachricht-Dateiname = " + emlFilename);
                                    sourceFilename = emlFilename.ToString();
                                }
                                else
                                {
                                    Logger.Error("TSLFC -> Fehler beim Speichern als EML von David");
                                }
                                emlFilename.Clear();
                            }
                            catch (AccessViolationException ex)
                            {
                                // An access violation from the native call is logged here. The
                                // method then continues with an empty sourceFilename, so it
                                // returns false.
                                Logger.Error("Fehler beim Aufruf von DVEmlFromMailItem", ex);
                            }
                            // mitem and mi refer to the same object, so mi is cleared along with
                            // mitem and the later release of mi is skipped.
                            if (mitem != null && Marshal.IsComObject(mitem))
                            {
                                Marshal.ReleaseComObject(mitem);
                                mitem = null;
                                mi = null;
                            }
                            break;
                        case MailType.wav:
                            extension = ".wav";
                            sourceFilename = mail.ID;
                            break;
                        case MailType.fax:
                        case MailType.fax_cvr:
                            extension = ".tif";
                            sourceFilename = mail.ID;
                            break;
                        case MailType.avi:
                            extension = ".avi";
                            sourceFilename = mail.ID;
                            break;
                        default:
                            extension = string.Empty;
                            sourceFilename = string.Empty;
                            break;
                    }
                    if (!string.IsNullOrWhiteSpace(sourceFilename))
                    {
                        // Neue Datei erzeugen
                        filename = Misc.getNewTempFile(extension);
                        Logger.Debug("TSLFC -> Neuer Dateiname = " + filename);
                        // The copy overwrites any file already at the new temp name. retVal
                        // becomes true only after both the copy and WriteTransferRegEntry succeed.
                        File.Copy(sourceFilename, filename, true);
                        WriteTransferRegEntry(mail, filename);
                        retVal = true;
                    }
                    if (mi != null && Marshal.IsComObject(mi))
                    {
                        Marshal.ReleaseComObject(mi);
                        mi = null;
                    }
                    if (archiv != null && Marshal.IsComObject(archiv))
                    {
                        Marshal.ReleaseComObject(archiv);
                        archiv = null;
                    }
                    if (davidAccount != null && Marshal.IsComObject(davidAccount))
                    {
                        Marshal.ReleaseComObject(davidAccount);
                        davidAccount = null;
                    }
                    if (davidApi != null && Marshal.IsComObject(davidApi))
                    {
                        Marshal.ReleaseComObject(davidApi);
                        davidApi = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("TSLFC -> Fehler beim Speichern der Nachricht", ex);
                }
            }
            else
            {
                MessageBox.Show(message);
                Logger.Error("TSLFC -> Lizenzfehler = " + message);
            }
            Logger.Debug("TSLFC -> Gespeichert = " + retVal);
            return retVal;
        }

        //Pürüft ob die Mail als übergeben markiert ist
        public static bool CheckMailMark(IMail mail)
        {
            // Only an object whose runtime type is exactly Mail is checked, because
            // GetType().Equals is used. Any other IMail type, including a subclass of Mail, yields
            // false.
            Logger.Info("TSLFC -> Überprüfen ob eine Nachricht bereits als Übertragen markiert ist");
            Logger.Debug("TSLFC -> Nachricht = " + mail.ID);
            bool retVal = false;
            if (mail.GetType().Equals(typeof(Mail)))
            {
                Mail concreteMail = (Mail)mail;
                retVal = concreteMail.IsMarked;
            }
            Logger.Info("TSLFC -> Markiert = " + retVal);
            return retVal;
        }
    }
}
