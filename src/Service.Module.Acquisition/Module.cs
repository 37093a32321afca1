/*
 * Registers the acquisition controller and the sequence-data event subject with Autofac, each as a
 * single instance per container.
 */
using Autofac;
using Brimerel.Xcalibur.Common.Models.SequenceData;
using Brimerel.Xcalibur.Service.Contracts.Acquisition;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Acquisition
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AcquisitionController>().As<IAcquisitionController>().SingleInstance();
            // Because it is a single instance, every component that resolves the sequence-data
            // subject gets the same object.
            builder.RegisterType<SubjectWrapper<SequenceDataEventArgsBase>>()
                .As<ISubjectWrapper<SequenceDataEventArgsBase>>().SingleInstance();
        }
    }
}
