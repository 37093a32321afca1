/*
 * Registers the job engine with Autofac under both of its interfaces.
 */
using Autofac;
using Brimerel.Xcalibur.Service.Contracts.Queue;

namespace Brimerel.Xcalibur.Service.Module.Queue
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Both interfaces resolve to one instance, so they see the same jobs.
            builder.RegisterType<JobProcessEngine>().As<IJobProcessEngine>().As<IActionQueueManager>().SingleInstance();
        }
    }
}
