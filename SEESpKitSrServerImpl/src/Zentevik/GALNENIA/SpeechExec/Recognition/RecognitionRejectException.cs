/*
 * Carries a rejection code and its free-text information, and builds its message from the code's
 * reason text followed by that information.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.Recognition.Helpers;
using SpeechExec.Recognition.Common.Enums;

namespace Zentevik.GALNENIA.SpeechExec.Recognition
{
    /// <summary>
    /// Thrown when a dictation is refused for recognition.
    /// </summary>
    public class RecognitionRejectException : Exception
    {
        /// <summary>
        /// Trim removes the joining space when the information is empty or null; for example,
        /// (ZeroLengthAudio, "") gives "The dictation has no audio.".
        /// </summary>
        public RecognitionRejectException(RejectionCode rejectionCode, string rejectionInformation)
            : base($"{RejectionHelper.GetReasonString(rejectionCode)} {rejectionInformation}".Trim())
        {
            RejectionCode = rejectionCode;
            RejectionInformation = rejectionInformation;
        }

        public RejectionCode RejectionCode { get; }

        public string RejectionInformation { get; }
    }
}
