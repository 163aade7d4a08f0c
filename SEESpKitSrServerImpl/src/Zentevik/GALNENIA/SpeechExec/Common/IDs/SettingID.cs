namespace Zentevik.GALNENIA.SpeechExec.Common.IDs
{
  /// <summary>
  /// Names one setting: its ID is the id attribute of its Item in the settings XML, and its kind
  /// says which setting item reads it.
  /// </summary>
  public class SettingID
  {
    public SettingID(string id, SettingKind kind)
    {
      ID = id;
      Kind = kind;
    }

    public string ID { get; }

    public SettingKind Kind { get; }

    public override string ToString()
    {
      return ID;
    }
  }
}
