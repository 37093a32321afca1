/*
 * Maps experiment jobs onto workflow instances and keeps them in the action queue manager under
 * the workflow instance id. Submitting starts a workflow and then queues the job. Stop, delete,
 * pause and resume first check that the queue holds the job, then act on the workflow host; stop
 * also clears the job's acquisition sequences and publishes an abort event. Every call blocks on
 * the asynchronous host and controller methods.
 */
using System.Linq;
using System.Threading;
using WorkflowCore.Interface;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.Queue;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Contracts.Queue;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Workflow
{
    /// <summary>
    /// Runs experiments as jobs; the job id is the id of the job's workflow instance.
    /// </summary>
    public class RunController : IRunController
    {
        private readonly IWorkflowHost _workflowHost;
        private readonly IActionQueueManager _actionQueueManager;
        private readonly IAcquisitionController _acquisitionController;
        private readonly ExperimentRunMonitor _monitor;
        private readonly ISubjectWrapper<ExperimentEventArgsBase> _events;

        public RunController(IWorkflowHost workflowHost, IActionQueueManager actionQueueManager,
            IAcquisitionController acquisitionController, ExperimentRunMonitor monitor,
            ISubjectWrapper<ExperimentEventArgsBase> events)
        {
            _workflowHost = workflowHost;
            _actionQueueManager = actionQueueManager;
            _acquisitionController = acquisitionController;
            _monitor = monitor;
            _events = events;
        }

        public JobItemHeader[] SubmitExperiment(string workflow, IExperiment experiment)
        {
            // Blocks until the host returns the new instance id; the job is queued only after the
            // workflow has started, so a start that throws queues nothing.
            var jobId = _workflowHost.StartWorkflow(workflow, experiment).GetAwaiter().GetResult();
            var job = new JobItemHeader { Id = jobId, Name = experiment.Name, Status = "Running" };
            _actionQueueManager.AddJob(job, experiment);
            return new[] { job };
        }

        public IExperiment[] GetCurrentExperiments() =>
            _actionQueueManager.GetJobs().Select(j => _actionQueueManager.GetExperiment(j.Id)).ToArray();

        public JobItemHeader[] GetCurrentJobs() => _actionQueueManager.GetJobs();

        public ExperimentRunStatusEventArgs GetCurrentRunStatus() => _monitor.LastRunStatus;

        public IExperiment GetExperimentByJobId(string jobId) => _actionQueueManager.GetExperiment(jobId);

        public bool StopExperiment(string jobId)
        {
            // Unknown or deleted jobs return false before the host is touched, so a stop after
            // delete is refused.
            if (_actionQueueManager.GetJob(jobId) == null)
            {
                return false;
            }

            // The workflow can't be terminated while one of its steps runs: wait for it.
            while (!_workflowHost.TerminateWorkflow(jobId).Result)
            {
                Thread.Sleep(10);
            }

            // Every sequence queued for the job is removed in turn, each removal finishing before
            // the next begins.
            foreach (var sequenceId in _acquisitionController.GetSequenceQueue(jobId).Result)
            {
                _acquisitionController.RemoveSequence(sequenceId).Wait();
            }

            _events.Publish(new ExperimentAbortedEventArgs { JobId = jobId });
            return true;
        }

        public bool DeleteExperiment(string jobId)
        {
            // The job is removed from the queue even when the stop returned false.
            var isStopped = StopExperiment(jobId);
            _actionQueueManager.RemoveJob(jobId);
            return isStopped;
        }

        /// <summary>
        /// Unknown ids return false without calling the host; otherwise the answer is the host's
        /// result, as for resume below.
        /// </summary>
        public bool PauseExperiment(string jobId) =>
            _actionQueueManager.GetJob(jobId) != null && _workflowHost.SuspendWorkflow(jobId).Result;

        public bool ResumeExperiment(string jobId) =>
            _actionQueueManager.GetJob(jobId) != null && _workflowHost.ResumeWorkflow(jobId).Result;
    }
}
