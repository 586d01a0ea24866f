using System.Windows.Forms;

namespace PelmeVo.Classes
{
    internal static class Invoker
    {
        /// <summary>
        /// Stellt sicher dass der Zugriff auf ein Objekt durch den UI-Thread erfolgt.
        /// </summary>
        public static void ExecuteThreadSafe(this Control control, System.Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
