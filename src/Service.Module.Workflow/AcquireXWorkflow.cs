using WorkflowCore.Interface;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Service.ActionLibrary;

namespace Brimerel.Xcalibur.Service.Module.Workflow
{
    /// <summary>
    /// Queues the experiment's samples, waits until the job's acquisition is completed and ends
    /// the experiment.
    /// </summary>
    public class AcquireXWorkflow : IWorkflow<Experiment>
    {
        public string Id => "AcquireX";

        public int Version => 1;

        public void Build(IWorkflowBuilder<Experiment> builder)
        {
            builder.StartWith<ExperimentStartStep>()
                .WaitFor("AcquisitionCompleted", (data, context) => context.Workflow.Id)
                .Then<ExperimentEndStep>();
        }
    }
}
