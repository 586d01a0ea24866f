/// <summary>
/// Cobra.Common.MailManager.Interfaces.IMail Implementierung
/// </summary>

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelmeVo.Classes
{
    /// <summary>
    /// Mail Implementierung
    /// </summary>
    public class Mail : Cobra.Common.MailManager.Interfaces.IMail, Cobra.Common.MailManager.Interfaces.IProcessMail
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public Mail()
        {
            Classes.Misc.Logger.Debug("TSLFC -> Erzeuge neue cobra-Mail");

            this.AddressID = string.Empty;
            this.Attachments = new List<Cobra.Common.MailManager.Interfaces.IAttachment>();
            this.BCC = new List<string>();
            this.Body = string.Empty;
            this.CC = new List<string>();
            this.CreationDateTime = DateTime.Now;
            this.SentDateTime = DateTime.MaxValue;
            this.From = string.Empty;
            this.ID = string.Empty;
            this.IsBodyHtml = false;
            this.Subject = string.Empty;
            this.Tag = null;
            this.To = new List<string>();
            this.Type = Cobra.Common.MailManager.Interfaces.MailType.Createmail;
            AddContactBySendControl = false;
            UseSettingsForCreateContact = true;
        }

        /// <summary>
        /// Flag ob die Mail markiert ist?
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// AddressID
        /// </summary>
        public string AddressID { get; set; }

        /// <summary>
        /// Liste der Anhänge
        /// </summary>
        public List<Cobra.Common.MailManager.Interfaces.IAttachment> Attachments { get; set; }

        /// <summary>
        /// BCC Liste der Mail
        /// </summary>
        public List<string> BCC { get; set; }

        /// <summary>
        /// Mail Body
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// CC Liste der Mail
        /// </summary>
        public List<string> CC { get; set; }

        /// <summary>
        /// Empfangsdatum
        /// </summary>
        public DateTime CreationDateTime { get; set; }

        /// <summary>
        /// From der Mail
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// ID der Mail
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Flag, ob Mail als Html gesendet werden kann
        /// </summary>
        public bool IsBodyHtml { get; set; }

        /// <summary>
        /// Abholdatum
        /// </summary>
        public DateTime SentDateTime { get; set; }

        /// <summary>
        /// Betreff der Mail
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Zusätzliche Eigenschaften
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// To der Mail
        /// </summary>
        public List<string> To { get; set; }

        /// <summary>
        /// Mail Type
        /// </summary>
        public Cobra.Common.MailManager.Interfaces.MailType Type { get; set; }

        /// <summary>
        /// PBD-Ex/Importeigenschaft die in dieser Mail gesendet wird
        /// </summary>
        public Dictionary<string, List<string>> PbdExportDictionary { get; set; }

        /// <summary>
        /// PBD-Grund für den Ex/Importanstoß
        /// </summary>
        public string PbdExportReason { get; set; }

        /// <summary>
        /// PBD-Ziel wohin exportiert werden soll
        /// </summary>
        public string PbdTransferTarget { get; set; }

        /// <summary>
        /// PBD-Gibt an, ob eine Übertragung geplant ist oder nicht
        /// </summary>
        public bool PbdTransferPlanned { get; set; }

        /// <summary>
        /// Liest oder setzt wert ob neuer Kontakt mit den Adressen angelegt werden soll wenn eine Mail gesendet wird
        /// </summary>
        public bool AddContactBySendControl { get; set; }

        /// <summary>
        /// Sollen die Einstellungen für das anlegen von Kontakten verwendet werden?
        /// </summary>
        public bool UseSettingsForCreateContact { get; set; }

        /// <summary>
        /// ist Cobra SendMail genutzt wird von der Vorgangsverwaltung
        /// </summary>
        public bool IsProccesMail { get; set; }

        public bool CreateNewProcess { get; set; }

        public int ProcessId { get; set; }

        public int ProcessTaskId { get; set; }
    }
}
