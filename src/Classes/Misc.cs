/*
 * Shared helpers: a logger taken from CobraMain, a temp-path builder, the mail dictionary filled
 * by Mails, and a settable configuration.
 */
using System.Collections.Generic;
using System.IO;
using Cobra.Common;
using Cobra.Common.Logging;

namespace PelmeVo.Classes
{
    public static class Misc
    {
        public static ICobraLogger Logger {
            get {
                return CobraMain.Logger;
            }
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file. That file is deleted and only its path is
        /// reused with the new extension, so the returned file does not exist yet; for example,
        /// tmp1A2B.tmp with pdf becomes tmp1A2B.pdf.
        /// </summary>
        public static string getNewTempFile(string extension)
        {
            string tempFileName = Path.GetTempFileName();
            File.Delete(tempFileName);
            tempFileName = Path.ChangeExtension(tempFileName, extension);
            return tempFileName;
        }

        public static readonly Dictionary<string, Mail> allMails = new Dictionary<string, Mail>();

        public static Configuration Configuration { get; set; }
    }
}
