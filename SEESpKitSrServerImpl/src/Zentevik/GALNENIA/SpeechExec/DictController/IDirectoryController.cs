namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// Watches folders for dictations; its events arrive through DictationPropertyControl.
  /// </summary>
  public interface IDirectoryController
  {
    /// <summary>
    /// Starts watching the folder (and its subfolders when recursive) and sets handle to the new
    /// watch's handle. knownFiles are dictations the caller already has; the others found in the
    /// folder are reported as new.
    /// </summary>
    void AddDirectory(ref int handle, string path, bool recursive, SimpleFileInfo[] knownFiles);

    void RemoveDirectory(int handle);
  }
}
