// Stand-in for the client of the maker's licence server, which cannot be had here. It refuses
// every request: no key, setting, switch or date makes it grant a licence.
namespace SEESRServerCommon.Server.Licensing
{
  public class SRServiceLicenseManager
  {
    /// <summary>
    /// Always false, with the reason in refusalReason.
    /// </summary>
    public bool RequestLicense(string licenseServerName, int licenseServerPort, out string refusalReason)
    {
      refusalReason = "the licence server stand-in grants no licence";
      return false;
    }
  }
}
