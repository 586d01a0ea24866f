// Stand-in for cobra's database layer as the plug-in uses it: the address table (Address, loaded from a small text
// file that a tester writes), its schema (IDatabaseSchema, TableInfo, fields with their membership) and the units of
// work (CobraUnitOfWork, an XPO session over those addresses).
//
// Address file: UTF-8 text, fields separated by ';'. Blank lines and lines starting with '#' are skipped. The first
// other line names the fields by their logical names (ID, LASTNAME0, FIRSTNAME0, COMPANY1, EMAIL0, FAX0, MOBILEPHONE0,
// ...), each following line is one address. ID is the address number (the line's position when there is no ID column).
// Fields named EMAIL* are e-mail fields, FAX* fax fields, MOBILEPHONE* mobile fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cobra.Common.Contacts;
using Cobra.Common.Database.Data;
using Cobra.Common.Database.Interfaces;
using Cobra.Common.Database.Schema;
using DevExpress.Xpo;

namespace Cobra.Common.Database.Data
{
    /// <summary>cobra's address table, read from an address file.</summary>
    public class AddressTable
    {
        public AddressTable(IList<string> fieldNames, IEnumerable<Address> addresses)
        {
            Schema = new DatabaseSchema(fieldNames);
            Addresses = addresses.ToList();
        }

        public DatabaseSchema Schema { get; }

        public IReadOnlyList<Address> Addresses { get; }

        public static AddressTable Load(string path)
        {
            var lines = File.ReadAllLines(path)
                .Where(l => !string.IsNullOrWhiteSpace(l) && !l.TrimStart().StartsWith("#"))
                .Select(l => l.Split(';').Select(v => v.Trim()).ToArray())
                .ToList();
            if (lines.Count == 0)
                throw new InvalidDataException("Adressdatei ohne Kopfzeile: " + path);

            var header = lines[0].Select(h => h.ToUpperInvariant()).ToList();
            var idColumn = header.IndexOf("ID");
            var addresses = new List<Address>();
            for (var i = 1; i < lines.Count; i++)
            {
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (var c = 0; c < header.Count; c++)
                    values[header[c]] = c < lines[i].Length ? lines[i][c] : string.Empty;
                var id = idColumn >= 0 ? int.Parse(values["ID"]) : i;
                addresses.Add(new Address(id, values));
            }
            CobraMain.Logger.Info($"Adressen -> {addresses.Count} Adressen aus {path} geladen");
            return new AddressTable(header, addresses);
        }
    }

    public class Address : IPersistentValues
    {
        private readonly Dictionary<string, string> values;

        internal Address(int id, Dictionary<string, string> values)
        {
            ID = id;
            this.values = values;
        }

        public int ID { get; }

        /// <summary>"LASTNAME0, FIRSTNAME0 - COMPANY1", leaving out empty parts.</summary>
        public string CaptionFull
        {
            get
            {
                var name = string.Join(", ", new[] { Value("LASTNAME0"), Value("FIRSTNAME0") }.Where(s => !string.IsNullOrEmpty(s)));
                var caption = string.Join(" - ", new[] { name, Value("COMPANY1") }.Where(s => !string.IsNullOrEmpty(s)));
                return caption.Length > 0 ? caption : "Adresse " + ID;
            }
        }

        public object GetValue(FieldSchema field)
        {
            return field == null ? null : Value(field.LogicalName);
        }

        object IPersistentValues.GetMemberValue(string member) => Value(member);

        private string Value(string field)
        {
            return values.TryGetValue(field, out var value) ? value : null;
        }

        public override string ToString() => CaptionFull;
    }
}

namespace Cobra.Common.Database.Interfaces
{
    public interface IDatabaseSchema
    {
        /// <summary>name: "Caption, LOGICALNAME"; the logical name after the comma decides, else the caption.</summary>
        TableSchema GetTableByName(string name);

        FieldSchema GetFieldByLogicalName(TableSchema table, string logicalName);
    }
}

namespace Cobra.Common.Database.Schema
{
    [Flags]
    public enum FieldMemberShip
    {
        None = 0,
        Email = 1,
        Fax = 2,
        Mobile = 4,
    }

    public class FieldSchema
    {
        internal FieldSchema(TableSchema table, string logicalName)
        {
            LogicalName = logicalName;
            FullName = table.LogicalName + "." + logicalName;
            if (logicalName.StartsWith("EMAIL", StringComparison.OrdinalIgnoreCase))
                Membership = FieldMemberShip.Email;
            else if (logicalName.StartsWith("FAX", StringComparison.OrdinalIgnoreCase))
                Membership = FieldMemberShip.Fax;
            else if (logicalName.StartsWith("MOBILEPHONE", StringComparison.OrdinalIgnoreCase))
                Membership = FieldMemberShip.Mobile;
        }

        public string LogicalName { get; }

        public string FullName { get; }

        public FieldMemberShip Membership { get; }

        public override string ToString() => FullName;
    }

    /// <summary>The fields of a table, handed out fresh on each request.</summary>
    public sealed class FieldSchemaCollection : IEnumerable<FieldSchema>, IDisposable
    {
        private readonly List<FieldSchema> fields;

        internal FieldSchemaCollection(List<FieldSchema> fields)
        {
            this.fields = fields;
        }

        public IEnumerator<FieldSchema> GetEnumerator() => fields.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class TableSchema
    {
        private readonly List<FieldSchema> fields;

        internal TableSchema(string caption, string logicalName, IEnumerable<string> fieldNames)
        {
            Caption = caption;
            LogicalName = logicalName;
            fields = fieldNames.Select(f => new FieldSchema(this, f)).ToList();
        }

        public string Caption { get; }

        public string LogicalName { get; }

        public FieldSchemaCollection FieldCollection => new FieldSchemaCollection(fields);
    }

    public class DatabaseSchema : IDatabaseSchema
    {
        private readonly List<TableSchema> tables;

        public DatabaseSchema(IEnumerable<string> addressFields)
        {
            tables = new List<TableSchema>
            {
                new TableSchema("Adressen", "ADDRESSES", addressFields),
                // The fields that the plug-in sets on a contact.
                new TableSchema("Kontakte", "CONTACTS", new[] { "SUPERID", "ART", "NOTES0", "DATECREATE", "DATEMODIFIED", "DOCUMENTREF1" }),
            };
        }

        public TableSchema GetTableByName(string name)
        {
            var parts = (name ?? string.Empty).Split(',');
            var logicalName = parts[parts.Length - 1].Trim();
            var caption = parts[0].Trim();
            return logicalName.Length > 0
                ? tables.FirstOrDefault(t => t.LogicalName.Equals(logicalName, StringComparison.OrdinalIgnoreCase))
                : tables.FirstOrDefault(t => t.Caption.Equals(caption, StringComparison.OrdinalIgnoreCase));
        }

        public FieldSchema GetFieldByLogicalName(TableSchema table, string logicalName)
        {
            var name = (logicalName ?? string.Empty).Split(',').Last().Trim();
            return table?.FieldCollection.FirstOrDefault(f => f.LogicalName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The tables of the schema registered in the container.</summary>
    public static class TableInfo
    {
        public static TableSchema Addresses => CobraMain.Container.ResolveType<IDatabaseSchema>().GetTableByName(",ADDRESSES");

        public static TableSchema Contacts => CobraMain.Container.ResolveType<IDatabaseSchema>().GetTableByName(",CONTACTS");
    }
}

namespace Cobra.Common.UnitOfWorkManagement
{
    public enum UnitOfWorkType
    {
        Basic,
        NestedUnitOfWork,
    }

    public class UnitOfWorkProvider
    {
        private readonly AddressTable addresses;

        public UnitOfWorkProvider(AddressTable addresses)
        {
            this.addresses = addresses;
            DefaultUnitOfWork = new CobraUnitOfWork(addresses, UnitOfWorkType.Basic);
        }

        public CobraUnitOfWork DefaultUnitOfWork { get; }

        public CobraUnitOfWork GetNewUnitOfWork(UnitOfWorkType type) => new CobraUnitOfWork(addresses, type);
    }

    /// <summary>A unit of work over cobra's addresses; contacts created in it are saved on CommitChanges.</summary>
    public class CobraUnitOfWork : Session
    {
        private readonly AddressTable addresses;
        private readonly List<Contact> contacts = new List<Contact>();

        internal CobraUnitOfWork(AddressTable addresses, UnitOfWorkType type)
        {
            this.addresses = addresses;
            Type = type;
        }

        internal UnitOfWorkType Type { get; }

        internal void Add(Contact contact)
        {
            lock (contacts)
                contacts.Add(contact);
        }

        public void CommitChanges()
        {
            List<Contact> unsaved;
            lock (contacts)
                unsaved = contacts.Where(c => c.ID == 0).ToList();
            unsaved.ForEach(c => c.Save());
            CobraMain.Logger.Debug($"UnitOfWork ({Type}) -> CommitChanges, {unsaved.Count} neue Kontakte");
        }

        internal override IEnumerable<object> GetObjects(Type type)
        {
            return type == typeof(Address) ? addresses.Addresses : Enumerable.Empty<object>();
        }
    }
}
