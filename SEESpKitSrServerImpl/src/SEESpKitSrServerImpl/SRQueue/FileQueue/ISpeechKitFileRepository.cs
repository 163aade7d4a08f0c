using System;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition.RecognitionItemInformation;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSrServerImpl.SRQueue.FileQueue
{
    public interface ISpeechKitFileRepository
    {
        /// <summary>
        /// Gets the next speech kit queue item to be processed. Returns null when there are no more items to process.
        /// </summary>
        SRQueueItem GetNextProcessableSRQueueItem();

        /// <summary>
        /// Sets the queue item state to SRQueueItemState.InProgress, unless it's not in the expected state (SubmittedForSpeechKitRecognition)
        /// </summary>
        void TrySetQueueItemAsStarted(SRQueueItem srQueueItem, DateTime startDate);

        /// <summary>
        /// Takes the code that explains why the item is put back to waiting.
        /// </summary>
        void TrySetQueueItemAsWaiting(SRQueueItem srQueueItem, RejectionCode errorCode);

        void TrySetQueueItemAsSucceeded(SRQueueItem srQueueItem, DateTime finishDate, string resultDocumentFilePath);

        /// <summary>
        /// The error code gives the reason the item failed.
        /// </summary>
        void TrySetQueueItemAsFailed(SRQueueItem srQueueItem, RejectionCode errorCode);

        /// <summary>
        /// Does a short verification on whether a dictation is acceptable.
        /// </summary>
        RecognitionItemInformationBase IsDictationAcceptable(string filePath, string encryptionPassword, IDictationProperty dictProp = null);
    }
}
