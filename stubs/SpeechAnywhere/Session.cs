// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here): access to
// the process's one session.
namespace Nuance.SpeechAnywhere
{
    public static class Session
    {
        public static ISession SharedSession => Internal.SessionInternal.Instance;
    }
}
