/*
 * Turns one speech-recognition queue item into a running external executor process.
 * ProcessQueueItem registers the item in the shared running-task list, asks the file repository
 * whether the dictation may be recognised, and marks it started. It then builds a per-job temp
 * folder holding an optional template, a JSON job description and a copy of the audio, and
 * launches the executor with the JSON path as its argument. The process wrapper enters the shared
 * executor list before launch, so the failure path can find, kill and remove it by item ID. A
 * failure caught during preparation or launch marks the item failed with a rejection code, cleans
 * up any temp folder and removes the item from the task list; on success both list entries stay in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Zentevik.GALNENIA.SpeechExec.Common;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Data;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.Controller.Abstraction;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Recognition.Interface;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline;
using Zentevik.GALNENIA.SpeechExec.Recognition.WordProcessing;
using Zentevik.GALNENIA.SpeechExec;
using SEESpKitSrServerImpl.Exceptions;
using SEESpKitSrServerImpl.Helpers;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Data;
using SEESRServerCommon.Server.Helpers;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.SpeechKit.Helpers;
using static Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions.Precondition;
using RejectionCode = SpeechExec.Recognition.Common.Enums.RejectionCode;
using Trace = Zentevik.GALNENIA.SpeechExec.Trace;
using OfflineRecognition = Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition;

namespace SEESpKitSrServerImpl.JobProcessing.SR
{
    internal class QueueItemProcessor : ProcessorBase
    {
        #region Private Members

        /// <summary>
        /// Passed as the class name to Trace.LogEnter in DetermineSRLanguageAndTopic.
        /// </summary>
        private readonly string CLASS_NAME = "QueueItemProcessor";

        /// <summary>
        /// GetExecutorExecutableFullFileSpec places this file name in the SpeechKit subfolder next
        /// to the entry assembly.
        /// </summary>
        public static readonly string SEESpKitSRJobExecutor_ExeName = "SEESpKitSRJobExecutor.exe";

        #endregion

        #region Public Constants

        /// <summary>
        /// Process name of the executor, without the .exe extension.
        /// </summary>
        public const string SEESpKitSRJobExecutor_ProcessName = "SEESpKitSRJobExecutor";

        /// <summary>
        /// Fixed name of the JSON job description written into each job temp folder; its full path
        /// is the executor's first argument.
        /// </summary>
        public const string JobDetailsJsonFileName = "SEESpKitSRJobDetails.json";

        #endregion

        #region Private Fields

        /// <summary>
        /// ProcessQueueItem adds each item on entry and removes it again on every rejection or
        /// failure it catches.
        /// </summary>
        private RunningTaskList<SRQueueItem> m_taskList;

        /// <summary>
        /// A wrapper is added just before its process starts, and within this class it is removed
        /// only on the failure path.
        /// </summary>
        private List<SpKitExecutorProcessWrapper> m_speechKitExecutorProcesses;

        /// <summary>
        /// Supplies the UTC timestamps written as the items' start times.
        /// </summary>
        private readonly ITimeProvider m_timeProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Every dependency must be non-null. The repository goes to the base class, and the second
        /// group of checks verifies the stored fields.
        /// </summary>
        internal QueueItemProcessor(
            RunningTaskList<SRQueueItem> taskList,
            List<SpKitExecutorProcessWrapper> runningExecutorProcesses,
            ITimeProvider timeProvider,
            ISpeechKitFileRepository speechKitFileRepository) : base(speechKitFileRepository)
        {
            RequireNotNull(taskList, nameof(taskList));
            RequireNotNull(runningExecutorProcesses, nameof(runningExecutorProcesses));
            RequireNotNull(speechKitFileRepository, nameof(speechKitFileRepository));
            RequireNotNull(timeProvider, nameof(timeProvider));

            m_taskList = taskList;
            m_speechKitExecutorProcesses = runningExecutorProcesses;
            m_timeProvider = timeProvider;
            RequireNotNull(m_taskList, nameof(m_taskList));
            RequireNotNull(m_speechKitExecutorProcesses, nameof(m_speechKitExecutorProcesses));
            RequireNotNull(m_SpeechKitFileRepository, nameof(m_SpeechKitFileRepository));
            RequireNotNull(m_timeProvider, nameof(m_timeProvider));
        }

        #endregion

        #region Main Functions

        internal void ProcessQueueItem(SRQueueItem nextQueueItem)
        {
            Trace.LogEnterC();
            RequireNotNull(nextQueueItem, nameof(nextQueueItem));

            // Registering first keeps the item listed as running while it is checked; both early
            // returns below remove it again.
            m_taskList.Add(nextQueueItem);

            try
            {
                // The repository decides from the audio file and password whether recognition may
                // run. Any code other than RecognitionAccepted fails the item with that same code.
                OfflineRecognition.RecognitionItemInformation.RecognitionItemInformationBase result =
                    m_SpeechKitFileRepository.IsDictationAcceptable(
                            nextQueueItem.OriginalAudioFilePath,
                            nextQueueItem.EncryptionPassword);

                if (result.RejectionCode != RejectionCode.RecognitionAccepted)
                {
                    Trace.LogError($"Processing dictation '{nextQueueItem.OriginalAudioFilePath}' failed with reject code: {result.RejectionCode} reason: {result.RejectionReason}");

                    m_SpeechKitFileRepository.TrySetQueueItemAsFailed(
                            nextQueueItem,
                            result.RejectionCode);

                    m_taskList.Remove(nextQueueItem);
                    return;
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);

                // An exception during the check fails the item like any other start failure.
                TrySetQueueItemAsFailed(nextQueueItem, RejectionCode.IntermittentError);
                m_taskList.Remove(nextQueueItem);
                return;
            }

            // The item is marked started before any job preparation, by calling the repository
            // directly. After the launch it is marked again with the launch time.
            m_SpeechKitFileRepository.TrySetQueueItemAsStarted(nextQueueItem, m_timeProvider.GetCurrentTimeUtc());

            var jobTempFolderPath = string.Empty;
            var originalDictationFullFileSpec = nextQueueItem.OriginalAudioFilePath;

            try
            {
                var languageAndTopicItem =
                    DetermineSRLanguageAndTopic(
                        nextQueueItem.Keyword4Trimmed,
                        nextQueueItem.SpeechKitRecordingLanguageAndTopicFromDictXml);

                // The ID that was actually chosen is stored on the item, replacing the requested
                // value.
                nextQueueItem.SpeechKitRecordingLanguageAndTopic = languageAndTopicItem.ID;

                // A new GUID makes the document ID differ on every attempt: dictation ID 42 gives
                // "42_" followed by a fresh GUID, even on a retry.
                nextQueueItem.DocumentID = $"{nextQueueItem.DictationID}_{Guid.NewGuid()}";

                // From here on jobTempFolderPath is non-empty, and the failure path uses that to
                // decide whether a folder must be removed.
                jobTempFolderPath = PrepareJobTempFolder();

                try
                {
                    // (It applies templates, if needed. On error: continue...)
                    PrepareDocumentTemplate(nextQueueItem, jobTempFolderPath);
                }
                catch (Exception ex)
                {
                    Trace.LogError("Applying template document to SpeechKit dictation failed with the following error:");
                    Trace.LogError(ex);
                }

                // (Whole structure is stored in a JSON file which is passed to SpeechKit Job Executor process...)
                SpeechKitSRJob srJobInfo = CreateJobDetailsJsonFile(jobTempFolderPath, originalDictationFullFileSpec, nextQueueItem, languageAndTopicItem);

                try
                {
                    Trace.Log(Environment.NewLine + $@"New recognition job created for dictation: {originalDictationFullFileSpec}" + 
                        " Details:" +
                        Environment.NewLine + $@"Author: {nextQueueItem?.Author}" +
                        Environment.NewLine + $@"SpeechKitRecordingProfileName: {nextQueueItem?.SpeechKitRecordingProfileName}" +
                        Environment.NewLine + $@"Keyword4: {nextQueueItem?.Keyword4Trimmed}" +
                        Environment.NewLine + $@"LanguageAndTopicID: {languageAndTopicItem?.ID} IsDefault: {languageAndTopicItem?.IsDefaultForSRServer}" +
                        Environment.NewLine + $@"DictationLength (milliseconds): {nextQueueItem?.DictationLength}" +
                        Environment.NewLine + $@"IsEncrypted: {nextQueueItem?.IsEncrypted}" +
                        Environment.NewLine + $@"RetryCount: {nextQueueItem?.RetryCount}");
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }

                // The copy lands at the path that CreateJobDetailsJsonFile recorded as
                // SourceDictationFullFileSpec, so the executor finds it there.
                CopyFileToJobTempFolder(originalDictationFullFileSpec, jobTempFolderPath);

                var executorExecutableFullFileSpec = GetExecutorExecutableFullFileSpec();

                // The JSON path is quoted so that spaces or quotes in the temp path survive the
                // command-line split.
                var arguments = QuoteCommandLineArgument(srJobInfo.JsonFilePath);

                var hasPassword = !string.IsNullOrWhiteSpace(nextQueueItem.EncryptionPassword);
                if (hasPassword)
                {
                    // Only when the password is not blank, a second argument tells the executor to
                    // read it, trimmed, from its standard input, so it never shows on the command line.
                    arguments += " -";
                }

                // Redirecting standard input requires UseShellExecute to be false, so the shell is
                // used only when no password has to be written to the process.
                var procStartInfo = new ProcessStartInfo(executorExecutableFullFileSpec, arguments) { UseShellExecute = !hasPassword, RedirectStandardInput = hasPassword };
                var proc = new Process { StartInfo = procStartInfo, EnableRaisingEvents = true };

                var procWrap = new SpKitExecutorProcessWrapper(
                    nextQueueItem,
                    proc,
                    jobTempFolderPath,
                        srJobInfo.JsonObject);

                // The wrapper is added before Start, so that if starting throws, the catch below
                // can still find it by ItemID, kill it and remove it.
                m_speechKitExecutorProcesses.Add(procWrap);

                procWrap.Start();

                // Closing standard input after the single line gives the executor end of input.
                // The password is trimmed to match the IsNullOrWhiteSpace test above.
                if (hasPassword)
                {
                    proc.StandardInput.WriteLine(nextQueueItem.EncryptionPassword.Trim());
                    proc.StandardInput.Close();
                }

                var srJobStartingDate = m_timeProvider.GetCurrentTimeUtc();

                procWrap.SetStarted(srJobStartingDate);

                // This wrapper logs and swallows repository errors. An exception here would reach
                // the catch below and kill an executor that has already started.
                TrySetQueueItemAsStarted(nextQueueItem, srJobStartingDate);

                LogStartingInfo(nextQueueItem, procWrap);
            }
            catch (Exception ex)
            {
                try
                {
                    Trace.LogError($"Unexpected exception when starting SR job: {nextQueueItem?.OriginalAudioFilePath}", ex);

                    // Try to find & clean-up corresponding process wrapper if there's any:

                    var procWrap = m_speechKitExecutorProcesses
                        .FirstOrDefault(wrapper => wrapper.QueueItem.ItemID == nextQueueItem.ItemID);

                    // The lookup uses this item's ItemID. The finally removes the wrapper from the
                    // shared list even if killing or disposing throws.
                    if (procWrap != null)
                    {
                        try
                        {
                            KillAndDisposeProcessReference(procWrap?.GetWrappedProcess());
                        }
                        finally
                        {
                            m_speechKitExecutorProcesses.Remove(procWrap);
                        }
                    }
                }
                finally
                {
                    // An empty path means the failure came before the folder existed, so there is
                    // nothing to delete. The clean-up task is started but not awaited.
                    if (!string.IsNullOrEmpty(jobTempFolderPath))
                    {
                        // Cleanup and remove tempFolder:
                        SafeCleanupAsync(jobTempFolderPath);
                    }

                    try
                    {
                        // A QueueProcessorException carries its own code, such as
                        // LanguageTopicCodeNotFound from the language lookup; every other
                        // exception becomes IntermittentError.
                        RejectionCode rc = RejectionCode.IntermittentError;

                        if (ex is QueueProcessorException)
                        {
                            rc = ((QueueProcessorException) ex).RejectionCode;
                        }

                        TrySetQueueItemAsFailed(nextQueueItem, rc);
                    }
                    finally
                    {
                        // Placed in a finally so that the item leaves the task list even when
                        // marking it failed throws.
                        m_taskList.Remove(nextQueueItem);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the process ID and temp folder of the launched job. Any exception while building
        /// the message is logged and not rethrown, since the job is already running.
        /// </summary>
        private void LogStartingInfo(SRQueueItem nextQueueItem, SpKitExecutorProcessWrapper procWrap)
        {
            Trace.LogEnter(string.Empty, string.Empty, "LogStartingInfo");

            try
            {
                Trace.Log(
                    string.Concat(
                        Environment.NewLine,
                            $@"--- STARTED process for {nextQueueItem?.OriginalAudioFilePath} ---",
                        Environment.NewLine,
                        @"    -- ProcInfo:",
                        Environment.NewLine,
                            $@"       ProcID:{procWrap?.GetWrappedProcess()?.Id}",
                        Environment.NewLine,
                        @"       JobTempFolderPath:" + procWrap?.JobTempFolderPath,
                        Environment.NewLine,
                        @"--- --- ---"));
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Builds the executor path from the entry assembly's directory plus the SpeechKit
        /// subfolder. Without an entry assembly the path is built from "." and so depends on the
        /// current directory. Errors are logged and rethrown, which fails the item in
        /// ProcessQueueItem.
        /// </summary>
        internal string GetExecutorExecutableFullFileSpec()
        {
            Trace.LogEnter(string.Empty, string.Empty, "GetExecutorExecutableFullFileSpec");

            var SEESpKitSRServerImplLocation = ".";

            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();

                SEESpKitSRServerImplLocation = (entryAssembly != null) ? entryAssembly.Location : SEESpKitSRServerImplLocation;
                SEESpKitSRServerImplLocation = Path.GetDirectoryName(SEESpKitSRServerImplLocation);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                throw;
            }

            return Path.Combine(SEESpKitSRServerImplLocation, "SpeechKit", SEESpKitSRJobExecutor_ExeName);
        }


        /// <summary>
        /// Picks the language-topic item in order of precedence. First the dictation XML value is
        /// matched against IDs, then Keyword4 against IDs or short keywords, and only when Keyword4
        /// is empty the server default is used. SingleOrDefault throws if more than one entry
        /// matches, and ProcessQueueItem turns that exception into an IntermittentError failure.
        /// </summary>
        private SpeechKitLanguageAndTopicCombinedItem DetermineSRLanguageAndTopic(
            string languageAndTopicShortCode,
            string languageAndTopicFromDictXml)
        {
            Trace.LogEnter("languageAndTopicShortCode: " + languageAndTopicShortCode, CLASS_NAME);

            SpeechKitLanguageAndTopicCombinedItem[] combinedItems = GetLanguageAndTopicsList();

            // Having no configured items at all gets its own code, InvalidLanguageTopicCode,
            // distinct from a code that is simply not found.
            if (combinedItems.Length == 0)
            {
                throw new QueueProcessorException(
                    "There are no SpeechKit language-topic items defined",
                        RejectionCode.InvalidLanguageTopicCode);
            }

            // (Precedence: XMLLanguageCode (if any)...)
            if (!string.IsNullOrEmpty(languageAndTopicFromDictXml))
            {
                // An XML value with no match is not an error here; the lookup falls through to
                // Keyword4 or the default.
                var item = combinedItems.SingleOrDefault(x => x.ID.compare(languageAndTopicFromDictXml, true));
                if (item != null)
                {
                    return item;
                }
            }

            // (Precedence: ...or Keyword4 (if any))
            var keyword4 = languageAndTopicShortCode;
            if (!string.IsNullOrEmpty(keyword4))
            {
                // A non-empty Keyword4 without a match does not fall back to the default item; it
                // ends in the LanguageTopicCodeNotFound exception below.
                var item = combinedItems.SingleOrDefault(
                    x => x.ID.compare(keyword4, true) || x.ShortKeyword.compare(keyword4, true));
                if (item != null)
                {
                    return item;
                }
            }
            else
            {
                // (Precedence: ...or, if no code is supplied: try default language...)
                var item = combinedItems.SingleOrDefault(x => x.IsDefaultForSRServer);
                if (item != null)
                {
                    return item;
                }
            }

            // Reached when nothing matched. With an empty Keyword4 this means no item is marked as
            // the server default.
            throw new QueueProcessorException(
                "The required SpeechKit language-topic item was not found: " + keyword4,
                    RejectionCode.LanguageTopicCodeNotFound);
        }

        /// <summary>
        /// Loads the list from the SR_SpeechKit_LanguageAndTopicsList setting. If loading yields
        /// null, an empty array is returned, which DetermineSRLanguageAndTopic reports as
        /// InvalidLanguageTopicCode.
        /// </summary>
        private SpeechKitLanguageAndTopicCombinedItem[] GetLanguageAndTopicsList()
        {
            Trace.LogEnter(nameof(QueueItemProcessor), nameof(GetLanguageAndTopicsList));

            DSSKLanguageAndTopics languageAndTopics = SpeechKitProfileHelper.LoadSpeechKitLanguageAndTopics(UserSettingsController.I
                               .GetStringItem(SettingIDs.SR_SpeechKit_LanguageAndTopicsList)
                               .Value);

            if (languageAndTopics != null)
            {
                return SpeechKitProfileHelper.GetSpeechKitLanguageAndTopicsAsCombinedList(languageAndTopics);
            }

            return new SpeechKitLanguageAndTopicCombinedItem[0];
        }

        /// <summary>
        /// Creates temp folder for audio file copy and template.
        /// </summary>
        private string PrepareJobTempFolder()
        {
            Trace.LogEnter(nameof(QueueItemProcessor), nameof(PrepareJobTempFolder));

            // A null or empty result from the helper means no folder was created. Throwing here
            // makes ProcessQueueItem fail the item with IntermittentError.
            var jobTempFolderPath = InputFolderHelper.TryToCreateSRJobFolder(SpeechKitSettings.I.TempFolderPath);
            if (string.IsNullOrEmpty(jobTempFolderPath))
            {
                throw new Exception($@"Couldn't create TEMP folder for SR Jobs: {jobTempFolderPath}");
            }
            return jobTempFolderPath;
        }


        /// <summary>
        /// Adds a template document to the temp folder for the recognition job
        /// </summary>
        private void PrepareDocumentTemplate(SRQueueItem queueItem, string jobTempFolderPath)
        {
            Trace.LogEnterC($"{nameof(jobTempFolderPath)}: {jobTempFolderPath}");
            // When templates are disabled in settings or the item has no template path, nothing is
            // written and the job folder has no template file.
            if (!UserSettingsController.I.GetBoolItem(SettingIDs.Rules_EnableTemplates).BoolValue ||
                 string.IsNullOrEmpty(queueItem.TemplateFilePath))
            {
                // (Nothing to prepare.)
                return;
            }

            var ternManager = new TernManager();
            ternManager.InitializeForServer();

            // The extension test is case-sensitive. Any other file is not loaded; instead an error
            // note followed by the RECOGNITION_STARTS_HERE marker becomes the template text, so
            // the job still gets a document.
            if (queueItem.TemplateFilePath.EndsWith(".rtf") || queueItem.TemplateFilePath.EndsWith(".txt"))
            {
                SpeechKitTemplateHelper.I.LoadTemplate(ternManager, queueItem.TemplateFilePath,
                    queueItem.DictationPropertiesForTemplate);
            }
            else
            {
                string templateFileName = Path.GetFileName(queueItem.TemplateFilePath);
                ternManager.LoadText("[Error loading template \"" + templateFileName + "\": Template must be a .rtf or .txt file!]"
                                     + Environment.NewLine + Environment.NewLine + "[RECOGNITION_STARTS_HERE]");
            }

            // Both branches save under the fixed name SKSRTemplate.rtf in the job folder.
            string templateFilePath = Path.Combine(jobTempFolderPath, "SKSRTemplate.rtf");
            ternManager.SaveFile(templateFilePath);
        }


        /// <summary>
        /// Writes the job description the executor reads, and returns both its path and the object;
        /// the object is kept on the process wrapper.
        /// </summary>
        private SpeechKitSRJob CreateJobDetailsJsonFile(string jobTempFolderPath, string audioFileFullPath, SRQueueItem srQueueItem, SpeechKitLanguageAndTopicCombinedItem languageAndTopicItem)
        {
            Trace.LogEnterC($"{nameof(jobTempFolderPath)}: {jobTempFolderPath}, {nameof(audioFileFullPath)}: {audioFileFullPath}");
            // The ID must split into exactly two parts at "_". For example, "xx_yy" gives language
            // "xx" and topic "yy", while an ID with no underscore or with two underscores leaves
            // both empty.
            var langAndTopicParts = languageAndTopicItem.ID.Split(new[] { '_' });

            var skLanguage = "";
            var skTopic = "";

            if (langAndTopicParts.Length == 2)
            {
                skLanguage = langAndTopicParts[0];
                skTopic = langAndTopicParts[1];
            }

            // DictationLength is in milliseconds, as the start log labels it, so 65000 becomes an
            // AudioLengthInSeconds of 65.
            var srJobJson = new SpeechKitSRJobParams
            {
                JobID = srQueueItem.DocumentID,
                OriginalDictationFullFileSpec = audioFileFullPath,
                SourceDictationFullFileSpec = Path.Combine(jobTempFolderPath, Path.GetFileName(audioFileFullPath)),
                AudioLengthInSeconds = srQueueItem.DictationLength / 1000,
                SpeechKitServiceUrl = SpeechKitSettings.I.ServiceUrl,
                SpeechKitOrganizationToken = SpeechKitSettings.I.OrganizationToken,
                SpeechKitProfileName = srQueueItem.SpeechKitRecordingProfileName,
                SpeechKitLanguage = skLanguage,
                SpeechKitTopic = skTopic,
                IsEncrypted = srQueueItem.IsEncrypted,
                DocumentToken = srQueueItem.DocumentToken
            };

            var json = JsonConvert.SerializeObject(srJobJson, Formatting.Indented);

            var jsonFilePath = Path.Combine(jobTempFolderPath, JobDetailsJsonFileName);

            File.WriteAllText(jsonFilePath, json);

            return new SpeechKitSRJob {JsonFilePath = jsonFilePath, JsonObject = srJobJson};
        }

        /// <summary>
        /// Copies the audio into the job folder under its original file name, the same name used
        /// for SourceDictationFullFileSpec.
        /// </summary>
        private void CopyFileToJobTempFolder(string fileFullPath, string jobTempFolderPath)
        {
            Trace.LogEnterC($"{nameof(fileFullPath)}: {fileFullPath}, {nameof(jobTempFolderPath)}: {jobTempFolderPath}");
            var destinationFilePath = Path.Combine(jobTempFolderPath, Path.GetFileName(fileFullPath));

            DirectoryHelper.copyFile(fileFullPath, destinationFilePath);
        }

        /// <summary>
        /// Wraps a value in double quotes so that the usual Windows command-line splitting returns
        /// it unchanged. Backslashes count literally except before a quote, so a backslash run
        /// before a quote is doubled plus one, and a trailing run is doubled so it cannot escape
        /// the closing quote.
        /// </summary>
        private static string QuoteCommandLineArgument(string value)
        {
            var quoted = new StringBuilder("\"");
            int backslashCount = 0;

            // A null value yields an empty quoted argument, just two quote characters.
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashCount++;
                    continue;
                }

                if (c == '"')
                {
                    // For example, a\"b becomes "a\\\"b": the one pending backslash is doubled and
                    // one more escapes the quote.
                    quoted.Append('\\', backslashCount * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashCount);
                }

                quoted.Append(c);
                backslashCount = 0;
            }

            // For example, C:\dir\ becomes "C:\dir\\", so the final quote still closes the
            // argument.
            quoted.Append('\\', backslashCount * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        #endregion

        /// <summary>
        /// Logs instead of rethrowing, because it runs after the executor has started.
        /// </summary>
        private void TrySetQueueItemAsStarted(SRQueueItem queueItem, DateTime startDate)
        {
            try
            {
                m_SpeechKitFileRepository
                    .TrySetQueueItemAsStarted
                        (queueItem, startDate);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
        }
    }
}
