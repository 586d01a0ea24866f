// Stand-in for the cobra host's core services that the plug-in calls: CobraMain (logger, container, unit-of-work
// provider), Cobra.Common.Misc.Logger, and the services that the plug-in resolves behind the licence check
// (contacts, document management, grid). The logger prints every line to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using Cobra.Common.Contacts;
using Cobra.Common.Database.Schema;
using Cobra.Common.DocumentManagement.Interfaces;
using Cobra.Common.GridControls.Interfaces;
using Cobra.Common.Logging;
using Cobra.Common.UnitOfWorkManagement;

namespace Cobra.Common
{
    public static class CobraMain
    {
        static CobraMain()
        {
            Logger = new ConsoleLogger();
            Container = new CobraContainer();
            // The host's own services; the start may register others in their place.
            Container.RegisterInstance<IDmsController>(new DmsController());
            Container.RegisterInstance<IContactController>(new ContactController());
            Container.RegisterInstance<IGridController>(new GridController());
        }

        public static ICobraLogger Logger { get; private set; }

        public static CobraContainer Container { get; private set; }

        /// <summary>Set by the start: new UnitOfWorkProvider(AddressTable.Load(file)).</summary>
        public static UnitOfWorkProvider UnitOfWorkProvider { get; set; }
    }

    public static class Misc
    {
        public static ICobraLogger Logger => CobraMain.Logger;
    }

    /// <summary>Holds one instance per service type.</summary>
    public class CobraContainer
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void RegisterInstance<T>(T instance)
        {
            lock (instances)
            {
                instances[typeof(T)] = instance;
            }
        }

        public T ResolveType<T>()
        {
            lock (instances)
            {
                if (instances.TryGetValue(typeof(T), out var instance))
                    return (T)instance;
            }
            CobraMain.Logger.Error("Container -> nichts registriert für " + typeof(T).FullName);
            return default(T);
        }
    }
}

namespace Cobra.Common.Logging
{
    public interface ICobraLogger
    {
        bool IsDebugEnabled { get; }
        void Debug(string message);
        void Info(string message);
        void Info(string message, Exception exception);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>Writes "LEVEL text" lines (and the exception) to standard output.</summary>
    public class ConsoleLogger : ICobraLogger
    {
        public bool IsDebugEnabled => true;

        public void Debug(string message) => Write("DEBUG", message, null);
        public void Info(string message) => Write("INFO", message, null);
        public void Info(string message, Exception exception) => Write("INFO", message, exception);
        public void Error(string message) => Write("ERROR", message, null);
        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private static void Write(string level, string message, Exception exception)
        {
            var line = level + " " + message;
            if (exception != null)
                line += Environment.NewLine + exception;
            Console.WriteLine(line);
        }
    }
}

namespace Cobra.Common.Contacts
{
    /// <summary>A contact record; its values stay in its unit of work.</summary>
    public class Contact
    {
        private static int lastId;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Contact(CobraUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
            unitOfWork.Add(this);
        }

        internal CobraUnitOfWork UnitOfWork { get; }

        public int ID { get; private set; }

        public DateTime QueryDateCreateFrom { get; set; }

        public void SetMemberValue(string member, object value)
        {
            values[member] = value;
        }

        public void Save()
        {
            if (ID == 0)
                ID = System.Threading.Interlocked.Increment(ref lastId);
            CobraMain.Logger.Info($"Kontakt {ID} gespeichert: " + string.Join(", ", values.Select(v => $"{v.Key}={v.Value}")));
        }
    }

    public interface IContactController
    {
        void AddContactToAddressQuery(int contactId, int addressId);
    }

    internal sealed class ContactController : IContactController
    {
        public void AddContactToAddressQuery(int contactId, int addressId)
        {
            CobraMain.Logger.Info($"Kontakt {contactId} zur Adresse {addressId} hinzugefügt");
        }
    }
}

namespace Cobra.Common.DocumentManagement.Interfaces
{
    public enum ExternalDocumentOption
    {
        SpeciifyFile,
    }

    public interface IDmsController
    {
        bool DmsActive(string kind, out string fileName);
        string AddFile(string kind, string fileName, FieldSchema field, ExternalDocumentOption option, int contactId, string description);
    }

    /// <summary>No document management is active in this host.</summary>
    internal sealed class DmsController : IDmsController
    {
        public bool DmsActive(string kind, out string fileName)
        {
            fileName = null;
            CobraMain.Logger.Info($"DMS -> nicht aktiv für Kontaktart {kind}");
            return false;
        }

        public string AddFile(string kind, string fileName, FieldSchema field, ExternalDocumentOption option, int contactId, string description)
        {
            CobraMain.Logger.Info($"DMS -> AddFile {kind} {fileName} {field?.FullName} {option} Kontakt {contactId}: {description}");
            return null;
        }
    }
}

namespace Cobra.Common.GridControls.Interfaces
{
    public interface IGridController
    {
        void ReloadTableDataSources(string tableName, bool force);
    }

    internal sealed class GridController : IGridController
    {
        public void ReloadTableDataSources(string tableName, bool force)
        {
            CobraMain.Logger.Info($"Grid -> Tabelle {tableName} neu geladen ({force})");
        }
    }
}
