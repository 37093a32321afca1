/*
 * Registers the detector-data event subject with Autofac as a single instance per container.
 */
using Autofac;
using Brimerel.Xcalibur.Common.Models.Detectors.Events;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.DataProcess
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every resolver of the detector-data subject receives this same object.
            builder.RegisterType<SubjectWrapper<DetectorDataEventArgsBase>>()
                .As<ISubjectWrapper<DetectorDataEventArgsBase>>().SingleInstance();
        }
    }
}
