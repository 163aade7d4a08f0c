namespace Zentevik.GALNENIA.SpeechExec
{
  public static class IDs
  {
    /// <summary>
    /// The kinds of folder a FolderItem stands for; the server watches plain folders only.
    /// </summary>
    public enum FolderType
    {
      GENERIC_FOLDER = 0,
    }
  }
}
