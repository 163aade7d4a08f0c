namespace SEESRServerCommon.Server.Data
{
  /// <summary>
  /// The executor's result code, written beside the job file; the server trusts it over the
  /// process exit code.
  /// </summary>
  public class JobExecutionResultsJson
  {
    public int RealReturnValue { get; set; }
  }
}
