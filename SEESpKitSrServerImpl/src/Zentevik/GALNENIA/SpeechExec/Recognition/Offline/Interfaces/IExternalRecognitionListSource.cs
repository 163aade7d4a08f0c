/*
 * Declares one event whose subscribers receive an IDictationProperty each time an implementation
 * raises it.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Interfaces
{
    public interface IExternalRecognitionListSource
    {
        event Action<IDictationProperty> NewDictationArrived;
    }
}
