using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SEESpKitSrServerImpl.Helpers;
using SEESpKitSrServerImpl.JobProcessing;
using SEESpKitSrServerImpl.JobProcessing.Repair;
using SEESpKitSrServerImpl.JobProcessing.SR;
using SEESpKitSrServerImpl.JobProcessing.Text;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Helpers;
using SEESRServerCommon.Server.Licensing;
using SEESRServerCommon.Server.Settings;

namespace SEESpKitSrServerImpl
{
    /// <summary>
    /// The server's start: SEESpKitSrServerImpl.exe &lt;settings XML&gt;. Loads the settings, runs
    /// the startup checks (the licence last of the blocking ones), then queues and runs jobs until
    /// Ctrl+C.
    /// </summary>
    internal static class SRSSpeechKitServerMain
    {
        /// <summary>
        /// 1 when the settings cannot be read or a blocking check fails; 0 after Ctrl+C.
        /// </summary>
        internal static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: SEESpKitSrServerImpl.exe <server settings XML>");
                return 1;
            }
            try
            {
                UserSettingsController.I.Load(args[0]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Cannot read the settings {args[0]}: {ex.Message}");
                return 1;
            }
            SpeechKitAppConfigHelper.Initialize();

            var preconditions = new SpeechKitPreconditions();
            if (!RunBlockingChecks(preconditions.GetBlockingPreconditionFunctions(new SRServiceLicenseManager())))
                return 1;
            RunNonBlockingChecks(preconditions.GetNonBlockingPreconditionFunctions());

            var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };
            RunBehindLicence(stop.Token);
            return 0;
        }

        /// <summary>
        /// Runs the checks in order and prints each; false at the first Error (a check that throws
        /// is an Error).
        /// </summary>
        internal static bool RunBlockingChecks(Func<SRServerPrecondition>[] checks)
        {
            foreach (var check in checks)
            {
                SRServerPrecondition result;
                try
                {
                    result = check();
                }
                catch (Exception ex)
                {
                    result = new SRServerPrecondition(check.Method.Name, PreconditionStatus.Error, ex);
                }
                Console.WriteLine(result);
                if (result.Status == PreconditionStatus.Error)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs every check and prints each step it adds.
        /// </summary>
        internal static List<SRServerPrecondition> RunNonBlockingChecks(Action<List<SRServerPrecondition>>[] checks)
        {
            var results = new List<SRServerPrecondition>();
            foreach (var check in checks)
            {
                int firstNewStep = results.Count;
                try
                {
                    check(results);
                }
                catch (Exception ex)
                {
                    results.Add(new SRServerPrecondition(check.Method.Name, PreconditionStatus.Error, ex));
                }
                results.Skip(firstNewStep).ToList().ForEach(step => Console.WriteLine(step));
            }
            return results;
        }

        /// <summary>
        /// What follows the checks: watches the queue folder and, about once a second, starts jobs
        /// while there is room and handles the finished ones; on cancel it shuts down.
        /// </summary>
        internal static void RunBehindLicence(CancellationToken stopToken)
        {
            var dictationPropertyControl = new DictationPropertyControl();
            dictationPropertyControl.InitializeWithMasterDataPropertiesInjected(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DictationPropertyDefinitions.FileName));
            var repository = new SpeechKitFileRepository(dictationPropertyControl, SpeechKitSettings.I);
            repository.Initialize();

            var taskList = new RunningTaskList<SRQueueItem>(SpeechKitSettings.I.MaxNumberOfSRJobs);
            var executorProcesses = new List<SpKitExecutorProcessWrapper>();
            var queueItemProcessor = QueueItemProcessorFactory.Build(taskList, executorProcesses, repository);
            var startedJobProcessor = StartedJobProcessorFactory.Build(taskList, executorProcesses, repository);

            Console.WriteLine($"Watching {SpeechKitSettings.I.WatchedFolderPath}; press Ctrl+C to stop.");
            try
            {
                while (!stopToken.IsCancellationRequested)
                {
                    SRQueueItem queueItem;
                    while (!taskList.IsFull() && (queueItem = repository.GetNextProcessableSRQueueItem()) != null)
                        queueItemProcessor.ProcessQueueItem(queueItem);
                    startedJobProcessor.ProcessItems();
                    stopToken.WaitHandle.WaitOne(1000);
                }
            }
            finally
            {
                Shutdown(repository, taskList, executorProcesses);
            }
        }

        /// <summary>
        /// Kills the running executors, puts their dictations back to waiting, deletes their job
        /// folders and stops watching.
        /// </summary>
        private static void Shutdown(SpeechKitFileRepository repository, RunningTaskList<SRQueueItem> taskList, List<SpKitExecutorProcessWrapper> executorProcesses)
        {
            Console.WriteLine("Stopping...");
            var repairProcessor = RepairStuckQueueItemProcessorFactory.Build(repository);
            executorProcesses.ToList().ForEach(wrapper => repairProcessor.KillAndDisposeProcessReference(wrapper?.GetWrappedProcess()));
            repairProcessor.RepairRunningDictationItemsIfNeeded(taskList);
            repairProcessor.CleanUpRunningExecutorsIfNeeded(executorProcesses);
            repository.DeinitializeFolderWatching();
            Console.WriteLine("Stopped.");
        }
    }
}
