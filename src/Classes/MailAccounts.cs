/*
 * Implements the mail-account listing interface by reporting no accounts.
 */
namespace PelmeVo.Classes
{
  using System.Collections.Generic;
  using System.Linq;

  using global::Cobra.Common.MailManager.Interfaces;

  public class MailAccounts : IMailAccounts
  {
    public IEnumerable<IMailAccount> GetAccounts()
    {
      // Gives callers an empty sequence, not null, so enumeration needs no null check.
      return Enumerable.Empty<IMailAccount>();
    }
  }
}
