/*
 * Holds one level of mail folders keyed by folder ID and searches the folder tree beneath it.
 * Lookups by ID, display name or type check this level first. On no match they descend depth-first
 * into each child's Folders in turn and return the first hit. Folders are added through
 * AddMailFolder, and Sort reorders them by display name.
 */
using System.Collections;
using System.Collections.Generic;
using Cobra.Common.MailManager.Interfaces;
using DvApi32;
using System.Linq;

namespace PelmeVo.Classes
{
    public class MailFolders : IMailFolders
    {
        /// <summary>
        /// Liste der MailFolder
        /// </summary>
        private Dictionary<string, IMailFolder> mailFolders = new Dictionary<string, IMailFolder>();

        public int Count
        {
            get { return mailFolders.Count; }
        }

        public IMailFolder GetFolderById(string id)
        {
            IMailFolder folder = null;
            if (id != null)
            {
                // TryGetValue leaves folder null when the key is absent, which starts the
                // recursive search below.
                mailFolders.TryGetValue(id, out folder);
                if (folder == null)
                {
                    foreach (var mailFolder in mailFolders.Values)
                    {
                        // Children without subfolders are skipped; the first subtree that finds
                        // the ID ends the search.
                        folder = mailFolder.Folders?.GetFolderById(id);
                        if (folder != null)
                            break;
                    }
                }
            }
            return folder;
        }

        public IMailFolder GetMailFolderByDisplayName(string displayName)
        {
            // Matching uses string.Equals, so it is exact and case-sensitive; a match on this
            // level wins over any deeper one.
            var folders = mailFolders.Values.Where(item => item.DisplayName.Equals(displayName));
            var folder = folders.FirstOrDefault();
            if (folder == null)
            {
                foreach (var mailFolder in mailFolders.Values)
                {
                    folder = mailFolder.Folders?.GetMailFolderByDisplayName(displayName);
                    if (folder != null)
                        break;
                }
            }


            return folder;
        }

        public IMailFolder GetMailFolderByType(MailFolderType type)
        {
            if (mailFolders != null)
            {
                var folders = mailFolders.Values.Where(item => item.Type.Equals(type));
                // When several folders on this level share the type, the first in the dictionary's
                // enumeration order is returned.
                var folder = folders != null && folders.Count() >= 1 ? folders.First() : null;
                if (folder == null)
                {
                    foreach (var mailFolder in mailFolders.Values)
                    {
                        if (mailFolder != null && mailFolder.Folders != null)
                        {
                            folder = mailFolder.Folders.GetMailFolderByType(type);
                            if (folder != null)
                                break;
                        }
                    }
                }
                return folder;
            }

            return null;
        }

        /// <summary>
        /// Owerwrite Indexer von Dictionery
        /// </summary>
        public IMailFolder this[string id]
        {
            get
            {
                // Null, empty, whitespace-only or unknown IDs yield null instead of throwing.
                if (!string.IsNullOrWhiteSpace(id) && mailFolders.ContainsKey(id))
                {
                    return mailFolders[id];
                }
                return null;
            }
        }

        public IMailFolder this[int index]
        {
            get
            {
                // Out-of-range indexes yield null; ElementAt walks the Values sequence, so each
                // access costs time linear in the position.
                if (index < mailFolders.Count && index >= 0)
                    return mailFolders.Values.ElementAt(index);
                else
                    return null;
            }
        }

        public IEnumerator<IMailFolder> GetEnumerator()
        {
            return mailFolders.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mailFolders.Values.GetEnumerator();
        }


        public void Sort()
        {
            // Rebuilds the dictionary from entries ordered by DisplayName; enumeration and the int
            // indexer read Values in the new dictionary's own order.
            mailFolders = mailFolders
                .OrderBy(x => x.Value.DisplayName)
                .ToDictionary(x => x.Key, x => x.Value);
        }

        public void AddMailFolder(MailFolder mailFolder)
        {
            // A folder whose ID is already present replaces the earlier entry rather than adding a
            // second one.
            mailFolders[mailFolder.ID] = mailFolder;
        }
    }
}
