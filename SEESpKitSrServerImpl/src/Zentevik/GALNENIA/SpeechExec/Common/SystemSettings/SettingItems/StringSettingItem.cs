/*
 * Wraps a setting read as plain text; Value returns that text unchanged, and empty when missing.
 */
using Zentevik.GALNENIA.SpeechExec.Common.IDs;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems
{
  public class StringSettingItem : SettingItem
  {
    public StringSettingItem(SettingID id, string text) : base(id, text)
    {
    }

    public string Value => Text;
  }
}
