/*
 * Prepares a new draft message in the Tobit trash archive and builds tray balloon text.
 * GetNewDraft moves a configured template into the trash and fills its HTML with a link tag, the
 * cobra address ID and a mail Guid. It then adds recipients and inline images, saves the result as
 * a new message and deletes the working copy. When the template is missing or any step fails, it
 * builds the same message from _msgNewHTML instead. Because these calls do not hand back the new
 * entry's ID, each move or save is followed by polling the trash directory for a *.001 file that
 * was not there before, and that file path becomes the draft ID.
 */
using Cobra.Common;
using CodersLab.Windows.Controls;
using DvApi32;
using Microsoft.CSharp;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PelmeVo.Forms;

namespace PelmeVo.Classes
{
	public partial class TobitController : IDisposable
	{
		/// <summary>
		/// Returns the file path of the saved draft in the trash archive, or an empty string when
		/// no new file appeared, and passes the HTML that was written back through htmlBody. The
		/// template is used only when its path is set and the file exists.
		/// </summary>
		private string GetNewDraft(string addressID, Guid mailGuid, List<string> to, out string htmlBody)
		{
			Misc.Logger.Info("TSLFC -> Erstellen eines neuen Entwurfs");
			Stopwatch stopwatch = new Stopwatch();
			htmlBody = string.Empty;
			bool createWithoutTemplate = string.IsNullOrWhiteSpace(_davidTemplateFile) || !File.Exists(_davidTemplateFile);
			string draftID = string.Empty;
			Misc.Logger.Debug("TSLFC -> Vorlage = " + _davidTemplateFile);
			if (!createWithoutTemplate)
			{
				Misc.Logger.Debug("TSLFC -> Erstellen einer neuen Nachricht aus der Vorlage");
				// The template's archive is looked up from the template's directory. The archive
				// wrapper is released right away while the entry is kept.
				Archive archive = _davidAccount.ArchiveFromID(Path.GetDirectoryName(_davidTemplateFile));
				MessageItem2 messageItem = archive.GetArchiveEntryByID(_davidTemplateFile);
				if (archive != null && Marshal.IsComObject(archive))
				{
					Marshal.FinalReleaseComObject(archive);
					archive = null;
				}
				string path = _archivTrash.ID;
				if (!path.EndsWith("\\"))
				{
					path += "\\";
				}
				Misc.Logger.Debug("TSLFC -> Papierkorb = " + path);
				// New files are found by difference. The *.001 listing is taken before Move and
				// re-read once a second for up to 30 seconds until the count changes; then the
				// first name not in the old listing is taken. With 5 files before and 6 after, the
				// one extra name is the new entry.
				string[] filesBefore = Directory.GetFiles(path, "*.001");
				messageItem.Move(_archivTrash, false);
				stopwatch.Start();
				string[] filesAfterMove;
				do
				{
					filesAfterMove = Directory.GetFiles(path, "*.001");
					if (filesBefore.Count().Equals(filesAfterMove.Count()))
					{
						Thread.Sleep(1000);
					}
				}
				while (filesBefore.Count().Equals(filesAfterMove.Count()) && stopwatch.ElapsedMilliseconds < 30000);
				stopwatch.Reset();
				string fileToLoad = (from n in filesAfterMove
				where !filesBefore.Contains(n)
				select n).FirstOrDefault();
				Misc.Logger.Debug(string.Format("TSLFC -> Nach dem Kopieren gefundene Datei = {0}", fileToLoad));
				if (messageItem != null && Marshal.IsComObject(messageItem))
				{
					Marshal.FinalReleaseComObject(messageItem);
					messageItem = null;
				}
				if (!string.IsNullOrWhiteSpace(fileToLoad))
				{
					draftID = fileToLoad;
					stopwatch.Start();
					// The new entry may not be readable at once, so loading is retried until it
					// succeeds or 30 seconds have passed. This loop retries without pausing.
					do
					{
						try
						{
							messageItem = _archivTrash.GetArchiveEntryByID(fileToLoad);
						}
						catch (Exception ex)
						{
							Misc.Logger.Error("TSLFC -> Fehler beim auslesen der geladenen Vorlage.", ex);
							if (messageItem != null && Marshal.IsComObject(messageItem))
							{
								Marshal.FinalReleaseComObject(messageItem);
								messageItem = null;
							}
						}
					}
					while (messageItem == null && stopwatch.ElapsedMilliseconds < 30000);
					stopwatch.Reset();
				}
				if (messageItem != null && Marshal.IsComObject(messageItem))
				{
					Marshal.FinalReleaseComObject(messageItem);
					messageItem = null;
				}
				// If no new file was found, the template path is dropped and the message is built
				// from scratch below.
				createWithoutTemplate = string.IsNullOrWhiteSpace(draftID);
				if (!createWithoutTemplate)
				{
					Misc.Logger.Debug("TSLFC -> Kopie ändern");
					try
					{
						MailItem mailItem = (MailItem)_archivTrash.ItemFromID(draftID, 34);
						Fields fields = mailItem.Fields;
						Field field = fields.Item("FileName");
						Misc.Logger.Debug(string.Format("TSLFC -> Kopie = {0}.001", field.Value));
						if (field != null && Marshal.IsComObject(field))
						{
							Marshal.ReleaseComObject(field);
							field = null;
						}
						if (fields != null && Marshal.IsComObject(fields))
						{
							Marshal.ReleaseComObject(fields);
							fields = null;
						}
						FormattedText bodyText = mailItem.BodyText;
						string htmlText = bodyText.HTMLText;
						// CIDs are read from the template HTML before the placeholders are
						// inserted, so the inline images can be carried over afterwards.
						IEnumerable<string> cIDs = GetCIDs(htmlText);
						PlaceNewLinkTag(ref htmlText);
						PlaceCobraAddressID(ref htmlText, addressID);
						PlaceMailGuid(ref htmlText, mailGuid);
						if (to != null && to.Count > 0)
						{
							Addresses recipients = mailItem.Recipients;
							to.ForEach(delegate(string f)
							{
								recipients.Add(f, Missing.Value, Missing.Value);
							});
							if (recipients != null && Marshal.IsComObject(recipients))
							{
								Marshal.FinalReleaseComObject(recipients);
								recipients = null;
							}
						}
						Misc.Logger.Debug("TSLFC -> HTML = " + htmlText);
						if (_config.NewMailWithSubject)
						{
							mailItem.Subject = "IxnoTo Link for cobra Template";
						}
						else
						{
							mailItem.Subject = "";
						}
						bodyText.HTMLText = htmlText;
						htmlBody = htmlText;
						Attachments attachments = mailItem.Attachments;
						// Late-bound call on the body object: each CID is mapped to an image file,
						// which is attached under the name "cid:" plus the CID. A failing CID is
						// logged and skipped.
						dynamic cdoMessage = bodyText;
						foreach (string cid in cIDs)
						{
							try
							{
								string fileName = string.Empty;
								cdoMessage._MapResourceImageEx(cid, out fileName);
								if (!string.IsNullOrWhiteSpace(fileName))
								{
									attachments.Add(fileName, "cid:" + cid);
								}
							}
							catch (Exception ex)
							{
								Misc.Logger.Error("TSLFC -> Fehler beim übertragen der cids in die neue Vorlage", ex);
							}
						}
						if (cdoMessage != null && Marshal.IsComObject(cdoMessage))
						{
							Marshal.FinalReleaseComObject(cdoMessage);
							cdoMessage = null;
						}
						if (attachments != null && Marshal.IsComObject(attachments))
						{
							Marshal.ReleaseComObject(attachments);
							attachments = null;
						}
						if (bodyText != null && Marshal.IsComObject(bodyText))
						{
							Marshal.FinalReleaseComObject(bodyText);
							bodyText = null;
						}
						Misc.Logger.Debug("TSLFC -> Kopie im Papierkorb speichern");
						// Saving writes a new file. As before, the trash is polled once a second,
						// here for up to 20 seconds, and the new file becomes the draft ID while
						// the edited working copy is deleted. If no file appears, the method falls
						// back to building the message without the template.
						filesBefore = Directory.GetFiles(path, "*.001");
						mailItem.Save(_archivTrash, DvMessageSelectionTypes.DvMsgSelEMail);
						stopwatch.Start();
						string[] filesAfterSave;
						do
						{
							filesAfterSave = Directory.GetFiles(path, "*.001");
							if (filesBefore.Count().Equals(filesAfterSave.Count()))
							{
								Thread.Sleep(1000);
							}
						}
						while (filesBefore.Count().Equals(filesAfterSave.Count()) && stopwatch.ElapsedMilliseconds < 20000);
						stopwatch.Stop();
						fileToLoad = (from n in filesAfterSave
						where !filesBefore.Contains(n)
						select n).FirstOrDefault();
						if (!string.IsNullOrWhiteSpace(fileToLoad))
						{
							draftID = fileToLoad;
						}
						else
						{
							draftID = string.Empty;
							createWithoutTemplate = true;
						}
						Misc.Logger.Debug(string.Format("TSLFC -> Kopie im Papierkorb = {0}", fileToLoad));
						try
						{
							mailItem.Delete();
						}
						catch (Exception ex)
						{
							Misc.Logger.Error("TSLFC -> Fehler beim Löschen der Kopie im Papierkorb", ex);
						}
						if (mailItem != null && Marshal.IsComObject(mailItem))
						{
							Marshal.FinalReleaseComObject(mailItem);
							mailItem = null;
						}
					}
					catch (Exception ex)
					{
						// Any failure while editing the copy switches to the path without
						// template.
						Misc.Logger.Error("TSLFC -> Fehler beim Ändern der Kopie der Vorlage", ex);
						createWithoutTemplate = true;
					}
				}
			}
			// Builds the message from _msgNewHTML with the same subject rule, placeholders and
			// recipients, then saves it and detects the new file the same way.
			if (createWithoutTemplate)
			{
				Misc.Logger.Debug("TSLFC-> Erstellen einer neuen Nachricht ohne Vorlage");
				try
				{
					createWithoutTemplate = false;
					string htmlText = _msgNewHTML;
					MailItem mailItem = (MailItem)_archivTrash.NewItem(DvItemTypes.DvEMailItem);
					if (_config.NewMailWithSubject)
					{
						mailItem.Subject = "IxnoTo Link for cobra Template";
					}
					else
					{
						mailItem.Subject = "";
					}
					PlaceNewLinkTag(ref htmlText);
					PlaceCobraAddressID(ref htmlText, addressID);
					PlaceMailGuid(ref htmlText, mailGuid);
					FormattedText bodyText = mailItem.BodyText;
					bodyText.HTMLText = htmlText;
					htmlBody = htmlText;
					if (to != null && to.Count > 0)
					{
						Addresses recipients = mailItem.Recipients;
						to.ForEach(delegate(string f)
						{
							recipients.Add(f, Missing.Value, Missing.Value);
						});
						if (recipients != null && Marshal.IsComObject(recipients))
						{
							Marshal.ReleaseComObject(recipients);
							recipients = null;
						}
					}
					string path = _archivTrash.ID;
					if (!path.EndsWith("\\"))
					{
						path += "\\";
					}
					string[] filesBefore = Directory.GetFiles(path, "*.001");
					mailItem.Save(_archivTrash, DvMessageSelectionTypes.DvMsgSelEMail);
					stopwatch.Restart();
					string[] filesAfterSave;
					// This loop polls the directory without pausing, for up to 20 seconds.
					do
					{
						filesAfterSave = Directory.GetFiles(path, "*.001");
					}
					while (filesBefore.Count().Equals(filesAfterSave.Count()) && stopwatch.ElapsedMilliseconds < 20000);
					stopwatch.Stop();
					string fileToLoad = (from n in filesAfterSave
					where !filesBefore.Contains(n)
					select n).FirstOrDefault();
					if (!string.IsNullOrWhiteSpace(fileToLoad))
					{
						draftID = fileToLoad;
					}
					else
					{
						draftID = string.Empty;
					}
					try
					{
						mailItem.Delete();
					}
					catch (Exception ex)
					{
						Misc.Logger.Error("TSLFC -> Fehler beim Löschen der neuen Nachricht ohne Vorlage aus dem Papierkorb", ex);
					}
					if (bodyText != null && Marshal.IsComObject(bodyText))
					{
						Marshal.ReleaseComObject(bodyText);
						bodyText = null;
					}
					if (mailItem != null && Marshal.IsComObject(mailItem))
					{
						Marshal.ReleaseComObject(mailItem);
						mailItem = null;
					}
				}
				catch (Exception ex)
				{
					// On failure the method returns an empty draft ID.
					Misc.Logger.Error("TSLFC -> Fehler beim Erstellen einer neuen Nachricht ohne Vorlage", ex);
					createWithoutTemplate = true;
					draftID = string.Empty;
				}
			}
			return draftID;
		}

		/// <summary>
		/// Sets the tray icon's balloon title and text to the archive path and the message subject,
		/// using empty text for a null archive or message. It only sets the text and does not show
		/// the balloon.
		/// </summary>
		private void SetInitNewMailText(Archive archive, MessageItem2 messageItem2)
		{
			string balloonText = string.Empty;
			_trayIcon.BalloonTipTitle = "Zuordnung neuer Nachrichten";
			balloonText += $"Archiv: {((archive == null) ? string.Empty : archive.FullPath)}{Environment.NewLine}";
			balloonText = balloonText + "Nachricht: " + ((messageItem2 == null) ? string.Empty : messageItem2.Subject);
			_trayIcon.BalloonTipText = balloonText;
		}
	}
}
