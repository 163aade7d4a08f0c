/*
 * Creates a RepairStuckQueueItemProcessor after checking that the file repository is not null, so
 * a missing repository fails here and not inside the processor.
 */
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using static Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions.Precondition;

namespace SEESpKitSrServerImpl.JobProcessing.Repair
{
    internal sealed class RepairStuckQueueItemProcessorFactory
    {
        internal static RepairStuckQueueItemProcessor Build(ISpeechKitFileRepository speechKitFileRepository)
        {
            RequireNotNull(speechKitFileRepository, nameof(speechKitFileRepository));
            return new RepairStuckQueueItemProcessor(speechKitFileRepository);
        }
    }
}
