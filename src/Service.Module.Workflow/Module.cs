/*
 * Adds the workflow engine's services to the service collection when the module is constructed,
 * then registers the run host, run controller, run monitor and experiment event stream as single
 * shared instances.
 */
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Workflow
{
    public class Module : Autofac.Module
    {
        public Module(IServiceCollection services)
        {
            services.AddWorkflow();
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WorkflowRunHost>().As<IWorkflowRunHost>().SingleInstance();
            builder.RegisterType<RunController>().As<IRunController>().SingleInstance();
            // Also registered as itself because RunController takes the concrete
            // ExperimentRunMonitor type.
            builder.RegisterType<ExperimentRunMonitor>().AsSelf().As<IExperimentRunMonitor>().SingleInstance();
            builder.RegisterType<SubjectWrapper<ExperimentEventArgsBase>>()
                .As<ISubjectWrapper<ExperimentEventArgsBase>>().SingleInstance();
        }
    }
}
