/*
 * Two fixtures for startup tests. StartupSettings makes a temp folder of its own with a Queue
 * subfolder and a dictionary of setting items; a test may change or null out items before Write
 * saves them as an XML settings file. LocalHttpServer answers every request on a loopback port
 * with one fixed status code. Dispose deletes the folder or closes the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SEESpKitSRServer.Tests.Server.Startup
{
  /// <summary>
  /// A temp folder with an existing watched folder and a settings XML like the shipped example.
  /// </summary>
  internal sealed class StartupSettings : IDisposable
  {
    /// <summary>
    /// The Guid in the name gives each instance a separate folder.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "startup_" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, string> Items;

    public StartupSettings()
    {
      // Creating Queue up front lets the watched-folder check pass; a test points the path at a
      // missing folder to make it fail.
      Directory.CreateDirectory(Path.Combine(Folder, "Queue"));
      Items = new Dictionary<string, string>
      {
        ["SR_SpeechKit_ServerName"] = "localhost",
        ["SR_SpeechKit_ServerPort"] = "8080",
        ["SR_SpeechKit_OrganizationToken"] = Encrypt("organization-token"),
        ["SR_SpeechKit_SRServerQueuedDictationsPath"] = Path.Combine(Folder, "Queue"),
        ["SR_SpeechKit_SRServerQueuedDictationsSubfolderLevels"] = "One",
        ["SR_SpeechKit_SRServerQueueProcessingRetryDelayInSeconds"] = "30",
        ["SR_SpeechKit_SRServerMaxNumberOfJobs"] = "2",
        ["SR_SpeechKit_SRServerMaxNumberOfRetries"] = "3",
        ["SR_SpeechKit_SRServerExtraTimeoutInSeconds"] = "60",
        ["SR_SpeechKit_SRServerAudioLengthBasedTimeoutFactor"] = "125",
        ["SRServer_LicenseServerName"] = "localhost",
        ["SRServer_LicenseServerPort"] = "27000",
      };
    }

    /// <summary>Writes the items (null values left out) and returns the file's path.</summary>
    public string Write()
    {
      string path = Path.Combine(Folder, "SRServerSettings.xml");
      // Items set to null are left out of the file entirely, so a test can drop a setting.
      new XElement("SpeechExecSettings", Items.Where(item => item.Value != null)
        .Select(item => new XElement("Item", new XAttribute("id", item.Key), new XAttribute("value", item.Value)))).Save(path);
      return path;
    }

    /// <summary>The stored-secret form that Encryption.DecryptString reads.</summary>
    public static string Encrypt(string text)
    {
      using (var aes = Aes.Create())
      {
        // Only the key is set; the encryptor uses the random IV that Aes.Create generated, and the
        // return value prepends that IV so it can be read back.
        aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SpeechExec stored settings"));
        byte[] plain = Encoding.UTF8.GetBytes(text);
        byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
      }
    }

    public void Dispose()
    {
      // Only an IOException is swallowed; any other exception from the delete still propagates.
      try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
  }

  /// <summary>
  /// An HTTP server on 127.0.0.1 at a free port answering every request with one status code.
  /// </summary>
  internal sealed class LocalHttpServer : IDisposable
  {
    private readonly HttpListener m_listener = new HttpListener();

    public LocalHttpServer(int statusCode)
    {
      // Binding port 0 makes the OS pick a free port; the probe is stopped so HttpListener can
      // then take that port.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      Port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      m_listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
      m_listener.Start();
      Task.Run(() =>
      {
        try
        {
          while (true)
          {
            // GetContext blocks until a request arrives; once Dispose closes the listener it
            // throws, and the catch ends the loop.
            var context = m_listener.GetContext();
            context.Response.StatusCode = statusCode;
            context.Response.Close();
          }
        }
        catch (Exception) { }
      });
    }

    public int Port { get; }

    public void Dispose()
    {
      m_listener.Close();
    }
  }
}
