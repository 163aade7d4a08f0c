using System;
using Zentevik.GALNENIA.SpeechExec.Recognition.Helpers;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition;
using SpeechExec.Recognition.Common.Enums;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition.RecognitionItemInformation
{
    /// <summary>
    /// Carries the rejection code and reason for one dictation; RejectionCode Unspecified means no
    /// rejection was recorded.
    /// </summary>
    public class RecognitionItemInformationBase
    {
        public string OriginalDictationPath { get; private set; }

        public string RejectionReason { get; internal set; }

        public RejectionCode RejectionCode { get; internal set; }

        public Exception Exception { get; set; }

        public string DragonProfilePath { get; set; }

        /// <summary>
        /// Leaves RejectionReason null; the other constructors always fill it.
        /// </summary>
        public RecognitionItemInformationBase(string originalDictationPath)
        {
            Trace.LogEnter("RecognitionItemInformationBase", "RecognitionItemInformationBase", "{0}", originalDictationPath);
            RejectionCode = RejectionCode.Unspecified;
            OriginalDictationPath = originalDictationPath;
        }

        /// <summary>
        /// creates a new recognitioniteminformation based on the passed recognitioniteminformation
        /// </summary>
        /// <param name="originalDictationPath">must always be the originaldictationpath of the new item! in the rejectinfo this could be the path of the file in the 
        /// recognizeslotpath. when there is an error on processing recognition of the originalpath (the move will fail!). so pass
        /// the correct path in the constructor</param>
        /// <param name="rejectInfo"></param>
        public RecognitionItemInformationBase(string originalDictationPath, RecognitionItemInformationBase rejectInfo)
            : this(originalDictationPath, rejectInfo == null ? RejectionCode.Unspecified : rejectInfo.RejectionCode, rejectInfo == null ? "" : rejectInfo.RejectionReason)
        {
        }

        public RecognitionItemInformationBase(string originalDictationPath, RejectionCode rejectionCode, string rejectionReason = "")
        {
            Trace.LogEnter("RecognitionItemInformationBase", "RecognitionItemInformationBase", "{0}, {1}, {2}", originalDictationPath, rejectionCode, rejectionReason);
            OriginalDictationPath = originalDictationPath;
            SetError(rejectionCode, rejectionReason);
        }

        /// <summary>
        /// Records the rejection on this item and returns Rejected so callers can return the result
        /// directly.
        /// </summary>
        public OfflineRecognitionAction Rejected(RejectionCode rejectionCode, string rejectionReason = "")
        {
            SetError(rejectionCode, rejectionReason);
            return OfflineRecognitionAction.Rejected;
        }

        /// <summary>
        /// Builds the reason from the code's text with formatParams filled in; no caller-supplied
        /// reason is used.
        /// </summary>
        public OfflineRecognitionAction RejectedWithFormatParams(RejectionCode rejectionCode, params object[] formatParams)
        {
            RejectionCode = rejectionCode;
            RejectionReason = RejectionHelper.GetReasonString(rejectionCode, formatParams);
            return OfflineRecognitionAction.Rejected;
        }

        public override string ToString()
        {
            return RejectionCode.ToString() + " " + RejectionReason + " : " + OriginalDictationPath;
        }

        private void SetError(RejectionCode rejectionCode, string rejectionReason)
        {
            RejectionCode = rejectionCode;
            // A null or empty reason falls back to the default text for the code.
            RejectionReason = string.IsNullOrEmpty(rejectionReason) ? RejectionHelper.GetReasonString(rejectionCode) : rejectionReason;
        }
    }
}
