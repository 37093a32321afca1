namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    public interface IWorkflowRunHost
    {
        /// <summary>
        /// Publishes the event to the job's workflow.
        /// </summary>
        void PostEvent(string jobId, string eventName, object data);
    }
}
