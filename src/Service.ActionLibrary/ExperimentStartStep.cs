/*
 * A workflow step that begins an experiment. It announces the start for the workflow's job, hands
 * the experiment's sample names to the acquisition controller as one new sequence, and moves on.
 * The workflow instance id serves as the job id, so later acquisition events and the
 * AcquisitionCompleted post find their way back to this workflow.
 */
using WorkflowCore.Interface;
using WorkflowCore.Models;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    /// <summary>
    /// Starts the experiment of the workflow's data: queues its samples as one acquisition
    /// sequence of the job.
    /// </summary>
    public class ExperimentStartStep : StepBody
    {
        private readonly IAcquisitionController _acquisitionController;
        private readonly ISubjectWrapper<ExperimentEventArgsBase> _events;

        public ExperimentStartStep(IAcquisitionController acquisitionController,
            ISubjectWrapper<ExperimentEventArgsBase> events)
        {
            _acquisitionController = acquisitionController;
            _events = events;
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            var jobId = context.Workflow.Id;
            // The workflow data must implement IExperiment; any other type makes this cast throw
            // InvalidCastException.
            var experiment = (IExperiment) context.Workflow.Data;
            _events.Publish(new ExperimentStartEventArgs { JobId = jobId });
            // The step does not wait for acquisition to finish. The job id ties the new sequence
            // to this workflow, and AcquisitionController later posts AcquisitionCompleted to it.
            _acquisitionController.AddSequence(jobId, experiment.Name, experiment.Samples);
            return ExecutionResult.Next();
        }
    }
}
