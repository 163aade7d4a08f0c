/*
 * Carries a dictation name to event handlers, plus a flag they may set, which the code raising the
 * event reads back afterwards.
 */
using System;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Helpers
{
    public class IsSrTestEmailEventArgs : EventArgs
    {
        public string DictationName { get; set; }

        public bool IsSrServerTestEmailDictation { get; set; }
    }
}
