/*
 * Keeps jobs with their experiments and turns workflow lifecycle events into job status changes.
 * Init must be called to subscribe to the workflow host, and before that no status changes. When a
 * workflow whose instance id matches a job id starts, resumes, is suspended, terminates, completes
 * or fails, the job's Status is set and StatusChangedEvent is raised. The job list and the
 * experiment map are guarded by one lock on _jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkflowCore.Interface;
using WorkflowCore.Models.LifeCycleEvents;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Queue;
using Brimerel.Xcalibur.Service.Contracts.Queue;

namespace Brimerel.Xcalibur.Service.Module.Queue
{
    /// <summary>
    /// Keeps the jobs, each the run of one workflow whose instance id is the job id.
    /// </summary>
    public class JobProcessEngine : IJobProcessEngine, IActionQueueManager
    {
        private readonly IWorkflowHost _workflowHost;
        private readonly List<JobItemHeader> _jobs = new List<JobItemHeader>();
        /// <summary>
        /// Keyed by job id and kept in step with _jobs under the same lock.
        /// </summary>
        private readonly Dictionary<string, IExperiment> _experiments = new Dictionary<string, IExperiment>();

        public JobProcessEngine(IWorkflowHost workflowHost)
        {
            _workflowHost = workflowHost;
        }

        public event EventHandler<JobStatusChangedEventArgs> StatusChangedEvent;

        public void Init()
        {
            _workflowHost.OnLifeCycleEvent += OnLifeCycleEvent;
        }

        private void OnLifeCycleEvent(LifeCycleEvent evt)
        {
            // Other lifecycle events map to null and are ignored; a resume reports Running, as a
            // start does.
            var status = evt is WorkflowStarted || evt is WorkflowResumed ? "Running"
                : evt is WorkflowSuspended ? "Paused"
                : evt is WorkflowTerminated ? "Stopped"
                : evt is WorkflowCompleted ? "Completed"
                : evt is WorkflowError ? "Failed"
                : null;
            var job = GetJob(evt.WorkflowInstanceId);
            if (status == null || job == null)
            {
                return;
            }

            job.Status = status;
            StatusChangedEvent?.Invoke(this, new JobStatusChangedEventArgs { JobId = job.Id, Status = status });
        }

        public void AddJob(JobItemHeader job, IExperiment experiment)
        {
            // A duplicate id adds a second header while the experiment is replaced; GetJob then
            // returns the first header.
            lock (_jobs)
            {
                _jobs.Add(job);
                _experiments[job.Id] = experiment;
            }
        }

        public JobItemHeader[] GetJobs()
        {
            lock (_jobs)
            {
                // Returns a copy, so callers can iterate it while jobs are added or removed.
                return _jobs.ToArray();
            }
        }

        public JobItemHeader GetJob(string jobId)
        {
            lock (_jobs)
            {
                return _jobs.FirstOrDefault(j => j.Id == jobId);
            }
        }

        public IExperiment GetExperiment(string jobId)
        {
            lock (_jobs)
            {
                return _experiments.TryGetValue(jobId, out var experiment) ? experiment : null;
            }
        }

        public void RemoveJob(string jobId)
        {
            lock (_jobs)
            {
                // Removes every header with this id.
                _jobs.RemoveAll(j => j.Id == jobId);
                _experiments.Remove(jobId);
            }
        }
    }
}
