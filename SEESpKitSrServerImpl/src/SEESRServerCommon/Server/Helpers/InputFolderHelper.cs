using System;
using System.IO;
using Zentevik.GALNENIA.SpeechExec;

namespace SEESRServerCommon.Server.Helpers
{
  /// <summary>
  /// Where the SpeechKit job folders go.
  /// </summary>
  public static class InputFolderHelper
  {
    public const string SRJobsRootFolderName = "SEESpKitSRJobs";

    public static string GetSRJobsRootFolder(string baseDirectoryPath)
    {
      return Path.Combine(baseDirectoryPath, SRJobsRootFolderName);
    }

    /// <summary>
    /// True when the folder exists afterwards.
    /// </summary>
    public static bool TryToCreateSRJobsRootFolder(string srJobsRootFolderPath)
    {
      try
      {
        return Directory.CreateDirectory(srJobsRootFolderPath).Exists;
      }
      catch (Exception ex)
      {
        $"Cannot create SR jobs root folder: {srJobsRootFolderPath}".LogError(ex);
        return false;
      }
    }

    /// <summary>
    /// Creates a new, uniquely named job folder under the root and returns its path, or "" on
    /// failure.
    /// </summary>
    public static string TryToCreateSRJobFolder(string srJobsRootFolderPath)
    {
      try
      {
        string jobFolderPath = Path.Combine(srJobsRootFolderPath, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(jobFolderPath);
        return jobFolderPath;
      }
      catch (Exception ex)
      {
        $"Cannot create SR job folder under: {srJobsRootFolderPath}".LogError(ex);
        return "";
      }
    }
  }
}
