// Stand-in for the maker's analytics service (see SEETelemetry.cs): the event names.
namespace SpeechExec.Analytics
{
  public static class SEETelemetryConstants
  {
    public const string SEETelemetryEvent_SRServerJobFinishedSuccessfully = "SRServerJobFinishedSuccessfully";
  }
}
