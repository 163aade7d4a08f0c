/*
 * Status of one SRServerPrecondition; checks that throw report Error.
 */
namespace SEESRServerCommon.Server.Helpers
{
  public enum PreconditionStatus
  {
    OK,
    Error,
  }
}
