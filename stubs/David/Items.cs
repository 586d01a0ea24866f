// Stand-in for the David server's message items (DvApi32 MailItem, FaxItem, VoiceItem, AddressItem) and
// their parts (Fields/Field, Addresses/Address, Attachments/Attachment, FormattedText), each reading and
// changing one message file of the store; Save writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DvApi32;

namespace David
{
    internal static class Items
    {
        internal static MessageItem For(MessageFile file)
        {
            switch (file.Type)
            {
                case DvItemTypes.DvFaxItem: return new FaxMessage(file);
                case DvItemTypes.DvVoiceItem:
                case DvItemTypes.DvAudioItem: return new VoiceMessage(file);
                case DvItemTypes.DvAddressItem: return new AddressEntry(file);
                default: return new MailMessage(file);
            }
        }
    }

    [ComVisible(true)]
    public abstract class ItemBase : MessageItem
    {
        internal readonly MessageFile File;

        internal ItemBase(MessageFile file) => File = file;

        public string Subject
        {
            get => File.Get("Subject") ?? "";
            set => File.Set("Subject", value);
        }

        public dynamic Fields => new FieldList(File);

        public void Save(object vArchive, object vSelection) => File.Save(vArchive);

        public void Delete() => File.Delete();
    }

    [ComVisible(true)]
    public sealed class MailMessage : ItemBase, MailItem
    {
        internal MailMessage(MessageFile file) : base(file) { }

        public Addresses Recipients => new RecipientList(File, "To");

        public Addresses CC => new RecipientList(File, "CC");

        public Addresses BCC => new RecipientList(File, "BCC");

        public Address From => new Recipient(File.Get("From") ?? "");

        public FormattedText BodyText => new Body(File);

        public Attachments Attachments => new AttachmentList(File);

        public dynamic StatusTime => File.StatusTime;

        public dynamic SendTime => File.SendTime;
    }

    [ComVisible(true)]
    public sealed class FaxMessage : ItemBase, FaxItem
    {
        internal FaxMessage(MessageFile file) : base(file) { }

        public string To => File.Get("To") ?? "";
    }

    [ComVisible(true)]
    public sealed class VoiceMessage : ItemBase, VoiceItem
    {
        internal VoiceMessage(MessageFile file) : base(file) { }

        public string To => File.Get("To") ?? "";

        public string Caller => File.Get("Caller") ?? "";
    }

    [ComVisible(true)]
    public sealed class AddressEntry : ItemBase, AddressItem
    {
        internal AddressEntry(MessageFile file) : base(file) { }

        public string DisplayName { set => File.Set("DisplayName", value); }
        public string FirstName { get => File.Get("FirstName") ?? ""; set => File.Set("FirstName", value); }
        public string LastName { get => File.Get("LastName") ?? ""; set => File.Set("LastName", value); }
        public string Company { get => File.Get("Company") ?? ""; set => File.Set("Company", value); }
        public string PhonePrivate { get => File.Get("PhonePrivate") ?? ""; set => File.Set("PhonePrivate", value); }
        public string EMail { set => File.Set("EMail", value); }
        public string PhoneOffice { set => File.Set("PhoneOffice", value); }
        public string PhoneMobile { set => File.Set("PhoneMobile", value); }
        public string FaxNumber { set => File.Set("FaxNumber", value); }
        public string Street { set => File.Set("Street", value); }
        public string ZipCode { set => File.Set("ZipCode", value); }
        public string City { set => File.Set("City", value); }
        public string State { set => File.Set("State", value); }
        public string Country { set => File.Set("Country", value); }
        public string Salutation { set => File.Set("Salutation", value); }
        public string Title { set => File.Set("Title", value); }
        public string Birthday { set => File.Set("Birthday", value); }
        public string WebSite { set => File.Set("WebSite", value); }
        public string Notes { set => File.Set("Notes", value); }
    }

    [ComVisible(true)]
    public sealed class FieldList : Fields
    {
        private readonly MessageFile _file;

        internal FieldList(MessageFile file) => _file = file;

        public Field Item(object vIndex) => new FieldValue(_file, Convert.ToString(vIndex, CultureInfo.InvariantCulture));

        public IEnumerator GetEnumerator() =>
            _file.Headers.Select(h => h.Key).Distinct(StringComparer.OrdinalIgnoreCase).Select(k => new FieldValue(_file, k)).GetEnumerator();
    }

    /// <summary>A header field; the server's computed fields (FileName, HTML, times, numbers) are typed.</summary>
    [ComVisible(true)]
    public sealed class FieldValue : Field
    {
        private static readonly string[] Numbers = { "RecNo", "Status", "ErrorNo", "SymNumber" };
        private readonly MessageFile _file;
        private readonly string _name;

        internal FieldValue(MessageFile file, string name)
        {
            _file = file;
            _name = name;
        }

        public dynamic Value
        {
            get
            {
                switch (_name.ToLowerInvariant())
                {
                    case "filename": return _file.Path == null ? "" : _file.Path.Substring(0, _file.Path.Length - 4);
                    case "html": return _file.IsHtml ? _file.Body : "";
                    case "statustime": return _file.StatusTime;
                    case "sendtime": return _file.SendTime;
                }
                if (Numbers.Contains(_name, StringComparer.OrdinalIgnoreCase))
                    return _file.Int(_name);
                return _file.Get(_name) ?? "";
            }
            set
            {
                if (_name.Equals("HTML", StringComparison.OrdinalIgnoreCase))
                    new Body(_file).HTMLText = (string)value;
                else if (_name.Equals("FileName", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException("FileName is read-only");
                else
                    _file.Set(_name, MessageFile.Format(value));
            }
        }
    }

    /// <summary>One address of a header line "Name &lt;address&gt;; address; ...".</summary>
    [ComVisible(true)]
    public sealed class Recipient : Address
    {
        private readonly string _address;

        internal Recipient(string text)
        {
            var m = Regex.Match(text, "<([^>]*)>");
            _address = m.Success ? m.Groups[1].Value.Trim() : text.Trim();
        }

        public string EMail => _address;

        public string SMSNumber => _address;
    }

    [ComVisible(true)]
    public sealed class RecipientList : Addresses
    {
        private readonly MessageFile _file;
        private readonly string _key;

        internal RecipientList(MessageFile file, string key)
        {
            _file = file;
            _key = key;
        }

        private List<string> Entries =>
            (_file.Get(_key) ?? "").Split(';').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();

        public int Count => Entries.Count;

        public Address Item(object vIndex) => new Recipient(Entries[Convert.ToInt32(vIndex, CultureInfo.InvariantCulture)]);

        public int Add(object vAddress, object vDisplay, object vType)
        {
            var entries = Entries;
            var display = vDisplay as string;
            entries.Add(string.IsNullOrEmpty(display) ? (string)vAddress : display + " <" + vAddress + ">");
            _file.Set(_key, string.Join("; ", entries));
            return entries.Count - 1;
        }

        public IEnumerator GetEnumerator() => Entries.Select(e => new Recipient(e)).GetEnumerator();
    }

    /// <summary>An attachment line "file|display name"; the file lies beside the message.</summary>
    [ComVisible(true)]
    public sealed class AttachmentFile : DvApi32.Attachment
    {
        private readonly string[] _parts;

        internal AttachmentFile(string line) => _parts = line.Split('|');

        public string FileName => _parts[0];

        public string DisplayName => _parts.Length > 1 ? _parts[1] : Path.GetFileName(_parts[0]);
    }

    [ComVisible(true)]
    public sealed class AttachmentList : Attachments
    {
        private readonly MessageFile _file;

        internal AttachmentList(MessageFile file) => _file = file;

        public int Count => _file.All("Attachment").Count();

        public DvApi32.Attachment Item(object vIndex) =>
            new AttachmentFile(_file.All("Attachment").ElementAt(Convert.ToInt32(vIndex, CultureInfo.InvariantCulture)));

        /// <summary>Adds a file; Save copies it beside the message.</summary>
        public DvApi32.Attachment Add(object vFile, string bstrDescription)
        {
            var path = Store.Norm((string)vFile);
            var line = path + "|" + (string.IsNullOrEmpty(bstrDescription) ? Path.GetFileName(path) : bstrDescription);
            _file.Add("Attachment", line);
            return new AttachmentFile(line);
        }

        public IEnumerator GetEnumerator() => _file.All("Attachment").Select(l => new AttachmentFile(l)).GetEnumerator();
    }

    [ComVisible(true)]
    public sealed class Body : FormattedText
    {
        private readonly MessageFile _file;

        internal Body(MessageFile file) => _file = file;

        public DvTextTypes Type => _file.IsHtml ? DvTextTypes.DvTextHTML : DvTextTypes.DvTextPlain;

        public string HTMLText
        {
            get => _file.IsHtml ? _file.Body : "<HTML><BODY><PRE>" + WebUtility.HtmlEncode(_file.Body) + "</PRE></BODY></HTML>";
            set
            {
                _file.Body = value ?? "";
                _file.Set("Format", "HTML");
            }
        }

        public string PlainText
        {
            get => _file.IsHtml ? WebUtility.HtmlDecode(Regex.Replace(_file.Body, "<[^>]*>", "")) : _file.Body;
            set
            {
                _file.Body = value ?? "";
                _file.Set("Format", "Plain");
            }
        }
    }
}
