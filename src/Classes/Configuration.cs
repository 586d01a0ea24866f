/*
 * Settings of the mail link, kept as a data contract with an empty XML namespace. They are read
 * from an XML string by Deserialization and written back by Serialization. Both defaults and
 * failures fall back to a fresh Configuration.
 */
namespace PelmeVo.Classes
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Windows.Forms;
  using System.Xml;

  using static PelmeVo.Classes.Misc;

  /// <summary>
  /// Configuration
  /// </summary>
  [DataContract(Namespace = "")]
  public class Configuration
  {
    public Configuration()
    {
      // DataContractSerializer does not run constructors, so defaults are set both here and before
      // deserialization through the same method.
      this.SetDefaults(default(StreamingContext));
    }

    [DataMember]
    public string LicServerAddress { get; set; }

    [DataMember]
    public int LicServerPort { get; set; }

    [DataMember]
    public int ZalvedorMarker { get; set; }

    [DataMember]
    public int ZalvedorNotMarker { get; set; }

    [DataMember]
    public bool NewMailWithSubject { get; set; }

    [DataMember]
    public bool AutoTransferInbox { get; set; }

    [DataMember]
    public bool AutoTransferInboxSubfolders { get; set; }

    [DataMember]
    public bool AutoTransferOutbox { get; set; }

    [DataMember]
    public bool AutoTransferOutboxSubfolders { get; set; }

    [DataMember]
    public bool AutoTransferMoreFolders { get; set; }

    [DataMember]
    public List<string> ArchivePathsForAutoTransfer { get; set; }

    [DataMember]
    public Dictionary<string, AutoTransferConfiguration> AutoTransferConfigurations { get; set; }

    /// <summary>
    /// Defaults for a new configuration and for values missing from a stored one; the markers
    /// default to "Wiedervorlage" like the settings panel.
    /// </summary>
    [OnDeserializing]
    private void SetDefaults(StreamingContext context)
    {
      // Because this runs before members are read, any element missing from stored XML keeps the
      // value set here, and both collections are never null after loading.
      this.LicServerAddress = "localhost";
      this.LicServerPort = 6666;
      this.ZalvedorMarker = 16;
      this.ZalvedorNotMarker = 16;
      this.ArchivePathsForAutoTransfer = new List<string>();
      this.AutoTransferConfigurations = new Dictionary<string, AutoTransferConfiguration>();
    }

    #region General
    /// <summary>
    /// Deserializations the specified configuration.
    /// </summary>
    public static Configuration Deserialization(string configuration)
    {
      Logger.Info("TSLFC -> Deserialisiere Konfiguration");
      Logger.Debug("TSLFC -> Konfiguration = " + configuration);

      Configuration config = null;
      // Empty or whitespace input gives a default configuration without an error.
      if (!string.IsNullOrWhiteSpace(configuration))
      {
        try
        {
          var serializer = new DataContractSerializer(typeof(Configuration));
          var reader = new XmlTextReader(new StringReader(configuration));
          // DTDs are refused and no external resolver is used, so the reader loads nothing beyond
          // the given string.
          reader.DtdProcessing = DtdProcessing.Prohibit;
          reader.XmlResolver = null;

          // With verifyObjectName true, the root element must be the expected Configuration
          // element in the empty namespace, otherwise ReadObject throws and the catch below
          // applies.
          config = (Configuration)serializer.ReadObject(reader, true);
        }
        catch (Exception ex)
        {
          Logger.Error("TSLFC -> Fehler beim Deserialisieren der Konfiguration", ex);
          // On any read error the defaults are returned and a blocking message box asks for a new
          // configuration, so callers never receive null.
          config = new Configuration();
          MessageBox.Show("Die bestehende Konfiguration konnte nicht eingelesen werden. Bitte erstellen Sie eine neue Konfiguration.");
        }
      }
      else
      {
        config = new Configuration();
      }

      return config;
    }

    /// <summary>
    /// Serializes this instance.
    /// </summary>
    /// <returns>Configuration as xmlstring</returns>
    public string Serialization()
    {
      Logger.Info("TSLFC -> Serialisiere Konfiguration");

      // Returned as an empty string if writing fails; passed back into Deserialization, that
      // yields the defaults.
      string config = string.Empty;
      try
      {
        var serializer = new DataContractSerializer(typeof(Configuration));
        var stringWriter = new StringWriter();
        var writer = new XmlTextWriter(stringWriter);

        serializer.WriteObject(writer, this);

        config = stringWriter.ToString();
      }
      catch (Exception ex)
      {
        Logger.Error("TSLFC -> Fehler beim Serialisieren der Konfiguration", ex);
        MessageBox.Show("Die bestehende Konfiguration konnte nicht gespeichert werden. Bitte erstellen Sie eine neue Konfiguration.");
      }

      Logger.Debug("TSLFC -> Konfiguration = " + config);

      return config;
    }
    #endregion
  }
}
