using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SEESpKitSrServerImpl.JobProcessing;
using SEESpKitSrServerImpl.JobProcessing.SR;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Settings;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SEESpKitSRServer.Tests.Server
{
  /// <summary>
  /// A temp folder with a watched folder and a job root, server settings (language list with a
  /// default, an RTF template, plus the given elements) loaded, and SpeechKitSettings.I pointed at
  /// it (one retry, no retry delay). Drop puts rec.wav and rec.xml into the watched folder.
  /// </summary>
  internal sealed class DictationFolder : IDisposable
  {
    private readonly string m_root = Path.Combine(Path.GetTempPath(), "Server_" + Guid.NewGuid().ToString("N"));
    public string Watched => Path.Combine(m_root, "in");
    public string JobsRoot => Path.Combine(m_root, "jobs");
    public SpeechKitFileRepository Repository { get; private set; }

    public DictationFolder(params XElement[] settingsElements)
    {
      Directory.CreateDirectory(Watched);
      Directory.CreateDirectory(JobsRoot);
      string template = Path.Combine(m_root, "template.rtf");
      File.WriteAllText(template, @"{\rtf1\ansi Dictated by [Author]\par [RECOGNITION_STARTS_HERE]\par}");
      new XElement("SpeechExecSettings",
        Item("SR_SpeechKit_LanguageAndTopicsList", "<LanguageAndTopics>" +
          "<LanguageAndTopic language='en' topic='general' shortKeyword='EN' isDefaultForSRServer='true'/>" +
          "<LanguageAndTopic language='de' topic='medical' shortKeyword='DE'/></LanguageAndTopics>"),
        Item("Rules_EnableTemplates", "true"),
        Item("Rules_DefaultTemplatePath", template),
        settingsElements)
        .Save(Path.Combine(m_root, "settings.xml"));
      UserSettingsController.I.Load(Path.Combine(m_root, "settings.xml"));

      var settings = SpeechKitSettings.I;
      settings.WatchedFolderPath = Watched;
      settings.WatchedSubfolderLevels = FileSystemWatcherSubfolderHierarchyLevelsEnum.SubfolderHierarchyLevels0;
      settings.MaxNumberOfSRJobs = 2;
      settings.MaxNumberOfRetries = 1;
      settings.QueueProcessingRetryDelayInSeconds = 0;
      settings.TempFolderPath = JobsRoot;
      settings.ServiceUrl = "https://localhost:8443/";
      settings.OrganizationToken = "token";
    }

    public void Drop(string properties, byte[] audio = null)
    {
      File.WriteAllBytes(Path.Combine(Watched, "rec.wav"), audio ?? Wav());
      if (!properties.Contains("<DictationLength>"))
        properties += "<DictationLength>5000</DictationLength>";
      File.WriteAllText(Path.Combine(Watched, "rec.xml"),
        $"<DictationProperties><Author>alice</Author><State>ONLINE</State>{properties}</DictationProperties>");
    }

    /// <summary>
    /// Starts watching as the server does and takes the dropped dictation from the queue.
    /// </summary>
    public SRQueueItem WatchAndTake()
    {
      var control = new DictationPropertyControl();
      control.InitializeWithMasterDataPropertiesInjected(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DictationPropertyDefinitions.FileName));
      Repository = new SpeechKitFileRepository(control, SpeechKitSettings.I);
      Repository.Initialize();
      return Take();
    }

    /// <summary>
    /// The next processable queue item, waited for up to 20 s.
    /// </summary>
    public SRQueueItem Take()
    {
      SRQueueItem item = null;
      for (int i = 0; i < 100 && item == null; i++)
      {
        Thread.Sleep(200);
        item = Repository.GetNextProcessableSRQueueItem();
      }
      Assert.NotNull(item);
      return item;
    }

    public XElement Xml() => XElement.Load(Path.Combine(Watched, "rec.xml"));

    /// <summary>
    /// The server's build lays the executor out in SpeechKit/ beside the entry assembly; the test
    /// host's folder gets a copy there.
    /// </summary>
    public static void ProvideExecutor()
    {
      string exe = QueueItemProcessorFactory.Build(new RunningTaskList<SRQueueItem>(1), new List<SpKitExecutorProcessWrapper>(),
        new SpeechKitFileRepository(new DictationPropertyControl(), SpeechKitSettings.I)).GetExecutorExecutableFullFileSpec();
      if (!File.Exists(exe))
      {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(exe)));
        File.Copy(typeof(SEESpKitSRJobExecutor.Program).Assembly.Location, exe, true);
      }
      // The test host has no entry assembly, so the path is relative; Mono then starts it only
      // when it is marked executable.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chmod", $"+x \"{exe}\"") { UseShellExecute = false }).WaitForExit();
    }

    public static XElement Item(string id, string value) => new XElement("Item", new XAttribute("id", id), new XAttribute("value", value));

    /// <summary>
    /// One second of silence, 8 kHz 16-bit mono.
    /// </summary>
    public static byte[] Wav()
    {
      var stream = new MemoryStream();
      var w = new BinaryWriter(stream);
      w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 16000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
      w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
      w.Write(Encoding.ASCII.GetBytes("data")); w.Write(16000); w.Write(new byte[16000]);
      return stream.ToArray();
    }

    public void Dispose()
    {
      Repository?.DeinitializeFolderWatching();
      try { Directory.Delete(m_root, true); } catch { }
    }
  }
}
