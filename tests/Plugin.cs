using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cobra.Common;
using Cobra.Common.Database.Data;
using Cobra.Common.Database.Interfaces;
using Cobra.Common.MailManager;
using Cobra.Common.MailManager.Interfaces;
using Cobra.Common.UnitOfWorkManagement;
using PelmeVo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Does cobra's part for one test, as the example does: the David stand-in on a fresh copy of the sample store,
    /// cobra's services over the sample addresses, a MailClient with buffer and settings. The log is captured and
    /// message boxes are answered (their captions counted).
    /// </summary>
    public sealed class Plugin : IDisposable
    {
        public static readonly string Samples = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/sample"));
        private static readonly StringWriter log = new StringWriter();
        private static readonly TextWriter writer = TextWriter.Synchronized(log);
        private static readonly List<string> boxes = new List<string>();

        /// <summary>False while a test answers the message boxes itself.</summary>
        public static volatile bool AnswerBoxes = true;

        public readonly string Store = Path.Combine(Path.GetTempPath(), "tslfc-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly MailManagerControllerBridge Bridge = new MailManagerControllerBridge();
        public readonly MailBuffer Buffer = new MailBuffer();
        public readonly Commands Commands = new Commands();
        public readonly MailClient Client;

        static Plugin()
        {
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Console.SetOut(writer);
            new Thread(AnswerMessageBoxes) { IsBackground = true }.Start();
        }

        public Plugin(string settings = "settings.xml", string client = null, bool available = true)
        {
            lock (writer) log.GetStringBuilder().Clear();
            lock (boxes) boxes.Clear();
            Copy(Path.Combine(Samples, "store"), Store);
            David.DavidServer.Register(Store, client);
            var addresses = AddressTable.Load(Path.Combine(Samples, "addresses.txt"));
            CobraMain.Container.RegisterInstance<IDatabaseSchema>(addresses.Schema);
            CobraMain.UnitOfWorkProvider = new UnitOfWorkProvider(addresses);
            CobraMain.Container.RegisterInstance<IMailManagerControllerBridge>(Bridge);
            Client = new MailClient();
            Bridge.CurrentClient = Client;
            Client.MailBuffer = Buffer;
            if (available) Assert.True(Client.IsAvailable);
            if (settings != null) Client.ActiveConfig = File.ReadAllText(Path.Combine(Samples, settings));
            // The automatic transfer on start runs into the licence check on its own thread; a test goes on once it has
            // (two threads working on one X display at a time can hang Mono's windows).
            if (settings == "settings-transfer.xml") Assert.True(WaitFor("TSLFC -> Lizenzfehler"));
        }

        public static string Log
        {
            get { lock (writer) return log.ToString(); }
        }

        public static int MessageBoxes
        {
            get { lock (boxes) return boxes.Count; }
        }

        public IMail Mail(string relative) => Client.GetMailByID(Store + relative);

        /// <summary>Writes a message file into the store, as the server would store a new message.</summary>
        public string Drop(string relative, string headers, string body = "")
        {
            var file = Store + relative;
            File.WriteAllText(file + ".tmp", headers.Trim() + "\n\n" + body);
            File.Move(file + ".tmp", file);
            return file;
        }

        /// <summary>Waits until the log holds the text, or the time is up.</summary>
        public static bool WaitFor(string text, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Log.Contains(text)) return true;
                Thread.Sleep(50);
            }
            return Log.Contains(text);
        }

        public static int Count(string text)
        {
            var s = Log;
            var n = 0;
            for (var i = s.IndexOf(text); i >= 0; i = s.IndexOf(text, i + 1)) n++;
            return n;
        }

        public void Dispose()
        {
            Client.Dispose();
            try { Directory.Delete(Store, true); } catch (IOException) { }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private static void AnswerMessageBoxes()
        {
            var answered = new HashSet<Form>();
            while (true)
            {
                Thread.Sleep(200);
                if (!AnswerBoxes) continue;
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && f.Visible && !answered.Contains(f)).ToList())
                {
                    try
                    {
                        box.BeginInvoke((Action)box.Close);
                        answered.Add(box);
                        lock (boxes) boxes.Add(box.Text);
                    }
                    catch (InvalidOperationException)
                    {
                        // not ready yet: answered on the next round
                    }
                }
            }
        }
    }
}
