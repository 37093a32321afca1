/*
 * Controls experiment runs by job. It submits an experiment under a named workflow, lists the
 * current jobs and experiments, and reads run progress. It also stops, deletes, pauses or resumes
 * a single job, each identified by its job id.
 */
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.Queue;

namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    public interface IRunController
    {
        /// <summary>
        /// Starts the workflow for the experiment and returns its job.
        /// </summary>
        JobItemHeader[] SubmitExperiment(string workflow, IExperiment experiment);

        IExperiment[] GetCurrentExperiments();

        JobItemHeader[] GetCurrentJobs();

        /// <summary>
        /// Returns the same completed-out-of-total shape that AcquisitionController publishes after
        /// each injection.
        /// </summary>
        ExperimentRunStatusEventArgs GetCurrentRunStatus();

        IExperiment GetExperimentByJobId(string jobId);

        bool StopExperiment(string jobId);

        bool DeleteExperiment(string jobId);

        bool PauseExperiment(string jobId);

        bool ResumeExperiment(string jobId);
    }
}
