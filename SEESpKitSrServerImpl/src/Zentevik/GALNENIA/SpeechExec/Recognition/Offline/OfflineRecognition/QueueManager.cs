/*
 * Decides whether a dictation file may be queued for recognition, and edits a comma-separated list
 * of the users who queued a dictation. IsDictationAcceptable runs its checks in a fixed order: the
 * test-email event, the Dragon path check, then the dictation's properties. It loads those
 * properties through the injected DictationPropertyControl only when the caller passes none. It
 * stops at the first failure and describes it in a RecognitionItemInformationBase. The test-email
 * decision is left to ValidateSrServerTestEmailDictation subscribers, which set a flag in the
 * event arguments. The queued-by helpers add or remove one user name, ignoring case and
 * surrounding spaces.
 */
using System;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Helpers;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition.RecognitionItemInformation;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition
{
    public class QueueManager
    {
        /// <summary>
        /// Used both to split and to join the queued-by list, so "a,b" with no space counts as one
        /// entry.
        /// </summary>
        private const string QueuedForRecognitionBySeparator = ", ";

        /// <summary>
        /// Set once by the constructor and used only by GetDictationProperty.
        /// </summary>
        private DictationPropertyControl _dictPropControl;

        public event Action<IsSrTestEmailEventArgs> ValidateSrServerTestEmailDictation;

        public QueueManager(DictationPropertyControl dictPropControl)
        {
            this._dictPropControl = dictPropControl;
        }

        /// <summary>
        /// Returns true only when failureInfo stays null. Each failing check fills failureInfo and
        /// stops further checks.
        /// </summary>
        public bool IsDictationAcceptable(string filePath, out RecognitionItemInformationBase failureInfo, IDictationProperty dictProp = null)
        {
            Trace.LogEnter("QueueManager", "IsDictationAcceptable", "{0}", filePath);
            failureInfo = null;

            // Only the lowercased file name, without its directory, is given to the test-email
            // handlers.
            if (IsSrServerTestEmailDictation(Path.GetFileName(filePath).ToLower()))
            {
                failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.IsSrTestEmailDictation, string.Empty);
                return false;
            }

            if (DirectoryHelper.IsDragonDictation(filePath))
            {
                failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.IsDragonDictation, string.Empty);
                return false;
            }

            // exception should only occur when getting dictationproperty.
            try
            {
                // A caller-supplied property object is used as it is and skips the file read.
                if (dictProp is null)
                {
                    dictProp = GetDictationProperty(filePath);
                }
            }
            catch (System.Exception ex)
            {
                // Passing string.Empty makes the constructor take the reason from
                // RejectionHelper.GetReasonString for this code.
                failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationPropertiesFileReadingError, string.Empty);
                failureInfo.Exception = ex;
                return false;
            }

            // Only the first matching condition in this chain applies. For example, a locked and
            // encrypted dictation is reported as DictationIsLockedState.
            if (dictProp != null)
            {
                if (dictProp.IsSrDictation)
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsInIsSrState, string.Empty);
                }
                else if (Utilities.isAdaptationDictation(dictProp.State))
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsInAdaptationState, string.Empty);
                }
                else if (Utilities.isCorrectionDictation(dictProp.State))
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsInCorrectionState, string.Empty);
                }
                else if (Utilities.isDictationInProgress(dictProp.State))
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsInProgressState, string.Empty);
                }
                else if (dictProp.Locked)
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsLockedState, string.Empty);
                }
                else if (dictProp.Encrypted && CommonRegistrySettings.CommonInstance.APPTYPE_NAME != "SRServer")
                {
                    // Encryption is rejected only when APPTYPE_NAME is not exactly "SRServer",
                    // compared case-sensitively.
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsEncrypted, string.Empty);
                }
                else if (!AppType.I.IsAuthor && (dictProp.State == enDictationState.DictationInProgress))
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationIsInProgressState, string.Empty);
                }
                else if (dictProp.DictationLength == 0)
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.ZeroLengthAudio, string.Empty);
                }
                else if (dictProp.DictationType == DictationType.NotADictation)
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.NotADictationFile, string.Empty);
                }
                else if (dictProp.DictationType == DictationType.AuthorFormDiktor)
                {
                    failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.IsFormFromDiktorServiceFile, string.Empty);
                }
            }
            else
            {
                // A property read that returns null, rather than throwing, gets the same code but
                // no Exception.
                failureInfo = new RecognitionItemInformationBase(filePath, global::SpeechExec.Recognition.Common.Enums.RejectionCode.DictationPropertiesFileReadingError, string.Empty);
            }

            return failureInfo == null;
        }

        /// <summary>
        /// Any exception from the control reaches the caller. In IsDictationAcceptable it becomes
        /// DictationPropertiesFileReadingError.
        /// </summary>
        internal IDictationProperty GetDictationProperty(string filePath)
        {
            Trace.LogEnter("QueueManager", "GetDictationProperty", "{0}", filePath);
            IDictationProperty dictProp = null;
            // The result is whatever the control leaves in the by-ref variable, which starts as
            // null.
            _dictPropControl.GetDictationProperty(filePath, ref dictProp);
            return dictProp;
        }

        public bool IsSrServerTestEmailDictation(string dictationname)
        {
            // The flag starts false, so with no subscribers the answer is false.
            IsSrTestEmailEventArgs e = new IsSrTestEmailEventArgs() { DictationName = dictationname, IsSrServerTestEmailDictation = false };
            try
            {
                // If a handler throws, later handlers do not run. The flag is returned as the
                // earlier handlers left it.
                ValidateSrServerTestEmailDictation?.Invoke(e);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
            return e.IsSrServerTestEmailDictation;
        }

        public string GetModifiedIsQueuedByValue(string currentIsQueuedByValue, bool addUser)
        {
            string result = currentIsQueuedByValue;
            try
            {
                // The current user name is lowercased and trimmed. If reading it throws, the input
                // is returned unchanged.
                result = GetModifiedIsQueuedByValue(currentIsQueuedByValue, SpeechExecEnvironment.I.UserName.ToLower().Trim(), addUser);
            }
            catch (Exception ex)
            {
                Trace.LogErrorC(ex, "GetModifiedIsQueuedByValue");
            }

            return result;
        }

        public string GetModifiedIsQueuedByValue(string currentIsQueuedByValue, string newUserValue, bool addUser)
        {
            Trace.LogEnter("QueueManager", "GetModifiedIsQueuedByValue", "{0}, {1}", currentIsQueuedByValue, addUser);
            string result = currentIsQueuedByValue;
            // Only the new value is lowercased. List entries are also trimmed before comparison.
            string newUserValueInLowerCase = (newUserValue ?? "").ToLower();

            try
            {
                if (addUser)
                {
                    // With an empty or null list, the new value becomes the whole list.
                    if (!string.IsNullOrEmpty(result))
                    {
                        foreach (var user in result.Split(new[] { QueuedForRecognitionBySeparator }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (user.ToLower().Trim() == newUserValueInLowerCase)
                            {
                                // A user already present leaves the list unchanged, so duplicates
                                // are never added. For example, "anna, bob" plus "BOB" stays
                                // "anna, bob".
                                return currentIsQueuedByValue;
                            }
                        }

                        // The new value keeps its casing. For example, "anna, bob" plus "Carl"
                        // gives "anna, bob, Carl".
                        result += QueuedForRecognitionBySeparator + newUserValue;
                    }
                    else
                    {
                        result = newUserValue;
                    }
                }
                else //Remove user
                {
                    // A null list makes Split throw. The catch then returns null, since result has
                    // not yet been reset.
                    var users = result.Split(new[] { QueuedForRecognitionBySeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    result = string.Empty;
                    var isDeleted = false;

                    foreach (var user in users)
                    {
                        // Only the first match is dropped, so "Anna, Bob, anna" minus "ANNA" gives
                        // "bob, anna".
                        if (user.ToLower().Trim() == newUserValueInLowerCase && !isDeleted)
                        {
                            isDeleted = true;
                            continue;
                        }

                        if (result != string.Empty)
                        {
                            result += QueuedForRecognitionBySeparator;
                        }

                        // Every kept entry is rebuilt lowercased and trimmed, even when nothing
                        // matched. For example, "Anna, Bob" minus "carl" gives "anna, bob".
                        result += user.ToLower().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }

            // After an exception, this may hold a partly rebuilt list.
            return result;
        }
    }
}
