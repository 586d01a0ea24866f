using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DvApi32;

namespace PelmeVo.Classes {
    public partial class TobitController : IDisposable {
        public MailFolders ReadFolderHirachy(Archives archives,
                                             ref MailFolder parentFolder) {
            var ret = new MailFolders();

            for (int i = 0; i < archives.Count; i++) {
                Archive ach = (Archive)archives.Item(i);
                if (_readFolders.ContainsKey(ach.ID)) {
                    MailFolder folder = _readFolders[ach.ID];

                    if (folder != null && ret[ach.ID] == null) {
                        ret.AddMailFolder(folder);
                        continue;
                    }
                }

                MailFolder neuerOrdner = new MailFolder();
                neuerOrdner.ID = ach.ID;
                MailFolder folderTmp = neuerOrdner;
                Misc.Logger.Debug(string.Format("{0} {1} {2}", ach.DisplayName, ach.FullPath, ach.ID));
                Misc.Logger.Debug("1");
                folderTmp.Archive = ach;
                Misc.Logger.Debug("2");
                folderTmp.DisplayName = ach.DisplayName;
                if (string.IsNullOrEmpty(folderTmp.DisplayName)) {
                    folderTmp.DisplayName = "Ordner";
                }
                Misc.Logger.Debug("3");
                folderTmp.Name = ach.DisplayName;
                if (string.IsNullOrEmpty(folderTmp.Name)) {
                    folderTmp.Name = "Ordner";
                }
                Misc.Logger.Debug("4");
                folderTmp.Parent = parentFolder;
                Misc.Logger.Debug("5");
                switch ((DvArchiveDisplayTypes)ach.DisplayType) {
                    case DvArchiveDisplayTypes.DvDisplayAsInBox:
                        folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.InBox;
                        break;
                    case DvArchiveDisplayTypes.DvDisplayAsOutBox:
                        folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.OutBox;
                        break;
                    default:
                        folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.Standardfolder;
                        break;
                }
                Misc.Logger.Debug("6");
                if (folderTmp.ID.Equals(_archivTrash.ID)) {
                    folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.Waste;
                }
                Misc.Logger.Debug("7");
                Archive specialArchiv = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalDrafts);
                Misc.Logger.Debug("8");
                if (folderTmp.ID.Equals(specialArchiv.ID)) {
                    folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.Draft;
                }
                Misc.Logger.Debug("9");
                if (specialArchiv != null && Marshal.IsComObject(specialArchiv)) {
                    Marshal.ReleaseComObject(specialArchiv);
                    specialArchiv =
                        null;
                }
                Misc.Logger.Debug("10");
                specialArchiv =
                    _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalIn);
                Misc.Logger.Debug("11");
                if (folderTmp.ID.Equals(specialArchiv.ID)) {
                    folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.InBox;
                }
                Misc.Logger.Debug("12");
                if (specialArchiv != null && Marshal.IsComObject(specialArchiv)) {
                    Marshal.ReleaseComObject(specialArchiv);
                    specialArchiv =
                        null;
                }
                Misc.Logger.Debug("13");
                specialArchiv =
                    _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalOut);
                Misc.Logger.Debug("14");
                if (folderTmp.ID.Equals(specialArchiv.ID)) {
                    folderTmp.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.OutBox;
                }
                Misc.Logger.Debug("15");
                if (specialArchiv != null && Marshal.IsComObject(specialArchiv)) {
                    Marshal.ReleaseComObject(specialArchiv);
                    specialArchiv =
                        null;
                }
                Misc.Logger.Debug("16");
                if (!_readFolders.ContainsKey(folderTmp.ID)) {
                    _readFolders.Add(folderTmp.ID, folderTmp);
                }
                Misc.Logger.Debug("17");
                ret.AddMailFolder(folderTmp);
                Misc.Logger.Debug("18");
                Archives arc = ach.Archives;
                Misc.Logger.Debug("19");
                folderTmp.Folders = ReadFolderHirachy(arc, ref folderTmp);
                Misc.Logger.Debug("20");
                if (arc != null && Marshal.IsComObject(arc)) {
                    Marshal.ReleaseComObject(arc);
                    arc = null;
                }
                Misc.Logger.Debug("21");
            }
            if (archives != null && Marshal.IsComObject(archives)) {
                Marshal.ReleaseComObject(archives);
                archives = null;
            }
            Misc.Logger.Debug("22");
            ret.Sort();
            Misc.Logger.Debug("23");
            return ret;
        }

        private string GetDavidTemplateFile() {
            string template;
            if (GetDavidTemplateFileFromDic(out template)) return template;
            return GetDavidTemplateFileFromReg();
        }

        /// <summary>
        ///     Ermittelt das Template File Path aus der DIC.CFG Datei
        /// </summary>
        private bool GetDavidTemplateFileFromDic(out string template) {
            Archive archive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonal);

            try {
                string pathPersonal = archive.ID.ToString();

                if (!File.Exists(Path.Combine(pathPersonal, "dic.cfg"))) {
                    template = null;
                    return false;
                }

                string text = File.ReadAllText(Path.Combine(pathPersonal, "dic.cfg"), Encoding.ASCII);

                int index = text.IndexOf("TemplateFN\0", StringComparison.OrdinalIgnoreCase);

                if (index == -1) {
                    template = null;
                    return false;
                }

                index += "TemplateFN\0".Length;

                int indexEnd = text.IndexOf("\0", index, StringComparison.OrdinalIgnoreCase);

                template = indexEnd == -1 ? text.Substring(index) : text.Substring(index, indexEnd - index);
                return true;
            }
            finally {
                if (archive != null && Marshal.IsComObject(archive)) {
                    Marshal.FinalReleaseComObject(archive);
                    archive =
                        null;
                }
            }
        }
    }
}
