namespace Zentevik.GALNENIA.SpeechExec.Common.IDs
{
  /// <summary>
  /// The kind of value a setting holds.
  /// </summary>
  public enum SettingKind
  {
    String,
    Int,
    Bool,
  }
}
