namespace PelmeVo.Classes
{
  using System.Windows.Forms;

  /// <summary>
  /// Hidden form created on the UI thread, so that work from other threads can be handed to that
  /// thread through Invoker.ExecuteThreadSafe.
  /// </summary>
  public class SynchForm : Form
  {
    public SynchForm()
    {
      this.ShowInTaskbar = false;
      this.CreateHandle();
    }
  }
}
