using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using SEESpKitSrServerImpl;
using SEESpKitSrServerImpl.JobProcessing;
using SEESpKitSrServerImpl.JobProcessing.Text;
using SEESpKitSrServerImpl.SRQueue;
using SEESRServerCommon.Server.Data;
using SEESRServerCommon.Server.Helpers;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.Common.Enums;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SEESpKitSRServer.Tests.Server.JobFinish
{
  /// <summary>
  /// Started jobs finished by StartedJobProcessor.ProcessItems as the server's loop builds
  /// it, over short-lived /bin/sh processes standing in for the executor, and the loop's shutdown.
  /// </summary>
  [Collection("Server settings")]
  public class JobFinishTests : IDisposable
  {
    private const string Document = @"{\rtf1\ansi Recognized text.\par}";
    private readonly DictationFolder m_folder = new DictationFolder();
    private readonly RunningTaskList<SRQueueItem> m_tasks = new RunningTaskList<SRQueueItem>(2);
    private readonly List<SpKitExecutorProcessWrapper> m_processes = new List<SpKitExecutorProcessWrapper>();

    public JobFinishTests()
    {
      SpeechKitSettings.I.MaxNumberOfRetries = 2;
      SpeechKitSettings.I.ExtraTimeoutInSeconds = 0;
      SpeechKitSettings.I.AudioLengthBasedTimeoutFactor = 100;
      m_folder.Drop("");
    }

    [Fact]
    public void TransientResultCode_PutsTheDictationBackToWaiting_ProcessableAgainAfterTheRetryDelay()
    {
      SpeechKitSettings.I.QueueProcessingRetryDelayInSeconds = 1;
      SRQueueItem item = m_folder.WatchAndTake();

      // OfflineServerError is reported as SpeechKitServerConnectError, a transient code.
      SpKitExecutorProcessWrapper job = Run(item, "exit 3", RejectionCode.OfflineServerError);

      Assert.Equal((enDictationState.WaitingForSR, RejectionCode.SpeechKitServerConnectError, 0), Outcome());
      Assert.Empty(m_processes);
      Assert.Empty(m_tasks.GetList());
      Assert.Null(m_folder.Repository.GetNextProcessableSRQueueItem());
      WaitUntil(() => !Directory.Exists(job.JobTempFolderPath));
      Thread.Sleep(1100);
      Assert.Equal(item.ItemID, m_folder.Repository.GetNextProcessableSRQueueItem()?.ItemID);
    }

    [Fact]
    public void PermanentFailure_CountsRetries_AndFailsTheDictationAtTheMaximum()
    {
      Run(m_folder.WatchAndTake(), "exit 3", RejectionCode.SpeechKitAudioInputError);
      Assert.Equal((enDictationState.WaitingForSR, RejectionCode.SpeechKitAudioInputError, 1), Outcome());

      // No results file: ProcessingError. The second failure reaches MaxNumberOfRetries.
      SpKitExecutorProcessWrapper job = Run(m_folder.Take(), "exit 3");
      Assert.Equal((enDictationState.SrFailed, RejectionCode.ProcessingError, 2), Outcome());
      Assert.Null(m_folder.Repository.GetNextProcessableSRQueueItem());
      WaitUntil(() => !Directory.Exists(job.JobTempFolderPath));
    }

    [Theory]
    [InlineData("exit 0", null)]
    [InlineData("exit 3", RejectionCode.Ok)] // the results file overrules the exit code
    public void FinishedJobWithResultDocument_LeavesTheDictationSrProcessedWithTheDocumentBesideIt(string script, RejectionCode? realReturnValue)
    {
      SRQueueItem item = m_folder.WatchAndTake();

      SpKitExecutorProcessWrapper job = Run(item, script, realReturnValue, Document);

      // Finalizing runs as a task of its own.
      WaitUntil(() => m_tasks.GetList().Count == 0 && !Directory.Exists(job.JobTempFolderPath));
      Assert.Equal((enDictationState.SrProcessed, RejectionCode.eRejSuccess, 0), Outcome());
      XElement xml = m_folder.Xml();
      Assert.Equal("en_general", (string)xml.Element("SpeechKit_CreationLanguageAndTopic"));
      Assert.Equal(item.DocumentID, (string)xml.Element("SpeechKit_DocumentID"));
      Assert.Equal("rec.rtf", (string)xml.Element("MainDocumentFileName"));
      Assert.Equal(Document, File.ReadAllText(Path.Combine(m_folder.Watched, "rec.rtf")));
      Assert.Empty(m_processes);
      Assert.Null(m_folder.Repository.GetNextProcessableSRQueueItem());
    }

    [Fact]
    public void ResultDocumentThatCannotBeAttached_FailsTheDictation()
    {
      SRQueueItem item = m_folder.WatchAndTake();
      // rec.rtf beside the audio links into a folder that is gone, so the document cannot be copied there.
      Process.Start(new ProcessStartInfo("ln", $"-s /nonexistent/gone.rtf \"{Path.Combine(m_folder.Watched, "rec.rtf")}\"") { UseShellExecute = false }).WaitForExit();

      Run(item, "exit 0", null, Document);

      WaitUntil(() => m_tasks.GetList().Count == 0);
      Assert.Equal((enDictationState.WaitingForSR, RejectionCode.ProcessingErrorCanNotFinalize, 1), Outcome());
    }

    [Fact]
    public void JobPastItsTimeout_IsKilledAndHandledAsFinished()
    {
      // Timeout: 1 s of audio at 100 % plus 0 s extra.
      SpKitExecutorProcessWrapper job = Run(m_folder.WatchAndTake(), "exec sleep 30", audioSeconds: 1);
      Assert.Same(job, Assert.Single(m_processes));
      int pid = job.GetWrappedProcess().Id;

      Thread.Sleep(1100);
      StartedJobProcessorFactory.Build(m_tasks, m_processes, m_folder.Repository).ProcessItems();

      Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));
      Assert.Empty(m_processes);
      Assert.Empty(m_tasks.GetList());
      Assert.Equal((enDictationState.WaitingForSR, RejectionCode.ProcessingError, 1), Outcome());
      WaitUntil(() => !Directory.Exists(job.JobTempFolderPath));
    }

    [Fact]
    public void Shutdown_WhileTheLoopsJobRuns_PutsTheDictationBackToWaitingAndStopsWatching()
    {
      DictationFolder.ProvideExecutor();
      var stop = new CancellationTokenSource();
      TextWriter console = Console.Error;
      var log = new StringWriter();
      Console.SetError(TextWriter.Synchronized(log));
      try
      {
        var loop = new Thread(() => SRSSpeechKitServerMain.RunBehindLicence(stop.Token));
        loop.Start();
        // The pass that starts the real executor then polls it at once (it takes longer than that
        // to fail under Mono) and waits a second, so a cancel now finds the job running.
        WaitUntil(() => Outcome().Item1 == enDictationState.Processing);
        stop.Cancel();
        Assert.True(loop.Join(TimeSpan.FromSeconds(20)));
      }
      finally
      {
        Console.SetError(console);
      }

      Assert.Equal((enDictationState.WaitingForSR, RejectionCode.ServicesInitializing, 0), Outcome());
      Assert.Empty(Directory.GetDirectories(m_folder.JobsRoot));
      Assert.Contains("FileSystemDirectoryController.RemoveDirectory", log.ToString());
    }

    /// <summary>
    /// Starts the item as QueueItemProcessor does, with a job folder holding the given results
    /// file and document and /bin/sh running the script as its process; once a short script has
    /// ended, one pass of ProcessItems.
    /// </summary>
    private SpKitExecutorProcessWrapper Run(SRQueueItem item, string script, RejectionCode? realReturnValue = null, string document = null, int audioSeconds = 5)
    {
      m_folder.Repository.TrySetQueueItemAsStarted(item, DateTime.UtcNow);
      item.SpeechKitRecordingLanguageAndTopic = "en_general";
      item.DocumentID = $"{item.DictationID}_{Guid.NewGuid()}";
      string folder = InputFolderHelper.TryToCreateSRJobFolder(m_folder.JobsRoot);
      if (realReturnValue != null)
        File.WriteAllText(Path.Combine(folder, StartedJobProcessor.JobExecutionResultsJsonFileName),
          JsonConvert.SerializeObject(new JobExecutionResultsJson { RealReturnValue = (int)realReturnValue }));
      if (document != null)
        File.WriteAllText(Path.Combine(folder, StartedJobProcessor.ResultDocumentFileName), document);

      var process = new Process { StartInfo = new ProcessStartInfo("/bin/sh", $"-c \"{script}\"") { UseShellExecute = false } };
      var job = new SpKitExecutorProcessWrapper(item, process, folder, new SpeechKitSRJobParams { AudioLengthInSeconds = audioSeconds });
      m_tasks.Add(item);
      m_processes.Add(job);
      job.Start();
      job.SetStarted(DateTime.UtcNow);
      if (!script.Contains("sleep"))
        process.WaitForExit();
      StartedJobProcessorFactory.Build(m_tasks, m_processes, m_folder.Repository).ProcessItems();
      return job;
    }

    private (enDictationState, RejectionCode, int) Outcome()
    {
      XElement xml = m_folder.Xml();
      return ((enDictationState)Enum.Parse(typeof(enDictationState), (string)xml.Element("State")),
        (RejectionCode)(int)xml.Element("SRServerRecognitionResultCode"), (int)xml.Element("SpeechKit_OfflineSR_RetryCount"));
    }

    /// <summary>
    /// Waits up to 20 s for the condition; exceptions (a file being written) count as false.
    /// </summary>
    private static void WaitUntil(Func<bool> condition)
    {
      var clock = Stopwatch.StartNew();
      while (clock.Elapsed < TimeSpan.FromSeconds(20))
      {
        try { if (condition()) return; } catch (Exception) { }
        Thread.Sleep(20);
      }
      Assert.True(condition());
    }

    public void Dispose()
    {
      foreach (var job in m_processes)
      {
        try { job.GetWrappedProcess().Kill(); } catch { }
      }
      m_folder.Dispose();
    }
  }
}
