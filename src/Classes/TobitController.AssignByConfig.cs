/*
 * Decides whether a mail is transferred to cobra under one AutoTransferConfiguration, and to which
 * addresses. It may first ask the user to confirm. It then reads the mail's addresses and looks up
 * matching cobra addresses on the synch form's thread. The transfer only goes ahead if enough
 * addresses matched. It picks addresses according to CreateCobraContactType and writes their IDs
 * into mail.AddressID. Finally it either hands the mail to _newMailHandler or creates one contact
 * per chosen address. WriteTransferRegEntry is a separate step that stores the mail's file name,
 * subject, date and communication type under a nested key of the current user's registry hive.
 */
using Cobra.Common.Database.Data;
using static PelmeVo.Classes.Misc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

using Message = Cobra.Common.MailManager.Interfaces.IMail;
using Cobra.Common.MailManager.Interfaces;
using Cobra.Common.UnitOfWorkManagement;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using PelmeVo.Forms;



namespace PelmeVo.Classes
{
    public partial class TobitController : IDisposable
    {
        #region Mailfiles

        void AssignMailByConfig(Mail mail, CobraUnitOfWork uow, AutoTransferConfiguration autoConfig)
        {
            Logger.Debug("TSLFC -> Konfiguration gefunden");

            // Confirmation comes in one of two forms. The preview dialog is used only for Mail and
            // InternetMail with ShowMessagePreview set; every other case gets a Yes/No box.
            // Returning here leaves the mail untouched.
            if (autoConfig.AskBeforeTransfer)
            {
                if (autoConfig.ShowMessagePreview)
                {
                    if (mail.Type.Equals(MailType.Mail) || mail.Type.Equals(MailType.InternetMail))
                    {
                        using (var preview = new AskBeforeTramsferPreview(this, mail))
                        {
                            // Anything other than Yes, including closing the dialog, cancels the
                            // transfer.
                            if (preview.ShowDialog() != DialogResult.Yes)
                                return;
                        }
                    }
                    else
                    {
                        if (MessageBox.Show(string.Format("Soll die Nachricht {0} übernommen werden?", mail.Subject), "Übernahme?", MessageBoxButtons.YesNo)
                            == DialogResult.No)
                            return;
                    }
                }
                else
                {
                    if (MessageBox.Show(string.Format("Soll die Nachricht {0} übernommen werden?", mail.Subject), "Übernahme?", MessageBoxButtons.YesNo)
                            == DialogResult.No)
                        return;
                }
            }


            Logger.Debug("TSLFC -> Lese Adressen ein");
            List<string> messageAddresses = ReadMessageAddresses(mail, autoConfig);
            Logger.Debug(string.Format("TSLFC -> Anzahl Adressen = {0}", messageAddresses.Count));

            if (Logger.IsDebugEnabled)
                messageAddresses.ForEach(f => Logger.Debug(string.Format("TSLFC -> Adresse = {0}", f)));


            Logger.Debug("TSLFC -> Lesen cobra Adressen ein");
            Dictionary<string, List<Address>> cobraAddresses = null;
            // ReadCobraAddresses runs on the synch form's thread, keyed by the mail's addresses.
            // The next line reads cobraAddresses, so this relies on the call having finished.
            Invoker.ExecuteThreadSafe(_synchForm, () =>
            {
                cobraAddresses = ReadCobraAddresses(messageAddresses, mail, uow);
            });
            Logger.Debug("TSLFC -> Anzahl cobra-Adressen = " + cobraAddresses.Count);


            // Without TransferOnlyForAllAddresses, one matched address is enough. Otherwise every
            // entry needs a match and there must be one entry per mail address. For example, 3
            // mail addresses with 2 entries of 1 match each passes the first test but fails 2 ≠ 3,
            // so the mail is ignored.
            if ((!autoConfig.TransferOnlyForAllAddresses
                && cobraAddresses.Any(f => f.Value.Count > 0))
                || (cobraAddresses.All(pair => pair.Value.Count >= 1)
                && cobraAddresses.Count.Equals(messageAddresses.Count)))
            {
                Logger.Debug("TSLFC -> Starte Adress abgleich");
                List<Address> chosenCobraAdresses = new List<Address>();

                // Each branch fills chosenCobraAdresses or mail.AddressID. A type not handled here
                // leaves both unchanged.
                switch (autoConfig.CreateCobraContactType)
                {
                    case CobraAddressCheckType.None:
                        Logger.Debug("TSLFC -> Adressabgleichtyp = None");
                        // None clears the address ID and chooses nothing, so the manual path below
                        // creates no contacts.
                        mail.AddressID = string.Empty;
                        break;

                    case CobraAddressCheckType.AllForAllEMails:

                        Logger.Debug("TSLFC -> Adressabgleichtyp = Alle für Alle");
                        Logger.Debug("TSLFC -> Übernehme cobra-AdressIDs in Mail");

                        // Every match of every mail address is taken. IDs are joined with ';' and
                        // appended to an address ID the mail may already carry; IDs 5 and 9 on an
                        // empty ID give "5;9".
                        foreach (var adressList in cobraAddresses)
                        {
                            adressList.Value.ForEach(address =>
                            {
                                Logger.Debug("TSLFC -> cobra-AdressID = " + address.ID);
                                chosenCobraAdresses.Add(address);

                                if (!string.IsNullOrEmpty(mail.AddressID))
                                    mail.AddressID += ";" + address.ID;
                                else
                                    mail.AddressID = address.ID.ToString();
                            });
                        }

                        break;

                    case CobraAddressCheckType.AllAskForEmail:

                        Logger.Debug("TSLFC -> Adressabgleichtyp = None");

                        //Sammel die Adressen für eine Auswahl
                        Dictionary<string, List<Address>> addressesForChoise = new Dictionary<string, List<Address>>();

                        Logger.Debug("TSLFC -> Überprüfe für welche Adressen nachgefragt werden muss");

                        // Exactly one match is taken automatically, several go to the user, and
                        // none is logged and dropped.
                        foreach (var pair in cobraAddresses)
                        {
                            if (pair.Value.Count == 1)
                            {
                                Logger.Debug(string.Format("TSLFC -> Ohne Nachfrage = {0} {1}", pair.Value[0].CaptionFull, pair.Key));
                                //Wenn nur eine Adresse vorhanden ist... wird diese automatisch genommen
                                chosenCobraAdresses.Add(pair.Value[0]);
                            }
                            else if (pair.Value.Count > 1)
                            {
                                Logger.Debug("TSLFC -> Mit Nachfrage = " + pair.Key);
                                addressesForChoise.Add(pair.Key, pair.Value);
                            }
                            else
                            {
                                Logger.Error("TSLFC -> Adresse ohne cobra-Adresse = " + pair.Key);
                            }
                        }

                        if (addressesForChoise.Count > 0)
                        {
                            Logger.Debug("TSLFC -> Frage nach");
                            bool chosenInPreview = false;

                            // The preview chooser is used only for Mail and InternetMail with
                            // ShowMessagePreview. Otherwise chosenInPreview stays false and the
                            // plain chooser below is shown.
                            if (autoConfig.ShowMessagePreview)
                            {
                                if (mail.Type.Equals(MailType.Mail) || mail.Type.Equals(MailType.InternetMail))
                                {
                                    using (var choseAdrPreview = new ChoseCobraAdressPreview(addressesForChoise, autoConfig, this, mail))
                                    {
                                        // Cancelling returns before any ID is written, so the
                                        // automatically chosen single matches are discarded too.
                                        if (choseAdrPreview.ShowDialog() == DialogResult.Cancel)
                                            return;

                                        chosenCobraAdresses.AddRange(choseAdrPreview.ChosenAddresses);

                                        if (Logger.IsDebugEnabled)
                                            choseAdrPreview.ChosenAddresses.ForEach(f => Logger.Debug(string.Format("TSLFC -> Ausgewählte Adresse = {0}", f.CaptionFull)));
                                    }
                                    chosenInPreview = true;
                                }
                            }

                            if (!chosenInPreview)
                            {
                                using (ChoseCobraAddress choseAdr = new ChoseCobraAddress(addressesForChoise, autoConfig)
                                {
                                    Text = string.Format("Adressauswahl für die Nachricht {0}", mail.Subject)
                                })
                                {
                                    //Nach der Auswahl müssen die gewählten Adressen zu cobra hinzugefügt werden
                                    if (choseAdr.ShowDialog() == DialogResult.Cancel)
                                        return;

                                    chosenCobraAdresses.AddRange(choseAdr.ChosenAddresses);

                                    if (Logger.IsDebugEnabled)
                                        choseAdr.ChosenAddresses.ForEach(f => Logger.Debug("TSLFC -> Ausgewählte Adresse = " + f.CaptionFull));
                                }
                            }
                        }
                        else
                        {
                            Logger.Debug("TSLFC -> Muss nicht nachfragen");
                        }



                        // Applies both the automatic and the user-chosen addresses in list order,
                        // with the same ';' joining as above.
                        Logger.Debug("TSLFC -> Übernehme cobra-AdressIDs in Mail");

                        //Zum Schluss muss die Mail noch mit den AdressIDs in cobra angereichert werden
                        foreach (var address in chosenCobraAdresses)
                        {
                            Logger.Debug(string.Format("TSLFC -> cobra-AdressID = {0}", address.ID));

                            if (!string.IsNullOrEmpty(mail.AddressID))
                                mail.AddressID += string.Format(";{0}", address.ID);
                            else
                                mail.AddressID = address.ID.ToString();
                        }

                        break;
                }


                // With Ausgang, the whole mail, carrying its address IDs, goes to _newMailHandler
                // on the UI thread.
                if (autoConfig.CobraContactType == CobraContactTyp.Ausgang)
                {
                    Logger.Debug("TSLFC -> Übernahme als Ausgang");

                    //Sollen die Mails als Ausgang übernommen werden...
                    Invoker.ExecuteThreadSafe(_synchForm, () =>
                    {
                        _newMailHandler(mail);
                    });
                }
                else
                {
                    // Otherwise one contact is created per chosen address, each marshalled to the
                    // UI thread separately; an empty list creates nothing.
                    Logger.Debug("TSLFC -> Übernahme von Hand");

                    //Sonst werden die Kontakte von Hand übernommen!
                    chosenCobraAdresses.ForEach(address =>
                    {
                        Invoker.ExecuteThreadSafe(_synchForm, () =>
                        {
                            CreateContact(address.ID, autoConfig, mail);
                        });
                    });
                }
            }
            else
            {
                // Reached only when the match test above failed, so no address ID is written and
                // nothing is created.
                Logger.Info(string.Format("TSLFC -> Nachricht {0} ignoriert, da nicht für alle Adressen eine Adresse in cobra gefunden wurde.", mail.ID));
            }
        }

        #endregion

        /// <summary>
        /// Walks down a fixed chain of subkeys under HKEY_CURRENT_USER\Software, creating each
        /// level as needed. It continues only while each open succeeds. Any exception is logged and
        /// not rethrown.
        /// </summary>
        private static void WriteTransferRegEntry(Message mail, string filename)
        {
            try
            {
                using (RegistryKey currentUserKey = Registry.CurrentUser)
                {
                    using (RegistryKey softwareKey = currentUserKey.OpenSubKey("Software", true))
                    {
                        // CreateSubKey opens an existing key or creates it, so the OpenSubKey that
                        // follows finds the key either way.
                        if (softwareKey != null && !softwareKey.GetValueNames().Contains("dorvorix"))
                            softwareKey.CreateSubKey("dorvorix");

                        if (softwareKey != null)
                        {
                            using (RegistryKey companyKey = softwareKey.OpenSubKey("dorvorix", true))
                            {
                                if (companyKey != null && !companyKey.GetValueNames().Contains("cobra Link for IxnoTo"))
                                    companyKey.CreateSubKey("cobra Link for IxnoTo");

                                if (companyKey != null)
                                {
                                    using (RegistryKey productKey = companyKey.OpenSubKey("cobra Link for IxnoTo", true))
                                    {
                                        if (productKey != null && !productKey.GetValueNames().Contains("2018"))
                                            productKey.CreateSubKey("2018");

                                        if (productKey != null)
                                        {
                                            using (RegistryKey versionKey = productKey.OpenSubKey("2018", true))
                                            {
                                                if (versionKey != null)
                                                {
                                                    string type;

                                                    versionKey.SetValue("Mailfile", Path.GetFileName(filename), RegistryValueKind.String);
                                                    versionKey.SetValue("Subject", mail.Subject, RegistryValueKind.String);
                                                    // The sent time is stored only if it differs from
                                                    // the creation time; when both are equal, the
                                                    // creation time is written. Either value uses the
                                                    // current culture's text format.
                                                    versionKey.SetValue("Date", mail.SentDateTime.Equals(mail.CreationDateTime) ? mail.CreationDateTime.ToString() : mail.SentDateTime.ToString(), RegistryValueKind.String);
                                                    // Phone calls and SMS share "Voice"; every type not
                                                    // listed, including plain mails, gets an empty
                                                    // string.
                                                    switch (mail.Type)
                                                    {
                                                        case MailType.Fax:
                                                            type = "Fax";
                                                            break;

                                                        case MailType.Phonecall:
                                                        case MailType.Sms:
                                                            type = "Voice";
                                                            break;

                                                        case MailType.Videocall:
                                                            type = "Video";
                                                            break;

                                                        default:
                                                            type = string.Empty;
                                                            break;
                                                    }
                                                    versionKey.SetValue("CommType", type, RegistryValueKind.String);

                                                    versionKey.Close();
                                                }
                                            }

                                            productKey.Close();
                                        }
                                    }

                                    companyKey.Close();
                                }
                            }

                            softwareKey.Close();
                        }
                    }

                    currentUserKey.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.Error("TSLFC -> Fehler beim Erzeugen des Registryeintrag für das Übernehmen der Nachricht.", exc);
            }
        }
    }
}
