/*
 * The plug-in's images, read from the embedded Resources.resx (MainIcon.ico, LicOn1.png and
 * LicOff1.png beside this file).
 */
namespace PelmeVo.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Zugriff auf die eingebetteten Bilder des Plug-ins.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PelmeVo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Symbol des Plug-ins (Fenster und Tray).
        /// </summary>
        public static Icon MainIcon { get { return (Icon)ResourceManager.GetObject("MainIcon"); } }

        /// <summary>
        /// Lizenzserver erreichbar.
        /// </summary>
        public static Bitmap LicOn1 { get { return (Bitmap)ResourceManager.GetObject("LicOn1"); } }

        /// <summary>
        /// Lizenzserver nicht erreichbar.
        /// </summary>
        public static Bitmap LicOff1 { get { return (Bitmap)ResourceManager.GetObject("LicOff1"); } }
    }
}
