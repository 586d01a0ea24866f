/*
 * Runs the plug-in's jobs end to end through the Plugin fixture: each test builds a fresh copy of
 * the sample store and a MailClient, then checks mail fields, files or lines of the captured
 * console log. Plugin.Log is static and cleared by every Plugin constructor, so Contains and Count
 * see only the current test's output, and the tests run one at a time. Work the client does on
 * other threads is awaited with Plugin.WaitFor or SpinUntil rather than checked at once.
 * Misc.Configuration is static as well and is read back after ActiveConfig was set.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cobra.Common.MailManager.Interfaces;
using PelmeVo;
using PelmeVo.Classes;
using Xunit;

namespace Tests
{
    /// <summary>One test a job of shared/JOBS.md, each run the way cobra calls the plug-in.</summary>
    public class JobTests
    {
        [Fact]
        public void AvailabilityLogsOnFindsClientAndTemplate()
        {
            // With settings null the constructor sets no ActiveConfig and waits for nothing, so
            // the lines below come from creating the client and from the IsAvailable check the
            // constructor asserts.
            using (var plugin = new Plugin(settings: null))
            {
                Assert.True(plugin.Client.IsRunning);
                Assert.Contains("TSLFC -> Papierkorb = " + plugin.Store + "trash/", Plugin.Log);
                Assert.Contains("dvwin32", Plugin.Log);
                Assert.Contains("TSLFC -> David-Vorlage = " + plugin.Store + "template.001", Plugin.Log);
                Assert.Contains("TSLFC -> Event hinzuge", Plugin.Log);
            }
        }

        [Fact]
        public void SettingsAreSharedAndSetNotificationsOnInboxAndSubfolders()
        {
            // With the transfer settings the constructor returns only once a licence error is
            // logged, so these asserts run after the start-up transfer reached the licence check.
            using (var plugin = new Plugin("settings-transfer.xml"))
            {
                // The values from settings-transfer.xml are read back from the static
                // Misc.Configuration; 49 is the not-marker symbol this test expects.
                Assert.True(Misc.Configuration.AutoTransferInbox);
                Assert.Equal(49, Misc.Configuration.ZalvedorNotMarker);
                Assert.Contains("TSLFC -> Notification-Archive = " + plugin.Store + "in/", Plugin.Log);
                // The inbox and its projects subfolder each get a notification, matched by their
                // own log wording, and the outbox gets none.
                Assert.Contains("TSLFC -> Notification-Archiv = " + plugin.Store + "in/projects/", Plugin.Log);
                Assert.DoesNotContain("Setze Notification für Ausgang", Plugin.Log);
            }
        }

        [Fact]
        public void FolderTreeIsSortedTypedAndSearchable()
        {
            using (var plugin = new Plugin())
            {
                var folders = plugin.Client.MailFolders;
                // Top-level folders come back sorted by display name, with the types lined up in
                // that same order.
                Assert.Equal(new[] { "drafts", "in", "out", "trash" }, folders.Select(f => f.DisplayName));
                Assert.Equal(new[] { MailFolderType.Draft, MailFolderType.InBox, MailFolderType.OutBox, MailFolderType.Waste }, folders.Select(f => f.Type).ToArray());
                // Lookups by ID, display name and type: out/customers/ is a Standardfolder, and
                // in/projects/ reports in as its parent.
                Assert.Equal(MailFolderType.Standardfolder, folders.GetFolderById(plugin.Store + "out/customers/").Type);
                Assert.Equal(plugin.Store + "in/projects/", folders.GetMailFolderByDisplayName("projects").ID);
                Assert.Equal("in", folders.GetMailFolderByDisplayName("projects").Parent.Name);
                Assert.Equal(plugin.Store + "trash/", folders.GetMailFolderByType(MailFolderType.Waste).ID);
            }
        }

        [Fact]
        public void MailsOfEachKindAreRead()
        {
            using (var plugin = new Plugin())
            {
                // Mail IDs are full file paths in the store copy, since Mail(relative) passes
                // Store plus the relative path to GetMailByID.
                var mail = plugin.Mail("in/000001.001");
                Assert.Equal(MailType.MAIL, mail.Type);
                Assert.Equal("Offer for project Lindenhof", mail.Subject);
                Assert.Equal("anna.berger@example.org", mail.From);
                Assert.Equal(new[] { "me@example.com" }, mail.To);
                Assert.Equal(new[] { "carl.dorn@example.org" }, mail.CC);
                Assert.Equal(new[] { "archive@example.com" }, mail.BCC);
                Assert.True(mail.IsBodyHtml);
                Assert.Contains("<B>offer</B>", mail.Body);
                Assert.Equal(new DateTime(2024, 3, 1, 10, 15, 0), mail.CreationDateTime);
                Assert.Equal(new DateTime(2024, 3, 1, 10, 14, 30), mail.SentDateTime);
                Assert.Equal("Offer.txt", mail.Attachments.Single().Caption);
                // FullFileName may carry backslashes; turning them into slashes lets File.Exists
                // find the file where the separator is a slash.
                Assert.True(File.Exists(mail.Attachments.Single().FullFileName.Replace('\\', '/')));

                var fax = plugin.Mail("in/000002.001");
                Assert.Equal(MailType.FAX, fax.Type);
                Assert.Equal("+49 89 7654321", fax.From);
                Assert.Equal(new[] { "+49 30 1234567" }, fax.To);

                // Reads the voice mail once under en-US and restores the culture in finally, so a
                // failed read cannot leave this thread outside the de-DE culture that the Plugin
                // static constructor set.
                var culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                try { Assert.NotNull(plugin.Mail("in/000003.001")); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
                // Read again under the restored culture, where its fields are checked.
                var voice = plugin.Mail("in/000003.001");
                Assert.Equal(MailType.VOICE_MAIL, voice.Type);
                Assert.Equal("+49 171 5550101", voice.From);
                Assert.Equal(voice.CreationDateTime, voice.SentDateTime);

                var sms = plugin.Mail("in/000004.001");
                Assert.Equal(MailType.SMS, sms.Type);
                Assert.Equal(new[] { "+49 160 5550199" }, sms.To);
                Assert.False(sms.IsBodyHtml);
                Assert.StartsWith("Running late", sms.Body);

                var plain = plugin.Mail("in/projects/000001.001");
                Assert.False(plain.IsBodyHtml);
                // A mail without the address marker in its body has an empty AddressID, not null.
                Assert.Equal(string.Empty, plain.AddressID);
            }
        }

        [Fact]
        public void CobraAddressIdPlacedInTheHtmlIsReadBack()
        {
            using (var plugin = new Plugin())
            {
                // Builds an HTML body from the marker text and the ID template with # replaced by
                // 42; Drop writes headers, a blank line and this body, and AddressID must come
                // back as 42.
                var html = "<HTML><BODY>Hallo" + TobitController.MsgAddressidHas + TobitController.MsgAddressidID.Replace("#", "42") + "</BODY></HTML>";
                plugin.Drop("out/000009.001", "Type: EMail\nSubject: Angebot\nTo: anna.berger@example.com\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00\nRecNo: 9", html);
                Assert.Equal("42", plugin.Mail("out/000009.001").AddressID);
            }
        }

        [Fact]
        public void MarkerAndNotMarkerCountAsMarked()
        {
            using (var plugin = new Plugin())
            {
                // Three mails differ only in SymNumber: 14 and 49 must count as marked, 16 must
                // not.
                plugin.Drop("in/000011.001", "Type: EMail\nSymNumber: 14\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                plugin.Drop("in/000012.001", "Type: EMail\nSymNumber: 49\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                plugin.Drop("in/000013.001", "Type: EMail\nSymNumber: 16\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                Assert.True(plugin.Client.IsMailMarked(plugin.Mail("in/000011.001")));
                Assert.True(plugin.Client.IsMailMarked(plugin.Mail("in/000012.001")));
                Assert.False(plugin.Client.IsMailMarked(plugin.Mail("in/000013.001")));
            }
        }

        [Fact]
        public void DisplayStartsTheDavidClientOnArchiveAndRecord()
        {
            // A uniquely named shell script stands in for the client program: it writes its
            // arguments to a file named after itself plus .args, and chmod makes it executable.
            var script = Path.Combine(Path.GetTempPath(), "tslfc-client-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"$0.args\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            using (var plugin = new Plugin(client: script))
            {
                plugin.Client.DisplayMail(plugin.Mail("in/000003.001"));
                // Polls up to 100 times 50 ms, about five seconds, for the args file the script
                // writes.
                for (var i = 0; i < 100 && !File.Exists(script + ".args"); i++) Thread.Sleep(50);
                Assert.Equal(plugin.Store + "in/ /POS=3 /SA=34 /I", File.ReadAllText(script + ".args").Trim());
            }
        }

        [Fact]
        public void LicensedJobsStopAtTheLicenceCheck()
        {
            using (var plugin = new Plugin())
            {
                // mail.ID is the message file's path, so its content is kept to prove that no call
                // below changed the file.
                var mail = plugin.Mail("in/000001.001");
                var before = File.ReadAllText(mail.ID);
                // With the default settings every licensed job is refused: no mails listed,
                // CreateMail null, SendMail and MarkMail false, SaveMail empty, and DeleteMail
                // leaves the file and the trash folder alone.
                Assert.Empty(plugin.Client.MailFolders.GetFolderById(plugin.Store + "in/").Mails);
                Assert.Null(plugin.Client.CreateMail(new[] { "anna.berger@example.com" }.ToList(), "1"));
                Assert.False(plugin.Client.SendMail(mail));
                Assert.False(plugin.Client.SendMail(mail, true));
                plugin.Client.DeleteMail(mail);
                Assert.False(plugin.Client.MarkMail(mail));
                Assert.Equal(string.Empty, plugin.Client.SaveMail(mail));
                Assert.Equal(before, File.ReadAllText(mail.ID));
                Assert.Empty(Directory.GetFiles(plugin.Store + "trash/"));
                Assert.Empty(plugin.Buffer.BufferedMails);
                // The log was cleared when this Plugin was built, so the six lines counted are the
                // refusals written during this test.
                Assert.Equal(6, Plugin.Count("TSLFC -> Lizenzfehler = Keine gültige Lizenz: der Lizenzserver localhost, Port 6666"));
            }
        }

        [Fact]
        public void NewMailInNotifiedFolderIsReadAndHandedOn()
        {
            using (var plugin = new Plugin("settings-transfer.xml"))
            {
                // The constructor already waited for the start-up licence error, so the count is
                // taken first and exactly one more is expected for the dropped mail.
                var errors = Plugin.Count("TSLFC -> Lizenzfehler");
                // Drop writes a .tmp file and renames it, so the message appears complete under
                // its final name.
                plugin.Drop("in/projects/000020.001", "Type: EMail\nSubject: Neue Anfrage\nFrom: info@mueller-gmbh.example\nTo: me@example.com\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                Assert.True(Plugin.WaitFor("TSLFC -> Nachricht = Neue Anfrage"));
                Assert.True(Plugin.WaitFor("TSLFC -> Nachricht wird an cobra übergeben"));
                Assert.True(SpinUntil(() => Plugin.Count("TSLFC -> Lizenzfehler") == errors + 1));
            }
        }

        [Fact]
        public void MarkedOrFailedNewMailIsSkipped()
        {
            using (var plugin = new Plugin("settings-transfer.xml"))
            {
                // One mail with SymNumber 14, one with Status 2080, one with ErrorNo 3: all three
                // must be logged as ignored while the preparation line appears once.
                plugin.Drop("in/000021.001", "Type: EMail\nSubject: Schon übertragen\nSymNumber: 14\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                plugin.Drop("in/000022.001", "Type: EMail\nSubject: Fehler\nStatus: 2080\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                plugin.Drop("in/000023.001", "Type: EMail\nSubject: Fehlernummer\nErrorNo: 3\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
                Assert.True(SpinUntil(() => Plugin.Count("Nachricht ignoriert (falscher Status oder bereits übertragen)") == 3));
                Assert.Equal(1, Plugin.Count("TSLFC -> Bereite Übernahme vor"));
            }
        }

        [Fact]
        public void WaitingMailsAreTransferredOnStart()
        {
            using (var plugin = new Plugin("settings-transfer.xml"))
            {
                Assert.Contains("TSLFC -> Übernehme wartende Nachrichten", Plugin.Log);
                Assert.Contains("TSLFC -> Übernehme neue Nachrichten aus dem Archiv in", Plugin.Log);
                // By the time the constructor returns, four new messages are expected to have been
                // counted in the in archive.
                Assert.Contains("TSLFC -> Anzahl neuer Nachrichten = 4", Plugin.Log);
                Assert.Contains("TSLFC -> Nachricht = Offer for project Lindenhof", Plugin.Log);
            }
        }

        [Fact]
        public void DatabaseOpenedMakesTheHostCheckTheClient()
        {
            using (var plugin = new Plugin())
            {
                // Sends the host's database-opened message through the command handler with a null
                // argument.
                plugin.Commands.OnCommand("$sys_modmsg_databaseopened", null);
                Assert.Contains("Mail-Client PelmeVo.MailClient verfügbar = True", Plugin.Log);
                Assert.Contains("TSLFC -> Schnittstelle ist bereit initialisiert.", Plugin.Log);
            }
        }

        [Fact]
        public void SupportsAccountsAndBuffer()
        {
            using (var plugin = new Plugin())
            {
                Assert.True(plugin.Client.Supports(Supported.GetMailByID));
                Assert.False(plugin.Client.Supports(Supported.UserProfiles));
                Assert.False(plugin.Client.Supports(Supported.WebDavUserProfile));
                Assert.Empty(plugin.Client.Accounts.GetAccounts());
            }
        }

        [Fact]
        public void DisposeRemovesNotifications()
        {
            // No using here: Client.Dispose is called first and checked, and plugin.Dispose at the
            // end disposes the client again and deletes the store copy.
            var plugin = new Plugin("settings-transfer.xml");
            // Reflection reads the client's private _zalvedorController and its _notification, so
            // a counter can be hooked onto NewMail before the client is disposed.
            var controller = typeof(MailClient).GetField("_zalvedorController", Flags).GetValue(plugin.Client);
            var notification = (DavidNotification)typeof(TobitController).GetField("_notification", Flags).GetValue(controller);
            var calls = 0;
            notification.NewMail += (ref DvApi32.Archive a, ref DvApi32.IArchiveNotifyItems i) => calls++;
            plugin.Client.Dispose();
            // Disposing logs two notifications and sets the static Misc.Configuration to null.
            Assert.Contains("TSLFC -> Anzahl Notifications = 2", Plugin.Log);
            Assert.Null(Misc.Configuration);
            var before = Plugin.Count("TSLFC -> Übernehme neue Nachrichten");
            // A mail dropped after disposal must start no transfer and raise no NewMail within 1.5
            // seconds.
            plugin.Drop("in/000030.001", "Type: EMail\nSubject: Nach dem Ende\nStatusTime: 2024-03-06 10:00:00\nSendTime: 2024-03-06 10:00:00");
            Thread.Sleep(1500);
            Assert.Equal(before, Plugin.Count("TSLFC -> Übernehme neue Nachrichten"));
            Assert.Equal(0, calls);
            plugin.Dispose();
        }

        private const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

        /// <summary>
        /// Waits up to 15 seconds and returns false on timeout, so a missing log line fails the
        /// Assert instead of hanging the run.
        /// </summary>
        internal static bool SpinUntil(Func<bool> condition) => SpinWait.SpinUntil(condition, 15000);
    }
}
