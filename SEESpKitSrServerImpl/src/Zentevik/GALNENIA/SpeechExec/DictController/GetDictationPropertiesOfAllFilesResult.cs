namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// The dictations found in a folder: their audio files and, at the same index, their properties.
  /// </summary>
  public class GetDictationPropertiesOfAllFilesResult
  {
    public SimpleFileInfo[] FileInfos { get; set; }
    public IDictationProperty[] DictationProperties { get; set; }
  }
}
