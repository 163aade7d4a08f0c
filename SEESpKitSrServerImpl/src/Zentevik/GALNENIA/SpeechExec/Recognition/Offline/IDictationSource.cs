using System;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline
{
    /// <summary>
    /// A place dictations arrive from, watched one folder at a time.
    /// </summary>
    public interface IDictationSource
    {
        event Action<IDictationProperty> NewDictationArrived;

        /// <summary>
        /// Starts watching the folder; directoryId names the watch for StopWatch.
        /// </summary>
        void StartWatch(string directoryPath, out string directoryId, bool watchSubDirectories = false);

        void StopWatch(string directoryId);
    }
}
