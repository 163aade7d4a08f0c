using System;

namespace SEESRServerCommon.Server.Helpers
{
  /// <summary>
  /// The result of one startup step: its name, its status and, when it threw, the exception.
  /// </summary>
  public class SRServerPrecondition
  {
    public SRServerPrecondition(string stepName, PreconditionStatus status, Exception exception = null)
    {
      StepName = stepName;
      Status = status;
      Exception = exception;
    }

    public string StepName { get; }

    public PreconditionStatus Status { get; }

    public Exception Exception { get; }

    public override string ToString()
    {
      return $"{Status}: {StepName}" + (Exception != null ? $" ({Exception.Message})" : "");
    }
  }
}
