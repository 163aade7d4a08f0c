/*
 * Supplies the precondition checks for the SpeechKit recognition server as two arrays of
 * delegates: blocking checks that each return one result, and non-blocking checks that append
 * their results to a caller-supplied list. Several checks store what they validate into the
 * SpeechKitSettings.I singleton (service URL, organization token, temp folder path, job, retry and
 * timeout limits), so later code reads these values from there. Shared folder, license and
 * dictation-property checks are delegated to CommonPreconditions. The connection check re-reads
 * the raw server settings rather than relying on the singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.IDs;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SEESRServerCommon.Server.Helpers;
using SEESRServerCommon.Server.Licensing;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.SpeechKit.Helpers;

namespace SEESpKitSrServerImpl.Helpers
{
  public class SpeechKitPreconditions
  {
    private const string ModuleName = nameof(SpeechKitPreconditions);

    #region Public methods

    /// <summary>
    /// One CommonPreconditions is built over the given license manager and shared by both
    /// license-related entries; the other entries are this instance's own methods.
    /// </summary>
    public Func<SRServerPrecondition>[] GetBlockingPreconditionFunctions(SRServiceLicenseManager licenseManager)
    {
      var commonPreconditions = new CommonPreconditions(licenseManager);

      var preconditionsFunctions = new Func<SRServerPrecondition>[]
      {
        CheckSRServerInputFolderValidity, //SpeechKit folder should exist and should be accessible
        ValidateSpeechKitServerSettings,
        commonPreconditions.ValidateLicenseServerSettings,
        CheckSpeechKitTempFolderValidity,
        commonPreconditions.RequestSRServiceLicense,
      };

      return preconditionsFunctions;
    }

    /// <summary>
    /// Each delegate appends its own steps to the list instead of returning a single result, so one
    /// check can report several steps; CheckSpeechKitSRServerSettings adds four.
    /// </summary>
    public Action<List<SRServerPrecondition>>[] GetNonBlockingPreconditionFunctions()
    {
      var preconditionsFunctions = new Action<List<SRServerPrecondition>>[]
      {
        CheckDictationPropertyDefinitions,
        CheckSpeechKitServerConnection,
        CheckSpeechKitSRServerSettings,
      };

      return preconditionsFunctions;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Checks whether the SpeechKit SR server input folder is valid
    /// </summary>
    public SRServerPrecondition CheckSRServerInputFolderValidity()
    {
      Trace.LogEnter(ModuleName, nameof(CheckSRServerInputFolderValidity));
      // No license manager is passed here, since only the folder check is used, fed the SpeechKit
      // queued-dictations path setting.
      var commonPreconditions = new CommonPreconditions(null);
      return commonPreconditions.CheckSRServerInputFolderValidity(SettingIDs.SR_SpeechKit_SRServerQueuedDictationsPath);
    }

    private SRServerPrecondition ValidateSpeechKitServerSettings()
    {
      Trace.LogEnter(ModuleName, nameof(ValidateSpeechKitServerSettings));
      string stepName = "Reading typist-role SpeechKit server settings from XML profile";

      // Builds the URL from the configured server name and port. An invalid URL ends the step with
      // Error before anything is stored.
      string serverUrl = SpeechKitServerAddressHelper.GetServerAddress(UserSettingsController.I.GetStringItem(SettingIDs.SR_SpeechKit_ServerName).Value, UserSettingsController.I.GetIntItem(SettingIDs.SR_SpeechKit_ServerPort).IntValue);

      if (DirectoryHelper.ValidateServiceUrl(serverUrl) != ServiceUrlValidationResult.OK)
        return new SRServerPrecondition(stepName, PreconditionStatus.Error);

      // Only a URL that passed validation reaches the shared settings.
      SpeechKitSettings.I.ServiceUrl = serverUrl;

      var organizationToken = UserSettingsController.I.GetStringItem(SettingIDs.SR_SpeechKit_OrganizationToken).Value;
      // Starts empty, so a decryption failure (logged and swallowed below) takes the same Error
      // path as a token that decrypts to an empty string.
      var decryptedOrganizationToken = "";
      try
      {
        decryptedOrganizationToken = Encryption.I.DecryptString(organizationToken);
      }
      catch (Exception ex)
      {
        Trace.LogError(ex);
      }
      if (string.IsNullOrEmpty(decryptedOrganizationToken))
        return new SRServerPrecondition(stepName, PreconditionStatus.Error);

      SpeechKitSettings.I.OrganizationToken = decryptedOrganizationToken;

      return new SRServerPrecondition(stepName, PreconditionStatus.OK);
    }

    /// <summary>
    /// Checks whether an accessible temp folder can be found for in-progress SpeechKit files.
    /// </summary>
    private SRServerPrecondition CheckSpeechKitTempFolderValidity()
    {
      Trace.LogEnter(ModuleName, nameof(CheckSpeechKitTempFolderValidity));

      string stepName = "Check if any TEMP folder is writable for SpeechKit in-progress files.";

      string tempFolderPath = "";
      try
      {
        // Tries an SR jobs root under the common application data folder first, then one under the
        // process temp path. The result is Error only if neither folder can be created.
        tempFolderPath = InputFolderHelper.GetSRJobsRootFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        if (!InputFolderHelper.TryToCreateSRJobsRootFolder(tempFolderPath))
        {
          tempFolderPath = InputFolderHelper.GetSRJobsRootFolder(Path.GetTempPath());
          if (!InputFolderHelper.TryToCreateSRJobsRootFolder(tempFolderPath))
          {
            stepName += " No accessible temp folder found.";
            return new SRServerPrecondition(stepName, PreconditionStatus.Error);
          }
        }

        // Adding the folder to the step name means both the OK result and a failed validity check
        // report which folder was tried.
        stepName += $" Found folder: {tempFolderPath}";

        if (!InputFolderValidator.CheckInputFolderValidity(tempFolderPath))
        {
          return new SRServerPrecondition(stepName, PreconditionStatus.Error);
        }
      }
      catch (Exception e)
      {
        // Any exception from the folder helpers becomes an Error result that carries the
        // exception, rather than propagating.
        return new SRServerPrecondition(stepName, PreconditionStatus.Error, e);
      }

      // The path is stored only after the folder was created and passed validation.
      SpeechKitSettings.I.TempFolderPath = tempFolderPath;
      return new SRServerPrecondition(stepName, PreconditionStatus.OK);
    }

    /// <summary>
    /// Checks the dictation property definitions used by SpeechKit recognition
    /// </summary>
    private void CheckDictationPropertyDefinitions(List<SRServerPrecondition> prereqs)
    {
      Trace.LogEnter(ModuleName, nameof(CheckDictationPropertyDefinitions));
      // These are the dictation properties SpeechKit recognition uses; the common check records
      // its findings into prereqs.
      string[] propertyNames = new string[]
      {
        "SRServerRecognitionResultCode",
        "SRServerRecognitionResultText",
        "SpeechKit_OfflineSR_RetryCount",
        "SpeechKit_OfflineSR_LastRecognitionServerHostName",
        "SpeechKit_OfflineSR_LastRecognitionStartedAtUTCDateTime",
        "SpeechKit_OfflineSR_LastRecognitionFinishedAtUTCDateTime",
      };

      var commonPreconditions = new CommonPreconditions(null);
      commonPreconditions.CheckDictationPropertyDefinitions(propertyNames, prereqs);
    }

    private void CheckSpeechKitServerConnection(List<SRServerPrecondition> prereqs)
    {
      Trace.LogEnter(ModuleName, nameof(CheckSpeechKitServerConnection));

      // Get URL from settings directly (not SpeechKitSettings.I.ServiceUrl), because SpeechKitSettings.I value
      // might have been set to a bad value by a previous check.
      var serverUrl = SpeechKitServerAddressHelper.GetServerAddress(UserSettingsController.I.GetStringItem(SettingIDs.SR_SpeechKit_ServerName).Value, UserSettingsController.I.GetIntItem(SettingIDs.SR_SpeechKit_ServerPort).IntValue);
      Trace.LogDebug($"Constructed SpeechKit server URL: {serverUrl}");
      // Only OK versus not-OK from the result code decides the step status; no other detail of the
      // result goes into the step.
      var connectionTestResult = new SpeechKitServerConnectionTestHelper().CheckServerStatus(serverUrl);
      string stepName = "Testing connection to SpeechKit server";
      if (connectionTestResult.ResultCode != SpeechExec.Recognition.SpeechKit.Models.SpeechKitServerConnectionTestResultCode.OK)
      {
        CommonPreconditions.AddStep(prereqs, stepName, PreconditionStatus.Error);
      }
      else
      {
        CommonPreconditions.AddStep(prereqs, stepName, PreconditionStatus.OK);
      }
    }

    private void CheckSpeechKitSRServerSettings(List<SRServerPrecondition> prereqs)
    {
      Trace.LogEnter(ModuleName, nameof(CheckSpeechKitSRServerSettings));

      // Each setting is clamped to its range, or replaced by the default if reading throws. For
      // example, a stored job count of 80 becomes 50, and a retry count of 0 becomes 1.
      SpeechKitSettings.I.MaxNumberOfSRJobs = GetNormalizedSpeechKitSettingValue(SettingIDs.SR_SpeechKit_SRServerMaxNumberOfJobs, minValue: 1, maxValue: 50, defaultValue: 2, prereqs);
      SpeechKitSettings.I.MaxNumberOfRetries = GetNormalizedSpeechKitSettingValue(SettingIDs.SR_SpeechKit_SRServerMaxNumberOfRetries, minValue: 1, maxValue: 5, defaultValue: 1, prereqs);
      SpeechKitSettings.I.ExtraTimeoutInSeconds = GetNormalizedSpeechKitSettingValue(SettingIDs.SR_SpeechKit_SRServerExtraTimeoutInSeconds, minValue: 0, maxValue: 600, defaultValue: 60, prereqs);
      // The factor is a percentage of the audio length, 110 to 1000; the default of 125 means
      // 1.25 times the audio length.
      SpeechKitSettings.I.AudioLengthBasedTimeoutFactor = GetNormalizedSpeechKitSettingValue(SettingIDs.SR_SpeechKit_SRServerAudioLengthBasedTimeoutFactor, minValue: 110, maxValue: 1000, defaultValue: 125, prereqs);
    }

    /// <summary>
    /// Returns the setting clamped into [minValue, maxValue] and records one OK step showing the
    /// clamped value. defaultValue is returned, unclamped, only when reading throws, which records
    /// an Error step carrying the exception. Every caller here passes a default that lies inside
    /// its range.
    /// </summary>
    private int GetNormalizedSpeechKitSettingValue(SettingID speechKitSettingID, int minValue, int maxValue, int defaultValue, List<SRServerPrecondition> prereqs)
    {
      Trace.LogEnter(ModuleName, nameof(GetNormalizedSpeechKitSettingValue));

      string stepTempName = $"Reading value of {speechKitSettingID.ID}: ";
      try
      {
        int value = UserSettingsController.I.GetIntItem(speechKitSettingID).IntValue;
        // Worked example: with min 110, max 1000 and a stored value of 50, Math.Min(1000, 50)
        // gives 50, then Math.Max(110, 50) gives 110.
        value = Math.Max(minValue, Math.Min(maxValue, value));
        CommonPreconditions.AddStep(prereqs, stepTempName + value.ToString(), PreconditionStatus.OK);
        return value;
      }
      catch (Exception e)
      {
        // The step name ends at the colon with no value, because none was read.
        CommonPreconditions.AddStep(prereqs, stepTempName, PreconditionStatus.Error, e);
        return defaultValue;
      }
    }

    #endregion
  }
}
