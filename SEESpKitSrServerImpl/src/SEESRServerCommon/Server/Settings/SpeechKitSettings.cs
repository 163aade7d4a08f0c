using Zentevik.GALNENIA.SpeechExec.Common.Enums;

namespace SEESRServerCommon.Server.Settings
{
  /// <summary>
  /// What the startup checks store for the queue and the jobs.
  /// </summary>
  public class SpeechKitSettings
  {
    public static SpeechKitSettings I { get; } = new SpeechKitSettings();

    public string WatchedFolderPath { get; set; }
    public FileSystemWatcherSubfolderHierarchyLevelsEnum WatchedSubfolderLevels { get; set; }
    public int QueueProcessingRetryDelayInSeconds { get; set; }
    public int MaxNumberOfSRJobs { get; set; }
    public int MaxNumberOfRetries { get; set; }
    public int ExtraTimeoutInSeconds { get; set; }
    /// <summary>Percent of the audio length.</summary>
    public int AudioLengthBasedTimeoutFactor { get; set; }
    public string ServiceUrl { get; set; }
    /// <summary>Decrypted.</summary>
    public string OrganizationToken { get; set; }
    /// <summary>Root of the job folders.</summary>
    public string TempFolderPath { get; set; }
  }
}
