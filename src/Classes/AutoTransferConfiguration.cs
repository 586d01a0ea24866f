namespace PelmeVo.Classes
{
  using System;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Windows.Forms;
  using System.Xml;

  using static PelmeVo.Classes.Misc;

  /// <summary>
  /// AutoTransfer-Configuration
  /// </summary>
  [DataContract(Namespace = "")]
  public class AutoTransferConfiguration
  {
    [DataMember]
    private string tobitArchiveID = string.Empty;

    [DataMember]
    private string tobitArchivePath = string.Empty;

    [DataMember]
    private CobraAddressCheckType createCobraContactType = CobraAddressCheckType.AllForAllEMails;

    [DataMember]
    private CobraContactTyp cobraContactType;

    [DataMember]
    private bool askBeforeTransfer = true;

    [DataMember]
    private bool showMessagePreview = true;

    [DataMember]
    private bool checkBCC;

    [DataMember]
    private bool checkCC;

    [DataMember]
    private bool transferOnlyForAllAddresses = true;

    /// <summary>
    /// Gets or sets the type of the cobra contact.
    /// </summary>
    /// <value>
    /// The type of the cobra contact.
    /// </value>
    public CobraContactTyp CobraContactType
    {
      get
      {
        return this.cobraContactType;
      }

      set
      {
        this.cobraContactType = value;

        if (this.cobraContactType == CobraContactTyp.None)
        {
          this.checkBCC = false;
          this.checkCC = false;
        }
      }
    }

    /// <summary>
    /// Gets or sets the tobit archive.
    /// </summary>
    /// <value>
    /// The tobit archive.
    /// </value>
    public string ZalvedorArchiveID
    {
      get
      {
        return this.tobitArchiveID;
      }

      set
      {
        this.tobitArchiveID = value;
      }
    }

    /// <summary>
    /// Gets or sets the tobit archive path.
    /// </summary>
    /// <value>
    /// The tobit archive path.
    /// </value>
    public string ZalvedorArchivePath
    {
      get
      {
        return this.tobitArchivePath;
      }

      set
      {
        this.tobitArchivePath = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the create cobra contact.
    /// </summary>
    /// <value>
    /// The type of the create cobra contact.
    /// </value>
    public CobraAddressCheckType CreateCobraContactType
    {
      get
      {
        return this.createCobraContactType;
      }

      set
      {
        this.createCobraContactType = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [ask before transfer].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [ask before transfer]; otherwise, <c>false</c>.
    /// </value>
    public bool AskBeforeTransfer
    {
      get
      {
        return this.askBeforeTransfer;
      }

      set
      {
        this.askBeforeTransfer = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show message preview].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show message preview]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowMessagePreview
    {
      get
      {
        return this.showMessagePreview;
      }

      set
      {
        this.showMessagePreview = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [check BCC].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [check BCC]; otherwise, <c>false</c>.
    /// </value>
    public bool CheckBCC
    {
      get
      {
        return this.checkBCC;
      }

      set
      {
        this.checkBCC = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [check CC].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [check CC]; otherwise, <c>false</c>.
    /// </value>
    public bool CheckCC
    {
      get
      {
        return this.checkCC;
      }

      set
      {
        this.checkCC = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [transfer only for all addresses].
    /// </summary>
    /// <value>
    /// <c>true</c> if [transfer only for all addresses]; otherwise, <c>false</c>.
    /// </value>
    public bool TransferOnlyForAllAddresses
    {
      get
      {
        return this.transferOnlyForAllAddresses;
      }

      set
      {
        this.transferOnlyForAllAddresses = value;
      }
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return this.tobitArchivePath;
    }

    #region General
    /// <summary>
    /// Deserializations the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <returns>
    /// AutoTransferConfiguration
    /// </returns>
    public static AutoTransferConfiguration Deserialization(string configuration)
    {
      Logger.Info("TSLFC -> Deserialisiere AutoTransfer-Konfiguration");
      Logger.Debug("TSLFC -> AutoTransfer-Konfiguration = " + configuration);

      AutoTransferConfiguration config = null;
      if (!string.IsNullOrWhiteSpace(configuration))
      {
        try
        {
          var serializer = new DataContractSerializer(typeof(AutoTransferConfiguration));
          var reader = new XmlTextReader(new StringReader(configuration));
          reader.DtdProcessing = DtdProcessing.Prohibit;
          reader.XmlResolver = null;

          config = (AutoTransferConfiguration)serializer.ReadObject(reader, true);
        }
        catch (Exception ex)
        {
          Logger.Error("TSLFC -> Fehler beim Deserialisieren der Konfiguration", ex);
          config = new AutoTransferConfiguration();
          MessageBox.Show("Die bestehende Konfiguration konnte nicht eingelesen werden. Bitte erstellen Sie eine neue Konfiguration.");
        }
      }
      else
      {
        config = new AutoTransferConfiguration();
      }

      return config;
    }

    /// <summary>
    /// Serializes this instance.
    /// </summary>
    /// <returns>Configuration as xmlstring</returns>
    public string Serialization()
    {
      Logger.Info("TSLFC -> Serialisiere AutoTransfer-Konfiguration");

      string config = string.Empty;
      try
      {
        var serializer = new DataContractSerializer(typeof(AutoTransferConfiguration));
        var stringWriter = new StringWriter();
        var writer = new XmlTextWriter(stringWriter);

        serializer.WriteObject(writer, this);

        config = stringWriter.ToString();
      }
      catch (Exception ex)
      {
        Logger.Error("TSLFC -> Fehler beim Serialisieren der AutoTransfer-Konfiguration", ex);
        MessageBox.Show("Die bestehende Konfiguration für die Nachrichtenübernahme konnte nicht gespeichert werden. Bitte erstellen Sie eine neue Konfiguration.");
      }

      Logger.Debug("TSLFC -> AutoTransfer-Konfiguration = " + config);

      return config;
    }
    #endregion
  }
}
