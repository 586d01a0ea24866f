namespace PelmeVo.Classes
{
  using global::Cobra.Common.MailManager.Interfaces;

  /// <summary>
  /// Attachment
  /// </summary>
  internal class Attachment : IAttachment
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Attachment"/> class.
    /// </summary>
    public Attachment()
    {
      this.Caption = string.Empty;
      this.FullFileName = string.Empty;
    }

    /// <inheritdoc />
    public string Caption { get; set; }

    /// <inheritdoc />
    public string FullFileName { get; set; }
  }
}
