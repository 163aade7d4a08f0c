/*
 * Declares a controller contract. Add takes a file path and dictation properties and returns a
 * RecognitionItemInformationBase, which carries a rejection code and reason. The other members are
 * a Start call, a parameterless PingDragon call and a name-based test-email check.
 */
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition.RecognitionItemInformation;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Interfaces
{
    public interface ISRQueueManagerController
    {
        RecognitionItemInformationBase Add(string filePath, IDictationProperty dictProp);

        void Start();

        void PingDragon();

        bool IsSrServerTestEmailDictation(string dictationName);
    }
}
