namespace Zentevik.GALNENIA.SpeechExec.Common.Enums
{
  /// <summary>
  /// How many subfolder levels below a watched folder are watched too.
  /// </summary>
  public enum FileSystemWatcherSubfolderHierarchyLevelsEnum
  {
    None = 0,
    SubfolderHierarchyLevels0 = 0,
    One = 1,
    All = 10000,
  }
}
