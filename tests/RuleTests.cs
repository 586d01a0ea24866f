/*
 * Tests for settings deserialization and its fallbacks, how transfer options are stored, HTML body
 * conversion, and whether the client is found through the registry. Each test builds a Plugin,
 * mostly inside a using block, and checks results through its static Log text and MessageBoxes
 * counter. The registry tests write or delete keys before or after creating the plugin. Only the
 * first of these restores what it changed, in a finally block.
 */
using System.IO;
using Microsoft.Win32;
using PelmeVo.Classes;
using Xunit;

namespace Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void SettingsDefaultWhenEmptyIncompleteOrBroken()
        {
            using (new Plugin(settings: null))
            {
                // An empty string yields a configuration with only defaults: address "localhost",
                // port 6666 and both collections empty rather than null.
                var empty = Configuration.Deserialization("");
                Assert.Equal("localhost", empty.LicServerAddress);
                Assert.Equal(6666, empty.LicServerPort);
                Assert.Empty(empty.ArchivePathsForAutoTransfer);
                Assert.Empty(empty.AutoTransferConfigurations);

                // Only two elements are present, so those two take the given values and every
                // other member keeps the default seen for the empty input.
                var partial = Configuration.Deserialization("<Configuration xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\"><AutoTransferInbox>true</AutoTransferInbox><LicServerPort>7000</LicServerPort></Configuration>");
                Assert.True(partial.AutoTransferInbox);
                Assert.Equal(7000, partial.LicServerPort);
                Assert.Equal("localhost", partial.LicServerAddress);
                Assert.Empty(partial.ArchivePathsForAutoTransfer);
                Assert.Empty(partial.AutoTransferConfigurations);

                // The static counter is read first, so a rise shows that this deserialization
                // raised at least one message box.
                var boxes = Plugin.MessageBoxes;
                // The root element is never closed and the port is not a number, so the result
                // falls back to the default port 6666.
                var broken = Configuration.Deserialization("<Configuration><LicServerPort>x</LicServerPort>");
                Assert.Equal(6666, broken.LicServerPort);
                Assert.True(Plugin.MessageBoxes > boxes);
            }
        }

        [Fact]
        public void TransferOptionsKeepTheirStoredNames()
        {
            using (new Plugin(settings: null))
            {
                // A configuration is serialized and read back, so the asserts check the round trip
                // rather than the object as built.
                var stored = AutoTransferConfiguration.Deserialization(new AutoTransferConfiguration { ZalvedorArchiveID = "/s/in/", ZalvedorArchivePath = "in", CheckBCC = true, CheckCC = true }.Serialization());
                Assert.Equal("/s/in/", stored.ZalvedorArchiveID);
                // ToString yields the archive path, not the ID.
                Assert.Equal("in", stored.ToString());
                // The path is written under the element name tobitArchivePath, not under the
                // property name.
                Assert.Contains("<tobitArchivePath>in</tobitArchivePath>", stored.Serialization());

                // Setting the contact type to None is expected to clear both the BCC and CC checks
                // that were stored as true.
                stored.CobraContactType = CobraContactTyp.None;
                Assert.False(stored.CheckBCC);
                Assert.False(stored.CheckCC);
            }
        }

        [Fact]
        public void HtmlBodyIsConvertedOnceItsRenderingHasEnded()
        {
            // Nothing is asserted; the test passes as long as neither the conversion nor the later
            // rendering event throws.
            TobitController.ConvertHtmlToTextBody("<HTML><BODY>Hallo <B>Welt</B></BODY></HTML>");
            // The rendering thread must be done with its event by now, or it fails the whole run.
            System.Threading.Thread.Sleep(1000);
        }

        [Fact]
        public void TemplateComesFromTheRegistryWithoutDicCfg()
        {
            // CurrentServer names a subkey under this path, and that subkey's TemplateFN value is
            // the template the log line below expects.
            const string servers = @"Software\Tobit\Tobit InfoCenter\Servers";
            using (var key = Registry.CurrentUser.CreateSubKey(servers)) key.SetValue("CurrentServer", "Test");
            using (var key = Registry.CurrentUser.CreateSubKey(servers + @"\Test")) key.SetValue("TemplateFN", "/vorlagen/neu.001");
            try
            {
                // The plugin is built with available: false, and the file is deleted before
                // IsAvailable is first read in this test.
                var plugin = new Plugin(settings: null, available: false);
                File.Delete(plugin.Store + "dic.cfg");
                Assert.True(plugin.Client.IsAvailable);
                Assert.Contains("TSLFC -> David-Vorlage = /vorlagen/neu.001", Plugin.Log);
                plugin.Dispose();
            }
            finally
            {
                // DeleteSubKeyTree removes the whole Servers key with both values, even when an
                // assertion above has thrown.
                Registry.CurrentUser.DeleteSubKeyTree(servers);
            }
        }

        [Fact]
        public void NotAvailableWithoutTheDavidClient()
        {
            var plugin = new Plugin(settings: null, available: false);
            // The Applications registration is removed after construction and before IsAvailable
            // is read, and the log is then expected to report initialisation as False.
            Registry.ClassesRoot.DeleteSubKeyTree(@"Applications\DVWIN32.EXE");
            Assert.False(plugin.Client.IsAvailable);
            Assert.Contains("TSLFC -> Initialisierung = False", Plugin.Log);
            plugin.Dispose();
        }
    }
}
