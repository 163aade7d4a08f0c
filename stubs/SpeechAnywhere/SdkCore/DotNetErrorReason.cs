// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here): the reasons
// it gives with an error message. The executor reports SpeechKit_Base_code plus the value.
namespace NuanceSpeechAnywhereDotNetSdkCore
{
    public enum DotNetErrorReason
    {
        /// <summary>The recognition service could not be reached.</summary>
        ServiceUnreachable = 1,
        /// <summary>The recognition service did not answer in time.</summary>
        ServiceNoAnswer = 2,
        /// <summary>The connection to the service broke off.</summary>
        ServiceConnectionLost = 3,
        /// <summary>The service refused the request because it is busy.</summary>
        ServiceBusy = 4,
        /// <summary>The service failed on its side.</summary>
        ServiceFault = 5,
        /// <summary>The audio input could not be read.</summary>
        AudioUnreadable = 6,
    }
}
