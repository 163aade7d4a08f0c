using System.Globalization;
using Zentevik.GALNENIA.SpeechExec.Common.IDs;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems
{
  /// <summary>
  /// A missing or non-numeric value throws FormatException when the item is made.
  /// </summary>
  public class IntSettingItem : SettingItem
  {
    public IntSettingItem(SettingID id, string text) : base(id, text)
    {
      IntValue = int.Parse(Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public int IntValue { get; }
  }
}
