/*
 * Drives the settings panel the way its host would: the plugin's client builds the panel, Show
 * puts it in a visible form, controls are found by name and changed, and GetConfigFromControl
 * returns XML that Configuration.Deserialization reads back. Each test starts from a Plugin built
 * with a sample settings file, the default one or none. The static MessageBoxes counter shows
 * whether dialogs were raised, and Log shows which notifications were set. Dialogs that block a
 * button click are answered by a WinForms timer polling Application.OpenForms on the UI thread.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cobra.Common.MailManager.Interfaces;
using PelmeVo.Classes;
using Xunit;

namespace Tests
{
    /// <summary>The settings panel as cobra shows it: CreateConfigControl in a window, read back by GetConfigFromControl.</summary>
    public class SettingsPanelTests
    {
        /// <summary>
        /// Controls.Find searches child controls recursively. Single throws when no control, or
        /// more than one, carries the name, and the cast throws when the control has another type.
        /// </summary>
        private static T Find<T>(Control panel, string name) where T : Control => (T)panel.Controls.Find(name, true).Single();

        /// <summary>
        /// The form takes the panel's size, and DoEvents handles the messages queued by Show before
        /// the caller reads or changes any control.
        /// </summary>
        private static Form Show(Control panel)
        {
            var form = new Form { ClientSize = panel.Size };
            form.Controls.Add(panel);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void PanelOpensWithTheSettingsFilledIn()
        {
            using (var plugin = new Plugin("settings-transfer.xml"))
            {
                // UserSettings with an empty second argument; the values asserted below come from
                // settings-transfer.xml.
                var panel = plugin.Client.CreateConfigControl(Config.UserSettings, string.Empty);
                using (Show(panel))
                {
                    Assert.Equal(4, Find<TabControl>(panel, "ConfigTabs").TabPages.Count);
                    Assert.Equal("localhost", Find<TextBox>(panel, "LicAddress").Text);
                    Assert.Equal("6666", Find<TextBox>(panel, "LicPort").Text);
                    Assert.Equal("Erledigt", Find<ComboBox>(panel, "ZalvedorMarkerChose").Text);
                    Assert.Equal("Rücksprache erforderlich", Find<ComboBox>(panel, "ZalvedorNotMarkerChose").Text);
                    Assert.True(Find<CheckBox>(panel, "TransferAutoInbox").Checked);
                    Assert.True(Find<CheckBox>(panel, "TransferAutoInboxSubfolder").Checked);
                    Assert.NotNull(Find<PictureBox>(panel, "LicServerConnected").Image);
                    var list = Find<ListBox>(panel, "ListTransferFolders");
                    // The list holds AutoTransferConfiguration items, and their order is checked
                    // as well as their paths.
                    Assert.Equal(new[] { "Eingang", "E-Mail versand" }, list.Items.Cast<AutoTransferConfiguration>().Select(c => c.ZalvedorArchivePath).ToArray());
                    // Only top-level node texts are compared, so subfolders such as in/projects/
                    // do not appear here.
                    Assert.Equal(new[] { "drafts", "in", "out", "trash" }, Find<TreeView>(panel, "TransferAutoFolders").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                }
            }
        }

        [Fact]
        public void PanelSettingsAreSavedAndApplied()
        {
            using (var plugin = new Plugin())
            {
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    Find<CheckBox>(panel, "TransferAutoOutbox").Checked = true;
                    var markers = Find<TreeView>(panel, "ZalvedorMarkerType");
                    // Nodes are looked up by key, first the group and then the marker inside it.
                    // The saved ZalvedorMarker is expected to be 29 after this choice, while the
                    // not-marker stays at 49.
                    markers.SelectedNode = markers.Nodes["Gruppe 2"].Nodes["Vertraulich"];
                    Find<TabControl>(panel, "ConfigTabs").SelectedTab = Find<TabPage>(panel, "TransferConfigTab");
                    var list = Find<ListBox>(panel, "ListTransferFolders");
                    // FindIndex returns -1 when no item has the path "Ausgang", which would leave
                    // the list with no selection.
                    list.SelectedIndex = list.Items.Cast<AutoTransferConfiguration>().ToList().FindIndex(c => c.ZalvedorArchivePath == "Ausgang");
                    Find<CheckBox>(panel, "AskBeforeTransfer").Checked = true;
                    Find<ComboBox>(panel, "TransferAddressType").SelectedIndex = 1;
                    // Saving writes AskBeforeTransfer and the address type into the selected
                    // "Ausgang" entry. Index 1 is expected to come back as AllAskForEmail.
                    Find<Button>(panel, "TransferSave").PerformClick();
                    Find<CheckBox>(panel, "TransferAutoMoreFolders").Checked = true;
                    // The multi-select tree adds nodes through SelectedNodes. Its node keys are
                    // full paths that start with plugin.Store, so in/projects/ is found as a child
                    // of the in/ node.
                    var folders = (CodersLab.Windows.Controls.TreeView)Find<TreeView>(panel, "TransferAutoFolders");
                    folders.SelectedNodes.Add(folders.Nodes[plugin.Store + "in/"].Nodes[plugin.Store + "in/projects/"]);

                    // Reading the config back also applies it: the static Misc.Configuration and
                    // the log entry for the "Ausgang" notification are checked below.
                    var saved = Configuration.Deserialization(plugin.Client.GetConfigFromControl(panel));
                    Assert.Equal(29, saved.ZalvedorMarker);
                    Assert.Equal(49, saved.ZalvedorNotMarker);
                    Assert.True(saved.AutoTransferOutbox);
                    Assert.True(saved.AutoTransferConfigurations["Ausgang"].AskBeforeTransfer);
                    Assert.Equal(CobraAddressCheckType.AllAskForEmail, saved.AutoTransferConfigurations["Ausgang"].CreateCobraContactType);
                    Assert.Equal(new[] { plugin.Store + "in/projects/" }, saved.ArchivePathsForAutoTransfer);
                    // Both key sets are sorted before comparing, so the order in which the
                    // dictionary returns its keys does not matter. The chosen subfolder adds a
                    // third key beside the two paths.
                    Assert.Equal(saved.AutoTransferConfigurations.Keys.OrderBy(k => k), new[] { "Ausgang", "E-Mail versand", plugin.Store + "in/projects/" }.OrderBy(k => k));
                    Assert.True(Misc.Configuration.AutoTransferOutbox);
                    Assert.Contains("TSLFC -> Setze Notification für Ausgang", Plugin.Log);
                }
            }
        }

        [Fact]
        public void PanelOpensBeforeAnySettings()
        {
            using (var plugin = new Plugin(settings: null))
            {
                var boxes = Plugin.MessageBoxes;
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    // The counter is unchanged, so opening the panel without settings raised no
                    // message box, and the default list still offers "E-Mail versand".
                    Assert.Equal(boxes, Plugin.MessageBoxes);
                    Assert.Contains(Find<ListBox>(panel, "ListTransferFolders").Items.Cast<AutoTransferConfiguration>(), c => c.ZalvedorArchivePath == "E-Mail versand");
                }
            }
        }

        [Fact]
        public void PanelOpensOutboxTransferWithoutFolderOptions()
        {
            using (var plugin = new Plugin())
            {
                // The sample settings are changed as text: the outbox transfer is switched on.
                var xml = File.ReadAllText(Path.Combine(Plugin.Samples, "settings.xml")).Replace("<AutoTransferOutbox>false", "<AutoTransferOutbox>true");
                // Singleline lets .* span line breaks, and the greedy match runs to the last
                // closing tag, so the whole collection becomes a nil element.
                plugin.Client.ActiveConfig = Regex.Replace(xml, "<AutoTransferConfigurations .*</AutoTransferConfigurations>", "<AutoTransferConfigurations i:nil=\"true\" />", RegexOptions.Singleline);
                // The panel is opened only after the log shows the licence error that follows the
                // new config, so that error's message box is counted before the baseline is taken.
                Assert.True(Plugin.WaitFor("TSLFC -> Lizenzfehler"));
                var boxes = Plugin.MessageBoxes;
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    Assert.Equal(boxes, Plugin.MessageBoxes);
                    Assert.Equal("Erledigt", Find<ComboBox>(panel, "ZalvedorMarkerChose").Text);
                    // Even with the collection set to nil, the list is expected to contain an
                    // "Ausgang" entry, and opening raised no box.
                    Assert.Contains(Find<ListBox>(panel, "ListTransferFolders").Items.Cast<AutoTransferConfiguration>(), c => c.ZalvedorArchivePath == "Ausgang");
                }
            }
        }

        [Fact]
        public void SavedFolderOptionsSurviveAnotherFolderChoice()
        {
            using (var plugin = new Plugin())
            {
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    Find<CheckBox>(panel, "TransferAutoMoreFolders").Checked = true;
                    Find<TabControl>(panel, "ConfigTabs").SelectedTab = Find<TabPage>(panel, "TransferConfigTab");
                    var folders = (CodersLab.Windows.Controls.TreeView)Find<TreeView>(panel, "TransferAutoFolders");
                    var list = Find<ListBox>(panel, "ListTransferFolders");
                    // Trace: the first pass selects the entry whose ID is "", which is expected to
                    // be "E-Mail versand", saves it with AskBeforeTransfer and then adds the in/
                    // folder. The second pass selects the new in/ entry, saves it and adds out/.
                    // Both saved flags must outlast the later folder choices.
                    var saving = "";
                    foreach (var folder in new[] { "in/", "out/" })
                    {
                        list.SelectedIndex = list.Items.Cast<AutoTransferConfiguration>().ToList().FindIndex(c => c.ZalvedorArchiveID == saving);
                        Find<CheckBox>(panel, "AskBeforeTransfer").Checked = true;
                        Find<Button>(panel, "TransferSave").PerformClick();
                        // The assignment inside the indexer also records which folder the next
                        // pass must select and save.
                        folders.SelectedNodes.Add(folders.Nodes[saving = plugin.Store + folder]);
                    }

                    var saved = Configuration.Deserialization(plugin.Client.GetConfigFromControl(panel));
                    Assert.True(saved.AutoTransferConfigurations["E-Mail versand"].AskBeforeTransfer);
                    Assert.True(saved.AutoTransferConfigurations[plugin.Store + "in/"].AskBeforeTransfer);
                }
            }
        }

        [Fact]
        public void InvalidPortIsRefusedAndReplaced()
        {
            using (var plugin = new Plugin())
            {
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    Find<TextBox>(panel, "LicAddress").Text = "lizenz.local";
                    // "66x6" is not a valid port. Reading back is expected to raise a box, write
                    // 6666 both to the result and to the text box, and still apply the new
                    // address.
                    Find<TextBox>(panel, "LicPort").Text = "66x6";
                    var boxes = Plugin.MessageBoxes;
                    var saved = Configuration.Deserialization(plugin.Client.GetConfigFromControl(panel));
                    Assert.Equal(6666, saved.LicServerPort);
                    Assert.Equal("6666", Find<TextBox>(panel, "LicPort").Text);
                    Assert.True(Plugin.MessageBoxes > boxes);
                    Assert.Equal("lizenz.local", Misc.Configuration.LicServerAddress);
                }
            }
        }

        [Fact]
        public void CobraAddressesAreTransferredIntoTheChosenArchive()
        {
            using (var plugin = new Plugin())
            {
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    // The WinForms timer ticks on the UI thread, so it can reach the chooser
                    // window while the click below has not yet returned.
                    var timer = new Timer { Interval = 300 };
                    timer.Tick += (s, e) =>
                    {
                        var chooser = Application.OpenForms.OfType<ChoseAddressArchives>().FirstOrDefault();
                        // Ticks before the chooser exists do nothing. Stopping first makes the
                        // selection and OK happen once.
                        if (chooser == null) return;
                        timer.Stop();
                        var tree = (CodersLab.Windows.Controls.TreeView)Find<TreeView>(chooser, "TransferAddressFolders");
                        tree.SelectedNodes.Add(tree.Nodes[plugin.Store + "drafts/"]);
                        Find<Button>(chooser, "OK").PerformClick();
                    };
                    timer.Start();
                    Find<Button>(panel, "TransferAddresses").PerformClick();

                    // Files are read after the click returns. Four .001 entries are expected, one
                    // holding both the e-mail address and the name-company label.
                    var entries = Directory.GetFiles(plugin.Store + "drafts/", "*.001").Select(File.ReadAllText).ToList();
                    Assert.Equal(4, entries.Count);
                    Assert.Contains(entries, e => e.Contains("anna.berger@example.com") && e.Contains("Anna Berger - Berger Consulting"));
                    Assert.Contains(entries, e => e.Contains("Jonas Weber"));
                }
            }
        }

        [Fact]
        public void DecliningTheTransferIntoANonEmptyArchiveTransfersNothing()
        {
            using (var plugin = new Plugin())
            {
                var panel = plugin.Client.CreateConfigControl(Config.SystemSettings, string.Empty);
                using (Show(panel))
                {
                    var before = Directory.GetFiles(plugin.Store + "in/", "*.001").Length;
                    // Set to false for this test only; the finally below sets it back to true even
                    // when the click throws.
                    Plugin.AnswerBoxes = false;
                    var timer = new Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        // Only a visible chooser is taken. After OK hides it, later ticks fall
                        // through to looking for the message box.
                        var chooser = Application.OpenForms.OfType<ChoseAddressArchives>().FirstOrDefault(f => f.Visible);
                        if (chooser != null)
                        {
                            var tree = (CodersLab.Windows.Controls.TreeView)Find<TreeView>(chooser, "TransferAddressFolders");
                            tree.SelectedNodes.Add(tree.Nodes[plugin.Store + "in/"]);
                            Find<Button>(chooser, "OK").PerformClick();
                            return;
                        }
                        // The box is found by its type name and a visible button whose text is
                        // "No". The timer stops only once that button exists.
                        var no = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible)
                            .SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == "No");
                        if (no == null) return;
                        timer.Stop();
                        no.PerformClick();
                    };
                    timer.Start();
                    try { Find<Button>(panel, "TransferAddresses").PerformClick(); }
                    finally { Plugin.AnswerBoxes = true; }

                    // After answering No, the in/ archive holds exactly as many .001 files as
                    // before the click.
                    Assert.Equal(before, Directory.GetFiles(plugin.Store + "in/", "*.001").Length);
                }
            }
        }
    }
}
