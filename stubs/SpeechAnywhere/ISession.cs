// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here): the
// session interface.
using System;

namespace Nuance.SpeechAnywhere
{
    public interface ISession
    {
        string ServiceURL { get; set; }

        event Action RecordingStarted;
        event Action RecordingStopped;

        /// <summary>
        /// Throws when the user, the organization token or ServiceURL is blank.
        /// </summary>
        void Open(string userId, string organizationToken, string partnerGuid, string applicationName);
        void StartRecording();
        void StopRecording();
        void TurnOffMicrophone();
        void Close();
    }
}
