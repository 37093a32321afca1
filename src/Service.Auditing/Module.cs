/*
 * Registers AuditTrailManager as the one shared IAuditTrailManager, so Initialize subscribes a
 * single instance for the container's lifetime.
 */
using Autofac;
using Brimerel.Xcalibur.Service.Contracts.Auditing;

namespace Brimerel.Xcalibur.Service.Auditing
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AuditTrailManager>().As<IAuditTrailManager>().SingleInstance();
        }
    }
}
