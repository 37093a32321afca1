/*
 * A workflow step that publishes ExperimentEndEventArgs for the running workflow and then goes on
 * to the next step. The job id is the workflow instance id, the same id ExperimentStartStep passes
 * to AcquisitionController for this job's sequences.
 */
using WorkflowCore.Interface;
using WorkflowCore.Models;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    public class ExperimentEndStep : StepBody
    {
        private readonly ISubjectWrapper<ExperimentEventArgsBase> _events;

        public ExperimentEndStep(ISubjectWrapper<ExperimentEventArgsBase> events)
        {
            _events = events;
        }

        public override ExecutionResult Run(IStepExecutionContext context)
        {
            _events.Publish(new ExperimentEndEventArgs { JobId = context.Workflow.Id });
            return ExecutionResult.Next();
        }
    }
}
