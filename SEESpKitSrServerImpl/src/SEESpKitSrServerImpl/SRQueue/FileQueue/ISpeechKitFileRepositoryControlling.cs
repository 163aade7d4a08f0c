/*
 * Declares two void, parameterless operations, Initialize and DeinitializeFolderWatching, with
 * nothing passed in or returned.
 */
namespace SEESpKitSrServerImpl.SRQueue.FileQueue
{
    public interface ISpeechKitFileRepositoryControlling
    {
        void Initialize();

        void DeinitializeFolderWatching();
    }
}
