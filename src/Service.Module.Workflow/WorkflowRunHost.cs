/*
 * Registers the AcquireX workflow on the host and then starts the host, and forwards events posted
 * for a job to that job's workflow. Registration has to come before Start.
 */
using Autofac;
using WorkflowCore.Interface;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Workflow
{
    public class WorkflowRunHost : IWorkflowRunHost, IStartable
    {
        private readonly IWorkflowHost _workflowHost;
        private readonly ISubjectWrapper<ExperimentEventArgsBase> _events;

        public WorkflowRunHost(IWorkflowHost workflowHost, ISubjectWrapper<ExperimentEventArgsBase> events)
        {
            _workflowHost = workflowHost;
            _events = events;
        }

        public void Start()
        {
            _workflowHost.RegisterWorkflow<AcquireXWorkflow, Experiment>();
            _workflowHost.Start();
        }

        public void PostEvent(string jobId, string eventName, object data)
        {
            // The job id is the event key, which matches the key AcquireXWorkflow waits on, its
            // own instance id; the notify event follows only after the post has finished.
            _workflowHost.PublishEvent(eventName, jobId, data).Wait();
            _events.Publish(new ExperimentAcqRunEventNotifyEventArgs { JobId = jobId, EventName = eventName });
        }
    }
}
