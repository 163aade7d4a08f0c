using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SEESRServerCommon.Server.Settings;

namespace Zentevik.GALNENIA.SpeechExec.Common.GroupSettings
{
  /// <summary>
  /// Settings shared by a group of users, read from the server's settings.
  /// </summary>
  public class GroupSettingsManager
  {
    public static GroupSettingsManager I { get; } = new GroupSettingsManager();

    /// <summary>
    /// The folder holding each author's settings XML (author name + ".xml"); "" when not set.
    /// </summary>
    public string CentralUserConfigDirectoryPath => DirectoryHelper.resolvePath(UserSettingsController.I.GetStringItem(SettingIDs.GroupSettings_CentralUserConfigDirectoryPath).Value);
  }
}
