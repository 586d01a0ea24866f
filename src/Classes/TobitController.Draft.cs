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
		private string GetNewDraft(string addressID, Guid mailGuid, List<string> to, out string text)
		{
			Misc.Logger.Info("TSLFC -> Erstellen eines neuen Entwurfs");
			Stopwatch stopwatch = new Stopwatch();
			text = string.Empty;
			bool flag = string.IsNullOrWhiteSpace(_davidTemplateFile) || !File.Exists(_davidTemplateFile);
			string text2 = string.Empty;
			Misc.Logger.Debug("TSLFC -> Vorlage = " + _davidTemplateFile);
			if (!flag)
			{
				Misc.Logger.Debug("TSLFC -> Erstellen einer neuen Nachricht aus der Vorlage");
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
				string[] files = Directory.GetFiles(path, "*.001");
				messageItem.Move(_archivTrash, false);
				stopwatch.Start();
				string[] files2;
				do
				{
					files2 = Directory.GetFiles(path, "*.001");
					if (files.Count().Equals(files2.Count()))
					{
						Thread.Sleep(1000);
					}
				}
				while (files.Count().Equals(files2.Count()) && stopwatch.ElapsedMilliseconds < 30000);
				stopwatch.Reset();
				string fileToLoad = (from n in files2
				where !files.Contains(n)
				select n).FirstOrDefault();
				Misc.Logger.Debug(string.Format("TSLFC -> Nach dem Kopieren gefundene Datei = {0}", fileToLoad));
				if (messageItem != null && Marshal.IsComObject(messageItem))
				{
					Marshal.FinalReleaseComObject(messageItem);
					messageItem = null;
				}
				if (!string.IsNullOrWhiteSpace(fileToLoad))
				{
					text2 = fileToLoad;
					stopwatch.Start();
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
				flag = string.IsNullOrWhiteSpace(text2);
				if (!flag)
				{
					Misc.Logger.Debug("TSLFC -> Kopie ändern");
					try
					{
						MailItem mailItem = (MailItem)_archivTrash.ItemFromID(text2, 34);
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
						string hTMLText = bodyText.HTMLText;
						IEnumerable<string> cIDs = GetCIDs(hTMLText);
						PlaceNewLinkTag(ref hTMLText);
						PlaceCobraAddressID(ref hTMLText, addressID);
						PlaceMailGuid(ref hTMLText, mailGuid);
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
						Misc.Logger.Debug("TSLFC -> HTML = " + hTMLText);
						if (_config.NewMailWithSubject)
						{
							mailItem.Subject = "IxnoTo Link for cobra Template";
						}
						else
						{
							mailItem.Subject = "";
						}
						bodyText.HTMLText = hTMLText;
						text = hTMLText;
						Attachments attachments = mailItem.Attachments;
						dynamic cdoMessage = bodyText;
						foreach (string item in cIDs)
						{
							try
							{
								string fileName = string.Empty;
								cdoMessage._MapResourceImageEx(item, out fileName);
								if (!string.IsNullOrWhiteSpace(fileName))
								{
									attachments.Add(fileName, "cid:" + item);
								}
							}
							catch (Exception ex2)
							{
								Misc.Logger.Error("TSLFC -> Fehler beim übertragen der cids in die neue Vorlage", ex2);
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
						files = Directory.GetFiles(path, "*.001");
						mailItem.Save(_archivTrash, DvMessageSelectionTypes.DvMsgSelEMail);
						stopwatch.Start();
						string[] files3;
						do
						{
							files3 = Directory.GetFiles(path, "*.001");
							if (files.Count().Equals(files3.Count()))
							{
								Thread.Sleep(1000);
							}
						}
						while (files.Count().Equals(files3.Count()) && stopwatch.ElapsedMilliseconds < 20000);
						stopwatch.Stop();
						fileToLoad = (from n in files3
						where !files.Contains(n)
						select n).FirstOrDefault();
						if (!string.IsNullOrWhiteSpace(fileToLoad))
						{
							text2 = fileToLoad;
						}
						else
						{
							text2 = string.Empty;
							flag = true;
						}
						Misc.Logger.Debug(string.Format("TSLFC -> Kopie im Papierkorb = {0}", fileToLoad));
						try
						{
							mailItem.Delete();
						}
						catch (Exception ex3)
						{
							Misc.Logger.Error("TSLFC -> Fehler beim Löschen der Kopie im Papierkorb", ex3);
						}
						if (mailItem != null && Marshal.IsComObject(mailItem))
						{
							Marshal.FinalReleaseComObject(mailItem);
							mailItem = null;
						}
					}
					catch (Exception ex4)
					{
						Misc.Logger.Error("TSLFC -> Fehler beim Ändern der Kopie der Vorlage", ex4);
						flag = true;
					}
				}
			}
			if (flag)
			{
				Misc.Logger.Debug("TSLFC-> Erstellen einer neuen Nachricht ohne Vorlage");
				try
				{
					flag = false;
					string text3 = _msgNewHTML;
					MailItem mailItem2 = (MailItem)_archivTrash.NewItem(DvItemTypes.DvEMailItem);
					if (_config.NewMailWithSubject)
					{
						mailItem2.Subject = "IxnoTo Link for cobra Template";
					}
					else
					{
						mailItem2.Subject = "";
					}
					PlaceNewLinkTag(ref text3);
					PlaceCobraAddressID(ref text3, addressID);
					PlaceMailGuid(ref text3, mailGuid);
					FormattedText bodyText2 = mailItem2.BodyText;
					bodyText2.HTMLText = text3;
					text = text3;
					if (to != null && to.Count > 0)
					{
						Addresses recipients2 = mailItem2.Recipients;
						to.ForEach(delegate(string f)
						{
							recipients2.Add(f, Missing.Value, Missing.Value);
						});
						if (recipients2 != null && Marshal.IsComObject(recipients2))
						{
							Marshal.ReleaseComObject(recipients2);
							recipients2 = null;
						}
					}
					string text4 = _archivTrash.ID;
					if (!text4.EndsWith("\\"))
					{
						text4 += "\\";
					}
					string[] files4 = Directory.GetFiles(text4, "*.001");
					mailItem2.Save(_archivTrash, DvMessageSelectionTypes.DvMsgSelEMail);
					stopwatch.Restart();
					string[] files5;
					do
					{
						files5 = Directory.GetFiles(text4, "*.001");
					}
					while (files4.Count().Equals(files5.Count()) && stopwatch.ElapsedMilliseconds < 20000);
					stopwatch.Stop();
					string fileToLoad2 = (from n in files5
					where !files4.Contains(n)
					select n).FirstOrDefault();
					if (!string.IsNullOrWhiteSpace(fileToLoad2))
					{
						text2 = fileToLoad2;
					}
					else
					{
						text2 = string.Empty;
					}
					try
					{
						mailItem2.Delete();
					}
					catch (Exception ex5)
					{
						Misc.Logger.Error("TSLFC -> Fehler beim Löschen der neuen Nachricht ohne Vorlage aus dem Papierkorb", ex5);
					}
					if (bodyText2 != null && Marshal.IsComObject(bodyText2))
					{
						Marshal.ReleaseComObject(bodyText2);
						bodyText2 = null;
					}
					if (mailItem2 != null && Marshal.IsComObject(mailItem2))
					{
						Marshal.ReleaseComObject(mailItem2);
						mailItem2 = null;
					}
				}
				catch (Exception ex6)
				{
					Misc.Logger.Error("TSLFC -> Fehler beim Erstellen einer neuen Nachricht ohne Vorlage", ex6);
					flag = true;
					text2 = string.Empty;
				}
			}
			return text2;
		}

		private void SetInitNewMailText(Archive archive, MessageItem2 messageItem2)
		{
			string empty = string.Empty;
			_trayIcon.BalloonTipTitle = "Zuordnung neuer Nachrichten";
			empty += $"Archiv: {((archive == null) ? string.Empty : archive.FullPath)}{Environment.NewLine}";
			empty = empty + "Nachricht: " + ((messageItem2 == null) ? string.Empty : messageItem2.Subject);
			_trayIcon.BalloonTipText = empty;
		}
	}
}
