namespace PelmeVo.Classes
{
  using System.Runtime.InteropServices;

  using DvApi32;

  /// <summary>
  /// Notification object that the controller registers on archives; the server calls it with the
  /// new items of an archive and it hands them on through NewMail.
  /// </summary>
  [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
  public class DavidNotification : IArchiveNotification
  {
    public delegate void NewDavidMailsEventHandler(ref Archive archive, ref IArchiveNotifyItems items);

    public event NewDavidMailsEventHandler NewMail;

    public void NewItems(ref Archive pArchive, ref IArchiveNotifyItems pItems)
    {
      NewMail?.Invoke(ref pArchive, ref pItems);
    }
  }
}
