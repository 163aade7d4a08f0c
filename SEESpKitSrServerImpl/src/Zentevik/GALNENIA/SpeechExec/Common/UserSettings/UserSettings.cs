using Zentevik.GALNENIA.SpeechExec.Common.IDs;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems;

namespace Zentevik.GALNENIA.SpeechExec.Common.UserSettings
{
  /// <summary>
  /// One author's settings XML (same format as the server's settings).
  /// </summary>
  public class UserSettings
  {
    private SettingsFile m_settings = new SettingsFile();

    public void initFromFile(string filePath)
    {
      m_settings = SettingsFile.Load(filePath);
    }

    /// <summary>
    /// The item of the setting's kind (BoolSettingItem, IntSettingItem or StringSettingItem).
    /// </summary>
    public SettingItem getItem(SettingID id)
    {
      return SettingItem.Create(id, m_settings.GetValue(id));
    }
  }
}
