// Stand-in for the David server's archives (DvApi32 Archive, Archives) and archive entries
// (MessageItem2, MessageItems, MessageItems2, IArchiveNotifyItems) over the folders of the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DvApi32;

namespace David
{
    [ComVisible(true)]
    public sealed class Folder : Archive
    {
        private readonly Store _store;
        internal readonly string Path;

        internal Folder(Store store, string path)
        {
            _store = store;
            Path = path;
        }

        public dynamic ID => Store.Id(Path);

        public string DisplayName
        {
            get => System.IO.Path.GetFileName(Path);
            set => throw new NotSupportedException();
        }

        public string FullPath => _store.DisplayPath(Path);

        public DvArchiveDisplayTypes DisplayType
        {
            get => Path == _store.SpecialPath(DvArchiveTypes.DvArchivePersonalIn) ? DvArchiveDisplayTypes.DvDisplayAsInBox
                : Path == _store.SpecialPath(DvArchiveTypes.DvArchivePersonalOut) ? DvArchiveDisplayTypes.DvDisplayAsOutBox
                : DvArchiveDisplayTypes.DvDisplayAsDefault;
            set => throw new NotSupportedException();
        }

        public Archives Archives => new FolderList(Directory.GetDirectories(Path)
            .Where(d => !System.IO.Path.GetFileName(d).StartsWith("."))
            .OrderBy(d => d, StringComparer.Ordinal)
            .Select(d => new Folder(_store, Store.Norm(d))).ToList());

        public MessageItems AllItems => new EntryList(_store.Messages(Path).Select(m => new Entry(m)).ToList());

        public MessageItems2 GetArchiveEntries(object vFilter)
        {
            var filter = vFilter as string ?? "";
            return new EntryList(_store.Messages(Path).Where(m => Matches(m, filter)).Select(m => new Entry(m)).ToList());
        }

        public MessageItem2 GetArchiveEntryByID(object vID) => new Entry(Find(vID));

        public MessageItem ItemFromID(object vID, object vSa) => Items.For(Find(vID));

        public object NewItem(DvItemTypes Type) => Items.For(new MessageFile(_store, Path, Type));

        public void SetNotification(IArchiveNotification pNotification, bool fCancel) =>
            _store.SetNotification(Path, pNotification, fCancel);

        /// <summary>A message by its ID (the file's path) or by its entry's _ID, in any archive.</summary>
        private MessageFile Find(object id) =>
            _store.Load(id as string ?? _store.PathOf(Convert.ToInt32(id, CultureInfo.InvariantCulture)));

        private static readonly string[] MessageTypes = { "EMail", "Fax", "SMS", "Voice", "TMail", "Video", "Audio" };

        /// <summary>
        /// Filter: Key="value" terms, all of which must hold. Type="EMail,Fax,..." lists the types
        /// ("Message": every kind of message, no addresses, appointments...);
        /// StatusTime="MM-dd-yyyy HH:mm:ss - MM-dd-yyyy HH:mm:ss" is a range; any other key compares that field.
        /// </summary>
        internal static bool Matches(MessageFile message, string filter)
        {
            const string term = "(\\w+)\\s*=\\s*\"([^\"]*)\"";
            if (Regex.Replace(filter, term, "").Trim().Length > 0)
                throw new ArgumentException("Invalid filter: " + filter);
            foreach (Match match in Regex.Matches(filter, term))
            {
                var key = match.Groups[1].Value;
                var value = match.Groups[2].Value;
                if (key.Equals("Type", StringComparison.OrdinalIgnoreCase))
                {
                    var type = MessageFile.TypeName(message.Type);
                    var types = value.Split(',').Select(t => t.Trim())
                        .SelectMany(t => t.Equals("Message", StringComparison.OrdinalIgnoreCase) ? MessageTypes : new[] { t });
                    if (!types.Any(t => t.Equals(type, StringComparison.OrdinalIgnoreCase)))
                        return false;
                }
                else if (key.Equals("StatusTime", StringComparison.OrdinalIgnoreCase))
                {
                    var range = value.Split(new[] { " - " }, StringSplitOptions.None)
                        .Select(t => DateTime.ParseExact(t.Trim(), "MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture)).ToArray();
                    var time = message.StatusTime;
                    if (range.Length != 2 || time < range[0] || time > range[1])
                        return false;
                }
                else if (!string.Equals(MessageFile.Format(new FieldValue(message, key).Value), value, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }

    [ComVisible(true)]
    public sealed class FolderList : Archives
    {
        private readonly List<Folder> _folders;

        internal FolderList(List<Folder> folders) => _folders = folders;

        public int Count => _folders.Count;

        public Archive Item(object vIndex) => _folders[Convert.ToInt32(vIndex, CultureInfo.InvariantCulture)];

        public IEnumerator GetEnumerator() => _folders.GetEnumerator();
    }

    [ComVisible(true)]
    public sealed class EntryList : MessageItems, MessageItems2, IArchiveNotifyItems
    {
        private readonly List<Entry> _entries;

        internal EntryList(List<Entry> entries) => _entries = entries;

        public int Count => _entries.Count;

        public int GetCount() => _entries.Count;

        public MessageItem2 GetItem(int index) => _entries[index];

        public IEnumerator GetEnumerator() => _entries.GetEnumerator();
    }

    /// <summary>An archive entry: the message's header fields, and what can be done with the message.</summary>
    [ComVisible(true)]
    public sealed class Entry : MessageItem2
    {
        private readonly MessageFile _file;

        internal Entry(MessageFile file) => _file = file;

        /// <summary>The server's handle of the entry, valid in every archive (RecNo numbers the messages of one archive).</summary>
        public int _ID => _file.Path == null ? 0 : _file.Store.Handle(_file.Path);

        public DvItemTypes Type => _file.Type;

        public string Subject => _file.Get("Subject") ?? "";

        public dynamic Fields => new FieldList(_file);

        public void Save(object vArchive, object vSelection) => _file.Save(vArchive);

        public void Delete() => _file.Delete();

        /// <summary>Copies the message into the archive as a new message; with fMove the original goes.</summary>
        public void Move(Archive pArchive, bool fMove)
        {
            _file.Copy(((Folder)pArchive).Path);
            if (fMove)
                _file.Delete();
        }

        /// <summary>Sends the message: it goes into the out box, with its status and send time.</summary>
        public void Send()
        {
            var now = MessageFile.Format(DateTime.Now);
            _file.Copy(_file.Store.Special(DvArchiveTypes.DvArchivePersonalOut).Path, sent =>
            {
                sent.Set("Status", "0");
                sent.Set("ErrorNo", "0");
                sent.Set("StatusTime", now);
                sent.Set("SendTime", now);
            });
        }
    }
}
