namespace PelmeVo.Classes
{
  using global::Cobra.Common.MailManager.Interfaces;

  public class MailAccount : IMailAccount
  {
    /// <summary>
    /// Get or sets the Display Name
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Get or sets the Type
    /// </summary>
    public int Type { get; set; }
  }
}
