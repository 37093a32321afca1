using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Queue;

namespace Brimerel.Xcalibur.Service.Contracts.Queue
{
    /// <summary>
    /// The list of jobs and their experiments.
    /// </summary>
    public interface IActionQueueManager
    {
        void AddJob(JobItemHeader job, IExperiment experiment);

        JobItemHeader[] GetJobs();

        /// <summary>
        /// The job, or null when there is none of that id.
        /// </summary>
        JobItemHeader GetJob(string jobId);

        IExperiment GetExperiment(string jobId);

        void RemoveJob(string jobId);
    }
}
