/*
 * Builds a QueueItemProcessor after checking that the task list, the executor process list and the
 * repository are non-null. The constructor accepts any ITimeProvider, but Build always passes
 * TimeProvider.Default.
 */
using System.Collections.Generic;
using SEESpKitSrServerImpl.Helpers;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using static Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions.Precondition;

namespace SEESpKitSrServerImpl.JobProcessing.SR
{
    internal sealed class QueueItemProcessorFactory
    {
        internal static QueueItemProcessor Build(
            RunningTaskList<SRQueueItem> taskList,
            List<SpKitExecutorProcessWrapper> speechKitExecutorProcesses,
            ISpeechKitFileRepository speechKitFileRepository)
        {
            RequireNotNull(taskList, nameof(taskList));
            RequireNotNull(speechKitExecutorProcesses, nameof(speechKitExecutorProcesses));
            RequireNotNull(speechKitFileRepository, nameof(speechKitFileRepository));
            return new QueueItemProcessor(taskList, speechKitExecutorProcesses, TimeProvider.Default, speechKitFileRepository);
        }
    }
}
