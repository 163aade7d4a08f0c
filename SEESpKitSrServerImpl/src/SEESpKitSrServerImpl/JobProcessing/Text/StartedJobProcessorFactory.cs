/*
 * Builds a StartedJobProcessor from the caller's shared task list, process list and repository,
 * and fills in the global SpeechKit settings instance and the default time provider.
 */
using System.Collections.Generic;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions;
using SEESpKitSrServerImpl.Helpers;
using SEESpKitSrServerImpl.JobProcessing;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Settings;

namespace SEESpKitSrServerImpl.JobProcessing.Text
{
    internal class StartedJobProcessorFactory
    {
        internal static StartedJobProcessor Build(RunningTaskList<SRQueueItem> taskList, List<SpKitExecutorProcessWrapper> speechKitExecutorProcesses, ISpeechKitFileRepository speechKitFileRepository)
        {
            Precondition.RequireNotNull(speechKitExecutorProcesses, nameof(speechKitExecutorProcesses));
            Precondition.RequireNotNull(taskList, nameof(taskList));
            Precondition.RequireNotNull(speechKitFileRepository, nameof(speechKitFileRepository));

            // Settings and clock always come from static instances here, so other values can only
            // be supplied through the StartedJobProcessor constructor.
            return new StartedJobProcessor(taskList, speechKitExecutorProcesses, SpeechKitSettings.I, TimeProvider.Default, speechKitFileRepository);
        }
    }
}
