/*
 * Two outcomes with explicit values 1 and 2, so a default-initialized value of 0 matches neither
 * member.
 */
namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition
{
    public enum OfflineRecognitionAction
    {
        RecognitionAllowed = 1,
        Rejected  = 2
    }
}
