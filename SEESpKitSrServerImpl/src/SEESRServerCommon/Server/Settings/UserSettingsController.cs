using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Controller.Abstraction;

namespace SEESRServerCommon.Server.Settings
{
  /// <summary>
  /// The server's settings, loaded once at start from the settings XML.
  /// </summary>
  public class UserSettingsController : SettingsControllerBase
  {
    public static UserSettingsController I { get; } = new UserSettingsController();

    /// <summary>
    /// Replaces all settings with those of the file; throws when it cannot be read.
    /// </summary>
    public void Load(string settingsFilePath)
    {
      Settings = SettingsFile.Load(settingsFilePath);
    }

    /// <summary>
    /// The author's stored (still encrypted) encryption password, or null.
    /// </summary>
    public string GetEncryptionPassword(string author)
    {
      return Settings.GetEncryptionPassword(author);
    }
  }
}
