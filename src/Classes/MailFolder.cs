/*
 * Describes one mail folder backed by an Archive. Its mails come either from a collection that is
 * built once and cached, or from a fresh collection limited to a date range on each request.
 */
using System;
using Cobra.Common.MailManager.Interfaces;
using DvApi32;

namespace PelmeVo.Classes
{
    public class MailFolder: IMailFolder, ICloneable
    {
        public Archive Archive { get; set; }

        private Mails mails;

        IMails IMailFolder.GetMailsByFilter(DateTime from, DateTime to)
        {
            // Not cached: each call builds a new collection for the given date range.
            return new Mails(Archive, from, to);
        }

        public string ID { get; set; }

        public IMails Mails {
            get
            {
                // Built from the current Archive on first access; changing Archive later does not
                // rebuild a collection that is already cached.
                if (mails == null)
                {
                    mails = new Mails(Archive);
                }

                return mails;
            }
        }

        public string Name { get; set; }

        public IMailFolder Parent { get; set; }

        public MailFolderType Type { get; set; }

        public string DisplayName { get; set; }

        public IMailFolders Folders { get; set; }

        public object Clone()
        {
            // Shallow copy: the clone shares Archive, Folders, Parent and, if already built, the
            // cached mails collection.
            var folder = new MailFolder() { Archive = Archive, DisplayName = DisplayName, Folders = this.Folders, ID = ID, mails = mails, Name = Name, Parent = Parent, Type = Type };
            return folder;
          } 

        public FolderItemType DefaultItemType => FolderItemType.Mail;
        public bool PublicFolder => false;
    }
}
