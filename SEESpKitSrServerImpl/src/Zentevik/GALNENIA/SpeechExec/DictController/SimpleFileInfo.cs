namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// A dictation's audio file, by full path.
  /// </summary>
  public class SimpleFileInfo
  {
    public SimpleFileInfo(string fullName)
    {
      FullName = fullName;
    }

    public string FullName { get; }
  }
}
