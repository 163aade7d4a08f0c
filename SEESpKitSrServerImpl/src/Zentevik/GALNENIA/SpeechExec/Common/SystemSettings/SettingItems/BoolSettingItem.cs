using Zentevik.GALNENIA.SpeechExec.Common.IDs;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems
{
  /// <summary>
  /// A missing value is false; any text other than true or false throws FormatException.
  /// </summary>
  public class BoolSettingItem : SettingItem
  {
    public BoolSettingItem(SettingID id, string text) : base(id, text)
    {
      BoolValue = Text.Trim().Length > 0 && bool.Parse(Text.Trim());
    }

    public bool BoolValue { get; }
  }
}
