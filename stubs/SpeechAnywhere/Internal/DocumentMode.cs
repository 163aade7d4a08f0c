// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here): how a
// document is recognized.
namespace Nuance.SpeechAnywhere.Internal
{
    public enum DocumentMode
    {
        /// <summary>Recognized without a user at the screen.</summary>
        BackgroundRecog,
    }
}
