namespace SEESpKitSRJobExecutor.Forms
{
    /// <summary>
    /// How the hidden form ends a job.
    /// </summary>
    public enum ExecutionResult
    {
        SUCCESS,
        FAILED,
    }
}
