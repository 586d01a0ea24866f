// Stand-in for the David server's message store and its archive notifications.
// An archive is a folder (its ID the folder path with a trailing '/'); a message is a file <name>.001
// holding "Key: Value" header lines, a blank line and the body; its attachments lie beside it.
// The special archives of the personal archive (the root folder) are subfolders with fixed names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DvApi32;

namespace David
{
    internal sealed class Store
    {
        internal static readonly Dictionary<DvArchiveTypes, string> SpecialNames = new Dictionary<DvArchiveTypes, string>
        {
            { DvArchiveTypes.DvArchivePersonal, "" },
            { DvArchiveTypes.DvArchivePersonalIn, "in" },
            { DvArchiveTypes.DvArchivePersonalOut, "out" },
            { DvArchiveTypes.DvArchivePersonalDrafts, "drafts" },
            { DvArchiveTypes.DvArchivePersonalTrash, "trash" },
        };

        internal readonly string Root;
        private readonly Dictionary<string, Watch> _watches = new Dictionary<string, Watch>();
        private readonly object _deliver = new object();
        private readonly List<string> _handles = new List<string>();

        internal Store(string root)
        {
            Root = Norm(root);
            foreach (var name in SpecialNames.Values)
                Directory.CreateDirectory(Path.Combine(Root, name));
        }

        /// <summary>A path as this store keeps it: absolute, '/' separators, no trailing '/'.</summary>
        internal static string Norm(string path)
        {
            var full = Path.GetFullPath(path.Replace('\\', '/'));
            return full.Length > 1 ? full.TrimEnd('/') : full;
        }

        internal static string Id(string folder) => folder.EndsWith("/") ? folder : folder + "/";

        internal Folder Archive(string folder)
        {
            folder = Norm(folder);
            return Directory.Exists(folder) ? new Folder(this, folder) : null;
        }

        internal string SpecialPath(DvArchiveTypes type) => SpecialNames.TryGetValue(type, out var name)
            ? Norm(Path.Combine(Root, name)) : throw new ArgumentException("No such special archive: " + type);

        internal Folder Special(DvArchiveTypes type) => Archive(SpecialPath(type));

        internal string DisplayPath(string folder)
        {
            var name = Path.GetFileName(Root);
            return folder == Root ? name : name + "/" + folder.Substring(Root.Length + 1);
        }

        /// <summary>Reads a message file; one without a record number gets the next one of its folder.</summary>
        internal MessageFile Load(string path)
        {
            path = Norm(path);
            if (!File.Exists(path))
                throw new FileNotFoundException("No such message", path);
            lock (this)
            {
                var message = MessageFile.Read(this, path);
                if (message.Get("RecNo") == null)
                {
                    message.Set("RecNo", NextRecNo(message.Folder).ToString(CultureInfo.InvariantCulture));
                    message.Write(path);
                }
                return message;
            }
        }

        /// <summary>Handles of entries (their _ID), one per message file, for this server's lifetime.</summary>
        internal int Handle(string path)
        {
            lock (_handles)
            {
                var i = _handles.IndexOf(path);
                if (i < 0)
                    _handles.Add(path);
                return (i < 0 ? _handles.Count - 1 : i) + 1;
            }
        }

        internal string PathOf(int handle)
        {
            lock (_handles)
                return handle > 0 && handle <= _handles.Count ? _handles[handle - 1] : throw new FileNotFoundException("No entry " + handle);
        }

        internal IEnumerable<MessageFile> Messages(string folder) =>
            Directory.GetFiles(folder, "*.001").Select(Load).OrderBy(m => m.Int("RecNo"));

        /// <summary>Writes a message as a new file of the folder, with the next record number.</summary>
        internal string WriteNew(MessageFile message, string folder)
        {
            lock (this)
            {
                var recNo = NextRecNo(folder);
                string path;
                while (File.Exists(path = Path.Combine(folder, recNo.ToString("D6") + ".001")))
                    recNo++;
                message.Set("RecNo", recNo.ToString(CultureInfo.InvariantCulture));
                message.Write(path);
                return path;
            }
        }

        private static int NextRecNo(string folder)
        {
            var max = 0;
            foreach (var file in Directory.GetFiles(folder, "*.001"))
                foreach (var line in File.ReadLines(file))
                {
                    if (line.Length == 0)
                        break;
                    if (line.StartsWith("RecNo:", StringComparison.OrdinalIgnoreCase)
                        && int.TryParse(line.Substring(6).Trim(), out var n) && n > max)
                        max = n;
                }
            return max + 1;
        }

        /// <summary>A relative template path (TemplateFN) in the personal root's dic.cfg is made absolute.</summary>
        internal void ResolveTemplatePath()
        {
            var dic = Path.Combine(Root, "dic.cfg");
            if (!File.Exists(dic))
                return;
            var text = File.ReadAllText(dic, Encoding.ASCII);
            const string key = "TemplateFN\0";
            var start = text.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                return;
            start += key.Length;
            var end = text.IndexOf('\0', start);
            if (end < 0)
                end = text.Length;
            var template = text.Substring(start, end - start);
            if (template.Length == 0 || template.StartsWith("/") || template.StartsWith("\\"))
                return;
            File.WriteAllText(dic, text.Substring(0, start) + Norm(Path.Combine(Root, template)) + text.Substring(end), Encoding.ASCII);
        }

        #region Notifications
        private sealed class Watch
        {
            internal FileSystemWatcher Watcher;
            internal Timer Timer;
            internal readonly List<IArchiveNotification> Targets = new List<IArchiveNotification>();
            internal readonly List<string> Pending = new List<string>();
        }

        internal void SetNotification(string folder, IArchiveNotification notification, bool cancel)
        {
            lock (_watches)
            {
                _watches.TryGetValue(folder, out var watch);
                if (cancel)
                {
                    if (watch != null && watch.Targets.Remove(notification) && watch.Targets.Count == 0)
                    {
                        watch.Watcher.Dispose();
                        watch.Timer.Dispose();
                        _watches.Remove(folder);
                    }
                    return;
                }
                if (watch == null)
                {
                    watch = new Watch { Watcher = new FileSystemWatcher(folder, "*.001") };
                    var w = watch;
                    w.Timer = new Timer(_ => Deliver(folder, w));
                    w.Watcher.Created += (s, e) => Arrived(w, e.FullPath);
                    w.Watcher.Renamed += (s, e) => Arrived(w, e.FullPath);
                    w.Watcher.EnableRaisingEvents = true;
                    _watches.Add(folder, watch);
                }
                if (!watch.Targets.Contains(notification))
                    watch.Targets.Add(notification);
            }
        }

        /// <summary>New files are collected until none has come for half a second, then handed on together.</summary>
        private static void Arrived(Watch watch, string path)
        {
            lock (watch)
            {
                path = Norm(path);
                if (!watch.Pending.Contains(path))
                    watch.Pending.Add(path);
                watch.Timer.Change(500, Timeout.Infinite);
            }
        }

        private void Deliver(string folder, Watch watch)
        {
            string[] paths;
            IArchiveNotification[] targets;
            lock (watch)
            {
                paths = watch.Pending.ToArray();
                watch.Pending.Clear();
            }
            lock (_watches)
                targets = watch.Targets.ToArray();
            var entries = new List<Entry>();
            foreach (var path in paths.Where(File.Exists))
            {
                try { entries.Add(new Entry(Load(path))); }
                catch (Exception ex) { Console.Error.WriteLine("David: cannot read new message " + path + ": " + ex.Message); }
            }
            if (entries.Count == 0)
                return;
            lock (_deliver)
                foreach (var target in targets)
                {
                    try
                    {
                        Archive archive = new Folder(this, folder);
                        IArchiveNotifyItems items = new EntryList(entries);
                        target.NewItems(ref archive, ref items);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("David: notification for " + folder + " failed: " + ex);
                    }
                }
        }
        #endregion
    }

    /// <summary>One message file: ordered header lines (a key may repeat, e.g. Attachment) and the body.</summary>
    internal sealed class MessageFile
    {
        internal readonly Store Store;
        internal string Path;
        internal string Folder;
        internal readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        internal string Body = "";

        internal MessageFile(Store store, string folder, DvItemTypes type)
        {
            Store = store;
            Folder = folder;
            Set("Type", TypeName(type));
        }

        private MessageFile(Store store, string path)
        {
            Store = store;
            Path = path;
            Folder = System.IO.Path.GetDirectoryName(path);
        }

        internal static MessageFile Read(Store store, string path)
        {
            var message = new MessageFile(store, path);
            var text = File.ReadAllText(path, Encoding.UTF8).Replace("\r\n", "\n");
            var split = text.IndexOf("\n\n", StringComparison.Ordinal);
            var head = split < 0 ? text : text.Substring(0, split);
            message.Body = split < 0 ? "" : text.Substring(split + 2);
            foreach (var line in head.Split('\n'))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    message.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            return message;
        }

        internal static string TypeName(DvItemTypes type)
        {
            var name = type.ToString();
            return name.Substring(2, name.Length - 6);
        }

        internal DvItemTypes Type =>
            Enum.TryParse("Dv" + Get("Type") + "Item", true, out DvItemTypes type) ? type : DvItemTypes.DvUnknownItem;

        internal bool IsHtml
        {
            get
            {
                var format = Get("Format");
                return format != null ? format.Equals("HTML", StringComparison.OrdinalIgnoreCase) : Body.TrimStart().StartsWith("<");
            }
        }

        internal string Get(string key) => All(key).FirstOrDefault();

        internal IEnumerable<string> All(string key) =>
            Headers.Where(h => h.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value);

        /// <summary>A header value stays on its line: line breaks are kept as "\n".</summary>
        private static string Line(string value) => (value ?? "").Replace("\r", "").Replace("\n", "\\n");

        internal void Add(string key, string value) => Headers.Add(new KeyValuePair<string, string>(key, Line(value)));

        internal void Set(string key, string value)
        {
            var i = Headers.FindIndex(h => h.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                Add(key, value);
            else
                Headers[i] = new KeyValuePair<string, string>(Headers[i].Key, Line(value));
        }

        internal void SetAll(string key, IEnumerable<string> values)
        {
            var list = values.ToList();
            Headers.RemoveAll(h => h.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            list.ForEach(v => Add(key, v));
        }

        internal int Int(string key) =>
            int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        internal DateTime Time(string key, DateTime missing) =>
            DateTime.TryParse(Get(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : missing;

        internal DateTime StatusTime => Time("StatusTime", Path != null ? File.GetLastWriteTime(Path) : DateTime.Now);

        internal DateTime SendTime => Time("SendTime", new DateTime(1899, 12, 30));

        internal static string Format(object value) =>
            value is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Save without an archive writes the message in place (a new one into its archive);
        /// Save into an archive writes a copy there as a new message.
        /// </summary>
        internal void Save(object archive)
        {
            if (archive is Folder target)
                Copy(target.Path);
            else if (Path != null)
                Write(Path);
            else
                Path = Store.WriteNew(this, Folder);
        }

        internal string Copy(string folder, Action<MessageFile> change = null)
        {
            var copy = new MessageFile(Store, Folder, Type) { Body = Body };
            copy.Headers.Clear();
            copy.Headers.AddRange(Headers);
            change?.Invoke(copy);
            return Store.WriteNew(copy, folder);
        }

        internal void Delete()
        {
            if (Path != null)
                File.Delete(Path);
        }

        /// <summary>Writes the file; attachments not yet beside it are copied next to it first.</summary>
        internal void Write(string path)
        {
            var folder = System.IO.Path.GetDirectoryName(path);
            var prefix = System.IO.Path.GetFileNameWithoutExtension(path) + "_";
            SetAll("Attachment", All("Attachment").Select(line =>
            {
                var parts = line.Split('|');
                var source = Store.Norm(System.IO.Path.Combine(Folder, parts[0]));
                if (System.IO.Path.GetDirectoryName(source) == folder || !File.Exists(source))
                    return line;
                var name = prefix + Regex.Replace(System.IO.Path.GetFileName(source), "^[0-9]+_", "");
                File.Copy(source, System.IO.Path.Combine(folder, name), true);
                parts[0] = name;
                return string.Join("|", parts);
            }));
            var text = new StringBuilder();
            foreach (var h in Headers)
                text.Append(h.Key).Append(": ").Append(h.Value).Append('\n');
            text.Append('\n').Append(Body);
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }
    }
}
