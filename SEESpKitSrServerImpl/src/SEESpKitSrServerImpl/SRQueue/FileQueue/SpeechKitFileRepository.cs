/*
 * Keeps an in-memory, case-insensitive map from audio file path to queue item for dictations in a
 * watched folder, and moves each item through the waiting, processing, processed and failed states
 * for offline speech recognition. Initialize builds a folder manager, a partial queue manager, and
 * an external list source and coordinator, and passes this object to the coordinator. Add and
 * IsDictationAcceptable take a file path with its dictation properties and admit or reject the
 * dictation. GetNextProcessableSRQueueItem hands out a copy of the waiting item tried longest ago.
 * The TrySetQueueItemAs methods then change that item, write its state into the dictation's
 * properties and put it back into the map or remove it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data;
using System.IO;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.GroupSettings;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems;
using Zentevik.GALNENIA.SpeechExec.Common.UserSettings;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Data;
using Zentevik.GALNENIA.SpeechExec.Recognition.Helpers;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Interfaces;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition.RecognitionItemInformation;
using SEESpKitSrServerImpl.Helpers;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSrServerImpl.SRQueue.FileQueue
{
    public class SpeechKitFileRepository : ISpeechKitFileRepository, ISpeechKitFileRepositoryControlling, ISRQueueManagerController
    {
        /// <summary>
        /// Depth of subfolders under the watched path; passed to the list source when Initialize
        /// sets the source path.
        /// </summary>
        private FileSystemWatcherSubfolderHierarchyLevelsEnum m_watchedSubfolderLevels;
        /// <summary>
        /// Retry limit used two ways: CalculateFailedState keeps an item waiting while RetryCount
        /// &lt; limit, and the SpeechKit acceptance check rejects only when the stored count is
        /// greater than the limit.
        /// </summary>
        private readonly int m_maxRetries;
        /// <summary>
        /// Minimum age in seconds of an item's last process attempt before
        /// GetNextProcessableSRQueueItem offers it again.
        /// </summary>
        private int m_queueProcessingRetryDelayInSeconds;
        private DictationPropertyControl m_dictationPropertyControl;
        private SEEDNSSrServerImpl.FolderWatcher.SRServerFolderManager m_srServerFolderManager;
        private ExternalRecognitionListSource m_externalRecognitionListSource;
        /// <summary>
        /// Created in Initialize and null until then, so the status and acceptance methods depend
        /// on Initialize having run.
        /// </summary>
        private QueueManager m_partialQueueManager;
        private ExternalRecognitionListCoordinator m_externalRecognitionListCoordinator;
        /// <summary>
        /// Keyed by original audio file path with InvariantCultureIgnoreCase, so paths differing
        /// only in letter case share one entry. GetNextProcessableSRQueueItem hands out copies, and
        /// changed items go back through TryUpdate instead of being edited inside the map.
        /// </summary>
        private ConcurrentDictionary<string, SRQueueItem> _dictationsAvailableInWatchedFolder = new ConcurrentDictionary<string, SRQueueItem>(StringComparer.InvariantCultureIgnoreCase);

        private string m_watchedFolderPath = string.Empty;

        /// <summary>
        /// Only copies the settings; no folder watching or queue manager exists until Initialize
        /// runs. Both arguments are required to be non-null.
        /// </summary>
        public SpeechKitFileRepository(DictationPropertyControl dictationPropertyControl, SpeechKitSettings speechKitSettings)
        {
            Precondition.RequireNotNull(dictationPropertyControl);
            Precondition.RequireNotNull(speechKitSettings);

            m_dictationPropertyControl = dictationPropertyControl;
            m_watchedFolderPath = speechKitSettings.WatchedFolderPath;
            m_watchedSubfolderLevels = speechKitSettings.WatchedSubfolderLevels;
            m_maxRetries = speechKitSettings.MaxNumberOfRetries;
            m_queueProcessingRetryDelayInSeconds = speechKitSettings.QueueProcessingRetryDelayInSeconds;

            Precondition.RequireNotNull(m_dictationPropertyControl);
        }

        /// <summary>
        /// The order matters: the folder manager is initialized before the list source gets it, and
        /// the source path is set only after the coordinator has been built around the source and
        /// this repository.
        /// </summary>
        public void Initialize()
        {
            Trace.LogEnterC();
            m_srServerFolderManager = new SEEDNSSrServerImpl.FolderWatcher.SRServerFolderManager();
            m_srServerFolderManager.Initialize(m_dictationPropertyControl);

            m_partialQueueManager = new QueueManager(m_dictationPropertyControl);

            m_externalRecognitionListSource = new ExternalRecognitionListSource(m_srServerFolderManager);
            m_externalRecognitionListCoordinator = new ExternalRecognitionListCoordinator(m_externalRecognitionListSource, this, null);
            m_externalRecognitionListSource.SetDictationSourcePath(m_watchedFolderPath, m_watchedSubfolderLevels);
        }

        /// <summary>
        /// Returns null when the queue manager throws while reading the properties, and traces the
        /// exception only at debug level. Callers that dereference the result must handle that
        /// null.
        /// </summary>
        private IDictationProperty GetDictationPropertySafe(string originalAudioFilePath)
        {
            Trace.LogEnterC($"{nameof(originalAudioFilePath)}: {originalAudioFilePath}");
            IDictationProperty dictProp = null;
            try
            {
                dictProp = m_partialQueueManager.GetDictationProperty(originalAudioFilePath);
            }
            catch (Exception exc)
            {
                Trace.LogDebug(exc);
            }
            return dictProp;
        }

        /// <summary>
        /// Picks among WaitingForSR items whose last attempt is older than now minus the delay,
        /// oldest first. Example with a 30 s delay at 10:00:40: item A (last attempt 10:00:00) and
        /// item B (10:00:20) are compared against the cutoff 10:00:10, so only A qualifies. New
        /// items carry DateTime.MinValue and so come first. When nothing qualifies, FirstOrDefault
        /// yields a default pair whose Value is null, so the method returns null.
        /// </summary>
        public SRQueueItem GetNextProcessableSRQueueItem()
        {
            Trace.LogEnterC();

            // order by LastProcessAttemptDateTime ascending -> rotate items in the queue
            var itemAvailableForProcess = _dictationsAvailableInWatchedFolder?
                                        .Where(item => item.Value.State == enDictationState.WaitingForSR && item.Value.LastProcessAttemptDateTimeUTC < DateTime.UtcNow - TimeSpan.FromSeconds(m_queueProcessingRetryDelayInSeconds))
                                        .OrderBy(item => item.Value.LastProcessAttemptDateTimeUTC)
                                        .FirstOrDefault().Value?.CreateCopy();

            // The timestamp is set on the copy and written back so that the map holds the new
            // time. The item then waits out the delay and sorts behind the others on the next
            // call.
            if (itemAvailableForProcess != null)
            {
                // refresh LastProcessAttemptDateTime for item, if not do this, GetNextProcessableSRQueueItem will always return same item
                itemAvailableForProcess.LastProcessAttemptDateTimeUTC = DateTime.UtcNow;
                TryUpdateSRQueueItemInQueue(itemAvailableForProcess);
            }

            return itemAvailableForProcess;
        }

        /// <summary>
        /// Marks the item as processing and records the start time, this machine's name and this
        /// server's entry in the queued-by list. It writes these to the properties file with the
        /// unmapped eRejBeginRecognition code and adopts the file's dictation ID when that ID
        /// parses and differs. Only after that does it store the item back in the map.
        /// </summary>
        public void TrySetQueueItemAsStarted(SRQueueItem srQueueItem, DateTime startDate)
        {
            Trace.LogEnterC();

            srQueueItem.State = enDictationState.Processing;
            srQueueItem.IsSrDictation = false;
            srQueueItem.DictationType = DictationType.Unknown;
            srQueueItem.LastRecognitionStartedAtUTCDateTime = startDate;
            srQueueItem.LastRecognitionFinishedAtUTCDateTime = DateTime.MinValue;
            srQueueItem.LastRecognitionServerHostName = Environment.MachineName;
            srQueueItem.IsQueuedForRecogntion = true;
            // Adds this server's user string to the comma-plus-whitespace list through the queue
            // manager; the false flag in the other status methods removes the same string.
            srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList = m_partialQueueManager.GetModifiedIsQueuedByValue(srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList,
                                                                                                                                    GetSpeechKitServerUserStringForQueuedByValue(),
                                                                                                                                    true);
            var dictProp = TryUpdateDictationPropertiesOnFile(srQueueItem, RejectionCode.eRejBeginRecognition);
            UpdateDictationIDByDictationPropertyIfNeeded(dictProp?.DictationId, srQueueItem);
            TryUpdateSRQueueItemInQueue(srQueueItem);
        }

        /// <summary>
        /// Lowercases and trims the user name, then appends the fixed suffix; for example " Admin "
        /// becomes "admin-SPSSpeechKitSRServer". The same string must be produced for both adding
        /// and removing, so it cannot depend on anything but the user name.
        /// </summary>
        private string GetSpeechKitServerUserStringForQueuedByValue()
        {
            Trace.LogEnterC();

            string userName = SpeechExecEnvironment.I.UserName;
            return userName.ToLower().Trim() + "-SPSSpeechKitSRServer";
        }

        /// <summary>
        /// Puts the item back into the waiting state and clears recognition times and the queued
        /// flag. The rejection code is mapped before it is saved.
        /// </summary>
        public void TrySetQueueItemAsWaiting(SRQueueItem srQueueItem, RejectionCode errorCode = RejectionCode.eRejUnknown)
        {
            Trace.LogEnterC();

            srQueueItem.State = enDictationState.WaitingForSR;
            srQueueItem.IsSrDictation = false;
            srQueueItem.DictationType = DictationType.Unknown;
            srQueueItem.LastRecognitionStartedAtUTCDateTime = DateTime.MinValue;
            srQueueItem.LastRecognitionFinishedAtUTCDateTime = DateTime.MinValue;
            srQueueItem.IsQueuedForRecogntion = false;
            srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList = m_partialQueueManager.GetModifiedIsQueuedByValue(srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList,
                                                                                                                                    GetSpeechKitServerUserStringForQueuedByValue(),
                                                                                                                                    false);
            // Stamping the attempt time here means the item is held back for the retry delay
            // before GetNextProcessableSRQueueItem can pick it again.
            srQueueItem.LastProcessAttemptDateTimeUTC = DateTime.UtcNow;

            var dictProp = TryUpdateDictationPropertiesOnFileWithMappedRejectionCode(srQueueItem, errorCode);
            UpdateDictationIDByDictationPropertyIfNeeded(dictProp?.DictationId, srQueueItem);
            TryUpdateSRQueueItemInQueue(srQueueItem);
        }

        /// <summary>
        /// Attaches the result document to the audio file first, outside any try, so a null file
        /// manager or a failed attach throws before the item state changes. On success the item is
        /// removed from the map, so it is never offered again. The properties are then saved with
        /// eRejSuccess, which also stores the language and topic and the document ID.
        /// </summary>
        public void TrySetQueueItemAsSucceeded(SRQueueItem srQueueItem, DateTime finishDate, string resultDocumentFilePath)
        {
            Trace.LogEnterC($"{nameof(resultDocumentFilePath)}: {resultDocumentFilePath}");

            IDictationFileManager dictFileManager = null;
            m_dictationPropertyControl.GetDictationFileManager(ref dictFileManager);
            dictFileManager.AttachDocument(srQueueItem.OriginalAudioFilePath, "MainDocumentFileName", resultDocumentFilePath);

            srQueueItem.State = enDictationState.SrProcessed;
            srQueueItem.IsSrDictation = true;
            srQueueItem.DictationType = DictationType.Main;
            srQueueItem.LastRecognitionFinishedAtUTCDateTime = finishDate;
            srQueueItem.IsQueuedForRecogntion = false;
            srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList = m_partialQueueManager.GetModifiedIsQueuedByValue(srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList,
                                                                                                                                    GetSpeechKitServerUserStringForQueuedByValue(),
                                                                                                                                    false);
            TryRemoveItemFromQueueAndReturnRemovedItem(srQueueItem.ItemID);
            TryUpdateDictationPropertiesOnFileWithMappedRejectionCode(srQueueItem, RejectionCode.eRejSuccess);
        }

        /// <summary>
        /// Increments RetryCount before deciding the state. Example with a limit of 3: counts 1 and
        /// 2 stay WaitingForSR, while the third failure gives 3, and 3 &lt; 3 is false, so the item
        /// becomes SrFailed. Only an SrFailed item is removed from the map; otherwise the map entry
        /// is left as it is here.
        /// </summary>
        public void TrySetQueueItemAsFailed(SRQueueItem srQueueItem, RejectionCode errorCode)
        {
            Trace.LogEnterC();

            srQueueItem.RetryCount++;
            srQueueItem.State = this.CalculateFailedState(srQueueItem, m_maxRetries);
            srQueueItem.IsSrDictation = false;
            srQueueItem.DictationType = DictationType.Unknown;
            srQueueItem.LastRecognitionFinishedAtUTCDateTime = DateTime.MinValue;
            srQueueItem.IsQueuedForRecogntion = false;
            srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList = m_partialQueueManager.GetModifiedIsQueuedByValue(srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList,
                                                                                                                                    GetSpeechKitServerUserStringForQueuedByValue(),
                                                                                                                                    false);

            if (srQueueItem.State == enDictationState.SrFailed)
            {
                TryRemoveItemFromQueueAndReturnRemovedItem(srQueueItem.ItemID);
            }

            // For a cancelled dictation the properties file is not written, so the file keeps its
            // previous state and retry count while the in-memory item has changed.
            if (errorCode != RejectionCode.eRejDictationCancelled)
            {
                TryUpdateDictationPropertiesOnFileWithMappedRejectionCode(srQueueItem, errorCode);
            }
        }

        /// <summary>
        /// Maps the code before writing; TrySetQueueItemAsStarted calls the unmapped variant
        /// directly.
        /// </summary>
        private IDictationProperty TryUpdateDictationPropertiesOnFileWithMappedRejectionCode(SRQueueItem srQueueItem, RejectionCode resultCode)
        {
            Trace.LogEnterC();
            return this.TryUpdateDictationPropertiesOnFile(srQueueItem, resultCode.MapToCorrectRejectionCode());
        }

        /// <summary>
        /// Loads the current properties and keeps the file's dictation ID unless it is missing or
        /// not a GUID, in which case the item's ID is written. It then copies the item's state
        /// fields and stores the result code both as an int and as its reason text. Any failure,
        /// including null properties, is logged, and whatever was read is returned, possibly null
        /// or unsaved, which is why callers use ?. on DictationId.
        /// </summary>
        private IDictationProperty TryUpdateDictationPropertiesOnFile(SRQueueItem srQueueItem, RejectionCode resultCode)
        {
            Trace.LogEnterC();

            IDictationProperty dictProp = null;

            try
            {
                dictProp = GetDictationPropertySafe(srQueueItem.OriginalAudioFilePath);
                if (this.ValidateDictationID(dictProp.DictationId) == Guid.Empty)
                {
                    dictProp.DictationId = srQueueItem.DictationID.ToString();
                }
                dictProp.State = srQueueItem.State;
                dictProp.IsSrDictation = srQueueItem.IsSrDictation;
                dictProp.DictationType = srQueueItem.DictationType;
                dictProp.SRServerRecognitionResultCode = (int)resultCode;
                dictProp.SRServerRecognitionResultText = RejectionHelper.GetReasonString(resultCode);
                dictProp.SpeechKit_OfflineSR_RetryCount = srQueueItem.RetryCount;
                dictProp.SpeechKit_OfflineSR_LastRecognitionStartedAtUTCDateTime = srQueueItem.LastRecognitionStartedAtUTCDateTime;
                dictProp.SpeechKit_OfflineSR_LastRecognitionFinishedAtUTCDateTime = srQueueItem.LastRecognitionFinishedAtUTCDateTime;
                dictProp.SpeechKit_OfflineSR_LastRecognitionServerHostName = srQueueItem.LastRecognitionServerHostName;
                dictProp.IsQueuedForRecognition = srQueueItem.IsQueuedForRecogntion;
                dictProp.QueuedForRecognitionBy = srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList;

                // Language, topic and document ID are stored only for a success result, so
                // failures leave any earlier values in the file.
                if (resultCode == RejectionCode.eRejSuccess)
                {
                    dictProp.SpeechKit_CreationLanguageAndTopic = srQueueItem.SpeechKitRecordingLanguageAndTopic;
                    dictProp.SpeechKit_DocumentID = srQueueItem.DocumentID;
                }
                dictProp.SaveDictationProperties();
            }
            catch (Exception exc)
            {
                Trace.LogErrorC($"Error occurred while saving dictation properties for dictation: {srQueueItem.OriginalAudioFilePath}", exc);
            }

            return dictProp;
        }

        /// <summary>
        /// Copies values in the other direction, from the dictation's properties into the queue
        /// item, and also resolves the profile name, encryption password, template path and
        /// formatted template properties. An exception stops the copy part-way, so the returned
        /// item may be only partly filled; it is only logged.
        /// </summary>
        private SRQueueItem TryUpdateSRQueueItemPropertiesFromActualDictationProperties(SRQueueItem srQueueItem, IDictationProperty dictProp)
        {
            Trace.LogEnterC();

            try
            {
                // InitializeTemplateManager catches its own errors, so this returns a manager even
                // when the template settings cannot be read.
                var templateManager = InitializeTemplateManager();

                srQueueItem.State = dictProp.State;
                srQueueItem.IsSrDictation = dictProp.IsSrDictation;
                srQueueItem.DictationType = dictProp.DictationType;
                srQueueItem.RetryCount = dictProp.SpeechKit_OfflineSR_RetryCount;
                srQueueItem.LastRecognitionStartedAtUTCDateTime = dictProp.SpeechKit_OfflineSR_LastRecognitionStartedAtUTCDateTime;
                srQueueItem.LastRecognitionFinishedAtUTCDateTime = dictProp.SpeechKit_OfflineSR_LastRecognitionFinishedAtUTCDateTime;
                srQueueItem.LastRecognitionServerHostName = dictProp.SpeechKit_OfflineSR_LastRecognitionServerHostName;
                srQueueItem.Keyword4Trimmed = dictProp.Keyword4?.Trim();
                srQueueItem.DictationLength = dictProp.DictationLength;
                srQueueItem.SpeechKitRecordingProfileName = DetermineSpeechKitProfileName(dictProp);
                srQueueItem.SpeechKitRecordingLanguageAndTopicFromDictXml = dictProp.SpeechKit_CreationLanguageAndTopic;
                srQueueItem.IsQueuedForRecogntion = dictProp.IsQueuedForRecognition;
                srQueueItem.QueuedForRecognitionByCommaPlusWhitespaceSeparatedList = dictProp.QueuedForRecognitionBy;
                // The password is looked up per dictation author in the user settings.
                srQueueItem.EncryptionPassword = UserSettingsController.I.GetEncryptionPassword(dictProp.Author);
                srQueueItem.IsEncrypted = dictProp.Encrypted;
                srQueueItem.TemplateFilePath = templateManager.GetTemplatePath(dictProp.Author, dictProp.Worktype, SupportedTemplateType.Classic);
                srQueueItem.DictationPropertiesForTemplate = PropertyCollectionValueFormatter.I.GetFormattedPropertyValues(m_dictationPropertyControl, dictProp);
            }
            catch (Exception exc)
            {
                Trace.LogErrorC("Error occured while updating SRQueueItem properties from DictationProperties read from the XML!", exc);
            }
            return srQueueItem;
        }

        /// <summary>
        /// Adopts the ID from the properties only when the string parses as a GUID; null, empty or
        /// malformed input leaves the item's ID unchanged.
        /// </summary>
        private void UpdateDictationIDByDictationPropertyIfNeeded(string dictPropDictationIDAsString, SRQueueItem srQueueItem)
        {
            Trace.LogEnterC($"{nameof(dictPropDictationIDAsString)}: {dictPropDictationIDAsString}");

            if (!Guid.TryParse(dictPropDictationIDAsString, out Guid dictationID)) return;

            if (dictationID != srQueueItem.DictationID)
            {
                srQueueItem.DictationID = dictationID;
            }
        }

        /// <summary>
        /// Returns Guid.Empty for null, whitespace or unparsable input, because TryParse sets its
        /// out value to Empty on failure. Callers treat Empty as meaning there is no usable ID.
        /// </summary>
        private Guid ValidateDictationID(string dictationIDAsString)
        {
            Trace.LogEnterC($"{nameof(dictationIDAsString)}: {dictationIDAsString}");

            var result = Guid.Empty;
            if (string.IsNullOrWhiteSpace(dictationIDAsString)) return result;

            Guid.TryParse(dictationIDAsString, out result);
            return result;
        }

        /// <summary>
        /// The default is the creation profile name if it is non-empty, otherwise the author.
        /// Example: an empty creation profile name with author "user1" yields "user1" unless an
        /// override applies. An override needs the global switch on, a file "&lt;author&gt;.xml" in
        /// the central user config folder that loads, and in it SpeechKit allowed, the predefined
        /// profile switch on and a non-empty name. Every failed check and every exception returns
        /// the default.
        /// </summary>
        private string DetermineSpeechKitProfileName(IDictationProperty dictProp)
        {
            Trace.LogEnterC();

            string dictSpecificDefaultProfileName = !string.IsNullOrEmpty(dictProp.SpeechKit_CreationProfileName) ? dictProp.SpeechKit_CreationProfileName : dictProp.Author;
            string userName = dictProp.Author;

            try
            {
                var useProfileNameOverride = UserSettingsController.I.GetBoolItem(SettingIDs.SR_SpeechKit_UsePredefinedProfileNameForOfflineSR).BoolValue;

                // override not needed, early return
                if (!useProfileNameOverride)
                {
                    Trace.LogErrorC($"Cannot override SpeechKit recording profile name since {SettingIDs.SR_SpeechKit_UsePredefinedProfileNameForOfflineSR.ID} is {useProfileNameOverride}!");
                    return dictSpecificDefaultProfileName;
                }

                string userXmlFilePath = Path.Combine(GroupSettingsManager.I.CentralUserConfigDirectoryPath, userName + ".xml");
                Trace.LogC($"{nameof(userXmlFilePath)}: {userXmlFilePath}");
                bool fileExists = DirectoryHelper.CommonFastFileExists(userXmlFilePath, FileExistsCheckMethod.diFile);

                if (!fileExists)
                {
                    Trace.LogErrorC($"Cannot override SpeechKit recording profile name since user settings file {userXmlFilePath} was not found!");
                    return dictSpecificDefaultProfileName;
                }


                UserSettings userSettings = new UserSettings();
                try
                {
                    userSettings.initFromFile(userXmlFilePath);
                }
                catch (Exception exc)
                {
                    Trace.LogErrorC("Cannot override SpeechKit recording profile name since the following error occured:", exc);
                    return dictSpecificDefaultProfileName;
                }

                // If an item is missing or of another type, the as-cast yields null and the
                // dereference throws; the outer catch then returns the default name.
                bool useSpeechKitSR = (userSettings.getItem(SettingIDs.SR_Master_AllowSpeechKit) as BoolSettingItem).BoolValue;
                bool usePredefinedProfile = (userSettings.getItem(SettingIDs.SR_SpeechKit_UsePredefinedProfile) as BoolSettingItem).BoolValue;
                string profileNameOverride = (userSettings.getItem(SettingIDs.SR_SpeechKit_ProfileName) as StringSettingItem).Value;

                // override not needed, early return
                if (!useSpeechKitSR || !usePredefinedProfile || string.IsNullOrEmpty(profileNameOverride))
                {
                    Trace.LogErrorC("Cannot override SpeechKit recording profile name since some of these values are invalid:");
                    Trace.LogErrorC($"{SettingIDs.SR_Master_AllowSpeechKit.ID}: {useSpeechKitSR}");
                    Trace.LogErrorC($"{SettingIDs.SR_SpeechKit_UsePredefinedProfile.ID}: {usePredefinedProfile}");
                    Trace.LogErrorC($"{SettingIDs.SR_SpeechKit_ProfileName.ID}: {profileNameOverride}");
                    return dictSpecificDefaultProfileName;
                }

                Trace.LogC($"Using the following SpeechKit profile name override: {profileNameOverride}");
                return profileNameOverride;
            }
            catch (Exception exc)
            {
                Trace.LogErrorC("The following error occured while trying to determine the SpeechKit recording profile name:", exc);
                return dictSpecificDefaultProfileName;
            }           
        }

        /// <summary>
        /// Builds a template manager from user settings. The user-template setting is Base64 text
        /// that decodes to a BinaryFormatter-serialized DSTemplates. Invalid Base64 is caught by
        /// the inner try and leaves data empty, so Templates becomes an empty table. A
        /// deserialization error reaches the outer catch before Templates is assigned, and the
        /// manager is returned without it.
        /// </summary>
        TemplateManager InitializeTemplateManager()
        {
            Trace.LogEnterC("SRSSpeechKitServerMain");

            TemplateManager result = new TemplateManager(new TemplateManagerHelper());

            try
            {
                result.IsTemplateInUse = UserSettingsController.I.GetBoolItem(SettingIDs.Rules_EnableTemplates).BoolValue;
                result.DefaultTemplatePath = UserSettingsController.I.GetStringItem(SettingIDs.Rules_DefaultTemplatePath).Value;

                DSTemplates templates = new DSTemplates();
                BinaryFormatter formatter = new BinaryFormatter();
                string userTemplates = "";
                byte[] data = Array.Empty<byte>();

                try
                {
                    userTemplates = UserSettingsController.I.GetStringItem(SettingIDs.Rules_UserTemplates).Value;
                    if (!string.IsNullOrWhiteSpace(userTemplates)) data = Convert.FromBase64String(userTemplates);
                }
                catch (Exception exc)
                {
                    Trace.LogDebug("Error when deserializing templates");
                    Trace.LogDebug(exc);
                }

                if (data.Length > 0)
                {
                    Trace.LogC("Deserializing templates");
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        DSTemplates temp = formatter.Deserialize(ms) as DSTemplates;
                        if (temp?.SrTemplate != null && temp.SrTemplate.Rows != null)
                        {
                            // lets manually duplicate the object to decouple from the actual backing store
                            foreach (DSTemplates.SrTemplateRow row in temp.SrTemplate.Rows)
                            {
                                // Rows are copied by value through ItemArray into the new dataset,
                                // so the returned table does not belong to the deserialized one.
                                templates.SrTemplate.Rows.Add(row.ItemArray);
                            }
                        }
                    }
                }

                result.Templates = templates.SrTemplate;
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
            }

            return result;
        }

        /// <summary>
        /// Finds the entry by scanning for ItemID, then replaces it by path only if the map still
        /// holds the object just found. If another thread replaced it meanwhile, TryUpdate returns
        /// false and this update is dropped without a log. An item already removed is not re-added.
        /// </summary>
        private void TryUpdateSRQueueItemInQueue(SRQueueItem srQueueItem)
        {
            try
            {
                var itemInDictionary = _dictationsAvailableInWatchedFolder
                    .Where(x => x.Value.ItemID == srQueueItem.ItemID)
                    .FirstOrDefault();

                if (itemInDictionary.Value != null)
                {
                    _dictationsAvailableInWatchedFolder.TryUpdate(itemInDictionary.Value.OriginalAudioFilePath, srQueueItem, itemInDictionary.Value);
                }
            }
            catch (Exception exc)
            {
                Trace.LogErrorC($"Error occurred while updating SRQueueItem in queue with ID:{srQueueItem?.ItemID}", exc);
            }
        }

        /// <summary>
        /// SingleOrDefault throws if two entries share the ItemID; that is logged and null is
        /// returned. When no entry matches, the default pair has a null key and nothing is removed.
        /// </summary>
        private SRQueueItem TryRemoveItemFromQueueAndReturnRemovedItem(Guid id)
        {
            Trace.LogEnterC();

            SRQueueItem removedItem = null;
            try
            {
                var removableItemPair = _dictationsAvailableInWatchedFolder
                    .Where(x => x.Value.ItemID == id)
                    .SingleOrDefault();

                if (!string.IsNullOrWhiteSpace(removableItemPair.Key))
                {
                    _dictationsAvailableInWatchedFolder.TryRemove(removableItemPair.Key, out removedItem);
                }
            }
            catch (Exception exc)
            {
                Trace.LogErrorC($"Error occurred while removing SRQueueItem from queue with ID: {id}", exc);
            }

            return removedItem;
        }

        /// <summary>
        /// retryCount starts at maxRetries, so if reading the count throws, the comparison fails
        /// and the result stays SrFailed.
        /// </summary>
        private enDictationState CalculateFailedState(SRQueueItem srQueueItem, int maxRetries)
        {
            Trace.LogEnterC();

            enDictationState newState = enDictationState.SrFailed;
            int retryCount = maxRetries;

            try
            {
                retryCount = srQueueItem.RetryCount;
            }
            catch (Exception exc)
            {
                Trace.LogErrorC($"Exception when getting current retry count for {srQueueItem.OriginalAudioFilePath}.", exc);
            }

            if (retryCount < maxRetries)
            {
                newState = enDictationState.WaitingForSR;
            }

            return newState;
        }

        /// <summary>
        /// Clears the list source path with level 0 and then deinitializes the folder manager. Each
        /// step is in its own try so that one failing does not skip the other. The finally block
        /// drops all three references even after errors. The map and the partial queue manager are
        /// kept.
        /// </summary>
        public void DeinitializeFolderWatching()
        {
            Trace.LogEnterC();
            try
            {
                try
                {
                    m_externalRecognitionListSource?.SetDictationSourcePath(String.Empty, FileSystemWatcherSubfolderHierarchyLevelsEnum.SubfolderHierarchyLevels0);
                }
                catch (Exception exc)
                {
                    Trace.LogErrorC(exc);
                }

                try
                {
                    m_srServerFolderManager?.Deinitialize(false);
                }
                catch (Exception exc)
                {
                    Trace.LogErrorC(exc);
                }
            }
            finally
            {
                m_externalRecognitionListCoordinator = null;
                m_externalRecognitionListSource = null;
                m_srServerFolderManager = null;
            }
        }

        /// <summary>
        /// Uses the ID from the properties, or a new GUID when it is missing or invalid, and sets
        /// the last attempt to MinValue so the item can be picked at once and sorts first. For a
        /// path already in the map, TryAdd returns false and the existing entry stays unchanged.
        /// Null properties throw inside the try and are only logged. Every call returns information
        /// holding just the path, whether or not the item was added.
        /// </summary>
        public RecognitionItemInformationBase Add(string filePath, IDictationProperty dictProp)
        {
            Trace.LogEnterC($"{nameof(filePath)}: {filePath}");

            var srQueueItem = new SRQueueItem();
            try
            {
                var dictationID = this.ValidateDictationID(dictProp.DictationId);
                if (dictationID == Guid.Empty)
                {
                    dictationID = Guid.NewGuid();
                }
                srQueueItem.DictationID = dictationID;
                srQueueItem.OriginalAudioFilePath = filePath;
                srQueueItem.LastProcessAttemptDateTimeUTC = DateTime.MinValue;
                srQueueItem = TryUpdateSRQueueItemPropertiesFromActualDictationProperties(srQueueItem, dictProp);

                if (_dictationsAvailableInWatchedFolder.TryAdd(filePath, srQueueItem))
                {
                    Trace.Log($"Dictation [{filePath}] added to recognition queue!");
                }
            }
            catch (Exception exc)
            {
                Trace.LogErrorC(exc);
            }

            return new RecognitionItemInformationBase(filePath);
        }

        /// <summary>
        /// Starts from an accepted result, runs the queue manager's general checks, and only when
        /// they pass runs the SpeechKit checks, whose result replaces the earlier one. When the
        /// general checks fail, their out value is returned. An exception is attached to whichever
        /// result object is held at that point.
        /// </summary>
        public RecognitionItemInformationBase IsDictationAcceptable(string filePath, string encryptionPassword, IDictationProperty dictProp = null)
        {
            Trace.LogEnterC($"{nameof(filePath)}: {filePath}");

            var recognitionItemInformation = new RecognitionItemInformationBase(filePath, RejectionCode.eRejAccepted, String.Empty);

            try
            {
                dictProp = dictProp ?? GetDictationPropertySafe(filePath);

                if (m_partialQueueManager.IsDictationAcceptable(filePath, out recognitionItemInformation, dictProp))
                {
                    // here comes the SpeechKit custom file checks
                    recognitionItemInformation = IsDictationAcceptableForSpeechKit(filePath, encryptionPassword, dictProp);
                }

                if (recognitionItemInformation.RejectionCode != RejectionCode.eRejSuccess)
                {
                    Trace.LogErrorC(recognitionItemInformation.ToString());
                }

            }
            catch (Exception exc)
            {
                recognitionItemInformation.Exception = exc;
                Trace.LogErrorC(exc);
            }
            return recognitionItemInformation;
        }

        /// <summary>
        /// The checks run in order and the first one that fails decides the result. The file
        /// extension is compared in lowercase, so ".M4A" is rejected too. Example of the retry
        /// check with a limit of 3: a stored count of 4 fails 4 &lt;= 3 and returns
        /// eRejMaxRetryExceeded. The properties must not be null here; if they are, the exception
        /// reaches the caller's catch.
        /// </summary>
        private RecognitionItemInformationBase IsDictationAcceptableForSpeechKit(string filePath, string encryptionPassword, IDictationProperty dictProp = null)
        {
            if (Path.GetExtension(filePath).ToLower() == ".m4a")
            {
                Trace.LogErrorC($"Conversion is not supported for m4a file: {filePath}!");
                return new RecognitionItemInformationBase(filePath, RejectionCode.eRejDictFileNotSupported, String.Empty);
            }

            // additional checks: retries count must be checked, encryption password must be checked against dictation
            if (!IsCurrentRetryCountLessThenOrEqualMaxRetryCount(dictProp.SpeechKit_OfflineSR_RetryCount, m_maxRetries))
            {
                Trace.LogErrorC($"Retry count exceeded for dictation: {filePath}!");
                return new RecognitionItemInformationBase(filePath, RejectionCode.eRejMaxRetryExceeded, string.Empty);
            }

            if (dictProp.Encrypted)
            {
                if (string.IsNullOrEmpty(encryptionPassword))
                {
                    Trace.LogErrorC($"Encryption password could not be determined for dictation: {filePath}!");
                    return new RecognitionItemInformationBase(filePath, RejectionCode.eRejEncryptedPasswordMismatch, string.Empty);
                }

                // A decryption error is reported with the same mismatch code as a wrong password.
                try
                {
                    // decrypt the password (it is saved encrypted)
                    string decryptedPassword = Encryption.I.DecryptString(encryptionPassword);

                    if (!m_dictationPropertyControl.IsPasswordValidForDictation(filePath, decryptedPassword))
                    {
                        Trace.LogErrorC($"Encryption password is invalid for dictation: {filePath}!");
                        return new RecognitionItemInformationBase(filePath, RejectionCode.eRejEncryptedPasswordMismatch, string.Empty);
                    }
                }
                catch (Exception exc)
                {
                    Trace.LogErrorC($"Unknown exception when processing dictation: {filePath}", exc);
                    return new RecognitionItemInformationBase(filePath, RejectionCode.eRejEncryptedPasswordMismatch, string.Empty);
                }

            }
            return new RecognitionItemInformationBase(filePath, RejectionCode.eRejSuccess, String.Empty);
        }

        /// <summary>
        /// Inclusive comparison: a count equal to the limit still passes.
        /// </summary>
        private bool IsCurrentRetryCountLessThenOrEqualMaxRetryCount(int currentRetyCount, int maxRetryCount)
        {
            Trace.LogEnterC();
            return currentRetyCount <= maxRetryCount;
        }

        public void Start()
        {

        }

        public void PingDragon()
        {
            // not implemented method for SpeechKit SR
        }

        public bool IsSrServerTestEmailDictation(string dictationName)
        {
            return false;
        }
    }
}
