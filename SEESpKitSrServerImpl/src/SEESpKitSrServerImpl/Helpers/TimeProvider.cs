using System;

namespace SEESpKitSrServerImpl.Helpers
{
  /// <summary>
  /// Time provider
  /// </summary>
  public class TimeProvider : ITimeProvider
  {
    /// <summary>
    /// Default time provider
    /// </summary>
    internal static readonly TimeProvider Default = new TimeProvider();

    /// <summary>
    /// Gets the current datetime represented in UTC time
    /// </summary>
    /// <returns></returns>
    public DateTime GetCurrentTimeUtc()
    {
      // Implements ITimeProvider so callers can substitute a fixed clock; Default is the shared
      // real-clock instance.
      return DateTime.UtcNow;
    }
  }
}
