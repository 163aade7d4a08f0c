namespace SpeechExec.Recognition.Common.Enums
{
  /// <summary>
  /// One numbering for the executor's exit codes, the results file and the codes stored with a
  /// dictation. Names that stand for the same outcome share one value. Exit codes keep only 8 bits
  /// on some systems, so no value but 0 is a multiple of 256.
  /// </summary>
  public enum RejectionCode
  {
    Ok = 0,
    NoError = 0,
    NONE = 0,
    Unspecified = 0,
    eRejSuccess = 0,
    eRejAccepted = 0,
    RecognitionAccepted = 0,

    UnknownError = 1,
    eRejUnknown = 2,

    // executor start and run
    StartupFailed_CommandLineIncorrect = 10,
    StartupFailed_JobSpecFileInaccessible = 11,
    StartupFailed_JobFolderNotWritable = 12,
    StartupFailed_InputPropertyMissing = 13,
    SOURCE_FILE_INACCESSIBLE_OR_NOT_EXIST = 14,
    OFFLINE_RECOGNITION_REJECT_REASON_ENCRYPTION = 15,
    OFFLINE_RECOGNITION_REJECT_REASON_CONVERSION_FAILED = 16,
    COULD_NOT_SAVE_RECOGNITION_RTF_DOCUMENT = 17,
    RecognitionFailed_StartRecordingTimeOut = 18,
    RecognitionFailed_FinishRecordingTimeOut = 19,
    SpeechKitInitFailed_SessionOpeningFailed = 20,
    SpeechKitInitFailed_VUIControllerOpeningFailed = 21,

    // queue checks
    IsSrTestEmailDictation = 30,
    IsDragonDictation = 31,
    DictationPropertiesFileReadingError = 32,
    DictationIsInIsSrState = 33,
    DictationIsInAdaptationState = 34,
    DictationIsInCorrectionState = 35,
    DictationIsInProgressState = 36,
    DictationIsLockedState = 37,
    DictationIsEncrypted = 38,
    ZeroLengthAudio = 39,
    NotADictationFile = 40,
    IsFormFromDiktorServiceFile = 41,
    TYPE_NOT_SUPPORTED = 42,
    DICTATION_IS_NEW = 43,
    eRejDictFileNotSupported = 44,
    eRejMaxRetryExceeded = 45,
    eRejEncryptedPasswordMismatch = 46,
    eRejDictationCancelled = 47,
    eRejBeginRecognition = 48,
    ServicesInitializing = 49,
    InvalidLanguageTopicCode = 50,
    LanguageTopicCodeNotFound = 51,
    IntermittentError = 52,
    ProcessingError = 53,
    ProcessingErrorCanNotFinalize = 54,
    OfflineServerError = 55,

    SpeechKitInternal_ErrorEvent_OutOfResources = 1011,

    // SpeechKit_Base_code plus the SDK's DotNetErrorReason value
    SpeechKit_Base_code = 2000,
    SpeechKitServerConnectError = 2001,
    SpeechKitServerTimeoutError = 2002,
    SpeechKitServerInterruptionError = 2003,
    SpeechKitServerErrorTooManyRequestsError = 2004,
    SpeechKitServerErrorInternalServerError = 2005,
    SpeechKitAudioInputError = 2006,
  }
}
