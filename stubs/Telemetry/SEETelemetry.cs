// Stand-in for the maker's analytics service, which cannot be had here: never active, and
// tracking does nothing.
namespace SpeechExec.Analytics
{
  public static class SEETelemetry
  {
    public static bool IsActive => false;

    public static void TrackEvent(string eventName, params (string Name, object Value)[] properties)
    {
    }
  }
}
