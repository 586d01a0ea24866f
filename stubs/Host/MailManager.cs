// Stand-in for cobra's mail manager: the interfaces that a mail client plug-in implements or calls
// (Cobra.Common.MailManager.Interfaces) and the host's side of them (Cobra.Common.MailManager): an in-memory mail
// buffer and the bridge that holds the current mail client and checks it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cobra.Common.MailManager.Interfaces;

namespace Cobra.Common.MailManager.Interfaces
{
    public enum Supported
    {
        DisplayMail,
        FtpUserProfile,
        GetMailByID,
        MailBuffer,
        MarkAsUploaded,
        MultipleAccounts,
        Pop3ServerProfile,
        Pop3UserProfile,
        SaveMail,
        ServerProfiles,
        SmtpServerProfile,
        SmtpUserProfile,
        UploadMail,
        UserProfiles,
        WebDavServerProfile,
        WebDavUserProfile,
    }

    public enum Config
    {
        SystemSettings,
        UserSettings,
    }

    public enum MailFolderType
    {
        InBox,
        OutBox,
        Draft,
        Waste,
        Standardfolder,
    }

    public enum FolderItemType
    {
        Mail,
    }

    /// <summary>
    /// Kinds of message. The names of one kind share a value (e-mail, fax, voice, SMS, video), so that a mail read
    /// under one name takes its branch under each other name; every other name has a value of its own.
    /// </summary>
    public enum MailType
    {
        Createmail = 0,
        MAIL = 1, ename = MAIL, Normal = MAIL, Mail = MAIL, InternetMail = MAIL,
        FAX = 2, fax_cvr = FAX, TobitFaxReceived = FAX, Fax = FAX,
        VOICE_MAIL = 3, wav = VOICE_MAIL, Phonecall = VOICE_MAIL,
        SMS = 4, eform = SMS, SMSIncoming = SMS, Sms = SMS,
        Video = 5, avi = Video, Videocall = Video,
        Sent = 6,
        Draft = 7,
        TobitFaxOutgoing = 8,
        fax = 9,
    }

    public delegate void MailSentEventHandler(object sender, IMail mail);

    public interface IAttachment
    {
        string Caption { get; set; }
        string FullFileName { get; set; }
    }

    public interface IMail
    {
        bool IsMarked { get; set; }
        string AddressID { get; set; }
        List<IAttachment> Attachments { get; set; }
        List<string> BCC { get; set; }
        string Body { get; set; }
        List<string> CC { get; set; }
        DateTime CreationDateTime { get; set; }
        string From { get; set; }
        string ID { get; set; }
        bool IsBodyHtml { get; set; }
        DateTime SentDateTime { get; set; }
        string Subject { get; set; }
        object Tag { get; set; }
        List<string> To { get; set; }
        MailType Type { get; set; }
        Dictionary<string, List<string>> PbdExportDictionary { get; set; }
        string PbdExportReason { get; set; }
        string PbdTransferTarget { get; set; }
        bool PbdTransferPlanned { get; set; }
        bool AddContactBySendControl { get; set; }
        bool UseSettingsForCreateContact { get; set; }
    }

    /// <summary>A mail sent for cobra's process management.</summary>
    public interface IProcessMail
    {
        bool IsProccesMail { get; set; }
        bool CreateNewProcess { get; set; }
        int ProcessId { get; set; }
        int ProcessTaskId { get; set; }
    }

    public interface IMails : IEnumerable<IMail>
    {
        int Count { get; }
        IMail this[int index] { get; }
        void Refresh();
        void Sort(Comparison<IMail> comparison);
    }

    public interface IMailFolder
    {
        string ID { get; }
        string Name { get; }
        string DisplayName { get; }
        MailFolderType Type { get; }
        IMailFolder Parent { get; }
        IMailFolders Folders { get; }
        IMails Mails { get; }
        FolderItemType DefaultItemType { get; }
        bool PublicFolder { get; }
        IMails GetMailsByFilter(DateTime from, DateTime to);
    }

    public interface IMailFolders : IEnumerable<IMailFolder>
    {
        int Count { get; }
        IMailFolder this[string id] { get; }
        IMailFolder this[int index] { get; }
        IMailFolder GetFolderById(string id);
        IMailFolder GetMailFolderByDisplayName(string displayName);
        IMailFolder GetMailFolderByType(MailFolderType type);
        void Sort();
    }

    public interface IMailAccount
    {
        string DisplayName { get; set; }
        int Type { get; set; }
    }

    public interface IMailAccounts
    {
        IEnumerable<IMailAccount> GetAccounts();
    }

    public interface IMailBufferItem
    {
        Guid ID { get; set; }
        string Tag { get; set; }
        void Save();
        void Delete();
    }

    public interface IMailBuffer
    {
        IEnumerable<IMailBufferItem> BufferedMails { get; }
        IMailBufferItem Create(DateTime created);
        void Remove(IMailBufferItem item);
    }

    public interface IMailClient
    {
        string ActiveConfig { set; }
        IMailAccounts Accounts { get; }
        IMailBuffer MailBuffer { set; }
        bool IsAvailable { get; }
        bool IsRunning { get; }
        IMailFolders MailFolders { get; }

        event MailSentEventHandler Sent;

        IMail CreateMail(List<string> to, string addressID);
        void DeleteMail(IMail mail);
        void DisplayMail(IMail mail);
        bool IsMailMarked(IMail mail);
        bool MarkMail(IMail mail);
        bool SendMail(IMail mail);
        bool SendMail(IMail mail, bool displayMail, bool showModalInOutlook = false);
        bool Supports(Supported supported);
        string SaveMail(IMail mail);
        IMail GetMailByID(string mailID);
        string GetConfigFromControl(Control ctrl);
        Control CreateConfigControl(Config config, string configs);
    }

    public interface IMailManagerControllerBridge
    {
        IMailClient CurrentClient { get; }
        void CheckClient();
    }
}

namespace Cobra.Common.MailManager
{
    /// <summary>The mail buffer of the host, kept in memory.</summary>
    public class MailBuffer : IMailBuffer
    {
        private readonly List<IMailBufferItem> items = new List<IMailBufferItem>();

        public IEnumerable<IMailBufferItem> BufferedMails
        {
            get
            {
                lock (items)
                    return items.ToArray();
            }
        }

        public IMailBufferItem Create(DateTime created) => new Item(this, created);

        public void Remove(IMailBufferItem item)
        {
            lock (items)
                items.Remove(item);
        }

        private sealed class Item : IMailBufferItem
        {
            private readonly MailBuffer buffer;

            public Item(MailBuffer buffer, DateTime created)
            {
                this.buffer = buffer;
                Created = created;
                ID = Guid.NewGuid();
            }

            public DateTime Created { get; }

            public Guid ID { get; set; }

            public string Tag { get; set; }

            public void Save()
            {
                lock (buffer.items)
                {
                    if (!buffer.items.Contains(this))
                        buffer.items.Add(this);
                }
                CobraMain.Logger.Debug($"MailBuffer -> gespeichert {ID} ({Created}) Tag = {Tag}");
            }

            public void Delete()
            {
                buffer.Remove(this);
                CobraMain.Logger.Debug($"MailBuffer -> gelöscht {ID}");
            }
        }
    }

    /// <summary>Holds the current mail client; CheckClient asks it whether it is available.</summary>
    public class MailManagerControllerBridge : IMailManagerControllerBridge
    {
        public IMailClient CurrentClient { get; set; }

        public void CheckClient()
        {
            var client = CurrentClient;
            if (client == null)
            {
                CobraMain.Logger.Info("MailManager -> kein Mail-Client gesetzt");
                return;
            }
            var available = client.IsAvailable;
            CobraMain.Logger.Info($"MailManager -> Mail-Client {client.GetType().FullName} verfügbar = {available}");
        }
    }
}
