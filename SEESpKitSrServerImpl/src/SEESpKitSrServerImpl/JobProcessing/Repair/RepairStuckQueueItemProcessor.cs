/*
 * Puts interrupted work back into a consistent state; its log messages tie this to shutdown. Queue
 * items that were running are reset to waiting with the ServicesInitializing rejection code. Temp
 * folders left by executor processes are cleaned up. Both IfNeeded entry points take a snapshot of
 * the shared collection, accept a null argument, and log any exception instead of rethrowing it.
 * Item resets run one by one, each guarded on its own, while folder clean-ups start together as
 * tasks and are then awaited for at most ten seconds in total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Data;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using static Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions.Precondition;
using RejectionCode = SpeechExec.Recognition.Common.Enums.RejectionCode;

namespace SEESpKitSrServerImpl.JobProcessing.Repair
{
    internal class RepairStuckQueueItemProcessor : ProcessorBase
    {
        /// <summary>
        /// The repository is handed to the base class, and the second check verifies the field the
        /// base class stored.
        /// </summary>
        public RepairStuckQueueItemProcessor(ISpeechKitFileRepository speechKitFileRepository) : base(speechKitFileRepository)
        {
            RequireNotNull(speechKitFileRepository, nameof(speechKitFileRepository));
            RequireNotNull(m_SpeechKitFileRepository, nameof(m_SpeechKitFileRepository));
        }

        #region Main Functions

        /// <summary>
        /// Resets each item to waiting with RejectionCode.ServicesInitializing through the
        /// base-class helper. The try sits inside the loop, so a failing item is logged and the
        /// rest are still reset.
        /// </summary>
        internal void RepairQueueItems(List<SRQueueItem> list)
        {
            Trace.Log($"item count:{list?.Count}");

            foreach (var it in list)
            {
                try
                {
                    TrySetQueueItemAsWaiting(it, RejectionCode.ServicesInitializing);
                }
                catch (Exception ex)
                {
                    Trace.LogError($"Exception when resetting dictations during shutdown:", ex);
                }
            }
        }

        /// <summary>
        /// A null task list means there is nothing to repair. Any exception is logged and
        /// swallowed, so the caller always continues.
        /// </summary>
        internal void RepairRunningDictationItemsIfNeeded(RunningTaskList<SRQueueItem> taskList)
        {
            Trace.LogEnterC();
            try
            {
                var list = taskList?.GetList(); // (do snapshot, before working with it, because list gets cleared gradually)

                if (list != null)
                {
                    RepairQueueItems(list);
                }
            }
            catch (Exception ex)
            {
                Trace.LogError($"Exception when resetting dictations processes during shutdown:", ex);
            }
        }

        internal void CleanUpRunningExecutorsIfNeeded(List<SpKitExecutorProcessWrapper> speechKitExecutorProcesses)
        {
            Trace.LogEnterC();
            try
            {
                // Only wrappers that exist and have a non-empty JobTempFolderPath are kept,
                // because only those have a folder to delete. ToList copies them, so later changes
                // to the shared list do not affect the loop.
                var procWrapList = // (snapshot, local variable)
                    speechKitExecutorProcesses?
                        .Where(it => it != null && !string.IsNullOrEmpty(it.JobTempFolderPath))
                        ?.ToList();

                if (procWrapList != null)
                {
                    CleanUpRunningExecutors(procWrapList);
                }
            }
            catch (Exception ex)
            {
                Trace.LogError($"Exception when resetting dictations processes during shutdown:", ex);
            }
        }

        internal void CleanUpRunningExecutors(List<SpKitExecutorProcessWrapper> list)
        {
            Trace.Log($"Starting: {nameof(CleanUpRunningExecutors)}");

            Trace.Log($"item count:{list?.Count}");

            // One asynchronous clean-up is started per wrapper without awaiting it, so folders are
            // removed in parallel and the method blocks only once for all of them.
            var cleanupTasks = new List<Task>();

            foreach (var procWrap in list)
            {
                try
                {
                    // A synchronous exception while starting a clean-up is logged for that folder
                    // only, and the remaining folders still get their tasks.
                    cleanupTasks.Add(SafeCleanupAsync(procWrap?.JobTempFolderPath));
                }
                catch (Exception ex)
                {
                    Trace.LogError("exception when cleaning-up: " + procWrap?.JobTempFolderPath, ex);
                }
            }

            // The ten seconds bound the whole batch, not each folder. If three folders are still
            // busy after ten seconds, the method returns and those tasks keep running.
            waitForCleanUpTasksSafe(cleanupTasks, System.TimeSpan.FromSeconds(10));
        }

        // (We don't want to block the app shut-down for too long...)
        internal void waitForCleanUpTasksSafe(List<Task> cleanupTasks, TimeSpan timeout)
        {
            Trace.LogEnterC();
            try
            {
                // IsNonEmpty also covers a null list, so nothing is waited on and nothing is
                // logged when there were no tasks.
                if (cleanupTasks.IsNonEmpty())
                {
                    try
                    {
                        Trace.Log($"Waiting for clean-up tasks with timeout: {timeout.TotalSeconds}...");
                        // WaitAll returns false on timeout without cancelling anything. If a task
                        // faulted, it throws an AggregateException instead, which the outer catch
                        // logs.
                        Task.WaitAll(cleanupTasks.ToArray(), timeout);
                    }
                    finally
                    {
                        Trace.Log("  Waiting for clean-up tasks done.");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                //...continue
            }
        }

        #endregion
    }
}
