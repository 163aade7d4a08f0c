/*
 * Tests which dictations the folder watcher queues. A dictation is an audio file with a matching
 * XML whose state is ONLINE. It is queued when it lies directly in the watched folder or one
 * subfolder down, whether it is present at start or dropped in later. The tests also check that
 * watching resumes after the watched folder is deleted and put back. The constructor writes and
 * loads user settings and initializes the DictationPropertyControl from the definitions file
 * beside the test assembly. StartWatching builds the repository over that control, and
 * WaitUntilSeen polls GetNextProcessableSRQueueItem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.Common.Enums;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SEESpKitSRServer.Tests.Server.Dictations
{
  /// <summary>
  /// Folder watching as the server starts it (SpeechKitFileRepository.Initialize over a
  /// DictationPropertyControl), seen through GetNextProcessableSRQueueItem.
  /// </summary>
  [Collection("Server settings")]
  public class DictationWatchingTests : IDisposable
  {
    private readonly string m_root = Path.Combine(Path.GetTempPath(), "Dictations_" + Guid.NewGuid().ToString("N"));
    private readonly DictationPropertyControl m_control = new DictationPropertyControl();
    private readonly Dictionary<string, SRQueueItem> m_seen = new Dictionary<string, SRQueueItem>();
    private SpeechKitFileRepository m_repository;
    private string Watched => Path.Combine(m_root, "In");

    public DictationWatchingTests()
    {
      Directory.CreateDirectory(Watched);
      string settingsPath = Path.Combine(m_root, "settings.xml");
      new XElement("SpeechExecSettings",
        new XElement("Item", new XAttribute("id", "Rules_EnableTemplates"), new XAttribute("value", "false")),
        new XElement("Item", new XAttribute("id", "SR_SpeechKit_UsePredefinedProfileNameForOfflineSR"), new XAttribute("value", "false")))
        .Save(settingsPath);
      // UserSettingsController.I is shared across the process, which is why this class belongs to
      // the "Server settings" collection. xUnit does not run tests from one collection in
      // parallel.
      UserSettingsController.I.Load(settingsPath);
      m_control.InitializeWithMasterDataPropertiesInjected(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DictationPropertyDefinitions.FileName));
    }

    public void Dispose()
    {
      m_repository?.DeinitializeFolderWatching();
      m_control.DeInitialize();
      // Deletion can fail while something still holds the folder. Only that IOException is
      // swallowed, so cleanup cannot mask the test's result.
      try { Directory.Delete(m_root, true); } catch (IOException) { }
    }

    [Fact]
    public void OnlineDictations_AtStartDroppedInAndOneLevelDown_BecomeProcessable_DeeperOrNotOnlineDoNot()
    {
      Drop("", "atStart");
      // Two levels below the watched folder, one deeper than the single level watched.
      Drop(Path.Combine("Sub", "Deeper"), "tooDeep");
      // The same pair of files, but with a state other than ONLINE, so it must not be queued.
      Drop("", "notOnline", state: "DictationInProgress");
      StartWatching();

      WaitUntilSeen("atStart");
      SRQueueItem atStart = m_seen["atStart"];
      // An item queued at start must also pass the acceptance check with its own encryption
      // password.
      Assert.Equal(RejectionCode.RecognitionAccepted,
        m_repository.IsDictationAcceptable(atStart.OriginalAudioFilePath, atStart.EncryptionPassword).RejectionCode);

      // Writing the XML before the audio checks that the order in which the two files arrive does
      // not matter.
      Drop("", "droppedIn", xmlFirst: true);
      Drop("Sub", "inSubfolder");
      WaitUntilSeen("droppedIn", "inSubfolder");

      // New items are handed out first, so a wrongly queued one from the start would be seen by now.
      Assert.DoesNotContain("tooDeep", m_seen.Keys);
      Assert.DoesNotContain("notOnline", m_seen.Keys);
    }

    [Fact]
    public void WatchedFolder_RemovedAndPutBack_IsWatchedAgain()
    {
      var disconnected = new ManualResetEventSlim();
      // The event is set once the control reports the directory as disconnected, so the next drop
      // happens only after the loss was noticed.
      m_control.ChangedStateDirectoryEvent += (handle, path, connected) => { if (!connected) disconnected.Set(); };
      StartWatching();
      Drop("", "before");
      WaitUntilSeen("before");

      Directory.Delete(Watched, true);
      Assert.True(disconnected.Wait(TimeSpan.FromSeconds(10)), "the removed folder was not reported");
      // Drop creates the folder again, and the dictation must still be queued from it.
      Drop("", "afterReturn");
      WaitUntilSeen("afterReturn");
    }

    private void StartWatching()
    {
      // The server passes SpeechKitSettings.I; an own instance keeps other tests' values out.
      var settings = new SpeechKitSettings
      {
        WatchedFolderPath = Watched,
        WatchedSubfolderLevels = FileSystemWatcherSubfolderHierarchyLevelsEnum.One,
        QueueProcessingRetryDelayInSeconds = 0,
        MaxNumberOfRetries = 3,
      };
      m_repository = new SpeechKitFileRepository(m_control, settings);
      m_repository.Initialize();
    }

    private void Drop(string subfolder, string name, string state = "ONLINE", bool xmlFirst = false)
    {
      string folder = Path.Combine(Watched, subfolder);
      Directory.CreateDirectory(folder);
      // The audio is only four bytes long. Queueing and the acceptance check in these tests still
      // pass with it.
      Action audio = () => File.WriteAllBytes(Path.Combine(folder, name + ".wav"), new byte[] { 0x52, 0x49, 0x46, 0x46 });
      Action xml = () => new XElement("DictationProperties", new XElement("Author", "alice"), new XElement("State", state),
        new XElement("DictationLength", 5000)).Save(Path.Combine(folder, name + ".xml"));
      (xmlFirst ? xml : audio)();
      (xmlFirst ? audio : xml)();
    }

    /// <summary>
    /// Takes queue items (each is handed out again, the retry delay being 0) until every named
    /// dictation has come, or fails after 20 s.
    /// </summary>
    private void WaitUntilSeen(params string[] names)
    {
      var clock = Stopwatch.StartNew();
      // Loops until every name has been seen or 20 s pass. Items are keyed by audio file name
      // without extension, so an item handed out again only overwrites its entry.
      while (!names.All(m_seen.ContainsKey) && clock.Elapsed < TimeSpan.FromSeconds(20))
      {
        SRQueueItem item = m_repository.GetNextProcessableSRQueueItem();
        if (item != null)
          m_seen[Path.GetFileNameWithoutExtension(item.OriginalAudioFilePath)] = item;
        Thread.Sleep(50);
      }
      // Assert.All reports each name that never arrived.
      Assert.All(names, name => Assert.Contains(name, m_seen.Keys));
    }
  }
}
