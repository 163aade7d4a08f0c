/*
 * Shared base for job processors: it wraps repository state changes on queue items and process
 * kill and dispose calls so that failures are logged instead of thrown, and it runs temp-folder
 * deletion on a background task. Subclasses pass the repository once through the constructor and
 * then call these helpers while finishing or failing jobs. KillAndDisposeProcessReference orders
 * its two steps so that the dispose still runs when the kill throws.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Zentevik.GALNENIA.SpeechExec.Common;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions;
using Zentevik.GALNENIA.SpeechExec.Core.Threading;
using Zentevik.GALNENIA.SpeechExec.Recognition.Common;
using static Zentevik.GALNENIA.SpeechExec.Trace;
using SEESpKitSrServerImpl.Helpers;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSrServerImpl.JobProcessing
{
    internal abstract class ProcessorBase
    {
        protected ISpeechKitFileRepository m_SpeechKitFileRepository;

        /// <summary>
        /// The repository is required here because every state-changing helper below delegates to
        /// it.
        /// </summary>
        internal ProcessorBase(ISpeechKitFileRepository speechKitFileRepository)
        {
            Precondition.RequireNotNull(speechKitFileRepository, "speechKitFileRepository");
            m_SpeechKitFileRepository = speechKitFileRepository;
            Precondition.RequireNotNull(m_SpeechKitFileRepository, "m_SpeechKitFileRepository");
        }

        /// <summary>
        /// Outcome of SafeCleanupAsync: UnknownException is returned when deleting the folder
        /// throws, and Success covers both a deleted folder and a kept one.
        /// </summary>
        internal enum CleanUpResult
        {
            Success = 0,
            UnknownException = 100,
        }

        /// <summary>
        /// Marks the item failed in the repository. A null item or a repository error is logged and
        /// swallowed, so callers can use this in cleanup paths without their own try block.
        /// </summary>
        internal void TrySetQueueItemAsFailed(SRQueueItem queueItem, RejectionCode errorCode)
        {
            LogEnterC("", nameof(ProcessorBase));

            try
            {
                Precondition.RequireNotNull(queueItem, "queueItem");
                m_SpeechKitFileRepository.TrySetQueueItemAsFailed(queueItem, errorCode);
            }
            catch (Exception ex)
            {
                ex.LogErrorC();
            }
        }


        /// <summary>
        /// Swallows errors the same way as TrySetQueueItemAsFailed, but it does not check the item
        /// for null first. StartedJobProcessor chooses this state for errors it classifies as
        /// transient.
        /// </summary>
        internal void TrySetQueueItemAsWaiting(SRQueueItem queueItem, RejectionCode errorCode)
        {
            LogEnterC("", nameof(ProcessorBase));
            try
            {
                m_SpeechKitFileRepository.TrySetQueueItemAsWaiting(queueItem, errorCode);
            }
            catch (Exception ex)
            {
                ex.LogErrorC();
            }
        }

        /// <summary>
        /// Returns a task that callers may ignore, because exceptions are turned into the result
        /// and do not fault the task. When the config flag keeps temp job folder contents, nothing
        /// is deleted and Success is returned.
        /// </summary>
        internal Task<CleanUpResult> SafeCleanupAsync(string jobTempFolderPath)
        {
            LogEnterC(jobTempFolderPath ?? "");

            // Passed to the recursive delete as its retry limit.
            uint retryMax = 20;
            return Task.Run(() =>
            {
                CleanUpResult result = CleanUpResult.Success;
                try
                {
                    if (SpeechKitAppConfigHelper.KeepTempJobFolderContents)
                    {
                        return CleanUpResult.Success;
                    }
                    DirectoryHelper.deleteDirectory(jobTempFolderPath, true, retryMax);
                }
                catch (Exception ex)
                {
                    result = CleanUpResult.UnknownException;
                    $"Exception when deleting temp folder: {jobTempFolderPath}".LogErrorC();
                    ex.LogErrorC();
                }
                return result;
            });
        }


        /// <summary>
        /// Kill first, then dispose in the finally, so the Process handle is released even when the
        /// kill throws. Each step's exception is only logged.
        /// </summary>
        internal void KillAndDisposeProcessReference(Process process)
        {
            LogEnterC(ProcessHelper.GetProcessIdAsStringSafe(process) ?? "");
            try
            {
                KillProcessSafe(process);
            }
            catch (Exception ex)
            {
                ex.LogErrorC();
            }
            finally
            {
                try
                {
                    DisposeProcessReference(process);
                }
                catch (Exception ex)
                {
                    ex.LogErrorC();
                }
            }
        }

        private void DisposeProcessReference(Process process)
        {
            LogEnterC(ProcessHelper.GetProcessIdAsStringSafe(process) ?? "");
            new ProcessHelper().DisposeProcessReference(process);
        }

        /// <summary>
        /// This method try to the kill the process
        /// </summary>
        /// <param name="process"></param>
        internal void KillProcess(Process process)
        {
            LogEnterC(ProcessHelper.GetProcessIdAsStringSafe(process) ?? "");
            // Unlike KillProcessSafe, this lets any exception from the helper reach the caller.
            new ProcessHelper().KillProcess(process, 2000);
        }

        /// <summary>
        /// This method should be used to kill a process safely when we don't want to do anything with it anymore
        /// and also would like to suppress the exception thrown after the kill if process hasn't exited
        /// </summary>
        /// <param name="process"></param>
        internal void KillProcessSafe(Process process)
        {
            LogEnterC(ProcessHelper.GetProcessIdAsStringSafe(process) ?? "");
            try
            {
                // Every exception from the kill is discarded, so callers get no sign of whether
                // the process actually ended.
                new ProcessHelper().KillProcess(process, 2000);
            }
            catch (Exception)
            {
            }
        }
    }
}
