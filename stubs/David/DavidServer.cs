// Stand-in for the David server's automation API (DvApi32 DavidAPI and Account) and for its installation:
// Register sets up a store, makes the COM class 524D5913-... creatable through the native ole32 stand-in
// (libole32.so, built from ole32.c) and names the David client stand-in in the registry.
using System;
using System.IO;
using System.Runtime.InteropServices;
using DvApi32;
using Microsoft.Win32;

namespace David
{
    public static class DavidServer
    {
        public static readonly Guid Clsid = new Guid("524D5913-F081-44DE-91DA-4C6F86BE5506");
        public const string ClientKey = @"Applications\DVWIN32.EXE\shell\open\command";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr Factory(IntPtr clsid);

        [DllImport("ole32")]
        private static extern void SetFactory(Factory factory);

        private static Factory _factory;
        private static Store _store;

        /// <summary>
        /// Installs the server on a store folder (the personal archive): creates the missing special archives
        /// (in, out, drafts, trash), makes a relative TemplateFN in dic.cfg absolute, registers the COM class
        /// and writes HKCR\Applications\DVWIN32.EXE\shell\open\command naming the client (by default the
        /// launcher "dvwin32" beside this assembly). Registering again switches to the new store.
        /// </summary>
        public static void Register(string storeFolder, string client = null)
        {
            client = Path.GetFullPath(client ?? Path.Combine(Path.GetDirectoryName(typeof(DavidServer).Assembly.Location), "dvwin32"));
            if (!File.Exists(client))
                throw new FileNotFoundException("David client stand-in not found", client);
            var store = new Store(storeFolder);
            store.ResolveTemplatePath();
            _store = store;
            if (_factory == null)
            {
                _factory = Create;
                SetFactory(_factory);
            }
            // The plug-in cuts the command at its first '/' (switches), so the path is written with '\'.
            using (var key = Registry.ClassesRoot.CreateSubKey(ClientKey))
                key.SetValue("", client.Replace('/', '\\') + " %1");
        }

        private static IntPtr Create(IntPtr clsid)
        {
            var store = _store;
            return store != null && Marshal.PtrToStructure<Guid>(clsid) == Clsid
                ? Marshal.GetIUnknownForObject(new Api(store))
                : IntPtr.Zero;
        }
    }

    [ComVisible(true)]
    public sealed class Api : DavidAPI
    {
        private readonly Store _store;

        internal Api(Store store) => _store = store;

        public DvLoginOptions LoginOptions { set { } }

        public Account Logon(object server, object User, object password, object profile, object Dctl, object cmd) =>
            new UserAccount(_store);
    }

    [ComVisible(true)]
    public sealed class UserAccount : Account
    {
        private readonly Store _store;

        internal UserAccount(Store store) => _store = store;

        public string ServerName => Environment.MachineName;

        public Archive ArchiveRoot => _store.Archive(_store.Root);

        public Archive GetSpecialArchive(DvArchiveTypes Type) => _store.Special(Type);

        /// <summary>The archive of a folder path (with or without trailing separator); null if there is none.</summary>
        public Archive ArchiveFromID(object vID) => vID is string path && path.Length > 0 ? _store.Archive(path) : null;
    }
}
