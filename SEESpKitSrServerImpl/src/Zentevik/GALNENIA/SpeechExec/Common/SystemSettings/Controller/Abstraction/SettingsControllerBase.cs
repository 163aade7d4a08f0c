using Zentevik.GALNENIA.SpeechExec.Common.IDs;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Controller.Abstraction
{
  /// <summary>
  /// Typed reads of the loaded settings; before any load every setting is missing.
  /// </summary>
  public abstract class SettingsControllerBase
  {
    protected SettingsFile Settings { get; set; } = new SettingsFile();

    public StringSettingItem GetStringItem(SettingID id)
    {
      return new StringSettingItem(id, Settings.GetValue(id));
    }

    /// <summary>
    /// Throws FormatException when the setting is missing or not a number.
    /// </summary>
    public IntSettingItem GetIntItem(SettingID id)
    {
      return new IntSettingItem(id, Settings.GetValue(id));
    }

    public BoolSettingItem GetBoolItem(SettingID id)
    {
      return new BoolSettingItem(id, Settings.GetValue(id));
    }
  }
}
