namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  public interface IDictationFileManager
  {
    /// <summary>
    /// Copies the document beside the audio file (the audio's base name with the document's
    /// extension) and stores that file name in the named property of the dictation's XML.
    /// </summary>
    void AttachDocument(string audioFilePath, string propertyName, string documentFilePath);
  }
}
