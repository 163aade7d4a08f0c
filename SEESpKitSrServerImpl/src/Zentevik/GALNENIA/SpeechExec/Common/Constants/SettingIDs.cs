/*
 * Declares the IDs of the settings the server looks up in its settings XML, grouped into SpeechKit
 * server and queue, recording profile, templates, and licence server and group settings. Each ID's
 * text comes from the field's own name through nameof, so renaming a field changes the XML id it
 * matches. The SettingKind is what SettingItem.Create uses to choose the item type: String
 * settings read as text, empty when missing. Int settings throw FormatException when missing or
 * not a number. Bool settings read as false when missing.
 */
using Zentevik.GALNENIA.SpeechExec.Common.IDs;

namespace Zentevik.GALNENIA.SpeechExec.Common.Constants
{
  /// <summary>
  /// The settings the server reads; each ID is the member's name.
  /// </summary>
  public static class SettingIDs
  {
    // SpeechKit server and queue
    public static readonly SettingID SR_SpeechKit_ServerName = new SettingID(nameof(SR_SpeechKit_ServerName), SettingKind.String);
    /// <summary>
    /// Int kind, so the settings XML must hold a number here; a missing or non-numeric value throws
    /// FormatException when the item is made.
    /// </summary>
    public static readonly SettingID SR_SpeechKit_ServerPort = new SettingID(nameof(SR_SpeechKit_ServerPort), SettingKind.Int);
    /// <summary>Stored encrypted (Encryption's stored-secret form).</summary>
    public static readonly SettingID SR_SpeechKit_OrganizationToken = new SettingID(nameof(SR_SpeechKit_OrganizationToken), SettingKind.String);
    /// <summary>
    /// String kind, so a missing Item reads as empty text rather than failing.
    /// </summary>
    public static readonly SettingID SR_SpeechKit_SRServerQueuedDictationsPath = new SettingID(nameof(SR_SpeechKit_SRServerQueuedDictationsPath), SettingKind.String);
    /// <summary>A FileSystemWatcherSubfolderHierarchyLevelsEnum name or number.</summary>
    public static readonly SettingID SR_SpeechKit_SRServerQueuedDictationsSubfolderLevels = new SettingID(nameof(SR_SpeechKit_SRServerQueuedDictationsSubfolderLevels), SettingKind.String);
    /// <summary>
    /// Int kind like the other numeric queue settings below; each one needs a numeric value in the
    /// XML, or reading it throws FormatException.
    /// </summary>
    public static readonly SettingID SR_SpeechKit_SRServerQueueProcessingRetryDelayInSeconds = new SettingID(nameof(SR_SpeechKit_SRServerQueueProcessingRetryDelayInSeconds), SettingKind.Int);
    public static readonly SettingID SR_SpeechKit_SRServerMaxNumberOfJobs = new SettingID(nameof(SR_SpeechKit_SRServerMaxNumberOfJobs), SettingKind.Int);
    public static readonly SettingID SR_SpeechKit_SRServerMaxNumberOfRetries = new SettingID(nameof(SR_SpeechKit_SRServerMaxNumberOfRetries), SettingKind.Int);
    public static readonly SettingID SR_SpeechKit_SRServerExtraTimeoutInSeconds = new SettingID(nameof(SR_SpeechKit_SRServerExtraTimeoutInSeconds), SettingKind.Int);
    public static readonly SettingID SR_SpeechKit_SRServerAudioLengthBasedTimeoutFactor = new SettingID(nameof(SR_SpeechKit_SRServerAudioLengthBasedTimeoutFactor), SettingKind.Int);
    public static readonly SettingID SR_SpeechKit_LanguageAndTopicsList = new SettingID(nameof(SR_SpeechKit_LanguageAndTopicsList), SettingKind.String);

    // SpeechKit recording profile
    public static readonly SettingID SR_Master_AllowSpeechKit = new SettingID(nameof(SR_Master_AllowSpeechKit), SettingKind.Bool);
    /// <summary>
    /// Bool kind: a missing value reads as false, while text other than true or false throws
    /// FormatException.
    /// </summary>
    public static readonly SettingID SR_SpeechKit_UsePredefinedProfile = new SettingID(nameof(SR_SpeechKit_UsePredefinedProfile), SettingKind.Bool);
    public static readonly SettingID SR_SpeechKit_ProfileName = new SettingID(nameof(SR_SpeechKit_ProfileName), SettingKind.String);
    public static readonly SettingID SR_SpeechKit_UsePredefinedProfileNameForOfflineSR = new SettingID(nameof(SR_SpeechKit_UsePredefinedProfileNameForOfflineSR), SettingKind.Bool);

    // Templates
    public static readonly SettingID Rules_EnableTemplates = new SettingID(nameof(Rules_EnableTemplates), SettingKind.Bool);
    public static readonly SettingID Rules_DefaultTemplatePath = new SettingID(nameof(Rules_DefaultTemplatePath), SettingKind.String);
    public static readonly SettingID Rules_UserTemplates = new SettingID(nameof(Rules_UserTemplates), SettingKind.String);

    // Licence server and group settings
    public static readonly SettingID SRServer_LicenseServerName = new SettingID(nameof(SRServer_LicenseServerName), SettingKind.String);
    public static readonly SettingID SRServer_LicenseServerPort = new SettingID(nameof(SRServer_LicenseServerPort), SettingKind.Int);
    /// <summary>
    /// GroupSettingsManager resolves this through DirectoryHelper.resolvePath; the folder holds
    /// each author's settings XML, named after the author with ".xml" appended.
    /// </summary>
    public static readonly SettingID GroupSettings_CentralUserConfigDirectoryPath = new SettingID(nameof(GroupSettings_CentralUserConfigDirectoryPath), SettingKind.String);
  }
}
