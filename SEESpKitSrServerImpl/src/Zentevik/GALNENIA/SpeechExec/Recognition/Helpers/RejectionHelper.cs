/*
 * Maps each rejection code to a short English explanation used in logs and exception messages. The
 * texts are held in a static dictionary built once by the type's initializer. GetReasonString
 * looks a code up there, falls back to the enum's own text for a code that is not listed, and can
 * append details supplied by the caller. RecognitionRejectException builds its message from the
 * looked-up text without details and places its own information after it. Because the lookup is by
 * enum value, any name that shares a value with a listed code returns that code's text.
 */
using System.Collections.Generic;
using System.Linq;
using SpeechExec.Recognition.Common.Enums;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Helpers
{
    /// <summary>
    /// Plain texts that explain a rejection code.
    /// </summary>
    public static class RejectionHelper
    {
        // Codes that share a value (Ok, NONE, eRejSuccess, ...) share one text.
        private static readonly Dictionary<RejectionCode, string> Reasons = new Dictionary<RejectionCode, string>
        {
            { RejectionCode.Ok, "No error." },
            { RejectionCode.UnknownError, "An unknown error occurred." },
            { RejectionCode.eRejUnknown, "The dictation was rejected for an unknown reason." },
            { RejectionCode.StartupFailed_CommandLineIncorrect, "The recognition job was started with an incorrect command line." },
            { RejectionCode.StartupFailed_JobSpecFileInaccessible, "The recognition job's description file could not be read." },
            { RejectionCode.StartupFailed_JobFolderNotWritable, "The recognition job's folder is not writable." },
            { RejectionCode.StartupFailed_InputPropertyMissing, "The recognition job's description lacks a required value." },
            { RejectionCode.SOURCE_FILE_INACCESSIBLE_OR_NOT_EXIST, "The dictation's audio file is missing or cannot be read." },
            { RejectionCode.OFFLINE_RECOGNITION_REJECT_REASON_ENCRYPTION, "The encrypted dictation could not be decrypted." },
            { RejectionCode.OFFLINE_RECOGNITION_REJECT_REASON_CONVERSION_FAILED, "The dictation's audio could not be converted for recognition." },
            { RejectionCode.COULD_NOT_SAVE_RECOGNITION_RTF_DOCUMENT, "The recognised document could not be saved." },
            { RejectionCode.RecognitionFailed_StartRecordingTimeOut, "Recognition did not start in time." },
            { RejectionCode.RecognitionFailed_FinishRecordingTimeOut, "Recognition did not finish in time." },
            { RejectionCode.SpeechKitInitFailed_SessionOpeningFailed, "The SpeechKit session could not be opened." },
            { RejectionCode.SpeechKitInitFailed_VUIControllerOpeningFailed, "The SpeechKit recognition control could not be opened." },
            { RejectionCode.IsSrTestEmailDictation, "The dictation is a recognition server test mail." },
            { RejectionCode.IsDragonDictation, "The dictation is a Dragon dictation." },
            { RejectionCode.DictationPropertiesFileReadingError, "The dictation's properties file could not be read." },
            { RejectionCode.DictationIsInIsSrState, "The dictation has already been recognised." },
            { RejectionCode.DictationIsInAdaptationState, "The dictation is in adaptation." },
            { RejectionCode.DictationIsInCorrectionState, "The dictation is in correction." },
            { RejectionCode.DictationIsInProgressState, "The dictation is still being recorded." },
            { RejectionCode.DictationIsLockedState, "The dictation is locked." },
            { RejectionCode.DictationIsEncrypted, "The dictation is encrypted." },
            { RejectionCode.ZeroLengthAudio, "The dictation has no audio." },
            { RejectionCode.NotADictationFile, "The file is not a dictation." },
            { RejectionCode.IsFormFromDiktorServiceFile, "The file is a form from the dictation service." },
            { RejectionCode.TYPE_NOT_SUPPORTED, "The dictation's type is not supported." },
            { RejectionCode.DICTATION_IS_NEW, "The dictation has not been sent for recognition (its state is not ONLINE)." },
            { RejectionCode.eRejDictFileNotSupported, "The dictation's file format is not supported." },
            { RejectionCode.eRejMaxRetryExceeded, "The dictation has been retried too often." },
            { RejectionCode.eRejEncryptedPasswordMismatch, "The encryption password does not open the dictation." },
            { RejectionCode.eRejDictationCancelled, "Recognition of the dictation was cancelled." },
            { RejectionCode.eRejBeginRecognition, "Recognition has begun." },
            { RejectionCode.ServicesInitializing, "The recognition services are starting." },
            { RejectionCode.InvalidLanguageTopicCode, "No SpeechKit language and topic is defined." },
            { RejectionCode.LanguageTopicCodeNotFound, "The SpeechKit language and topic was not found." },
            { RejectionCode.IntermittentError, "A temporary error occurred; recognition will be tried again." },
            { RejectionCode.ProcessingError, "Recognition failed." },
            { RejectionCode.ProcessingErrorCanNotFinalize, "The recognition result could not be stored." },
            { RejectionCode.OfflineServerError, "The recognition server failed." },
            { RejectionCode.SpeechKitInternal_ErrorEvent_OutOfResources, "SpeechKit ran out of resources." },
            { RejectionCode.SpeechKit_Base_code, "SpeechKit reported an error." },
            { RejectionCode.SpeechKitServerConnectError, "The SpeechKit server could not be reached." },
            { RejectionCode.SpeechKitServerTimeoutError, "The SpeechKit server did not answer in time." },
            { RejectionCode.SpeechKitServerInterruptionError, "The connection to the SpeechKit server was interrupted." },
            { RejectionCode.SpeechKitServerErrorTooManyRequestsError, "The SpeechKit server refused the job: too many requests." },
            { RejectionCode.SpeechKitServerErrorInternalServerError, "The SpeechKit server had an internal error." },
            { RejectionCode.SpeechKitAudioInputError, "SpeechKit could not read the audio." },
        };

        /// <summary>
        /// The code's text; a code without one gives its name. Any formatParams are appended after
        /// a colon, separated by commas.
        /// </summary>
        public static string GetReasonString(RejectionCode rejectionCode, params object[] formatParams)
        {
            // For a value that is not in the dictionary, the enum's ToString is used. A named
            // member gives its name; when several names share the value, which one is returned is
            // not fixed. A value with no member gives its digits.
            string reason = Reasons.TryGetValue(rejectionCode, out string text) ? text : rejectionCode.ToString();
            // Details are added only when formatParams has at least one element. A call with no
            // extra arguments passes an empty array, and an explicit null is treated the same way.
            // For example, GetReasonString(RejectionCode.ZeroLengthAudio, "a.wav", 3) gives "The
            // dictation has no audio.: a.wav, 3". A null element yields null from p?.ToString(),
            // which string.Join writes as empty, so ("a", null, "b") becomes ": a, , b".
            if (formatParams != null && formatParams.Length > 0)
                reason += ": " + string.Join(", ", formatParams.Select(p => p?.ToString()));
            // Without details, the result is exactly the dictionary text or the enum name.
            // RecognitionRejectException relies on this when it appends its own information after
            // a space.
            return reason;
        }
    }
}
