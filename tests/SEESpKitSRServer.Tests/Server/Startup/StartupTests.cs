/*
 * Runs server startup against settings files written by StartupSettings. Start calls Main with a
 * settings path and returns the exit code together with the non-empty console lines. The tests
 * check the order of the blocking steps, a stop at a chosen failing step, the non-blocking checks
 * against a LocalHttpServer, and the results of the connection test.
 */
using System;
using System.IO;
using System.Linq;
using SEESpKitSrServerImpl;
using SEESpKitSrServerImpl.Helpers;
using SEESRServerCommon.Server.Helpers;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.SpeechKit.Helpers;
using SpeechExec.Recognition.SpeechKit.Models;
using Xunit;

namespace SEESpKitSRServer.Tests.Server.Startup
{
  /// <summary>
  /// xUnit never runs classes in the same collection in parallel, so these tests cannot clash with
  /// others over the shared settings singletons.
  /// </summary>
  [Collection("Server settings")]
  public class StartupTests : IDisposable
  {
    private readonly StartupSettings m_settings = new StartupSettings();

    public void Dispose() => m_settings.Dispose();

    private static (int exitCode, string[] lines) Start(string settingsPath)
    {
      var output = new StringWriter();
      var console = Console.Out;
      // Console.Out is swapped for a buffer and restored in finally, even when Main throws.
      Console.SetOut(output);
      try
      {
        int exitCode = SRSSpeechKitServerMain.Main(new[] { settingsPath });
        // Blank lines are dropped, so the count only covers printed steps.
        return (exitCode, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
      }
      finally
      {
        Console.SetOut(console);
      }
    }

    [Fact]
    public void Start_WithExampleLikeSettings_PrintsEveryBlockingStepAndStopsAtTheRefusedLicence()
    {
      var (exitCode, lines) = Start(m_settings.Write());

      Assert.NotEqual(0, exitCode);
      // Four blocking steps pass and the fifth, the licence request, is refused; that refusal ends
      // the run with a nonzero exit code.
      Assert.Equal(5, lines.Length);
      Assert.StartsWith("OK: Checking SR server input folder", lines[0]);
      Assert.StartsWith("OK: Reading typist-role SpeechKit server settings", lines[1]);
      Assert.StartsWith("OK: Reading licence server settings: localhost:27000", lines[2]);
      Assert.StartsWith("OK: Check if any TEMP folder is writable", lines[3]);
      Assert.StartsWith("Error: Requesting SR service licence from localhost:27000: refused", lines[4]);
      // The settings stay loaded after the failed start, and the token reads back decrypted.
      Assert.Equal(Path.Combine(m_settings.Folder, "Queue"), SpeechKitSettings.I.WatchedFolderPath);
      Assert.Equal("organization-token", SpeechKitSettings.I.OrganizationToken);
    }

    [Theory]
    [InlineData("SR_SpeechKit_SRServerQueuedDictationsPath", "Error: Checking SR server input folder")]
    [InlineData("SR_SpeechKit_OrganizationToken", "Error: Reading typist-role SpeechKit server settings")]
    public void Start_WithWatchedFolderMissingOrTokenBlank_StopsWithThatStepAsError(string settingID, string expectedLastLine)
    {
      // The token becomes an empty string, while the queue path points at a Missing subfolder that
      // was never created.
      m_settings.Items[settingID] = settingID == "SR_SpeechKit_OrganizationToken" ? "" : Path.Combine(m_settings.Folder, "Missing");

      var (exitCode, lines) = Start(m_settings.Write());

      Assert.NotEqual(0, exitCode);
      Assert.StartsWith(expectedLastLine, lines.Last());
      // Every step before the failing one must still have reported OK.
      Assert.All(lines.Take(lines.Length - 1), line => Assert.StartsWith("OK: ", line));
    }

    [Fact]
    public void NonBlockingChecks_ConnectToTheLocalServerAndClampOrDefaultTheNumbers()
    {
      using (var server = new LocalHttpServer(200))
      {
        m_settings.Items["SR_SpeechKit_ServerName"] = "127.0.0.1";
        m_settings.Items["SR_SpeechKit_ServerPort"] = server.Port.ToString();
        // A value of 80 is reported and stored as 50, and a missing retries item is reported as an
        // Error and falls back to 1.
        m_settings.Items["SR_SpeechKit_SRServerMaxNumberOfJobs"] = "80";
        m_settings.Items["SR_SpeechKit_SRServerMaxNumberOfRetries"] = null;
        // The settings are loaded directly rather than through Main, so only the non-blocking
        // checks run.
        UserSettingsController.I.Load(m_settings.Write());

        var steps = SRSSpeechKitServerMain.RunNonBlockingChecks(new SpeechKitPreconditions().GetNonBlockingPreconditionFunctions());

        Assert.Equal(PreconditionStatus.OK, steps.Single(step => step.StepName == "Testing connection to SpeechKit server").Status);
        Assert.Contains(steps, step => step.StepName == "Reading value of SR_SpeechKit_SRServerMaxNumberOfJobs: 50" && step.Status == PreconditionStatus.OK);
        Assert.Equal(50, SpeechKitSettings.I.MaxNumberOfSRJobs);
        Assert.Contains(steps, step => step.StepName.StartsWith("Reading value of SR_SpeechKit_SRServerMaxNumberOfRetries") && step.Status == PreconditionStatus.Error);
        Assert.Equal(1, SpeechKitSettings.I.MaxNumberOfRetries);
      }
    }

    [Fact]
    public void ConnectionTest_ReportsAnHttpErrorStatusAndARefusedConnection()
    {
      string url;
      using (var server = new LocalHttpServer(503))
      {
        url = SpeechKitServerAddressHelper.GetServerAddress("127.0.0.1", server.Port);
        Assert.Equal(SpeechKitServerConnectionTestResultCode.HttpError, new SpeechKitServerConnectionTestHelper().CheckServerStatus(url).ResultCode);
      }
      // Once the server is disposed its listener is closed, so the same URL is refused.
      Assert.Equal(SpeechKitServerConnectionTestResultCode.ConnectionRefused, new SpeechKitServerConnectionTestHelper().CheckServerStatus(url).ResultCode);
    }
  }
}
