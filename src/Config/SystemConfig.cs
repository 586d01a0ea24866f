/*
 * Holds the settings panel for licence server access, the two message markers, automatic transfer
 * folders and per-folder transfer options. The constructor only stores the shared Configuration,
 * MailFolders and TobitController, and SystemConfig_Load later copies the configuration into the
 * controls, builds the folder tree and seeds ListTransferFolders with AutoTransferConfiguration
 * items. The checkbox and tree-selection handlers keep that list in step with what is checked, and
 * TransferSave writes the option controls into the selected list item. getConfiguration writes
 * everything back into configuration, rebuilding its folder list and transfer dictionary from the
 * tree selection and the list, and returns the serialized result. Each edit of address or port
 * starts a background thread that probes the licence server and swaps the status image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using PelmeVo.Classes;
using static PelmeVo.Classes.Misc;
using System.ComponentModel;
using CodersLab.Windows.Controls;
using IDNET.CLASSES.LICENSESERVER;

namespace PelmeVo.Config
{
	public class SystemConfig : UserControl
	{
		/// <summary>
		/// The Configuration this panel edits. getConfiguration writes into it, and it is replaced
		/// by a new instance when it is null at load or save time or when loading fails. Because
		/// only the reference is stored, replacing this field does not change the caller's
		/// variable, even though the constructor takes it by ref.
		/// </summary>
		private Configuration configuration;
		private readonly MailFolders mailFolders;
		/// <summary>
		/// The most recently started probe thread. StartLicServerConnectionCheck replaces it on
		/// every change to the address or port text.
		/// </summary>
		private Thread licServerThread;
		private readonly TobitController zalvedorController;
		private IContainer components;
		private TabControl ConfigTabs;
		private TabPage GeneralTab;
		private Label label2;
		private TextBox LicPort;
		private TextBox LicAddress;
		private Label label1;
		private TabPage TransferInOutTab;
		private CheckBox TransferAutoOutbox;
		private CheckBox TransferAutoInbox;
		private CheckBox TransferAutoOutboxSubfolder;
		private CheckBox TransferAutoInboxSubfolder;
		private GroupBox TransferOutboxGroup;
		private GroupBox TransferInboxGroup;
		private PictureBox LicServerConnected;
		private TabPage TransferConfigTab;
		private ListBox ListTransferFolders;
		private ComboBox TransferContactType;
		private Label label3;
		private ExtensiveCombo.TreeView4Combo ZalvedorMarkerType;
		private ExtensiveCombo.TreeView4Combo ZalvedorNotMarkerType;
		private ExtensiveCombo.EXTCombo ZalvedorMarkerChose;
		private Label label4;
		private Label label5;
		private CheckBox TransferUseCC;
		private CheckBox TransferUseBCC;
		private ComboBox TransferAddressType;
		private Button TransferSave;
		private CheckBox TransferOnlyOnAllAdresses;
		private TabPage TransferMoreTab;
		private CodersLab.Windows.Controls.TreeView TransferAutoFolders;
		private CheckBox TransferAutoMoreFolders;
		private Button TransferAddresses;
		private CheckBox ShowPreview;
		private CheckBox AskBeforeTransfer;
		private CheckBox NewMailWithSubject;
		private Label label6;
		private ExtensiveCombo.EXTCombo ZalvedorNotMarkerChose;
		/// <summary>
		/// Maps a mail folder ID to its node in TransferAutoFolders. Dictionary.Add throws on a
		/// repeated key, so every loop that fills it checks ContainsKey first and skips folders it
		/// has already seen.
		/// </summary>
		private readonly Dictionary<string, TreeNode> readArchives = new Dictionary<string, TreeNode>();

		/// <summary>
		/// Only stores the collaborators. No control is filled here; that happens in
		/// SystemConfig_Load once the control is shown.
		/// </summary>
		public SystemConfig(ref Configuration config, MailFolders mailFolders, TobitController zalvedorController)
		{
			InitializeComponent();
			Logger.Debug("TSLFC => new SystemConfig");
			this.zalvedorController = zalvedorController;
			this.mailFolders = mailFolders;
			configuration = config;
		}

		/// <summary>
		/// Leaves every control field null because InitializeComponent is not called, and leaves
		/// configuration, mailFolders and zalvedorController null as well.
		/// </summary>
		public SystemConfig()
		{
		}

		/// <summary>
		/// Runs on the finalizer thread and only writes a debug log line.
		/// </summary>
		~SystemConfig()
		{
			Logger.Debug("TSLFC => Destroy SystemConfig");
		}

		/// <summary>
		/// Expands the node and then each ancestor up to the root, where Parent is null. A
		/// preselected folder deep in the tree is therefore visible when the tab opens.
		/// </summary>
		private static void expand(TreeNode node)
		{
			if (node != null)
			{
				node.Expand();
				expand(node.Parent);
			}
		}

		/// <summary>
		/// Walks the folder hierarchy depth first and adds one node per child folder under
		/// parentNode. The node key (Name) is the folder ID and its text is the folder name. Node
		/// names are what ArchivePathsForAutoTransfer holds and what getConfiguration writes back,
		/// so a folder is preselected when its ID is in that list.
		/// </summary>
		private void readMailFolders(MailFolder parentMailFolder, TreeNode parentNode)
		{
			foreach (MailFolder mailFolder in parentMailFolder.Folders)
			{
				// A folder ID that is already in the tree is skipped together with its whole
				// subtree, because the recursion below is never reached for it.
				if (readArchives.ContainsKey(mailFolder.ID))
				{
					continue;
				}

				var node = parentNode.Nodes.Add(mailFolder.ID, mailFolder.Name);
				readArchives.Add(mailFolder.ID, node);
				if (configuration != null && configuration.ArchivePathsForAutoTransfer.Contains(node.Name))
				{
					TransferAutoFolders.SelectedNodes.Add(node);
					expand(node);
				}

				// The recursion runs after the node is added, so child folders nest under this
				// node rather than under parentNode.
				readMailFolders(mailFolder, node);
			}
		}

		/// <summary>
		/// Unchecking clears the selection as well as disabling the tree, so getConfiguration
		/// stores no extra archive paths for a disabled tree.
		/// </summary>
		private void TransferAutoMoreFolders_CheckedChanged(object sender, EventArgs e)
		{
			TransferAutoFolders.Enabled = TransferAutoMoreFolders.Checked;
			if (!TransferAutoMoreFolders.Checked)
			{
				TransferAutoFolders.SelectedNodes.Clear();
			}
		}

		/// <summary>
		/// The subfolder option only makes sense with the outbox itself, so it is disabled and
		/// cleared together with it. This handler also runs during SystemConfig_Load whenever the
		/// loaded value changes the checkbox.
		/// </summary>
		private void TransferAutoOutbox_CheckedChanged(object sender, EventArgs e)
		{
			TransferAutoOutboxSubfolder.Enabled = TransferAutoOutbox.Checked;
			if (!TransferAutoOutbox.Checked)
			{
				TransferAutoOutboxSubfolder.Checked = false;
			}

			// Makes sure an "Ausgang" entry exists with default options, so that the indexer below
			// cannot fail when the item is added to the list.
			if (!configuration.AutoTransferConfigurations.ContainsKey("Ausgang"))
			{
				var conf = new AutoTransferConfiguration
				{
					CheckBCC = false,
					CheckCC = false,
					CobraContactType = CobraContactTyp.Ausgang,
					CreateCobraContactType = CobraAddressCheckType.AllForAllEMails,
					ZalvedorArchiveID = string.Empty,
					ZalvedorArchivePath = "Ausgang",
					TransferOnlyForAllAddresses = false
				};
				configuration.AutoTransferConfigurations.Add("Ausgang", conf);
			}

			// Sind Ausgangsordner gewählt soll es im Link auch angezeigt werden.
			if (TransferAutoOutbox.Checked)
			{
				// List items are matched by ZalvedorArchivePath, because the "Ausgang" entry has an
				// empty archive ID. This prevents a second outbox item when the box is checked
				// again.
				var isInList = false;
				foreach (AutoTransferConfiguration autoConfig in ListTransferFolders.Items)
				{
					if (!autoConfig.ZalvedorArchivePath.Equals("Ausgang"))
					{
						continue;
					}

					isInList = true;
					break;
				}

				if (isInList == false)
				{
					// The list item is rebuilt from the dictionary entry's serialized form rather
					// than being the entry itself. Per-folder edits made through TransferSave
					// therefore reach the dictionary only when getConfiguration rebuilds it from
					// the list.
					ListTransferFolders.Items.Add(AutoTransferConfiguration.Deserialization(
						configuration.AutoTransferConfigurations["Ausgang"].Serialization()));
				}
			}
			else
			{
				// The loop breaks right after Remove, so the enumerator is never advanced over the
				// collection it has just changed.
				foreach (AutoTransferConfiguration autoConfig in ListTransferFolders.Items)
				{
					if (autoConfig.ZalvedorArchivePath.Equals("Ausgang"))
					{
						ListTransferFolders.Items.Remove(autoConfig);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Mirrors TransferAutoOutbox_CheckedChanged for the "Eingang" entry, whose default contact
		/// type is incoming instead of outgoing.
		/// </summary>
		private void TransferAutoInbox_CheckedChanged(object sender, EventArgs e)
		{
			TransferAutoInboxSubfolder.Enabled = TransferAutoInbox.Checked;
			if (!TransferAutoInbox.Checked)
			{
				TransferAutoInboxSubfolder.Checked = false;
			}

			if (!configuration.AutoTransferConfigurations.ContainsKey("Eingang"))
			{
				var conf = new AutoTransferConfiguration
				{
					CheckBCC = false,
					CheckCC = false,
					CobraContactType = CobraContactTyp.Eingang,
					CreateCobraContactType = CobraAddressCheckType.AllForAllEMails,
					ZalvedorArchiveID = string.Empty,
					ZalvedorArchivePath = "Eingang",
					TransferOnlyForAllAddresses = false
				};
				configuration.AutoTransferConfigurations.Add("Eingang", conf);
			}

			// Sind Eingangsordner gewählt soll es im Link auch angezeigt werden.
			if (TransferAutoInbox.Checked)
			{
				var isInList = false;
				foreach (AutoTransferConfiguration autoConfig in ListTransferFolders.Items)
				{
					if (!autoConfig.ZalvedorArchivePath.Equals("Eingang"))
					{
						continue;
					}
					isInList = true;
					break;
				}

				if (isInList == false)
				{
					ListTransferFolders.Items.Add(
						AutoTransferConfiguration.Deserialization(
							configuration.AutoTransferConfigurations["Eingang"].Serialization()));
				}
			}
			else
			{
				foreach (AutoTransferConfiguration autoConfig in ListTransferFolders.Items)
				{
					if (!autoConfig.ZalvedorArchivePath.Equals("Eingang"))
					{
						continue;
					}
					ListTransferFolders.Items.Remove(autoConfig);
					break;
				}
			}
		}

		/// <summary>
		/// Turns the Name of a marker group node and the Name of its item node into a marker
		/// number, which is the inverse of GetGroupFromZalvedorMarker. The same item text maps to
		/// different numbers in different groups: "Wiedervorlage" gives 16 under "Gruppe 1" and 8
		/// under "Gruppe 4". Any group or item not listed gives 16, which GetGroupFromZalvedorMarker
		/// maps back to "Gruppe 1"/"Wiedervorlage". The strings must match the node names from
		/// CreateMarkerNodes exactly.
		/// </summary>
		private static int GetZalvedorMarker(string group, string item)
		{
			switch (group)
			{
				case "Gruppe 1":
					switch (item)
					{
						case "Erledigt":
							return 14;
						case "Weitergeleitet":
							return 17;
						case "Wiedervorlage":
							return 16;
						case "In Bearbeitung":
							return 15;
						case "Nachricht wird bereits bearbeitet":
							return 4;
						case "Rücksprache erforderlich":
							return 49;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 2":
					switch (item)
					{
						case "Wichtige Nachricht":
							return 1;
						case "Zur Erinnerung":
							return 30;
						case "Zurückgestellt":
							return 10;
						case "Allgemeine Information":
							return 12;
						case "Interne Information":
							return 31;
						case "Vertraulich":
							return 29;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 3":
					switch (item)
					{
						case "Wichtiger Termin":
							return 2;
						case "Anrufer meldet sich nicht":
							return 33;
						case "Termin":
							return 11;
						case "Rückruf nach Absprache":
							return 13;
						case "Besprechung":
							return 34;
						case "Vorgang unklar":
							return 32;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 4":
					switch (item)
					{
						case "Weitergeleitet an Sachbearbeiter":
							return 9;
						case "Privater Termin":
							return 36;
						case "Wiedervorlage":
							return 8;
						case "Dienstlich":
							return 35;
						case "Privat":
							return 38;
						case "Persönlich":
							return 37;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 5":
					switch (item)
					{
						case "Urlaub":
							return 42;
						case "Krank":
							return 40;
						case "Geburtstag":
							return 43;
						case "Jubiläum":
							return 39;
						case "Feiertag":
							return 41;
						case "Rueckruf erforderlich":
							return 3;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 6":
					switch (item)
					{
						case "Bestellung":
							return 6;
						case "Auftrag":
							return 18;
						case "Unwichtig":
							return 20;
						case "Rechnung":
							return 7;
						case "International":
							return 21;
						case "Anregung":
							return 19;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 7":
					switch (item)
					{
						case "Hinweis":
							return 25;
						case "Anfrage":
							return 23;
						case "Prüfen":
							return 27;
						case "Ablage":
							return 22;
						case "Belegt":
							return 24;
						case "Veranstaltung":
							return 28;
						default:
							return 16; //Wichtiger Termin
					}
				case "Gruppe 8":
					switch (item)
					{
						case "Ferien":
							return 44;
						case "Absender ist unbekannt":
							return 5;
						case "Lustig":
							return 26;
						case "Sport":
							return 45;
						case "Verschiedenes":
							return 46;
						case "Kritisch":
							return 47;
						case "Allgemeines":
							return 48;
						default:
							return 16; //Wichtiger Termin
					}
				default:
					return 16; //Wichtiger Termin
			}
		}

		/// <summary>
		/// Übernimmt die Einstellungen in die Konfiguration und gibt sie serialisiert zurück.
		/// </summary>
		/// <returns>Die serialisierte Konfiguration.</returns>
		public string getConfiguration()
		{
			// Copies the control values into configuration and returns its serialized form. Only
			// control state is read, so per-folder option changes count only if TransferSave was
			// clicked before this call.
			if (configuration == null)
			{
				configuration = new Configuration();
			}

			configuration.LicServerAddress = LicAddress.Text;
			var port = 0;
			// A port that does not parse, such as "abc" or an empty box, is replaced by 6666 in
			// both the configuration and the text box after a message. Setting LicPort.Text raises
			// TextChanged and starts another server probe.
			if (int.TryParse(LicPort.Text, out port))
			{
				configuration.LicServerPort = port;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show(
					"Es wurde ein ungültiger Port eingegeben. Bitte geben Sie einen gültigen Port an.");
				configuration.LicServerPort = 6666;
				LicPort.Text = "6666";
			}

			// Only an item node counts as a choice, because it has a group node as its Parent.
			// With no selection, or with a group node selected, the pair defaults to "Gruppe
			// 1"/"Wiedervorlage", which gives marker 16.
			var group = ZalvedorMarkerType.SelectedNode != null && ZalvedorMarkerType.SelectedNode.Parent != null
				? ZalvedorMarkerType.SelectedNode.Parent.Name
				: "Gruppe 1";
			var item = ZalvedorMarkerType.SelectedNode != null && ZalvedorMarkerType.SelectedNode.Parent != null
				? ZalvedorMarkerType.SelectedNode.Name
				: "Wiedervorlage";
			configuration.ZalvedorMarker = GetZalvedorMarker(group, item);

			group = ZalvedorNotMarkerType.SelectedNode != null && ZalvedorNotMarkerType.SelectedNode.Parent != null
				? ZalvedorNotMarkerType.SelectedNode.Parent.Name
				: "Gruppe 1";
			item = ZalvedorNotMarkerType.SelectedNode != null && ZalvedorNotMarkerType.SelectedNode.Parent != null
				? ZalvedorNotMarkerType.SelectedNode.Name
				: "Wiedervorlage";
			configuration.ZalvedorNotMarker = GetZalvedorMarker(group, item);

			configuration.NewMailWithSubject = NewMailWithSubject.Checked;
			configuration.AutoTransferInbox = TransferAutoInbox.Checked;
			configuration.AutoTransferInboxSubfolders = TransferAutoInboxSubfolder.Checked;
			configuration.AutoTransferOutbox = TransferAutoOutbox.Checked;
			configuration.AutoTransferOutboxSubfolders = TransferAutoOutboxSubfolder.Checked;
			configuration.AutoTransferMoreFolders = TransferAutoMoreFolders.Checked;
			if (configuration.ArchivePathsForAutoTransfer == null)
			{
				configuration.ArchivePathsForAutoTransfer = new List<string>();
			}

			if (configuration.AutoTransferConfigurations == null)
			{
				configuration.AutoTransferConfigurations = new Dictionary<string, AutoTransferConfiguration>();
			}

			// The path list is rebuilt from scratch on every call, so deselected folders
			// disappear. It stays empty whenever the extra-folders option is off, even if nodes
			// are still selected.
			configuration.ArchivePathsForAutoTransfer.Clear();
			if (configuration.AutoTransferMoreFolders && TransferAutoFolders.SelectedNodes.Count > 0)
			{
				foreach (TreeNode node in TransferAutoFolders.SelectedNodes)
				{
					configuration.ArchivePathsForAutoTransfer.Add(node.Name);
				}
			}

			// The dictionary is rebuilt from the list items alone. The archive ID is used as the
			// key when set, otherwise the path: "Eingang", "Ausgang" and "E-Mail versand" are
			// keyed by path because their IDs are empty. Entries not in the list, such as
			// "Ausgang" while the outbox box is unchecked, are dropped, and Dictionary.Add throws
			// if two items produce the same key.
			configuration.AutoTransferConfigurations.Clear();
			foreach (AutoTransferConfiguration autoConfig in ListTransferFolders.Items)
			{
				configuration.AutoTransferConfigurations.Add(
					string.IsNullOrWhiteSpace(autoConfig.ZalvedorArchiveID)
						? autoConfig.ZalvedorArchivePath
						: autoConfig.ZalvedorArchiveID, autoConfig);
			}

			return configuration.Serialization();
		}

		/// <summary>
		/// Runs on the probe thread with the address and port text read on the panel's thread. The
		/// image is set through Invoke when the call comes from that thread, because Windows Forms
		/// controls may only be used on the thread that created them. A port that does not parse
		/// skips the connection attempt and shows the offline image.
		/// </summary>
		private void CheckLicServerConnection(string address, string portText)
		{
			try
			{
				var port = 6666;
				if (int.TryParse(portText, out port) && LicenseCheck.checkConnection(address, port))
				{
					if (LicServerConnected.InvokeRequired)
					{
						LicServerConnected.Invoke(
							(MethodInvoker)(() => LicServerConnected.Image = Properties.Resources.LicOn1));
					}
					else
					{
						LicServerConnected.Image = Properties.Resources.LicOn1;
					}
				}
				else if (LicServerConnected.InvokeRequired)
				{
					LicServerConnected.Invoke((MethodInvoker)(() =>
						LicServerConnected.Image = Properties.Resources.LicOff1)
					);
				}
				else
				{
					LicServerConnected.Image = Properties.Resources.LicOff1;
				}
			}
			catch (Exception ex)
			{
				// A ThreadAbortException comes from StartLicServerConnectionCheck ending an older
				// probe, so it is not logged. The runtime raises it again when the catch block
				// ends.
				if (!(ex is ThreadAbortException))
				{
					Logger.Error("TSLFC -> Fehler beim Überprüfen der Verbindung zum LicenseServer", ex);
				}
			}
		}

		private void LicAddress_TextChanged(object sender, EventArgs e)
		{
			StartLicServerConnectionCheck();
		}

		/// <summary>
		/// Called on every keystroke in either box. A probe that is still running is aborted, so an
		/// older address or port does not overwrite the image after the newer probe.
		/// </summary>
		private void StartLicServerConnectionCheck()
		{
			if (licServerThread != null && licServerThread.ThreadState == System.Threading.ThreadState.Running)
			{
				try
				{
					licServerThread.Abort();
				}
				catch (Exception ex)
				{
					Logger.Error("Fehler beim Beenden des Threads", ex);
				}
			}

			var address = LicAddress.Text;
			var portText = LicPort.Text;
			var threadStart = new ThreadStart(() => CheckLicServerConnection(address, portText));
			licServerThread = new Thread(threadStart);
			licServerThread.Start();
		}

		private void LicPort_TextChanged(object sender, EventArgs e)
		{
			StartLicServerConnectionCheck();
		}

		/// <summary>
		/// Looks up the selected page and refills the contact type combo only when that page's
		/// Name is "TransferConfigTab".
		/// </summary>
		private void ConfigTabs_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ConfigTabs.SelectedIndex >= 0)
			{
				if (ConfigTabs.TabPages[ConfigTabs.SelectedIndex].Name.Equals("TransferConfigTab"))
				{
					FillTransferConfigTab();
				}
			}
		}

		/// <summary>
		/// Sets the contact type combo from the selected list item, with index 0 meaning outgoing
		/// and 1 incoming. Setting SelectedIndex raises TransferContactType_SelectedIndexChanged,
		/// which shows or hides the CC/BCC boxes.
		/// </summary>
		private void FillTransferConfigTab()
		{
			if (ListTransferFolders.SelectedIndex >= 0)
			{
				var linkConf = (AutoTransferConfiguration)ListTransferFolders.SelectedItem;

				switch (linkConf.CobraContactType)
				{
					case CobraContactTyp.Eingang:
						TransferContactType.SelectedIndex = 1;
						break;
					case CobraContactTyp.Ausgang:
						TransferContactType.SelectedIndex = 0;
						break;
					default:
						// Any other contact type is rewritten on the list item itself to incoming,
						// so the item and the combo agree.
						linkConf.CobraContactType = CobraContactTyp.Eingang;
						TransferContactType.SelectedIndex = 1;
						break;
				}
			}
			else
			{
				// With no selection the combo falls back to the outgoing entry.
				TransferContactType.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Rebuilds ListTransferFolders whenever the tree selection changes. Existing items are
		/// taken over as they are, so options already saved on them survive. The inbox and outbox
		/// items come first, then the "E-Mail versand" entry, then one item per selected folder.
		/// </summary>
		private void TransferAutoFolders_SelectionsChanged(object sender, EventArgs e)
		{
			var listed = ListTransferFolders.Items.Cast<AutoTransferConfiguration>().ToList();
			var listedSent = listed.FirstOrDefault(at => at.ZalvedorArchivePath == "E-Mail versand");
			//Config updaten
			if (TransferAutoMoreFolders.Checked && TransferAutoFolders.SelectedNodes.Count > 0)
			{
				//recht aufwändig! Muss aber sein (Es soll ja beibehalten werden wo Einstellungen gemacht wurden).

				//weitere einstellungen sortieren:
				AutoTransferConfiguration inbox = null;
				AutoTransferConfiguration outbox = null;
				// If the list holds several inbox or outbox items with the same path, the last one
				// found is kept.
				foreach (AutoTransferConfiguration at in ListTransferFolders.Items)
				{
					switch (at.ZalvedorArchivePath)
					{
						case "Eingang":
							inbox = at;
							break;
						case "Ausgang":
							outbox = at;
							break;
					}
				}

				ListTransferFolders.Items.Clear();
				//wenn markiert müssen sie wieder in die Liste
				if (TransferAutoInbox.Checked && inbox != null)
				{
					ListTransferFolders.Items.Add(inbox);
				}

				if (TransferAutoOutbox.Checked && outbox != null)
				{
					ListTransferFolders.Items.Add(outbox);
				}

				if (configuration.AutoTransferConfigurations.ContainsKey("E-Mail versand") &&
					!ListTransferFolders.Items.Contains(configuration.AutoTransferConfigurations["E-Mail versand"]))
				{
					//Markierung in die Liste eintragen:
					ListTransferFolders.Items.Add(listedSent ??
						configuration.AutoTransferConfigurations["E-Mail versand"]);
				}

				//markierte Einträge
				foreach (TreeNode node in TransferAutoFolders.SelectedNodes)
				{
					var listedConfig = listed.FirstOrDefault(at => at.ZalvedorArchiveID == node.Name);
					if (listedConfig != null)
					{
						//ist schon in der Liste; übernehmen
						ListTransferFolders.Items.Add(listedConfig);
						continue;
					}

					AutoTransferConfiguration autoConfig;
					// A folder that is already in the dictionary gets an item built from its
					// stored settings. An empty serialization is treated like a new folder.
					if (configuration.AutoTransferConfigurations.TryGetValue(node.Name, out autoConfig))
					{
						//schon bekannt
						var autoConfigString = autoConfig.Serialization();
						if (string.IsNullOrWhiteSpace(autoConfigString))
						{
							//leere Konfig
							autoConfig = new AutoTransferConfiguration
							{
								ZalvedorArchiveID = node.Name,
								ZalvedorArchivePath = node.FullPath
							};
						}
						else
						{
							autoConfig = AutoTransferConfiguration.Deserialization(autoConfigString);
						}
					}
					else
					{
						//neu!
						autoConfig = new AutoTransferConfiguration
						{
							ZalvedorArchiveID = node.Name,
							ZalvedorArchivePath = node.FullPath
						};
					}

					ListTransferFolders.Items.Add(autoConfig);
				}
			}
			else
			{
				//weitere einstellungen sortieren:
				AutoTransferConfiguration inbox = null;
				AutoTransferConfiguration outbox = null;
				foreach (AutoTransferConfiguration at in ListTransferFolders.Items)
				{
					switch (at.ZalvedorArchivePath)
					{
						case "Eingang":
							inbox = at;
							break;
						case "Ausgang":
							outbox = at;
							break;
					}
				}

				// Without extra folders, the list shrinks to the "E-Mail versand" entry plus the
				// inbox and outbox items whose boxes are still checked.
				ListTransferFolders.Items.Clear();
				if (configuration.AutoTransferConfigurations.ContainsKey("E-Mail versand") &&
					!ListTransferFolders.Items.Contains(configuration.AutoTransferConfigurations["E-Mail versand"]))
				{
					ListTransferFolders.Items.Add(listedSent ??
						configuration.AutoTransferConfigurations["E-Mail versand"]);
				}
				//wenn markiert müssen sie wieder in die Liste
				if (TransferAutoInbox.Checked && inbox != null)
				{
					ListTransferFolders.Items.Add(inbox);
				}

				if (TransferAutoOutbox.Checked && outbox != null)
				{
					ListTransferFolders.Items.Add(outbox);
				}
			}

			// Clearing the selection raises ListTransferFolders_SelectedIndexChanged, which
			// disables the per-folder controls. FillTransferConfigTab then resets the contact type
			// combo to outgoing.
			ListTransferFolders.SelectedIndex = -1;
			FillTransferConfigTab();
		}

		/// <summary>
		/// Ermittelt aus der Nummer der Markierung die Markierungsgruppe und die Markierung.
		/// </summary>
		/// <param name="zalvedorMarker">Die entsprechende Nummer der Markierung.</param>
		/// <param name="group">Die entsprechende Gruppe.</param>
		/// <param name="item">Die entsprechende Markierung.</param>
		private static void GetGroupFromZalvedorMarker(int zalvedorMarker, out string group, out string item)
		{
			// Every number from 1 to 49 maps to exactly one group and item. Any other value, such
			// as 0, falls back to "Gruppe 1"/"Wiedervorlage". SystemConfig_Load looks the returned
			// names up with Nodes.Find(...)[0], so they must match the node names from
			// CreateMarkerNodes or the lookup throws.
			switch (zalvedorMarker)
			{
				case 14:
					group = "Gruppe 1";
					item = "Erledigt";
					break;
				case 17:
					group = "Gruppe 1";
					item = "Weitergeleitet";
					break;
				case 16:
					group = "Gruppe 1";
					item = "Wiedervorlage";
					break;
				case 15:
					group = "Gruppe 1";
					item = "In Bearbeitung";
					break;
				case 4:
					group = "Gruppe 1";
					item = "Nachricht wird bereits bearbeitet";
					break;
				case 49:
					group = "Gruppe 1";
					item = "Rücksprache erforderlich";
					break;
				case 30:
					group = "Gruppe 2";
					item = "Zur Erinnerung";
					break;
				case 10:
					group = "Gruppe 2";
					item = "Zurückgestellt";
					break;
				case 12:
					group = "Gruppe 2";
					item = "Allgemeine Information";
					break;
				case 31:
					group = "Gruppe 2";
					item = "Interne Information";
					break;
				case 29:
					group = "Gruppe 2";
					item = "Vertraulich";
					break;
				case 1:
					group = "Gruppe 2";
					item = "Wichtige Nachricht";
					break;
				case 2:
					group = "Gruppe 3";
					item = "Wichtiger Termin";
					break;
				case 33:
					group = "Gruppe 3";
					item = "Anrufer meldet sich nicht";
					break;
				case 11:
					group = "Gruppe 3";
					item = "Termin";
					break;
				case 13:
					group = "Gruppe 3";
					item = "Rückruf nach Absprache";
					break;
				case 34:
					group = "Gruppe 3";
					item = "Besprechung";
					break;
				case 32:
					group = "Gruppe 3";
					item = "Vorgang unklar";
					break;
				case 9:
					group = "Gruppe 4";
					item = "Weitergeleitet an Sachbearbeiter";
					break;
				case 36:
					group = "Gruppe 4";
					item = "Privater Termin";
					break;
				case 8:
					group = "Gruppe 4";
					item = "Wiedervorlage";
					break;
				case 35:
					group = "Gruppe 4";
					item = "Dienstlich";
					break;
				case 38:
					group = "Gruppe 4";
					item = "Privat";
					break;
				case 37:
					group = "Gruppe 4";
					item = "Persönlich";
					break;
				case 42:
					group = "Gruppe 5";
					item = "Urlaub";
					break;
				case 40:
					group = "Gruppe 5";
					item = "Krank";
					break;
				case 43:
					group = "Gruppe 5";
					item = "Geburtstag";
					break;
				case 39:
					group = "Gruppe 5";
					item = "Jubiläum";
					break;
				case 41:
					group = "Gruppe 5";
					item = "Feiertag";
					break;
				case 3:
					group = "Gruppe 5";
					item = "Rueckruf erforderlich";
					break;
				case 6:
					group = "Gruppe 6";
					item = "Bestellung";
					break;
				case 18:
					group = "Gruppe 6";
					item = "Auftrag";
					break;
				case 20:
					group = "Gruppe 6";
					item = "Unwichtig";
					break;
				case 7:
					group = "Gruppe 6";
					item = "Rechnung";
					break;
				case 21:
					group = "Gruppe 6";
					item = "International";
					break;
				case 19:
					group = "Gruppe 6";
					item = "Anregung";
					break;
				case 25:
					group = "Gruppe 7";
					item = "Hinweis";
					break;
				case 23:
					group = "Gruppe 7";
					item = "Anfrage";
					break;
				case 27:
					group = "Gruppe 7";
					item = "Prüfen";
					break;
				case 22:
					group = "Gruppe 7";
					item = "Ablage";
					break;
				case 24:
					group = "Gruppe 7";
					item = "Belegt";
					break;
				case 28:
					group = "Gruppe 7";
					item = "Veranstaltung";
					break;
				case 44:
					group = "Gruppe 8";
					item = "Ferien";
					break;
				case 5:
					group = "Gruppe 8";
					item = "Absender ist unbekannt";
					break;
				case 26:
					group = "Gruppe 8";
					item = "Lustig";
					break;
				case 45:
					group = "Gruppe 8";
					item = "Sport";
					break;
				case 46:
					group = "Gruppe 8";
					item = "Verschiedenes";
					break;
				case 47:
					group = "Gruppe 8";
					item = "Kritisch";
					break;
				case 48:
					group = "Gruppe 8";
					item = "Allgemeines";
					break;
				default:
					group = "Gruppe 1";
					item = "Wiedervorlage";
					break;
			}

			if (string.IsNullOrWhiteSpace(group) || string.IsNullOrWhiteSpace(item))
			{
				group = "Gruppe 1";
				item = "Wiedervorlage";
			}
		}

		private void SystemConfig_Load(object sender, EventArgs e)
		{
            try
            {
                // Attaches the hidden marker trees to their combo boxes before any node is
                // selected in them below.
                ZalvedorMarkerChose.AddControl(ZalvedorMarkerType);
                ZalvedorNotMarkerChose.AddControl(ZalvedorNotMarkerType);

                if (configuration != null)
                {
                    if (configuration.ArchivePathsForAutoTransfer == null)
                    {
                        configuration.ArchivePathsForAutoTransfer = new List<string>();
                    }

                    if (configuration.AutoTransferConfigurations == null)
                    {
                        configuration.AutoTransferConfigurations =
                                new Dictionary<string, AutoTransferConfiguration>();
                    }

                    // Setting these checkboxes and text boxes raises their handlers here. The
                    // inbox and outbox handlers may add list items, and the address and port boxes
                    // start probe threads.
                    NewMailWithSubject.Checked = configuration.NewMailWithSubject;
                    TransferAutoInbox.Checked = configuration.AutoTransferInbox;
                    TransferAutoInboxSubfolder.Checked = configuration.AutoTransferInboxSubfolders;
                    TransferAutoOutbox.Checked = configuration.AutoTransferOutbox;
                    TransferAutoOutboxSubfolder.Checked = configuration.AutoTransferOutboxSubfolders;
                    TransferAutoMoreFolders.Checked = configuration.AutoTransferMoreFolders;
                    LicAddress.Text = configuration.LicServerAddress;
                    LicPort.Text = configuration.LicServerPort.ToString();

                    // Removes whatever the checkbox handlers above just added, so the list is
                    // built once, in a known order, by the blocks further down.
                    ListTransferFolders.Items.Clear();

                    var group = string.Empty;
                    var item = string.Empty;

                    GetGroupFromZalvedorMarker(configuration.ZalvedorMarker, out group, out item);
                    // Searches only one level at a time: the group among the root nodes, then the
                    // item among that group's children. The [0] index throws when a name is
                    // missing, and the catch below handles that.
                    ZalvedorMarkerType.Nodes.Find(group, false)[0].Expand();
                    ZalvedorMarkerType.SelectedNode = ZalvedorMarkerType.Nodes.Find(group, false)[0].Nodes.Find(item, false)[0];

                    GetGroupFromZalvedorMarker(configuration.ZalvedorNotMarker, out group, out item);
                    ZalvedorNotMarkerType.Nodes.Find(group, false)[0].Expand();
                    ZalvedorNotMarkerType.SelectedNode =
                            ZalvedorNotMarkerType.Nodes.Find(group, false)[0].Nodes.Find(item, false)[0];
                    // Called only after both SelectedNode values are set, so each combo works with
                    // the loaded marker rather than an empty tree.
                    ZalvedorMarkerChose.cmbDropDown_Closed(this,
                            new ToolStripDropDownClosedEventArgs(ToolStripDropDownCloseReason.ItemClicked));
                    ZalvedorNotMarkerChose.cmbDropDown_Closed(this,
                            new ToolStripDropDownClosedEventArgs(ToolStripDropDownCloseReason.ItemClicked));
                }

                // Adds the top-level folders as root nodes, records them in readArchives and then
                // reads their subfolders. A root folder listed in ArchivePathsForAutoTransfer is
                // preselected just like a subfolder.
                foreach (MailFolder mailFolder in mailFolders)
                {
                    if (readArchives.ContainsKey(mailFolder.ID))
                    {
                        continue;
                    }

                    var rootNode = TransferAutoFolders.Nodes.Add(mailFolder.ID, mailFolder.Name);
                    if (configuration != null && configuration.ArchivePathsForAutoTransfer.Contains(rootNode.Name))
                    {
                        TransferAutoFolders.SelectedNodes.Add(rootNode);
                        expand(rootNode);
                    }

                    readArchives.Add(mailFolder.ID, rootNode);
                    readMailFolders(mailFolder, rootNode);
                }

                // Set directly because TransferAutoMoreFolders_CheckedChanged runs only when the
                // value changes. A configuration value of false would never raise it.
                TransferAutoFolders.Enabled = TransferAutoMoreFolders.Checked;

                if (configuration == null)
                {
                    configuration = new Configuration();
                }

                //weitere Einstellungen erstellen
                if (configuration.AutoTransferInbox)
                {
                    // The entry created here carries no address check type or all-addresses flag,
                    // unlike the one created by TransferAutoInbox_CheckedChanged.
                    if (!configuration.AutoTransferConfigurations.ContainsKey("Eingang"))
                    {
                        var conf = new AutoTransferConfiguration
                        {
                            CheckBCC = false,
                            CheckCC = false,
                            CobraContactType = CobraContactTyp.Eingang,
                            ZalvedorArchiveID = string.Empty,
                            ZalvedorArchivePath = "Eingang",
                        };
                        configuration.AutoTransferConfigurations.Add("Eingang", conf);
                    }

                    ListTransferFolders.Items.Add(AutoTransferConfiguration.Deserialization(
                            configuration.AutoTransferConfigurations["Eingang"].Serialization()));
                }

                if (configuration.AutoTransferOutbox)
                {
                    if (!configuration.AutoTransferConfigurations.ContainsKey("Ausgang"))
                    {
                        var conf = new AutoTransferConfiguration
                        {
                            CheckBCC = false,
                            CheckCC = false,
                            CobraContactType = CobraContactTyp.Ausgang,
                            ZalvedorArchiveID = string.Empty,
                            ZalvedorArchivePath = "Ausgang",
                        };
                        configuration.AutoTransferConfigurations.Add("Ausgang", conf);
                    }

                    ListTransferFolders.Items.Add(AutoTransferConfiguration.Deserialization(
                            configuration.AutoTransferConfigurations["Ausgang"].Serialization()));
                }

                // The "E-Mail versand" entry is created if missing and always added to the list,
                // whatever the checkboxes say. Its defaults check both CC and BCC and use the
                // outgoing contact type.
                if (!configuration.AutoTransferConfigurations.ContainsKey("E-Mail versand"))
                {
                    var conf = new AutoTransferConfiguration
                    {
                        CobraContactType = CobraContactTyp.Ausgang,
                        AskBeforeTransfer = false,
                        CheckBCC = true,
                        CheckCC = true,
                        CreateCobraContactType = CobraAddressCheckType.AllForAllEMails,
                        ShowMessagePreview = false,
                        ZalvedorArchiveID = string.Empty,
                        ZalvedorArchivePath = "E-Mail versand",
                        TransferOnlyForAllAddresses = false,
                    };
                    configuration.AutoTransferConfigurations.Add("E-Mail versand", conf);
                }

                ListTransferFolders.Items.Add(AutoTransferConfiguration.Deserialization(
                        configuration.AutoTransferConfigurations["E-Mail versand"].Serialization()));
            }
            catch (Exception ex)
            {
                // Any exception above, for example a marker whose names are not in the tree,
                // leaves a fresh Configuration behind. A later getConfiguration therefore writes
                // the control values into that new object.
                configuration = new Configuration();
                MessageBox.Show($"Die Konfiguration konnte nicht geladen werden!{Environment.NewLine}{Environment.NewLine}{ex.Message}", "IxnoTo Link for cobra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.Error("TSLFC => SystemConfig_Load Fehler beim LAden der Konfiguration", ex);
            }
		}

		/// <summary>
		/// Outgoing (index 0) shows the CC/BCC boxes and incoming (index 1) hides and clears them.
		/// TransferSave stores CC/BCC only when the box is visible, so an incoming entry always
		/// saves false for both.
		/// </summary>
		private void TransferContactType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (TransferContactType.SelectedIndex >= 0)
			{
				switch (TransferContactType.SelectedIndex)
				{
					case 0: //ausgang
						TransferUseCC.Visible = true;
						TransferUseBCC.Visible = true;
						break;

					case 1: //eingang
						TransferUseBCC.Visible = false;
						TransferUseBCC.Checked = false;
						TransferUseCC.Visible = false;
						TransferUseCC.Checked = false;
						break;

					default:
						TransferUseBCC.Visible = true;
						TransferUseBCC.Checked = false;
						TransferUseCC.Visible = true;
						TransferUseCC.Checked = false;
						break;
				}
			}
		}

		/// <summary>
		/// All per-folder controls are enabled only while a list item is selected, and are then
		/// filled from that item.
		/// </summary>
		private void ListTransferFolders_SelectedIndexChanged(object sender, EventArgs e)
		{
			TransferAddressType.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			TransferContactType.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			TransferUseBCC.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			TransferUseCC.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			TransferSave.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			AskBeforeTransfer.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			ShowPreview.Enabled = (ListTransferFolders.SelectedIndex >= 0);
			TransferOnlyOnAllAdresses.Enabled = (ListTransferFolders.SelectedIndex >= 0);

			if (ListTransferFolders.SelectedIndex >= 0)
			{
				var linkConf = (AutoTransferConfiguration)ListTransferFolders.SelectedItem;
				TransferOnlyOnAllAdresses.Checked = linkConf.TransferOnlyForAllAddresses;
				switch (linkConf.CreateCobraContactType)
				{
					case CobraAddressCheckType.AllForAllEMails:
						TransferAddressType.SelectedIndex = 0;
						break;
					case CobraAddressCheckType.AllAskForEmail:
						TransferAddressType.SelectedIndex = 1;
						break;
					default:
						TransferAddressType.SelectedIndex = 0;
						break;
				}

				// CC/BCC are set before the contact type. Switching the combo to incoming then
				// clears them again, so an incoming entry never shows them checked.
				TransferUseBCC.Checked = linkConf.CheckBCC;
				TransferUseCC.Checked = linkConf.CheckCC;
				switch (linkConf.CobraContactType)
				{
					case CobraContactTyp.Ausgang:
						TransferContactType.SelectedIndex = 0;
						break;
					case CobraContactTyp.Eingang:
						TransferContactType.SelectedIndex = 1;
						break;
					default:
						TransferContactType.SelectedIndex = 0;
						break;
				}

				// The contact type of the "Ausgang" entry is locked, so from this panel the outbox
				// can only keep the type loaded for it.
				TransferContactType.Enabled = !linkConf.ZalvedorArchivePath.Equals("Ausgang");
				ShowPreview.Checked = linkConf.ShowMessagePreview;
				AskBeforeTransfer.Checked = linkConf.AskBeforeTransfer;
			}
		}

		/// <summary>
		/// Writes the controls into the selected list item only. The dictionary in configuration
		/// changes when getConfiguration rebuilds it from the list, and nothing happens without a
		/// selection.
		/// </summary>
		private void TransferSave_Click(object sender, EventArgs e)
		{
			if (ListTransferFolders.SelectedIndex >= 0)
			{
				var linkConf = (AutoTransferConfiguration)ListTransferFolders.SelectedItem;
				switch (TransferContactType.SelectedIndex)
				{
					case 0:
						linkConf.CobraContactType = CobraContactTyp.Ausgang;
						break;
					case 1:
						linkConf.CobraContactType = CobraContactTyp.Eingang;
						break;
					default:
						linkConf.CobraContactType = CobraContactTyp.Ausgang;
						break;
				}

				switch (TransferAddressType.SelectedIndex)
				{
					case 0:
						linkConf.CreateCobraContactType = CobraAddressCheckType.AllForAllEMails;
						break;
					case 1:
						linkConf.CreateCobraContactType = CobraAddressCheckType.AllAskForEmail;
						break;
					default:
						linkConf.CreateCobraContactType = CobraAddressCheckType.AllForAllEMails;
						break;
				}

				linkConf.TransferOnlyForAllAddresses = TransferOnlyOnAllAdresses.Checked;
				linkConf.CheckCC = (TransferUseCC.Visible && TransferUseCC.Checked);
				linkConf.CheckBCC = (TransferUseBCC.Visible && TransferUseBCC.Checked);
				linkConf.AskBeforeTransfer = AskBeforeTransfer.Checked;
				linkConf.ShowMessagePreview = ShowPreview.Checked;
			}
		}

		/// <summary>
		/// Opens the folder chooser modally and starts the address transfer only when the dialog
		/// ends with OK.
		/// </summary>
		private void TransferAddresses_Click(object sender, EventArgs e)
		{
			using (var archiveChoser = new ChoseAddressArchives(mailFolders))
			{
				if (archiveChoser.ShowDialog() == DialogResult.OK)
				{
					this.zalvedorController.TransferAddresses(archiveChoser.ArchiveIDs);
				}
			}
		}

		/// <summary>
		/// Disposes the designer container when disposing. The child controls are disposed by the
		/// base class through its Controls collection.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds a new node array on every call. A TreeNode can belong to only one tree, so each
		/// of the two marker trees needs its own copy. "Gruppe 8" has seven items and every other
		/// group six.
		/// </summary>
		private static TreeNode[] CreateMarkerNodes()
		{
			return new[]
			{
				CreateMarkerGroup("Gruppe 1", "Erledigt", "Weitergeleitet", "Wiedervorlage", "In Bearbeitung",
					"Nachricht wird bereits bearbeitet", "Rücksprache erforderlich"),
				CreateMarkerGroup("Gruppe 2", "Wichtige Nachricht", "Zur Erinnerung", "Zurückgestellt",
					"Allgemeine Information", "Interne Information", "Vertraulich"),
				CreateMarkerGroup("Gruppe 3", "Wichtiger Termin", "Anrufer meldet sich nicht", "Termin",
					"Rückruf nach Absprache", "Besprechung", "Vorgang unklar"),
				CreateMarkerGroup("Gruppe 4", "Weitergeleitet an Sachbearbeiter", "Privater Termin", "Wiedervorlage",
					"Dienstlich", "Privat", "Persönlich"),
				CreateMarkerGroup("Gruppe 5", "Urlaub", "Krank", "Geburtstag", "Jubiläum", "Feiertag",
					"Rueckruf erforderlich"),
				CreateMarkerGroup("Gruppe 6", "Bestellung", "Auftrag", "Unwichtig", "Rechnung", "International",
					"Anregung"),
				CreateMarkerGroup("Gruppe 7", "Hinweis", "Anfrage", "Prüfen", "Ablage", "Belegt", "Veranstaltung"),
				CreateMarkerGroup("Gruppe 8", "Ferien", "Absender ist unbekannt", "Lustig", "Sport", "Verschiedenes",
					"Kritisch", "Allgemeines")
			};
		}

		/// <summary>
		/// Each node's Name is set to its text, because Nodes.Find and GetZalvedorMarker work with
		/// Name rather than with the displayed text.
		/// </summary>
		private static TreeNode CreateMarkerGroup(string group, params string[] items)
		{
			var itemNodes = new TreeNode[items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				itemNodes[i] = new TreeNode(items[i]) { Name = items[i] };
			}

			return new TreeNode(group, itemNodes) { Name = group };
		}

		/// <summary>
		/// Creates and lays out the controls between SuspendLayout and ResumeLayout and wires every
		/// event handler, which is why the property changes in SystemConfig_Load already run those
		/// handlers. The two marker trees sit at (999, 999), one pixel wide and invisible, and are
		/// shown only as the drop-down content of their combo boxes. ListTransferFolders is sorted,
		/// so item order does not follow insertion order. The CC/BCC boxes start hidden and
		/// disabled until a list item is selected.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(SystemConfig));
			ConfigTabs = new TabControl();
			GeneralTab = new TabPage();
			label6 = new Label();
			ZalvedorNotMarkerChose = new ExtensiveCombo.EXTCombo();
			NewMailWithSubject = new CheckBox();
			TransferAddresses = new Button();
			label4 = new Label();
			ZalvedorMarkerChose = new ExtensiveCombo.EXTCombo();
			ZalvedorMarkerType = new ExtensiveCombo.TreeView4Combo();
			ZalvedorNotMarkerType = new ExtensiveCombo.TreeView4Combo();
			LicServerConnected = new PictureBox();
			label2 = new Label();
			LicPort = new TextBox();
			LicAddress = new TextBox();
			label1 = new Label();
			TransferInOutTab = new TabPage();
			TransferOutboxGroup = new GroupBox();
			TransferAutoOutbox = new CheckBox();
			TransferAutoOutboxSubfolder = new CheckBox();
			TransferInboxGroup = new GroupBox();
			TransferAutoInboxSubfolder = new CheckBox();
			TransferAutoInbox = new CheckBox();
			TransferMoreTab = new TabPage();
			TransferAutoFolders = new CodersLab.Windows.Controls.TreeView();
			TransferAutoMoreFolders = new CheckBox();
			TransferConfigTab = new TabPage();
			ShowPreview = new CheckBox();
			AskBeforeTransfer = new CheckBox();
			TransferOnlyOnAllAdresses = new CheckBox();
			TransferSave = new Button();
			label5 = new Label();
			TransferUseCC = new CheckBox();
			TransferUseBCC = new CheckBox();
			TransferAddressType = new ComboBox();
			label3 = new Label();
			TransferContactType = new ComboBox();
			ListTransferFolders = new ListBox();
			ConfigTabs.SuspendLayout();
			GeneralTab.SuspendLayout();
			((ISupportInitialize)LicServerConnected).BeginInit();
			TransferInOutTab.SuspendLayout();
			TransferOutboxGroup.SuspendLayout();
			TransferInboxGroup.SuspendLayout();
			TransferMoreTab.SuspendLayout();
			TransferConfigTab.SuspendLayout();
			SuspendLayout();
			//
			// ConfigTabs
			//
			ConfigTabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			ConfigTabs.Controls.Add(GeneralTab);
			ConfigTabs.Controls.Add(TransferInOutTab);
			ConfigTabs.Controls.Add(TransferMoreTab);
			ConfigTabs.Controls.Add(TransferConfigTab);
			ConfigTabs.Location = new System.Drawing.Point(3, 3);
			ConfigTabs.Name = "ConfigTabs";
			ConfigTabs.SelectedIndex = 0;
			ConfigTabs.Size = new System.Drawing.Size(663, 428);
			ConfigTabs.TabIndex = 0;
			ConfigTabs.SelectedIndexChanged += ConfigTabs_SelectedIndexChanged;
			//
			// GeneralTab
			//
			GeneralTab.Controls.Add(label6);
			GeneralTab.Controls.Add(ZalvedorNotMarkerChose);
			GeneralTab.Controls.Add(NewMailWithSubject);
			GeneralTab.Controls.Add(TransferAddresses);
			GeneralTab.Controls.Add(label4);
			GeneralTab.Controls.Add(ZalvedorMarkerChose);
			GeneralTab.Controls.Add(ZalvedorMarkerType);
			GeneralTab.Controls.Add(ZalvedorNotMarkerType);
			GeneralTab.Controls.Add(LicServerConnected);
			GeneralTab.Controls.Add(label2);
			GeneralTab.Controls.Add(LicPort);
			GeneralTab.Controls.Add(LicAddress);
			GeneralTab.Controls.Add(label1);
			GeneralTab.Location = new System.Drawing.Point(4, 22);
			GeneralTab.Name = "GeneralTab";
			GeneralTab.Padding = new Padding(3);
			GeneralTab.Size = new System.Drawing.Size(655, 402);
			GeneralTab.TabIndex = 0;
			GeneralTab.Text = "Allgemein";
			GeneralTab.UseVisualStyleBackColor = true;
			//
			// label6
			//
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(3, 176);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(259, 13);
			label6.TabIndex = 11;
			label6.Text = "Zalvedor-Markierung für nicht zuzuordnende Nachrichten";
			//
			// ZalvedorNotMarkerChose
			//
			ZalvedorNotMarkerChose.DropDownStyle = ComboBoxStyle.DropDownList;
			ZalvedorNotMarkerChose.FormattingEnabled = true;
			ZalvedorNotMarkerChose.Location = new System.Drawing.Point(6, 197);
			ZalvedorNotMarkerChose.Name = "ZalvedorNotMarkerChose";
			ZalvedorNotMarkerChose.Size = new System.Drawing.Size(300, 21);
			ZalvedorNotMarkerChose.TabIndex = 10;
			//
			// NewMailWithSubject
			//
			NewMailWithSubject.AutoSize = true;
			NewMailWithSubject.Location = new System.Drawing.Point(6, 224);
			NewMailWithSubject.Name = "NewMailWithSubject";
			NewMailWithSubject.Size = new System.Drawing.Size(238, 17);
			NewMailWithSubject.TabIndex = 9;
			NewMailWithSubject.Text = "Beim Versand von E-Mails den Betreff setzen";
			NewMailWithSubject.UseVisualStyleBackColor = true;
			//
			// TransferAddresses
			//
			TransferAddresses.Location = new System.Drawing.Point(6, 247);
			TransferAddresses.Name = "TransferAddresses";
			TransferAddresses.Size = new System.Drawing.Size(300, 23);
			TransferAddresses.TabIndex = 8;
			TransferAddresses.Text = "Adressen übertragen";
			TransferAddresses.UseVisualStyleBackColor = true;
			TransferAddresses.Click += TransferAddresses_Click;
			//
			// label4
			//
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(3, 123);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(225, 13);
			label4.TabIndex = 7;
			label4.Text = "Zalvedor-Markierung für zugeordnete Nachrichten";
			//
			// ZalvedorMarkerChose
			//
			ZalvedorMarkerChose.DropDownStyle = ComboBoxStyle.DropDownList;
			ZalvedorMarkerChose.FormattingEnabled = true;
			ZalvedorMarkerChose.Location = new System.Drawing.Point(6, 146);
			ZalvedorMarkerChose.Name = "ZalvedorMarkerChose";
			ZalvedorMarkerChose.Size = new System.Drawing.Size(300, 21);
			ZalvedorMarkerChose.TabIndex = 2;
			//
			// ZalvedorMarkerType
			//
			ZalvedorMarkerType.CloseComboDelegate = null;
			ZalvedorMarkerType.Location = new System.Drawing.Point(999, 999);
			ZalvedorMarkerType.Name = "ZalvedorMarkerType";
			ZalvedorMarkerType.Nodes.AddRange(CreateMarkerNodes());
			ZalvedorMarkerType.Size = new System.Drawing.Size(1, 170);
			ZalvedorMarkerType.TabIndex = 6;
			ZalvedorMarkerType.TabStop = false;
			ZalvedorMarkerType.Visible = false;
			//
			// ZalvedorNotMarkerType
			//
			ZalvedorNotMarkerType.CloseComboDelegate = null;
			ZalvedorNotMarkerType.Location = new System.Drawing.Point(999, 999);
			ZalvedorNotMarkerType.Name = "ZalvedorNotMarkerType";
			ZalvedorNotMarkerType.Nodes.AddRange(CreateMarkerNodes());
			ZalvedorNotMarkerType.Size = new System.Drawing.Size(1, 170);
			ZalvedorNotMarkerType.TabIndex = 6;
			ZalvedorNotMarkerType.TabStop = false;
			ZalvedorNotMarkerType.Visible = false;
			//
			// LicServerConnected
			//
			LicServerConnected.BackColor = System.Drawing.SystemColors.Window;
			LicServerConnected.BackgroundImageLayout = ImageLayout.None;
			LicServerConnected.Image = (System.Drawing.Image)resources.GetObject("LicServerConnected.Image");
			LicServerConnected.Location = new System.Drawing.Point(323, 88);
			LicServerConnected.Name = "LicServerConnected";
			LicServerConnected.Size = new System.Drawing.Size(22, 20);
			LicServerConnected.SizeMode = PictureBoxSizeMode.StretchImage;
			LicServerConnected.TabIndex = 5;
			LicServerConnected.TabStop = false;
			//
			// label2
			//
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(6, 70);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(97, 13);
			label2.TabIndex = 3;
			label2.Text = "LicenseServer-Port";
			//
			// LicPort
			//
			LicPort.Location = new System.Drawing.Point(6, 88);
			LicPort.Name = "LicPort";
			LicPort.Size = new System.Drawing.Size(300, 20);
			LicPort.TabIndex = 1;
			LicPort.TextChanged += LicPort_TextChanged;
			//
			// LicAddress
			//
			LicAddress.Location = new System.Drawing.Point(6, 36);
			LicAddress.Name = "LicAddress";
			LicAddress.Size = new System.Drawing.Size(300, 20);
			LicAddress.TabIndex = 0;
			LicAddress.TextChanged += LicAddress_TextChanged;
			//
			// label1
			//
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(6, 20);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(116, 13);
			label1.TabIndex = 0;
			label1.Text = "LicenseServer-Adresse";
			//
			// TransferInOutTab
			//
			TransferInOutTab.Controls.Add(TransferOutboxGroup);
			TransferInOutTab.Controls.Add(TransferInboxGroup);
			TransferInOutTab.Location = new System.Drawing.Point(4, 22);
			TransferInOutTab.Name = "TransferInOutTab";
			TransferInOutTab.Size = new System.Drawing.Size(655, 402);
			TransferInOutTab.TabIndex = 2;
			TransferInOutTab.Text = "Nachrichtenübernahme";
			TransferInOutTab.UseVisualStyleBackColor = true;
			//
			// TransferOutboxGroup
			//
			TransferOutboxGroup.Controls.Add(TransferAutoOutbox);
			TransferOutboxGroup.Controls.Add(TransferAutoOutboxSubfolder);
			TransferOutboxGroup.Location = new System.Drawing.Point(3, 86);
			TransferOutboxGroup.MinimumSize = new System.Drawing.Size(325, 68);
			TransferOutboxGroup.Name = "TransferOutboxGroup";
			TransferOutboxGroup.Size = new System.Drawing.Size(482, 68);
			TransferOutboxGroup.TabIndex = 7;
			TransferOutboxGroup.TabStop = false;
			TransferOutboxGroup.Text = "Postausgang";
			//
			// TransferAutoOutbox
			//
			TransferAutoOutbox.AutoSize = true;
			TransferAutoOutbox.Location = new System.Drawing.Point(6, 19);
			TransferAutoOutbox.Name = "TransferAutoOutbox";
			TransferAutoOutbox.Size = new System.Drawing.Size(314, 17);
			TransferAutoOutbox.TabIndex = 1;
			TransferAutoOutbox.Text = "Nachrichten aus dem Postausgang automatisch übernehmen";
			TransferAutoOutbox.UseVisualStyleBackColor = true;
			TransferAutoOutbox.CheckedChanged += TransferAutoOutbox_CheckedChanged;
			//
			// TransferAutoOutboxSubfolder
			//
			TransferAutoOutboxSubfolder.AutoSize = true;
			TransferAutoOutboxSubfolder.Enabled = false;
			TransferAutoOutboxSubfolder.Location = new System.Drawing.Point(6, 42);
			TransferAutoOutboxSubfolder.Name = "TransferAutoOutboxSubfolder";
			TransferAutoOutboxSubfolder.Size = new System.Drawing.Size(204, 17);
			TransferAutoOutboxSubfolder.TabIndex = 5;
			TransferAutoOutboxSubfolder.Text = "Unterordner automatisch übernehmen";
			TransferAutoOutboxSubfolder.UseVisualStyleBackColor = true;
			//
			// TransferInboxGroup
			//
			TransferInboxGroup.Controls.Add(TransferAutoInboxSubfolder);
			TransferInboxGroup.Controls.Add(TransferAutoInbox);
			TransferInboxGroup.Location = new System.Drawing.Point(3, 3);
			TransferInboxGroup.MinimumSize = new System.Drawing.Size(325, 68);
			TransferInboxGroup.Name = "TransferInboxGroup";
			TransferInboxGroup.Size = new System.Drawing.Size(482, 68);
			TransferInboxGroup.TabIndex = 6;
			TransferInboxGroup.TabStop = false;
			TransferInboxGroup.Text = "Posteingang";
			//
			// TransferAutoInboxSubfolder
			//
			TransferAutoInboxSubfolder.AutoSize = true;
			TransferAutoInboxSubfolder.Enabled = false;
			TransferAutoInboxSubfolder.Location = new System.Drawing.Point(6, 42);
			TransferAutoInboxSubfolder.Name = "TransferAutoInboxSubfolder";
			TransferAutoInboxSubfolder.Size = new System.Drawing.Size(204, 17);
			TransferAutoInboxSubfolder.TabIndex = 4;
			TransferAutoInboxSubfolder.Text = "Unterordner automatisch übernehmen";
			TransferAutoInboxSubfolder.UseVisualStyleBackColor = true;
			//
			// TransferAutoInbox
			//
			TransferAutoInbox.AutoSize = true;
			TransferAutoInbox.Location = new System.Drawing.Point(6, 19);
			TransferAutoInbox.Name = "TransferAutoInbox";
			TransferAutoInbox.Size = new System.Drawing.Size(311, 17);
			TransferAutoInbox.TabIndex = 0;
			TransferAutoInbox.Text = "Nachrichten aus dem Posteingang automatisch übernehmen";
			TransferAutoInbox.UseVisualStyleBackColor = true;
			TransferAutoInbox.CheckedChanged += TransferAutoInbox_CheckedChanged;
			//
			// TransferMoreTab
			//
			TransferMoreTab.Controls.Add(TransferAutoFolders);
			TransferMoreTab.Controls.Add(TransferAutoMoreFolders);
			TransferMoreTab.Location = new System.Drawing.Point(4, 22);
			TransferMoreTab.Name = "TransferMoreTab";
			TransferMoreTab.Padding = new Padding(3);
			TransferMoreTab.Size = new System.Drawing.Size(655, 402);
			TransferMoreTab.TabIndex = 4;
			TransferMoreTab.Text = "Weitere Archive";
			TransferMoreTab.UseVisualStyleBackColor = true;
			//
			// TransferAutoFolders
			//
			TransferAutoFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			TransferAutoFolders.Location = new System.Drawing.Point(6, 29);
			TransferAutoFolders.Name = "TransferAutoFolders";
			TransferAutoFolders.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			TransferAutoFolders.SelectionMode = TreeViewSelectionMode.MultiSelect;
			TransferAutoFolders.Size = new System.Drawing.Size(643, 367);
			TransferAutoFolders.TabIndex = 10;
			TransferAutoFolders.SelectionsChanged += TransferAutoFolders_SelectionsChanged;
			//
			// TransferAutoMoreFolders
			//
			TransferAutoMoreFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			TransferAutoMoreFolders.AutoSize = true;
			TransferAutoMoreFolders.Location = new System.Drawing.Point(6, 6);
			TransferAutoMoreFolders.Name = "TransferAutoMoreFolders";
			TransferAutoMoreFolders.Size = new System.Drawing.Size(318, 17);
			TransferAutoMoreFolders.TabIndex = 9;
			TransferAutoMoreFolders.Text = "Weitere Ordner für die automatische Übernahme konfigurieren";
			TransferAutoMoreFolders.UseVisualStyleBackColor = true;
			TransferAutoMoreFolders.CheckedChanged += TransferAutoMoreFolders_CheckedChanged;
			//
			// TransferConfigTab
			//
			TransferConfigTab.Controls.Add(ShowPreview);
			TransferConfigTab.Controls.Add(AskBeforeTransfer);
			TransferConfigTab.Controls.Add(TransferOnlyOnAllAdresses);
			TransferConfigTab.Controls.Add(TransferSave);
			TransferConfigTab.Controls.Add(label5);
			TransferConfigTab.Controls.Add(TransferUseCC);
			TransferConfigTab.Controls.Add(TransferUseBCC);
			TransferConfigTab.Controls.Add(TransferAddressType);
			TransferConfigTab.Controls.Add(label3);
			TransferConfigTab.Controls.Add(TransferContactType);
			TransferConfigTab.Controls.Add(ListTransferFolders);
			TransferConfigTab.Location = new System.Drawing.Point(4, 22);
			TransferConfigTab.Name = "TransferConfigTab";
			TransferConfigTab.Padding = new Padding(3);
			TransferConfigTab.Size = new System.Drawing.Size(655, 402);
			TransferConfigTab.TabIndex = 3;
			TransferConfigTab.Text = "Einstellungen für Nachrichtenübernahme";
			TransferConfigTab.UseVisualStyleBackColor = true;
			//
			// ShowPreview
			//
			ShowPreview.AutoSize = true;
			ShowPreview.Location = new System.Drawing.Point(162, 174);
			ShowPreview.Name = "ShowPreview";
			ShowPreview.Size = new System.Drawing.Size(117, 17);
			ShowPreview.TabIndex = 10;
			ShowPreview.Text = "Vorschau anzeigen";
			ShowPreview.UseVisualStyleBackColor = true;
			//
			// AskBeforeTransfer
			//
			AskBeforeTransfer.AutoSize = true;
			AskBeforeTransfer.Location = new System.Drawing.Point(162, 151);
			AskBeforeTransfer.Name = "AskBeforeTransfer";
			AskBeforeTransfer.Size = new System.Drawing.Size(167, 17);
			AskBeforeTransfer.TabIndex = 9;
			AskBeforeTransfer.Text = "Vor der Übergabe nachfragen";
			AskBeforeTransfer.UseVisualStyleBackColor = true;
			//
			// TransferOnlyOnAllAdresses
			//
			TransferOnlyOnAllAdresses.AutoSize = true;
			TransferOnlyOnAllAdresses.Enabled = false;
			TransferOnlyOnAllAdresses.Location = new System.Drawing.Point(162, 128);
			TransferOnlyOnAllAdresses.Name = "TransferOnlyOnAllAdresses";
			TransferOnlyOnAllAdresses.Size = new System.Drawing.Size(224, 17);
			TransferOnlyOnAllAdresses.TabIndex = 8;
			TransferOnlyOnAllAdresses.Text = "Übernahme nur bei Fund für alle Adressen";
			TransferOnlyOnAllAdresses.UseVisualStyleBackColor = true;
			//
			// TransferSave
			//
			TransferSave.Enabled = false;
			TransferSave.Location = new System.Drawing.Point(250, 211);
			TransferSave.Name = "TransferSave";
			TransferSave.Size = new System.Drawing.Size(223, 23);
			TransferSave.TabIndex = 7;
			TransferSave.Text = "Einstellungen für diesen Ordner speichern";
			TransferSave.UseVisualStyleBackColor = true;
			TransferSave.Click += TransferSave_Click;
			//
			// label5
			//
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(162, 47);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(82, 13);
			label5.TabIndex = 6;
			label5.Text = "Adressabgleich:";
			//
			// TransferUseCC
			//
			TransferUseCC.AutoSize = true;
			TransferUseCC.Enabled = false;
			TransferUseCC.Location = new System.Drawing.Point(162, 105);
			TransferUseCC.Name = "TransferUseCC";
			TransferUseCC.Size = new System.Drawing.Size(184, 17);
			TransferUseCC.TabIndex = 5;
			TransferUseCC.Text = "Adressen aus dem CC überprüfen";
			TransferUseCC.UseVisualStyleBackColor = true;
			TransferUseCC.Visible = false;
			//
			// TransferUseBCC
			//
			TransferUseBCC.AutoSize = true;
			TransferUseBCC.Enabled = false;
			TransferUseBCC.Location = new System.Drawing.Point(162, 82);
			TransferUseBCC.Name = "TransferUseBCC";
			TransferUseBCC.Size = new System.Drawing.Size(191, 17);
			TransferUseBCC.TabIndex = 4;
			TransferUseBCC.Text = "Adressen aus dem BCC überprüfen";
			TransferUseBCC.UseVisualStyleBackColor = true;
			TransferUseBCC.Visible = false;
			//
			// TransferAddressType
			//
			TransferAddressType.DropDownStyle = ComboBoxStyle.DropDownList;
			TransferAddressType.Enabled = false;
			TransferAddressType.FormattingEnabled = true;
			TransferAddressType.Items.AddRange(new object[]
			{
				"Übernahme für alle Adressen",
				"Nachfragen bei doppelten Adressen"
			});
			TransferAddressType.Location = new System.Drawing.Point(250, 44);
			TransferAddressType.Name = "TransferAddressType";
			TransferAddressType.Size = new System.Drawing.Size(223, 21);
			TransferAddressType.TabIndex = 3;
			//
			// label3
			//
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(162, 9);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(61, 13);
			label3.TabIndex = 2;
			label3.Text = "Kontakttyp:";
			//
			// TransferContactType
			//
			TransferContactType.DropDownStyle = ComboBoxStyle.DropDownList;
			TransferContactType.Enabled = false;
			TransferContactType.FormattingEnabled = true;
			TransferContactType.Items.AddRange(new object[]
			{
				"E-Mail (Ausgang)",
				"E-Mail (Eingang)"
			});
			TransferContactType.Location = new System.Drawing.Point(250, 6);
			TransferContactType.Name = "TransferContactType";
			TransferContactType.Size = new System.Drawing.Size(223, 21);
			TransferContactType.TabIndex = 1;
			TransferContactType.SelectedIndexChanged += TransferContactType_SelectedIndexChanged;
			//
			// ListTransferFolders
			//
			ListTransferFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			ListTransferFolders.FormattingEnabled = true;
			ListTransferFolders.Location = new System.Drawing.Point(6, 6);
			ListTransferFolders.Name = "ListTransferFolders";
			ListTransferFolders.Size = new System.Drawing.Size(150, 394);
			ListTransferFolders.Sorted = true;
			ListTransferFolders.TabIndex = 0;
			ListTransferFolders.SelectedIndexChanged += ListTransferFolders_SelectedIndexChanged;
			//
			// SystemConfig
			//
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(ConfigTabs);
			Name = "SystemConfig";
			Size = new System.Drawing.Size(669, 434);
			Load += SystemConfig_Load;
			ConfigTabs.ResumeLayout(false);
			GeneralTab.ResumeLayout(false);
			GeneralTab.PerformLayout();
			((ISupportInitialize)LicServerConnected).EndInit();
			TransferInOutTab.ResumeLayout(false);
			TransferOutboxGroup.ResumeLayout(false);
			TransferOutboxGroup.PerformLayout();
			TransferInboxGroup.ResumeLayout(false);
			TransferInboxGroup.PerformLayout();
			TransferMoreTab.ResumeLayout(false);
			TransferMoreTab.PerformLayout();
			TransferConfigTab.ResumeLayout(false);
			TransferConfigTab.PerformLayout();
			ResumeLayout(false);
		}
	}
}
