/*
 * Reads the mail client's template file name and executable path from the Windows registry, and
 * edits HTML message bodies by collecting cid: references and inserting marker tags. The three
 * Place methods insert text the same way: before "</BODY" found case-insensitively, otherwise
 * before "</HTML>", otherwise at the end. Registry read errors are caught and logged, and the
 * caller gets an empty result.
 */
using System;
using System.Collections.Generic;
using static PelmeVo.Classes.Misc;
using Microsoft.Win32;
using DvApi32;

namespace PelmeVo.Classes
{
  public partial class TobitController : IDisposable
  {
    /// <summary>
    /// Reads CurrentServer under the current user's servers key, then reads TemplateFN from the
    /// subkey named after that server. Returns "" if any key or value is missing or blank.
    /// </summary>
    private string GetDavidTemplateFileFromReg()
    {
      var templateFn = string.Empty;

      try
      {
        using (var subKeyServers = Registry.CurrentUser.OpenSubKey(@"Software\Tobit\Tobit InfoCenter\Servers", false))
        {
          if (subKeyServers != null)
          {
            var currentServer = (string)subKeyServers.GetValue("CurrentServer");
            if (!string.IsNullOrWhiteSpace(currentServer))
            {
              using (var subKeyDavid = Registry.CurrentUser.OpenSubKey(@"Software\Tobit\Tobit InfoCenter\Servers\" + currentServer, false))
              {
                if (subKeyDavid != null)
                {
                  var storedTemplateFn = (string)subKeyDavid.GetValue("TemplateFN");
                  if (!string.IsNullOrWhiteSpace(storedTemplateFn))
                    templateFn = storedTemplateFn;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Error("TSLFC -> Fehler beim Lesen der Registry", ex);
      }

      return templateFn;
    }

    /// <summary>
    /// Tries four shell open command keys in a fixed order and returns the cleaned default value of
    /// the first one that exists. Cleaning removes "%1", cuts at the first "/" and trims, so
    /// "C:\x\app.exe /o %1" becomes "C:\x\app.exe".
    /// </summary>
    private static string GetDavidOpenPath()
    {
      var path = string.Empty;
      try
      {
        using (var subKeyServer = Registry.ClassesRoot.OpenSubKey(@"Applications\DVWIN32.EXE\shell\open\command", false))
        {
          if (subKeyServer != null)
          {

            var subKeyStringVal = subKeyServer.GetValue("");

            if (subKeyStringVal != null)
            {
              path = (string)subKeyStringVal;
              subKeyServer.Close();
              if (path.Contains("%1"))
                path = path.Replace("%1", string.Empty);
              if (path.Contains("/"))
                path = path.Remove(path.IndexOf("/"));
              return path.Trim();
            }
          }
        }

        using (var subKeyServer = Registry.ClassesRoot.OpenSubKey(@"tic\shell\open\command", false))
        {
          if (subKeyServer != null)
          {

            var subKeyStringVal = subKeyServer.GetValue("");

            if (subKeyStringVal != null)
            {
              path = (string)subKeyStringVal;
              subKeyServer.Close();
              if (path.Contains("%1"))
                path = path.Replace("%1", string.Empty);
              if (path.Contains("/"))
                path = path.Remove(path.IndexOf("/"));
              return path.Trim();
            }
          }
        }

        using (var subKeyServer = Registry.ClassesRoot.OpenSubKey(@"TobitInfoCenterAttachment\shell\open\command", false))
        {
          if (subKeyServer != null)
          {

            var subKeyStringVal = subKeyServer.GetValue("");

            if (subKeyStringVal != null)
            {
              path = (string)subKeyStringVal;
              subKeyServer.Close();
              if (path.Contains("%1"))
                path = path.Replace("%1", string.Empty);
              if (path.Contains("/"))
                path = path.Remove(path.IndexOf("/"));
              return path.Trim();
            }
          }
        }

        // The last fallback reads from the local machine hive instead of the classes root.
        using (var subKeyServer = Registry.LocalMachine.OpenSubKey(@"Software\Classes\itpc\shell\open\command", false))
        {
          if (subKeyServer != null)
          {

            var subKeyStringVal = subKeyServer.GetValue("");
            if (subKeyStringVal != null)
            {
              path = (string)subKeyStringVal;
              subKeyServer.Close();
              if (path.Contains("%1"))
                path = path.Replace("%1", string.Empty);
              if (path.Contains("/"))
                path = path.Remove(path.IndexOf("/"));
              return path.Trim();
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Info("TSLFC -> Fehler beim Lesen der Registry", ex);
      }

      return path;
    }

    /// <summary>
    /// Collects distinct cid: references in order of first appearance. Each pass drops everything
    /// up to and including "cid:", then ends the ID at the nearest double quote, space or "&gt;";
    /// "&lt;img src=\"cid:a1\"&gt;" yields "a1". An ID with no terminator, or of zero length, is
    /// skipped, and the loop stops once no "cid:" remains.
    /// </summary>
    private static IEnumerable<string> GetCIDs(string contend)
    {

      var ids = new List<string>();
      while (contend.Contains("cid:"))
      {
        var pos = contend.IndexOf("cid:");
        contend = contend.Remove(0, pos + 4);
        pos = contend.IndexOf("\"");
        var delimiterPos = contend.IndexOf(" ");
        if (delimiterPos >= 0 && (pos < 0 || delimiterPos < pos))
          pos = delimiterPos;
        delimiterPos = contend.IndexOf(">");
        if (delimiterPos >= 0 && (pos < 0 || delimiterPos < pos))
          pos = delimiterPos;
        if (pos >= 1)
        {
          var id = contend.Substring(0, pos);
          if (!ids.Contains(id))
            ids.Add(id);
        }
      }
      return ids;
    }
    /// <summary>
    /// An empty or whitespace body is replaced by _msgNewHTML. Otherwise MsgNewTag is inserted,
    /// unless the body already contains it.
    /// </summary>
    private void PlaceNewLinkTag(ref string contend)
    {
      if (string.IsNullOrWhiteSpace(contend))
      {
        contend = _msgNewHTML;
        return;
      }
      if (!contend.Contains(MsgNewTag))
      {
        var pos = contend.ToUpper().IndexOf("</BODY");
        if (pos.Equals(-1))
          pos = contend.ToUpper().IndexOf("</HTML>");
        if (pos >= 0)
          contend = contend.Insert(pos, MsgNewTag);
        else
          contend += MsgNewTag;
      }
    }
    /// <summary>
    /// The GUID tag is inserted on every call without looking for an existing one. The '#' in
    /// MsgMailGuid is replaced by the GUID's default string form.
    /// </summary>
    private void PlaceMailGuid(ref string contend, Guid mailGuid)
    {
      if (string.IsNullOrWhiteSpace(contend))
        contend = _msgNewHTML;

      var pos = contend.ToUpper().IndexOf("</BODY");
      if (pos.Equals(-1))
        pos = contend.ToUpper().IndexOf("</HTML>");
      if (pos >= 0)
        contend = contend.Insert(pos, MsgMailGuid.Replace("#", mailGuid.ToString()));
      else
        contend += MsgMailGuid.Replace("#", mailGuid.ToString());
    }

    /// <summary>
    /// Ensures the body contains the MsgAddressidHas marker and an ID tag built from
    /// MsgAddressidID, with '#' replaced by addressID. A found ID tag is replaced rather than added
    /// to.
    /// </summary>
    private static void PlaceCobraAddressID(ref string contend, string addressID)
    {
      int pos;

      // The marker check ignores case, but the ID tag search below is case-sensitive.
      if (contend.IndexOf(MsgAddressidHas, StringComparison.OrdinalIgnoreCase) == -1)
      {
        pos = contend.ToUpper().IndexOf("</BODY");
        if (pos.Equals(-1))
          pos = contend.ToUpper().IndexOf("</HTML>");
        if (pos >= 0)
        {
          contend = contend.Insert(pos, MsgAddressidHas);
          // The closing tag is searched for again because inserting the marker moved it later in
          // the string.
          pos = contend.ToUpper().IndexOf("</BODY");
          if (pos.Equals(-1))
            pos = contend.ToUpper().IndexOf("</HTML>");
          contend = contend.Insert(pos, MsgAddressidID.Replace("#", addressID));
        }
        else
        {
          contend += MsgAddressidHas;
          contend += MsgAddressidID.Replace("#", addressID);
        }
      }
      else
      {
        // An existing ID tag is found by the part of MsgAddressidID before '#' and removed up to
        // and including the next '>'. The new tag then goes before the closing tag, not where the
        // old one stood.
        var idTagStart = contend.IndexOf(MsgAddressidID.Substring(0, MsgAddressidID.IndexOf("#")));
        if (idTagStart == -1)
        {
          pos = contend.ToUpper().IndexOf("</BODY");
          if (pos.Equals(-1))
            pos = contend.ToUpper().IndexOf("</HTML>");
          if (pos >= 0)
            contend = contend.Insert(pos, MsgAddressidID.Replace("#", addressID));
          else
            contend += MsgAddressidID.Replace("#", addressID);
        }
        else
        {
          var idTagEnd = contend.IndexOf(">", idTagStart);
          contend = contend.Remove(idTagStart, idTagEnd - idTagStart + 1);
          pos = contend.ToUpper().IndexOf("</BODY");
          if (pos.Equals(-1))
            pos = contend.ToUpper().IndexOf("</HTML>");
          if (pos >= 0)
            contend = contend.Insert(pos, MsgAddressidID.Replace("#", addressID));
          else
            contend += MsgAddressidID.Replace("#", addressID);
        }
      }
    }

  }
}
