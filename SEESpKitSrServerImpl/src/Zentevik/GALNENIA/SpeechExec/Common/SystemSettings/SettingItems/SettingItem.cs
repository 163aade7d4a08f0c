using Zentevik.GALNENIA.SpeechExec.Common.IDs;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems
{
  /// <summary>
  /// One setting as read from the settings XML; a missing setting reads as empty text.
  /// </summary>
  public abstract class SettingItem
  {
    protected SettingItem(SettingID id, string text)
    {
      ID = id;
      Text = text ?? "";
    }

    public SettingID ID { get; }

    /// <summary>The value attribute as written.</summary>
    public string Text { get; }

    /// <summary>
    /// Makes the item of the setting's kind; throws when the text is not of that kind.
    /// </summary>
    public static SettingItem Create(SettingID id, string text)
    {
      switch (id.Kind)
      {
        case SettingKind.Int:
          return new IntSettingItem(id, text);
        case SettingKind.Bool:
          return new BoolSettingItem(id, text);
        default:
          return new StringSettingItem(id, text);
      }
    }
  }
}
