/*
 * Registers the device manager and the device-system event subject with Autofac as single
 * instances.
 */
using Autofac;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Events;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Instrument
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // With one DeviceManager, device modes set by one caller are seen by all.
            builder.RegisterType<DeviceManager>().AsSelf().SingleInstance();
            builder.RegisterType<SubjectWrapper<DeviceSystemEventArgsBase>>()
                .As<ISubjectWrapper<DeviceSystemEventArgsBase>>().SingleInstance();
        }
    }
}
