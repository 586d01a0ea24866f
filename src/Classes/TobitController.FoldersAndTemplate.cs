/*
 * Builds a tree of MailFolder objects from the DvApi32 archive hierarchy and finds the path of a
 * template file. ReadFolderHirachy walks an Archives collection depth first. It reuses folders
 * already cached in _readFolders, or else builds a new MailFolder whose Type comes from the
 * archive's display type and then from comparisons with the trash, drafts, in and out special
 * archives. It recurses into each archive's sub-archives and releases the collection it was
 * handed. It depends on _davidAccount and _archivTrash, which Initialize sets.
 * GetDavidTemplateFile tries a TemplateFN entry in dic.cfg first and calls
 * GetDavidTemplateFileFromReg only when that lookup returns false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DvApi32;

namespace PelmeVo.Classes {
    public partial class TobitController : IDisposable {
        /// <summary>
        /// Returns the sorted folders of one level and sets parentFolder as each new folder's
        /// Parent. Passing it by ref lets newFolder be handed down as the parent of the recursive
        /// call. The archives collection is released before returning, so callers must not use it
        /// afterwards.
        /// </summary>
        public MailFolders ReadFolderHirachy(Archives archives,
                                             ref MailFolder parentFolder) {
            var folders = new MailFolders();

            for (int i = 0; i < archives.Count; i++) {
                Archive archive = archives.Item(i);
                // A folder cached under this ID is reused only when this level's list has no entry
                // with that ID yet. Otherwise the code falls through and builds a fresh MailFolder
                // for the same ID.
                if (_readFolders.ContainsKey(archive.ID)) {
                    MailFolder folder = _readFolders[archive.ID];

                    if (folder != null && folders[archive.ID] == null) {
                        folders.AddMailFolder(folder);
                        continue;
                    }
                }

                MailFolder newFolder = new MailFolder();
                newFolder.ID = archive.ID;
                Misc.Logger.Debug(string.Format("{0} {1} {2}", archive.DisplayName, archive.FullPath, archive.ID));
                Misc.Logger.Debug("1");
                newFolder.Archive = archive;
                Misc.Logger.Debug("2");
                newFolder.DisplayName = archive.DisplayName;
                // A null or empty display name becomes the fixed text "Ordner" for both
                // DisplayName and Name.
                if (string.IsNullOrEmpty(newFolder.DisplayName)) {
                    newFolder.DisplayName = "Ordner";
                }
                Misc.Logger.Debug("3");
                newFolder.Name = archive.DisplayName;
                if (string.IsNullOrEmpty(newFolder.Name)) {
                    newFolder.Name = "Ordner";
                }
                Misc.Logger.Debug("4");
                newFolder.Parent = parentFolder;
                Misc.Logger.Debug("5");
                // The display type gives a first Type, which the checks below may override. They
                // run in order and the last match wins: trash, then drafts, then personal in, then
                // personal out.
                switch (archive.DisplayType) {
                    case DvArchiveDisplayTypes.DvDisplayAsInBox:
                        newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.InBox;
                        break;
                    case DvArchiveDisplayTypes.DvDisplayAsOutBox:
                        newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.OutBox;
                        break;
                    default:
                        newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.Standardfolder;
                        break;
                }
                Misc.Logger.Debug("6");
                // IDs are strings compared with Equals, so they must match exactly, including
                // case.
                if (newFolder.ID.Equals(_archivTrash.ID)) {
                    newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.Waste;
                }
                Misc.Logger.Debug("7");
                // Each special archive is fetched fresh for one comparison and released straight
                // after. The same variable is reused for the drafts, in and out archives.
                Archive specialArchiv = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonalDrafts);
                Misc.Logger.Debug("8");
                if (newFolder.ID.Equals(specialArchiv.ID)) {
                    newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.Draft;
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
                if (newFolder.ID.Equals(specialArchiv.ID)) {
                    newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.InBox;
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
                if (newFolder.ID.Equals(specialArchiv.ID)) {
                    newFolder.Type = Cobra.Common.MailManager.Interfaces.MailFolderType.OutBox;
                }
                Misc.Logger.Debug("15");
                if (specialArchiv != null && Marshal.IsComObject(specialArchiv)) {
                    Marshal.ReleaseComObject(specialArchiv);
                    specialArchiv =
                        null;
                }
                Misc.Logger.Debug("16");
                // The cache keeps only the first MailFolder seen for an ID. A later folder with
                // the same ID still goes into this level's list but not into _readFolders.
                if (!_readFolders.ContainsKey(newFolder.ID)) {
                    _readFolders.Add(newFolder.ID, newFolder);
                }
                Misc.Logger.Debug("17");
                folders.AddMailFolder(newFolder);
                Misc.Logger.Debug("18");
                Archives subArchives = archive.Archives;
                Misc.Logger.Debug("19");
                // The child level is built before the loop moves on, so the tree fills depth
                // first. The recursive call releases subArchives itself at its end.
                newFolder.Folders = ReadFolderHirachy(subArchives, ref newFolder);
                Misc.Logger.Debug("20");
                if (subArchives != null && Marshal.IsComObject(subArchives)) {
                    Marshal.ReleaseComObject(subArchives);
                    subArchives = null;
                }
                Misc.Logger.Debug("21");
            }
            if (archives != null && Marshal.IsComObject(archives)) {
                Marshal.ReleaseComObject(archives);
                archives = null;
            }
            Misc.Logger.Debug("22");
            // Sorting happens per level, after all folders of this level and their subtrees were
            // added.
            folders.Sort();
            Misc.Logger.Debug("23");
            return folders;
        }

        /// <summary>
        /// The registry fallback runs only when the dic.cfg lookup returns false. A TemplateFN
        /// entry found with an empty value is returned as an empty string.
        /// </summary>
        private string GetDavidTemplateFile() {
            string template;
            if (GetDavidTemplateFileFromDic(out template)) return template;
            return GetDavidTemplateFileFromReg();
        }

        /// <summary>
        ///     Ermittelt das Template File Path aus der DIC.CFG Datei
        /// </summary>
        private bool GetDavidTemplateFileFromDic(out string template) {
            // The personal archive's ID is used as a directory path, and dic.cfg must lie directly
            // in that directory.
            Archive archive = _davidAccount.GetSpecialArchive(DvArchiveTypes.DvArchivePersonal);

            try {
                string pathPersonal = archive.ID.ToString();

                if (!File.Exists(Path.Combine(pathPersonal, "dic.cfg"))) {
                    template = null;
                    return false;
                }

                string text = File.ReadAllText(Path.Combine(pathPersonal, "dic.cfg"), Encoding.ASCII);

                // The file is read as null-separated ASCII text, and the key is matched
                // case-insensitively. Example: for the text TemplateFN␀abc.tpl␀rest, the index
                // moves past the 11-character key and the substring up to the next null gives
                // abc.tpl. Without a closing null, the value runs to the end of the file.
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
                // The finally block frees the archive on every exit path: both early false
                // returns, the success path and any exception from reading the file.
                if (archive != null && Marshal.IsComObject(archive)) {
                    Marshal.FinalReleaseComObject(archive);
                    archive =
                        null;
                }
            }
        }
    }
}
