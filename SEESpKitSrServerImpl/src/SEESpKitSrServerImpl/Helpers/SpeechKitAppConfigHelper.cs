using System.Configuration;
using Zentevik.GALNENIA.SpeechExec;

namespace SEESpKitSrServerImpl.Helpers
{
  /// <summary>
  /// Manages reading values from app.config file (which contains settings which could be changed manually before service start)
  /// </summary>
  public class SpeechKitAppConfigHelper
  {
    #region singleton class

    /// <summary>
    /// True if contents of TEMP job folder should not be deleted when the job is ready or removed/queued again.
    /// </summary>
    public static bool KeepTempJobFolderContents
    {
      get;
      private set;
    }

    #endregion

    /// <summary>
    /// Reads the setting once; later edits to app.config take effect only after Initialize runs
    /// again.
    /// </summary>
    public static void Initialize()
    {
      // KeepTempJobFolderContents is a boolean setting in the app.config, and the setting might be missing or its text cannot
      // be parsed to a boolean, so in this case it will be false.
      var reader = ConfigurationManager.AppSettings;
      string keepTempJobFolderContentsText = reader["SpKit.KeepTempJobFolderContents"];
      bool bKeepTempJobFolderContents = false;
      // A missing, blank or unparsable value leaves the flag false, because TryParse writes false
      // when it fails.
      if (!string.IsNullOrWhiteSpace(keepTempJobFolderContentsText))
      {
        bool.TryParse(keepTempJobFolderContentsText, out bKeepTempJobFolderContents);
      }

      KeepTempJobFolderContents = bKeepTempJobFolderContents;
    }
  }
}
