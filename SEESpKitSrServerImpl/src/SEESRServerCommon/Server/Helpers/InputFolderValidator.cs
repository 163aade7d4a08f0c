using System;
using System.IO;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SEESRServerCommon.Server.Helpers
{
  public static class InputFolderValidator
  {
    /// <summary>
    /// True when the folder exists (answering within DirectoryHelper's timeout) and a file can be
    /// written to it and deleted again.
    /// </summary>
    public static bool CheckInputFolderValidity(string folderPath)
    {
      if (string.IsNullOrWhiteSpace(folderPath) || !DirectoryHelper.directoryExistsWithTimeout(folderPath))
        return false;

      string probeFilePath = Path.Combine(folderPath, $"~access_check_{Guid.NewGuid():N}.tmp");
      try
      {
        File.WriteAllText(probeFilePath, "");
        File.Delete(probeFilePath);
        return true;
      }
      catch (Exception ex)
      {
        $"Folder is not writable: {folderPath}".LogError(ex);
        return false;
      }
    }
  }
}
