using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.IDs;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings
{
  /// <summary>
  /// A settings XML in its plainest form, the server's and an author's alike:
  /// &lt;SpeechExecSettings&gt;
  ///   &lt;Item id="SR_SpeechKit_ServerName" value="localhost" /&gt;
  ///   &lt;Author name="alice" encryptionPassword="(stored-secret text)" /&gt;
  /// &lt;/SpeechExecSettings&gt;
  /// A later Item with the same id wins; author names ignore case.
  /// </summary>
  public class SettingsFile
  {
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.Ordinal);
    private readonly Dictionary<string, string> m_encryptionPasswords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Throws when the file is missing or is not XML.
    /// </summary>
    public static SettingsFile Load(string filePath)
    {
      var settingsFile = new SettingsFile();
      XElement root = XDocument.Load(filePath).Root;
      foreach (XElement item in root.Elements("Item"))
        settingsFile.m_values[(string)item.Attribute("id") ?? ""] = (string)item.Attribute("value") ?? "";
      foreach (XElement author in root.Elements("Author"))
        settingsFile.m_encryptionPasswords[(string)author.Attribute("name") ?? ""] = (string)author.Attribute("encryptionPassword");
      return settingsFile;
    }

    /// <summary>
    /// The value as written, or null when the file has no such Item.
    /// </summary>
    public string GetValue(SettingID id)
    {
      return m_values.TryGetValue(id.ID, out string value) ? value : null;
    }

    /// <summary>
    /// The author's stored (still encrypted) password, or null.
    /// </summary>
    public string GetEncryptionPassword(string author)
    {
      return author != null && m_encryptionPasswords.TryGetValue(author, out string password) ? password : null;
    }
  }
}
