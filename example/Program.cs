/*
 * The start: does the cobra host's part and no more. It registers the David stand-in on a store, sets up the cobra
 * stand-in's services, creates Commands and MailClient as cobra would, hands MailClient the mail buffer, reads
 * IsAvailable, applies the settings (ActiveConfig) and calls the members that the job names, printing what comes back.
 *
 *   Example.exe <store folder> <settings file> <address file> <job> [arguments]
 *
 * Jobs: folders | mail <id> | marked <id> | display <id> | mails <folder id> [<from> <to>] | create <address id> <to>...
 *       | send <id> [display] | delete <id> | mark <id> | save <id> | config [<seconds>] | dbopen | supports
 *       | watch <seconds>
 * Message boxes that a job opens are answered after two seconds (there is nobody at an Xvfb screen); `config` closes
 * the settings window after <seconds> when given.
 */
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

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // UTF-8 output so that the German texts printed by the client and by this host come
            // through unchanged.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // Store folder, settings file, address file and job are all required; anything shorter
            // prints usage and exits with code 2, without registering anything.
            if (args.Length < 4)
            {
                Console.WriteLine("Example.exe <store folder> <settings file> <address file> <job> [arguments]");
                return 2;
            }

            // The David server installed on the store, cobra's addresses, schema, units of work, mail manager and buffer.
            David.DavidServer.Register(Path.GetFullPath(args[0]));
            // The address table feeds both the schema registration and the unit-of-work provider,
            // so it is loaded once and shared.
            var addresses = AddressTable.Load(args[2]);
            CobraMain.Container.RegisterInstance<IDatabaseSchema>(addresses.Schema);
            CobraMain.UnitOfWorkProvider = new UnitOfWorkProvider(addresses);
            // The services are registered before Commands and MailClient are constructed, so
            // anything those objects look up from the container is already in place.
            var bridge = new MailManagerControllerBridge();
            CobraMain.Container.RegisterInstance<IMailManagerControllerBridge>(bridge);
            // Started before any job runs, so message boxes opened during construction or by
            // ActiveConfig are answered too.
            AnswerMessageBoxes();

            var commands = new PelmeVo.Commands();
            var client = new PelmeVo.MailClient();
            bridge.CurrentClient = client;
            client.MailBuffer = new MailBuffer();
            // Printed whenever the client raises Sent, which can happen during the send job or
            // while watch pumps messages.
            client.Sent += (sender, mail) => Console.WriteLine($"Sent: {mail.ID} {mail.Subject} AddressID={mail.AddressID}");
            // IsAvailable and IsRunning are read before ActiveConfig is set, so they show the
            // client's state without settings.
            Console.WriteLine($"IsAvailable = {client.IsAvailable}");
            Console.WriteLine($"IsRunning = {client.IsRunning}");
            client.ActiveConfig = File.ReadAllText(args[1]);

            // Everything after the job name; for "send 42 display" job is ["42", "display"], so
            // job.Length > 1 selects the SendMail overload with true.
            var job = args.Skip(4).ToArray();
            switch (args[3])
            {
                case "folders":
                    PrintFolders(client.MailFolders, 0);
                    break;
                case "mail":
                    PrintMail(client.GetMailByID(job[0]));
                    break;
                case "marked":
                    Console.WriteLine($"IsMailMarked = {client.IsMailMarked(client.GetMailByID(job[0]))}");
                    break;
                case "display":
                    client.DisplayMail(client.GetMailByID(job[0]));
                    // Gives the display window a second before the client is disposed below.
                    Thread.Sleep(1000);
                    break;
                case "mails":
                    var folder = client.MailFolders.GetFolderById(job[0]);
                    // The date filter is used only when both from and to are given; with only a
                    // from date job.Length is 2 and all mails of the folder are listed.
                    var mails = job.Length > 2 ? folder.GetMailsByFilter(DateTime.Parse(job[1]), DateTime.Parse(job[2])) : folder.Mails;
                    Console.WriteLine($"Mails = {mails.Count}");
                    foreach (var mail in mails) PrintMail(mail);
                    break;
                case "create":
                    // The first job argument is the address ID and all further ones are
                    // recipients; "create 7 a@x b@y" passes the list [a@x, b@y] and "7".
                    PrintMail(client.CreateMail(job.Skip(1).ToList(), job[0]));
                    break;
                case "send":
                    Console.WriteLine($"SendMail = {(job.Length > 1 ? client.SendMail(client.GetMailByID(job[0]), true) : client.SendMail(client.GetMailByID(job[0])))}");
                    break;
                case "delete":
                    client.DeleteMail(client.GetMailByID(job[0]));
                    break;
                case "mark":
                    Console.WriteLine($"MarkMail = {client.MarkMail(client.GetMailByID(job[0]))}");
                    break;
                case "save":
                    Console.WriteLine($"SaveMail = '{client.SaveMail(client.GetMailByID(job[0]))}'");
                    break;
                case "config":
                    // Zero means the settings window stays open until closed by hand.
                    ShowConfig(client, job.Length > 0 ? int.Parse(job[0]) : 0);
                    break;
                case "dbopen":
                    commands.OnCommand("DBOPEN", null);
                    break;
                case "supports":
                    // Asks the client about every value of the Supported enumeration, whatever the
                    // enumeration holds.
                    foreach (Supported supported in Enum.GetValues(typeof(Supported)))
                        Console.WriteLine($"Supports({supported}) = {client.Supports(supported)}");
                    Console.WriteLine($"Accounts = {client.Accounts.GetAccounts().Count()}");
                    break;
                case "watch":
                    var end = DateTime.Now.AddSeconds(int.Parse(job[0]));
                    while (DateTime.Now < end)
                    {
                        // Pumps the message queue for the given seconds, so events that arrive
                        // through window messages are handled while the host waits.
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    break;
                default:
                    Console.WriteLine("Unbekannter Job: " + args[3]);
                    break;
            }

            // Reached for every job, including unknown ones, so the client is always disposed
            // unless a job throws.
            client.Dispose();
            Console.WriteLine("Disposed");
            return 0;
        }

        private static void ShowConfig(PelmeVo.MailClient client, int seconds)
        {
            // The control gets the system-settings scope and an empty string; the form is sized to
            // fit it exactly.
            var control = client.CreateConfigControl(Config.SystemSettings, string.Empty);
            using (var form = new Form { Text = "Einstellungen", ClientSize = control.Size })
            {
                form.Controls.Add(control);
                if (seconds > 0)
                {
                    // The interval is in milliseconds, so 5 seconds becomes 5000; the timer stops
                    // itself before closing so Tick fires only once.
                    var timer = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
                    timer.Tick += (s, e) => { timer.Stop(); form.Close(); };
                    timer.Start();
                }
                string settings = null;
                // Read during FormClosing, while the control still exists; after Application.Run
                // returns, the using block disposes the form and its control.
                form.FormClosing += (s, e) => settings = client.GetConfigFromControl(control);
                Application.Run(form);
                Console.WriteLine(settings);
            }
        }

        /// <summary>Answers each message box after two seconds, on whichever thread opened it.</summary>
        private static void AnswerMessageBoxes()
        {
            // Records when each message box was first seen; touched only by the watcher thread
            // below.
            var seen = new Dictionary<Form, DateTime>();
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(250);
                    // OpenForms is copied with ToList first, because forms opening or closing on
                    // other threads would change the collection during enumeration.
                    foreach (var box in Application.OpenForms.Cast<Form>().ToList().Where(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && f.Visible))
                    {
                        if (!seen.ContainsKey(box)) seen[box] = DateTime.Now;
                        // After a box is answered its time is set to DateTime.MaxValue, so Now
                        // minus it is negative and the box is never closed twice.
                        if (DateTime.Now - seen[box] > TimeSpan.FromSeconds(2))
                        {
                            Console.WriteLine($"Message box answered: {box.Text}");
                            // BeginInvoke runs Close on the thread that owns the box, as Windows
                            // Forms requires, without blocking this loop.
                            box.BeginInvoke((Action)box.Close);
                            seen[box] = DateTime.MaxValue;
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private static void PrintFolders(IMailFolders folders, int depth)
        {
            foreach (var folder in folders)
            {
                // Two spaces of indent per level; a folder at depth 2 is printed with four leading
                // spaces.
                Console.WriteLine($"{new string(' ', depth * 2)}{folder.DisplayName} [{folder.Type}] {folder.ID}");
                if (folder.Folders != null) PrintFolders(folder.Folders, depth + 1);
            }
        }

        private static void PrintMail(IMail mail)
        {
            // A lookup that found nothing prints "Mail = null" instead of throwing on the property
            // reads below.
            if (mail == null)
            {
                Console.WriteLine("Mail = null");
                return;
            }
            Console.WriteLine($"ID = {mail.ID}");
            Console.WriteLine($"Type = {mail.Type}");
            Console.WriteLine($"Subject = {mail.Subject}");
            Console.WriteLine($"From = {mail.From}");
            Console.WriteLine($"To = {string.Join("; ", mail.To)}");
            Console.WriteLine($"CC = {string.Join("; ", mail.CC)}");
            Console.WriteLine($"BCC = {string.Join("; ", mail.BCC)}");
            Console.WriteLine($"Created = {mail.CreationDateTime}, Sent = {mail.SentDateTime}");
            Console.WriteLine($"AddressID = {mail.AddressID}");
            Console.WriteLine($"Attachments = {string.Join("; ", mail.Attachments.Select(a => a.Caption + " (" + a.FullFileName + ")"))}");
            Console.WriteLine($"Html = {mail.IsBodyHtml}, Body = {mail.Body}");
        }
    }
}
