/*
 * Runs the SR server's startup checks against values from UserSettingsController.I, and turns each
 * outcome into an SRServerPrecondition instead of an exception. Most checks return one step;
 * CheckDictationPropertyDefinitions appends to the caller's list through AddStep. The input-folder
 * check is the one that writes into the shared SpeechKitSettings.I, so code reading the watched
 * folder settings depends on it having passed. Both licence checks read the host and port through
 * ReadLicenseServerSettings, and only RequestSRServiceLicense uses the manager given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.IDs;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SEESRServerCommon.Server.Licensing;
using SEESRServerCommon.Server.Settings;

namespace SEESRServerCommon.Server.Helpers
{
  /// <summary>
  /// Startup checks shared by the SR servers. Each check catches its own exceptions and reports
  /// them as an Error step.
  /// </summary>
  public class CommonPreconditions
  {
    private const string ModuleName = nameof(CommonPreconditions);

    /// <summary>
    /// May be null; RequestSRServiceLicense then reports an Error step instead of calling it.
    /// </summary>
    private readonly SRServiceLicenseManager m_licenseManager;

    public CommonPreconditions(SRServiceLicenseManager licenseManager)
    {
      m_licenseManager = licenseManager;
    }

    /// <summary>
    /// A null list throws here, since nothing is checked before Add.
    /// </summary>
    public static void AddStep(List<SRServerPrecondition> prereqs, string stepName, PreconditionStatus status, Exception exception = null)
    {
      prereqs.Add(new SRServerPrecondition(stepName, status, exception));
    }

    /// <summary>
    /// The folder the setting names must exist and be writable. When it is, it becomes the watched
    /// folder in SpeechKitSettings, with the watched subfolder levels and the queue retry delay.
    /// </summary>
    public SRServerPrecondition CheckSRServerInputFolderValidity(SettingID inputFolderSettingID)
    {
      Trace.LogEnter(ModuleName, nameof(CheckSRServerInputFolderValidity));
      // The setting ID goes into the name first, so a failure while reading the value can still be
      // tied to its setting.
      string stepName = $"Checking SR server input folder ({inputFolderSettingID.ID})";
      try
      {
        // resolvePath turns a blank value into "", which CheckInputFolderValidity rejects before
        // any settings are stored.
        string folderPath = DirectoryHelper.resolvePath(UserSettingsController.I.GetStringItem(inputFolderSettingID).Value);
        // Added only after resolving, so an exception while reading or resolving leaves the path
        // out of the step name.
        stepName += $": {folderPath}";
        if (!InputFolderValidator.CheckInputFolderValidity(folderPath))
          return new SRServerPrecondition(stepName, PreconditionStatus.Error);

        // Enum.Parse ignores case; an unknown name throws, so the step becomes Error even though
        // the folder itself passed.
        SpeechKitSettings.I.WatchedSubfolderLevels = (FileSystemWatcherSubfolderHierarchyLevelsEnum)Enum.Parse(typeof(FileSystemWatcherSubfolderHierarchyLevelsEnum), UserSettingsController.I.GetStringItem(SettingIDs.SR_SpeechKit_SRServerQueuedDictationsSubfolderLevels).Value, true);
        SpeechKitSettings.I.QueueProcessingRetryDelayInSeconds = UserSettingsController.I.GetIntItem(SettingIDs.SR_SpeechKit_SRServerQueueProcessingRetryDelayInSeconds).IntValue;
        // Set last: if parsing or reading above throws, the path is not stored, though
        // WatchedSubfolderLevels may already have been.
        SpeechKitSettings.I.WatchedFolderPath = folderPath;
        return new SRServerPrecondition(stepName, PreconditionStatus.OK);
      }
      catch (Exception e)
      {
        return new SRServerPrecondition(stepName, PreconditionStatus.Error, e);
      }
    }

    /// <summary>
    /// The licence server needs a host name and a port from 1 to 65535.
    /// </summary>
    public SRServerPrecondition ValidateLicenseServerSettings()
    {
      Trace.LogEnter(ModuleName, nameof(ValidateLicenseServerSettings));
      string stepName = "Reading licence server settings";
      try
      {
        var (serverName, port) = ReadLicenseServerSettings();
        stepName += $": {serverName}:{port}";
        // An empty or malformed host gives UriHostNameType.Unknown; for example port 8080 passes,
        // while 0 or 70000 fails.
        bool valid = Uri.CheckHostName(serverName) != UriHostNameType.Unknown && port >= 1 && port <= 65535;
        return new SRServerPrecondition(stepName, valid ? PreconditionStatus.OK : PreconditionStatus.Error);
      }
      catch (Exception e)
      {
        return new SRServerPrecondition(stepName, PreconditionStatus.Error, e);
      }
    }

    /// <summary>
    /// Asks the licence manager for the SR service licence; a refusal is an Error.
    /// </summary>
    public SRServerPrecondition RequestSRServiceLicense()
    {
      Trace.LogEnter(ModuleName, nameof(RequestSRServiceLicense));
      string stepName = "Requesting SR service licence";
      try
      {
        var (serverName, port) = ReadLicenseServerSettings();
        stepName += $" from {serverName}:{port}";
        if (m_licenseManager == null)
          return new SRServerPrecondition(stepName + ": no licence manager", PreconditionStatus.Error);

        // The refusal reason goes into the step name, so it shows wherever the step is printed.
        if (!m_licenseManager.RequestLicense(serverName, port, out string refusalReason))
          return new SRServerPrecondition($"{stepName}: refused ({refusalReason})", PreconditionStatus.Error);

        return new SRServerPrecondition(stepName, PreconditionStatus.OK);
      }
      catch (Exception e)
      {
        return new SRServerPrecondition(stepName, PreconditionStatus.Error, e);
      }
    }

    private static (string serverName, int port) ReadLicenseServerSettings()
    {
      // A null server name would throw in Trim; both callers catch that and report an Error step
      // with the exception.
      return (UserSettingsController.I.GetStringItem(SettingIDs.SRServer_LicenseServerName).Value.Trim(),
        UserSettingsController.I.GetIntItem(SettingIDs.SRServer_LicenseServerPort).IntValue);
    }

    /// <summary>
    /// Every name must be defined in the dictation property definitions file beside the server.
    /// </summary>
    public void CheckDictationPropertyDefinitions(string[] propertyNames, List<SRServerPrecondition> prereqs)
    {
      Trace.LogEnter(ModuleName, nameof(CheckDictationPropertyDefinitions));
      // Built from the application base folder rather than the working directory, so the file
      // beside the server binaries is read whatever folder the process starts in.
      string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DictationPropertyDefinitions.FileName);
      string stepName = $"Checking dictation property definitions in {filePath}";
      try
      {
        List<string> definedNames = DictationPropertyDefinitions.LoadNames(filePath);
        // List.Contains compares case-sensitively, and a name repeated in propertyNames is listed
        // once for each time it appears, e.g. missing "A","A" gives "A, A".
        var missingNames = propertyNames.Where(name => !definedNames.Contains(name)).ToList();
        if (missingNames.Count > 0)
          AddStep(prereqs, $"{stepName}, missing: {string.Join(", ", missingNames)}", PreconditionStatus.Error);
        else
          AddStep(prereqs, stepName, PreconditionStatus.OK);
      }
      catch (Exception e)
      {
        // Also covers a null propertyNames array, which makes Where throw, and a definitions file
        // that cannot be loaded.
        AddStep(prereqs, stepName, PreconditionStatus.Error, e);
      }
    }
  }
}
